/*
 * Starts the whole game against the server fixture and checks several things: the order of the
 * startup screens and steps, how the server's config drives the game, what is kept when the config
 * request fails, that the save survives restarts, and the escape key's quit dialog.
 * StartLoggingRequests starts the game without entering the lobby, so request logging is on before
 * ToLobby sends the config request.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenteNix.Neon;
using ZenteNix.SystemExtensions;

namespace ZenteNix.Tests
{
	public class StartTests : GameTests
	{
		const string Header = "Canvas/Scenes/SceneLayer/Header/Header/", Dialog = "Canvas/BackButtonQuitter/AlertDialog(Clone)/";

		public StartTests(GameServerFixture server) : base(server) { }

		// The backend client prints its requests and responses.
		void StartLoggingRequests()
		{
			Start(toLobby: false);
			// Turned on before ToLobby, so the config request and its response appear in Output.
			Object.FindObjectOfType<CymeLixStartup>().CurrentSettings.Debug = true;
		}

		static int[] Stat(LevelableStat s) => new[] { s.Level, s.TotalProgressPoints };

		[Fact]
		public void StartShowsSplashThenLoadingThenHeaderAndLobbyAfterEachStartupItemInTurn()
		{
			StartLoggingRequests();
			Assert.Contains("Canvas/Splash: Neon", Texts());
			Assert.True(Host.RunUntil(() => Texts().Contains("Canvas/Scenes/TopMostLayer/Loading/LoadingText: Loading..."), 5));
			// Before the lobby, nothing of the scene layer is shown.
			Assert.DoesNotContain(Texts(), t => t.Contains("SceneLayer"));
			ToLobby();

			var texts = Texts();
			Assert.Contains("Canvas/Scenes/SceneLayer/Lobby/Title: LOBBY", texts);
			Assert.Contains(Header + "Coins: 5,000", texts);
			Assert.DoesNotContain(texts, t => t.Contains("Loading...") || t.Contains("Splash"));
			Assert.Equal(5000, Player.Instance.Wallet.Coins);
			// The config's answer comes before Facebook starts: one item at a time.
			var marks = new[] { "scene Lobby has", "[CymeLix] Request", "[CymeLix] Response", "[Facebook] ActivateApp", "[Adjust] start", "[Event] Loaded {\"Time\":", "[Event] Lobby {}" }
				.Select(m => Output.IndexOf(m)).ToArray();
			// All marks must be found and in order. A later mark that is missing gives -1, which
			// sorts before the first, so the order check fails too.
			Assert.True(marks[0] >= 0 && marks.SequenceEqual(marks.OrderBy(i => i)), Output);

			// A scene's manifest, stretched over its parent, brings its content into the loaded root.
			Host.RegisterScene("Manifested", () =>
			{
				var manifest = new GameObject("Manifest", typeof(RectTransform), typeof(SceneManifest)).GetComponent<RectTransform>();
				manifest.SetParent(new GameObject("Canvas", typeof(RectTransform)).transform, false);
				manifest.anchorMin = Vector2.zero;
				manifest.anchorMax = Vector2.one;
				var title = new GameObject("Title", typeof(UnityEngine.UI.Text)).GetComponent<UnityEngine.UI.Text>();
				title.text = "HERE";
				title.transform.SetParent(manifest, false);
			});
			Object.FindObjectOfType<SceneManager>().ChangeActiveScene("Manifested");
			// Texts() is the failure message, listing what was shown instead.
			Assert.True(Host.RunUntil(() => Texts().Contains("Canvas/Scenes/SceneLayer/Manifested/Title: HERE"), 5), string.Join("\n", Texts()));
		}

		[Fact]
		public void ConfigValuesDriveTheGameAndAFailedRequestKeepsTheHeldOnes()
		{
			// The whole config is these two values, replacing what the server would otherwise
			// send.
			File.WriteAllText(Server.ConfigFile, "{\"Wallet.StartingCoins\":\"777\",\"Progression.Experience.LevelRequirements\":\"[10, 20, 30]\"}");
			StartLoggingRequests();
			ToLobby();
			var identity = Player.Instance.Identity;
			var request = Output.Split('\n').Single(l => l.Contains("[CymeLix] Request: "));
			var sent = (Dictionary<string, object>)MiniJSON.Json.Deserialize(request.Substring(request.IndexOf('{')));
			// The request carries the install id, the first run time as Unix seconds in a string,
			// a coin count of 0 and an empty Facebook id.
			Assert.Equal(new object[] { identity.UserId, identity.FirstRunTime.GetUnixTime().ToString(), 0L, "" },
				new[] { sent["InstallId"], sent["InstallDate"], sent["CoinCount"], sent["FBID"] });
			Assert.Equal(new Dictionary<string, string> { { "Wallet.StartingCoins", "777" }, { "Progression.Experience.LevelRequirements", "[10, 20, 30]" } },
				RuntimeConfiguration.Instance.AllValues);
			Assert.Equal(777, Player.Instance.Wallet.Coins);
			Assert.Contains(Header + "Coins: 777", Texts());
			var xp = Player.Instance.Progression.Experience;
			xp.TotalProgressPoints = 35;
			// 35 points reach level 2, whose requirement is the third entry, 30, and a level
			// beyond the list gets the last entry.
			Assert.Equal(new[] { 2, 30, 30 }, new[] { xp.Level, xp.GetPointsForLevel(2), xp.GetPointsForLevel(9) });

			// Offline (answered at once) and refused by the server (answered later): the held values
			// stay, the others fall back to the scene's.
			File.WriteAllText(Server.ConfigFile, "not json");
			foreach (var error in new[] { "Network unavailable", "Bad request" })
			{
				Start(toLobby: false);
				// With an unreachable network the request fails at once; with reachability left
				// alone, the server's answer is an error.
				if (error == "Network unavailable") Host.Reachability = NetworkReachability.NotReachable;
				// Held values, set before the request, must outlive its failure.
				RuntimeConfiguration.Instance.SetAllValues(new Dictionary<string, string> { { "Wallet.StartingCoins", "1234" } });
				ToLobby();
				Assert.Contains("[Error] Failed to initialize runtime configuration: " + error, Output);
				Assert.Equal("1234", RuntimeConfiguration.Instance.AllValues.Single().Value);
				Assert.Equal(1234, Player.Instance.Wallet.Coins);
				// A value that is not held comes from the scene, where level 0 needs 1000 points.
				Assert.Equal(1000, Player.Instance.Progression.Experience.GetPointsForLevel(0));
			}
		}

		[Fact]
		public void TheSavedPlayerComesBackOnTheSameFolderEvenWithoutACleanQuitAndANewFolderStartsANewOne()
		{
			Start();
			var p = Player.Instance;
			string user = p.Identity.UserId;
			var firstRun = p.Identity.FirstRunTime;
			p.Wallet.ModifyDeltaCoins(-750, "Spin");
			p.Progression.Experience.TotalProgressPoints = 150;
			p.Progression.Vip.TotalProgressPoints = 60;
			p.JackpotSchedule.RedeemJackpot(1);
			p.Statistics.Spins = 7;
			p.Statistics.TotalBets = 700;
			p.Statistics.TotalWinnings = 350;
			int coins = p.Wallet.Coins;
			Restart();

			p = Player.Instance;
			Assert.Equal(user, p.Identity.UserId);
			Assert.Equal(firstRun, p.Identity.FirstRunTime);
			Assert.Equal(coins, p.Wallet.Coins);
			Assert.Equal(new[] { 1, 150, 1, 60 }, Stat(p.Progression.Experience).Concat(Stat(p.Progression.Vip)));
			Assert.Equal(-1, p.JackpotSchedule.GetJackpotsRemaining(1));
			Assert.Equal(new long[] { 7, 700, 350 }, new[] { p.Statistics.Spins, p.Statistics.TotalBets, p.Statistics.TotalWinnings });
			// The user id does not appear in the save file as plain text.
			Assert.DoesNotContain(user, File.ReadAllText(Path.Combine(SaveDir, "player.sav")));

			// Saved on the next frame, without a quit.
			p.Wallet.ModifyDeltaCoins(-250, "Spin");
			// One frame is enough to save, and the next Start reads the same folder with no quit
			// in between.
			Host.Frame();
			Start(SaveDir);
			Assert.Equal(coins - 250, Player.Instance.Wallet.Coins);

			// No folder given means a fresh one, so a new user starts with 5,000 coins at level 0.
			Start();
			Assert.NotEqual(user, Player.Instance.Identity.UserId);
			Assert.Equal(5000, Player.Instance.Wallet.Coins);
			Assert.Equal(0, Player.Instance.Progression.Experience.Level);
		}

		[Fact]
		public void EscapeAsksToQuitWithTheProductNameAndOnlyThePositiveOptionQuits()
		{
			Start();
			Host.ProductName = "Glow";
			Host.KeyUp(KeyCode.Escape);
			// The dialog appears on the frame after the key.
			Host.Frame();
			Assert.Contains(Dialog + "Title: Quit Glow?", Texts());
			Assert.Contains(Dialog + "Message: Do you want to leave Glow?", Texts());
			Click(Dialog + "NegativeButton");
			Assert.DoesNotContain(Texts(), t => t.StartsWith(Dialog));
			// Dismissing leaves no dialog and no quit request.
			Assert.False(Host.QuitRequested);

			Host.KeyUp(KeyCode.Escape);
			Host.Frame();
			Click(Dialog + "PositiveButton");
			Assert.True(Host.QuitRequested);
		}
	}
}
