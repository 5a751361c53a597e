/*
 * Integration tests that run the API client against the live server fixture and pump Host frames
 * until each callback arrives. The constructor points fresh Settings at the fixture's URL and
 * certificate and initializes API with a new install id. The tests then cover config lookups,
 * grant listing and redeeming, and user data guarded by write tokens. The last test covers the
 * failures: no network, a bad certificate, a timeout and malformed bodies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using UnityEngine;
using Xunit;
using ZenteNix.CymeLix;

namespace ZenteNix.Tests
{
	/// <summary>
	/// xUnit builds one ServerFixture for the whole class but a new ApiTests instance for every
	/// test, so the constructor's setup runs before each test.
	/// </summary>
	public class ApiTests : IClassFixture<ServerFixture>
	{
		readonly ServerFixture _server;
		readonly Settings _settings;

		public ApiTests(ServerFixture server)
		{
			// Runs before Settings and API are set up for this test.
			Host.Reset();
			_server = server;
			_settings = ScriptableObject.CreateInstance<Settings>();
			_settings.ApiUrl = server.Url;
			_settings.Base64Certificate = server.Cert;
			// A fresh install id per test, so grants redeemed by one test stay listed for another.
			API.Initialize(_settings, Guid.NewGuid().ToString());
		}

		/// <summary>
		/// Port 0 lets the OS pick a free port, which is read back and released. Another process
		/// could take it before the caller binds it.
		/// </summary>
		public static int FreePort()
		{
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		/// <summary>
		/// The API answers only through callbacks that fire as Host runs frames, so this runs Host
		/// until the callback has set a result, with a limit of 15. T must be a class so that null
		/// can mean no answer yet; a callback passing null would also count as no answer.
		/// </summary>
		static T Await<T>(Action<Action<T>> call) where T : class
		{
			T result = null;
			call(r => result = r);
			Assert.True(Host.RunUntil(() => result != null, 15), "no answer");
			return result;
		}

		/// <summary>
		/// Sends an empty session-parameter dictionary and keeps only the error text, which is null
		/// on success.
		/// </summary>
		static string ConfigError() => Await<GetConfigRequest.Result>(d => API.GetConfig(d, new Dictionary<string, object>())).Error;

		[Fact]
		public void GetConfigWithSessionParamsReturnsTheConfigValues()
		{
			var r = Await<GetConfigRequest.Result>(d => API.GetConfig(d, new Dictionary<string, object> { { "Level", 3 }, { "Country", "DE" } }));
			Assert.Null(r.Error);
			Assert.Equal(new Dictionary<string, string> { { "Theme", "neon" }, { "Bonus", "daily" } }, r.Values);
		}

		[Fact]
		public void RedeemedGrantsAreNoLongerListed()
		{
			// A fresh install id sees both grants. Quantity is cast to long because MiniJSON
			// parses JSON integers as long.
			var grants = Await<GetGrantsRequest.Result>(API.GetGrants);
			Assert.Null(grants.Error);
			Assert.Equal(new[] { "g1 coins relative 100", "g2 spins absolute 5" },
				grants.Grants.Select(g => string.Join(" ", g["GrantId"], g["Type"], g["SubType"], (long)g["Quantity"])));

			// Redeeming g1 must succeed before the second listing, which then holds only g2.
			Assert.Null(Await<RedeemGrantsRequest.Result>(d => API.RedeemGrants(d, new[] { "g1" })).Error);
			Assert.Equal(new[] { "g2" }, Await<GetGrantsRequest.Result>(API.GetGrants).Grants.Select(g => (string)g["GrantId"]));
		}

		[Fact]
		public void UserDataIsSavedWithItsWriteTokenAndAStaleTokenConflicts()
		{
			// A random Facebook id gives a user with no stored data, so Data is null but a write
			// token is still issued for the first save.
			var auth = new FacebookAuthentication("fb-" + Guid.NewGuid(), "access");
			var fresh = Await<GetUserDataRequest.Result>(d => API.GetUserData(d, auth));
			Assert.Null(fresh.Error);
			Assert.Null(fresh.Data);

			var saved = Await<SetUserDataRequest.Result>(d => API.SetUserData(d, auth, fresh.WriteToken, new Dictionary<string, object> { { "Coins", 500 } }));
			Assert.Null(saved.Error);
			// Each save issues a new token, so the first token goes stale at once.
			Assert.NotEqual(fresh.WriteToken, saved.WriteToken);
			// The saved 500 comes back as 500L, because JSON numbers are parsed as long.
			Assert.Equal(500L, ((IDictionary<string, object>)saved.Data)["Coins"]);

			var read = Await<GetUserDataRequest.Result>(d => API.GetUserData(d, auth));
			Assert.Null(read.Error);
			Assert.Equal(saved.WriteToken, read.WriteToken);
			Assert.Equal(500L, ((IDictionary<string, object>)read.Data)["Coins"]);

			// The 409's Message replaces WWW's own error text; the current token and data come along.
			var stale = Await<SetUserDataRequest.Result>(d => API.SetUserData(d, auth, fresh.WriteToken, new Dictionary<string, object> { { "Coins", 1 } }));
			Assert.True(stale.InvalidWriteToken);
			Assert.Equal("Invalid write token", stale.Error);
			Assert.Equal(saved.WriteToken, stale.WriteToken);
			Assert.Equal(500L, ((IDictionary<string, object>)stale.Data)["Coins"]);
		}

		[Fact]
		public void RequestsFailOnNoNetworkBadCertificateTimeoutAndMalformedAnswers()
		{
			// No network and a bad certificate answer at once, before any frame.
			string now = null;
			// Clears now before each call, so an error left over from the previous call cannot
			// satisfy the next assertion. The assertions follow call() with no frame in between,
			// which is what shows these answers are synchronous.
			Action call = () => { now = null; API.GetConfig(r => now = r.Error, new Dictionary<string, object>()); };
			Host.Reachability = NetworkReachability.NotReachable;
			call();
			Assert.Equal("Network unavailable", now);
			Host.Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			// Both an empty string and text that is not base64 must be rejected before any request
			// is sent.
			foreach (var cert in new[] { "", "not base64!" })
			{
				_settings.Base64Certificate = cert;
				call();
				Assert.Equal("Invalid certificate", now);
			}
			// Restores the real certificate, so the later requests get past the certificate check
			// and can fail for the reason under test.
			_settings.Base64Certificate = _server.Cert;

			// A listener whose connections are accepted but never answered.
			var silent = new TcpListener(IPAddress.Loopback, 0);
			silent.Start();
			_settings.ApiUrl = "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/";
			_settings.DefaultTimeoutSeconds = 0.5f;
			Assert.Equal("Timeout", ConfigError());
			silent.Stop();

			// The timeout goes back up so that the malformed bodies below are reported as such and
			// not as a timeout.
			_settings.DefaultTimeoutSeconds = 10;
			_settings.ApiUrl = "http://127.0.0.1:" + FreePort() + "/";
			var http = new HttpListener();
			// An HttpListener prefix must end with "/", which the URL built above does.
			http.Prefixes.Add(_settings.ApiUrl);
			http.Start();
			// No Status, then no Data.
			foreach (var body in new[] { "{}", "{\"Status\":200}" })
			{
				// One handler is registered per body, so each ConfigError request gets exactly one
				// reply. The status code is never set, so the reply goes out as 200 with only the
				// given body.
				http.BeginGetContext(ar =>
				{
					var c = http.EndGetContext(ar);
					var bytes = Encoding.UTF8.GetBytes(body);
					c.Response.OutputStream.Write(bytes, 0, bytes.Length);
					c.Response.Close();
				}, null);
				Assert.Equal("Malformed response", ConfigError());
			}
			http.Close();
		}
	}
}
