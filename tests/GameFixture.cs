using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using com.adjust.sdk;
using com.amazon.device.iap.cpt;
using Facebook.Unity;
using Prime31;
using UnityEngine;
using Xunit;
using ZenteNix.Neon;

namespace ZenteNix.Tests
{
	// The server stand-in, started once for the class, on a config and a grants file that tests may
	// rewrite (it re-reads both per request).
	public class ServerFixture : IDisposable
	{
		public static readonly string Root = Path.Combine(Path.GetDirectoryName(typeof(ServerFixture).Assembly.Location), "../../../..");
		public readonly string Url, Cert, ConfigFile, GrantsFile;
		readonly string _config, _grants;
		readonly Process _server = new Process();
		readonly string _dir = Path.Combine(Path.GetTempPath(), "cymelix-" + Guid.NewGuid().ToString("N"));

		public ServerFixture() : this("{\"Theme\":\"neon\",\"Bonus\":\"daily\"}", "[{\"GrantId\":\"g1\",\"Type\":\"coins\",\"SubType\":\"relative\",\"Quantity\":100},"
			+ "{\"GrantId\":\"g2\",\"Type\":\"spins\",\"SubType\":\"absolute\",\"Quantity\":5}]") { }

		protected ServerFixture(string config, string grants)
		{
			_config = config;
			_grants = grants;
			Directory.CreateDirectory(_dir);
			ConfigFile = Path.Combine(_dir, "config.json");
			GrantsFile = Path.Combine(_dir, "grants.json");
			WriteDefaults();
			int port = ApiTests.FreePort();
			string exe = Path.Combine(Root, "stubs/Server/bin/Debug/net48/Server.exe");
			_server.StartInfo = new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{ConfigFile}\" \"{GrantsFile}\" \"{_dir}\"") { UseShellExecute = false, RedirectStandardOutput = true };
			var ready = new ManualResetEvent(false);
			_server.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("listening")) ready.Set(); };
			_server.Start();
			_server.BeginOutputReadLine();
			if (!ready.WaitOne(60000)) throw new Exception("server stand-in did not start");
			Url = "http://127.0.0.1:" + port + "/";
			Cert = File.ReadAllText(Path.Combine(_dir, "cert.b64"));
		}

		// Puts back the files the server started with.
		public void WriteDefaults()
		{
			File.WriteAllText(ConfigFile, _config);
			File.WriteAllText(GrantsFile, _grants);
		}

		public void Dispose()
		{
			_server.Kill();
			_server.WaitForExit();
			Directory.Delete(_dir, true);
		}
	}

	// The server on the shipped stubs/Server/config.json and grants.json.
	public class GameServerFixture : ServerFixture
	{
		public GameServerFixture() : base(Shipped("config.json"), Shipped("grants.json")) { }
		static string Shipped(string name) => File.ReadAllText(Path.Combine(Root, "stubs/Server", name));
	}

	// The game as the host starts it; each test class gets the shipped server files back.
	public abstract class GameTests : IClassFixture<GameServerFixture>, IDisposable
	{
		protected readonly GameServerFixture Server;
		protected string SaveDir;
		readonly List<string> _dirs = new List<string>();
		StringWriter _out;

		protected GameTests(GameServerFixture server)
		{
			Server = server;
			server.WriteDefaults();
		}

		protected string Output => _out.ToString();
		protected IList<string> Texts() => Host.Describe();

		// A start of the program on saveDir (default: a new folder); without toLobby it returns once
		// the startup scene is built, before its first frame.
		protected void Start(string saveDir = null, bool dev = false, bool toLobby = true)
		{
			Host.Reset();
			GoogleIAB.Reset();
			AmazonIapV2Impl.Reset();
			FB.Reset();
			Adjust.Reset();
			AndroidJavaObject.Calls.Clear();
			// Plain lazy singletons live as long as the process: a new start gets new ones.
			foreach (var t in new[] { typeof(RuntimeConfiguration), typeof(EventTracker), typeof(FacebookManager) })
				t.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Host.Out = _out = new StringWriter();
			_dirs.Add(SaveDir = saveDir ?? Path.Combine(Path.GetTempPath(), "neon-" + Guid.NewGuid().ToString("N")));
			Host.PersistentDataPath = SaveDir;
			Host.DevelopmentBuild = dev;
			Scenes.Register(new HostSettings { ApiUrl = Server.Url, Base64Certificate = Server.Cert, SplashTime = .1f });
			Host.StartScene("Startup");
			if (toLobby) ToLobby();
		}

		protected void ToLobby() => Assert.True(Host.RunUntil(() => Output.Contains("[Event] Lobby "), 20), Output);

		// Quits cleanly, then starts again on the same save folder.
		protected void Restart()
		{
			Host.Quit();
			Start(SaveDir, Host.DevelopmentBuild);
		}

		protected void Click(string path)
		{
			var g = Host.Find(path);
			Assert.True(g != null, "no " + path + " in:\n" + string.Join("\n", Texts()));
			Host.Click(g);
			Host.Frame();
		}

		public void Dispose()
		{
			Host.Reset();
			foreach (var d in _dirs)
				if (Directory.Exists(d)) Directory.Delete(d, true);
		}
	}
}
