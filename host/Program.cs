// The host: starts the game's first scene and runs frames, taking typed commands from standard
// input (read on a background thread, so frames keep running). One output line per item.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

static class Program
{
	/// <summary>
	/// Parses flags, registers scenes, starts Startup, then runs frames until quit or end of input.
	/// Returns 2 with usage on a bad argument, and 0 otherwise.
	/// </summary>
	static int Main(string[] args)
	{
		var settings = new HostSettings();
		try
		{
			for (int i = 0; i < args.Length; i++)
				switch (args[i])
				{
					// A flag given last with no value makes args[++i] throw
					// IndexOutOfRangeException, which the catch below reports with the usage.
					case "--save": Host.PersistentDataPath = Path.GetFullPath(args[++i]); break;
					case "--dev": Host.DevelopmentBuild = true; break;
					case "--api": settings.ApiUrl = args[++i]; break;
					case "--cert": settings.Base64Certificate = File.ReadAllText(args[++i]).Trim(); break;
					default: throw new ArgumentException("unknown argument " + args[i]);
				}
		}
		catch (Exception e)
		{
			Console.Error.WriteLine("Host: " + e.Message + "\nusage: Host.exe [--save DIR] [--dev] [--api URL] [--cert FILE]");
			return 2;
		}

		Host.Out = Console.Out;
		// The game's products as the Google Play stand-in lists them (its purchases stay unpaid).
		Prime31.GoogleIAB.Catalogue.Add(new Prime31.GoogleSkuInfo { productId = "coins_small", title = "5,000 Coins", price = "$1.99" });
		Prime31.GoogleIAB.Catalogue.Add(new Prime31.GoogleSkuInfo { productId = "coins_large", title = "15,000 Coins", price = "$4.99" });
		// Scenes are registered before the first scene is started by name.
		Scenes.Register(settings);
		Host.StartScene("Startup");

		var commands = new BlockingCollection<string>();
		// Reads lines on a background thread, which can't keep the process alive. At end of input,
		// CompleteAdding lets IsCompleted turn true once the queue drains.
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) commands.Add(line);
			commands.CompleteAdding();
		}) { IsBackground = true }.Start();

		// A frame runs only when no command is queued, so commands queued together run back to
		// back. The loop ends on a quit request, on drained input or on the quit command.
		while (!Host.QuitRequested && !commands.IsCompleted)
		{
			string command;
			if (!commands.TryTake(out command)) Host.Frame();
			else if (!Run(command.Trim())) break;
		}
		Host.Quit();
		Console.Out.WriteLine("[Host] quit");
		return 0;
	}

	// False for quit.
	static bool Run(string command)
	{
		// Blank lines are skipped without an echo.
		if (command == "") return true;
		Console.Out.WriteLine("> " + command);
		// The verb is everything before the first space, and the rest is trimmed: click
		// Canvas/Scenes gives click and Canvas/Scenes.
		var space = command.IndexOf(' ');
		var verb = space < 0 ? command : command.Substring(0, space);
		var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
		try
		{
			switch (verb)
			{
				case "show":
					// Newlines are escaped so that each described item stays on one output line.
					foreach (var line in Host.Describe()) Console.Out.WriteLine(line.Replace("\n", "\\n"));
					break;
				case "click":
					Host.Click(Find(rest));
					Host.Frame(); // its effects (e.g. a Destroy) settle, as by the next frame on screen
					break;
				case "hold":
					// Splits at the last space so the path may contain spaces: hold A B 1.5 holds
					// A B for 1.5 seconds.
					var last = rest.LastIndexOf(' ');
					if (last < 0) throw new ArgumentException("usage: hold PATH SECONDS");
					var held = Find(rest.Substring(0, last).Trim());
					Host.Hold(held, Seconds(rest.Substring(last + 1)));
					Host.Frame();
					break;
				case "key":
					if (rest != "escape") throw new ArgumentException("unknown key: " + rest);
					Host.KeyUp(KeyCode.Escape);
					Host.Frame();
					break;
				case "pause": Host.Pause(true); break;
				case "resume": Host.Pause(false); break;
				case "wait": Host.Wait(Seconds(rest)); break;
				case "quit": return false;
				default: throw new ArgumentException("unknown command: " + verb + " (show, click PATH, hold PATH SECONDS, key escape, pause, resume, wait SECONDS, quit)");
			}
		}
		catch (ArgumentException e)
		{
			// Only ArgumentException is reported here, and the loop goes on; other exceptions
			// leave Run.
			Console.Out.WriteLine("error: " + e.Message);
		}
		return true;
	}

	static GameObject Find(string path)
	{
		var g = Host.Find(path);
		if (g == null) throw new ArgumentException("no active object at " + path + " (see show)");
		return g;
	}

	static float Seconds(string text)
	{
		// Parsed with the invariant culture, so the decimal mark is always a dot; negative values
		// are refused.
		float seconds;
		if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds < 0)
			throw new ArgumentException("not a number of seconds: " + text);
		return seconds;
	}
}
