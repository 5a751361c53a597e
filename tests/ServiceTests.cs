/*
 * Runs the whole game against the server fixture and checks its services end to end: gift grants,
 * the Facebook cloud save and its merging, Google Play purchases, notifications, support links,
 * and Adjust and Facebook startup. Tests drive the game by clicking object paths, reading Texts()
 * and Output, and waiting through Host. ServiceTestBase holds the shared paths and helpers,
 * including Cloud(), which reads the logged-in user's save from the server, so a write shows up as
 * a changed WriteToken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using com.adjust.sdk;
using Facebook.Unity;
using Prime31;
using UnityEngine;
using Xunit;
using ZenteNix.CymeLix;
using ZenteNix.IAP;
using ZenteNix.LocalNotifications;
using ZenteNix.Neon;

namespace ZenteNix.Tests
{
	public abstract class ServiceTestBase : GameTests
	{
		protected const string Header = "Canvas/Scenes/SceneLayer/Header/Header/", Dialogs = "Canvas/Scenes/DialogsLayer/", Plugin = "com.zentenix.notifications.LocalNotifications.";
		protected const string Spin = "Canvas/Scenes/SceneLayer/Cherries/Display/Spin", Entry = Dialogs + "OutOfCoinsDialog(Clone)/Entries/Entry(Clone)";
		protected const string FacebookOn = "\"Facebook.Enabled\":\"true\",\"Facebook.MinDaysInstalledForWrite\":\"0\"";
		protected static readonly FacebookAuthentication Me = new FacebookAuthentication(FB.LocalUserId, "t");

		protected ServiceTestBase(GameServerFixture server) : base(server) { }

		// The shipped config with these entries added.
		protected void Config(string entries) => File.WriteAllText(Server.ConfigFile, File.ReadAllText(Server.ConfigFile).TrimEnd().TrimEnd('}') + "," + entries + "}");
		/// <summary>
		/// Quantity is typed object, so a test can pass a string and make a malformed grant.
		/// </summary>
		protected static string Grant(string id, string type, string sub, object n) => MiniJSON.Json.Serialize(new Dictionary<string, object> { { "GrantId", id }, { "Type", type }, { "SubType", sub }, { "Quantity", n } });
		/// <summary>
		/// Walks nested dictionaries one key per level. A missing key throws KeyNotFoundException,
		/// and a level that isn't a dictionary throws InvalidCastException.
		/// </summary>
		protected static object At(object json, params string[] keys) => keys.Aggregate(json, (j, k) => ((Dictionary<string, object>)j)[k]);
		protected static int[] Levels(Player p) => new[] { p.Progression.Experience.Level, p.Progression.Experience.TotalProgressPoints, p.Progression.Vip.Level, p.Progression.Vip.TotalProgressPoints };

		// The cloud save of the Facebook stand-in's user, as the server has it.
		protected GetUserDataRequest.Result Cloud()
		{
			// Stays null until the callback runs, which is what the wait polls for. Output is the
			// failure message, so a timeout shows the game's log.
			GetUserDataRequest.Result r = null;
			API.GetUserData(x => r = x, Me);
			Assert.True(Host.RunUntil(() => r != null, 10) && r.Success, Output);
			return r;
		}

		protected string GrantDialog()
		{
			const string Text = Dialogs + "GrantResultDialog(Clone)/Text: ";
			Assert.True(Host.RunUntil(() => Texts().Any(t => t.StartsWith(Text)), 10), Output);
			// One more frame after the dialog text appears, so the check below finds the loading
			// veil gone.
			Host.Frame();
			Assert.DoesNotContain(Texts(), t => t.Contains("LoadingVeil"));
			// Single fails if more than one dialog text is shown. The prefix is cut off to leave
			// only the grant lines.
			return Texts().Single(t => t.StartsWith(Text)).Substring(Text.Length);
		}

	}

	public class ServiceTests : ServiceTestBase
	{
		public ServiceTests(GameServerFixture server) : base(server) { }

		[Fact]
		public void TheGiftButtonGivesTheServersGrantsUnderTheVeilOnceThenSaysNothingWasGiven()
		{
			// c1 sets the coins to 100 and c2 adds 50, and x2's absolute 150 overrides x1's
			// relative 350. The VIP grant has a capitalised type, and the spins grant and the
			// non-numeric bad one are not listed in the dialog.
			File.WriteAllText(Server.GrantsFile, "[" + string.Join(",", Grant("c1", "coins", "absolute", 100), Grant("c2", "coins", "relative", 50), Grant("x1", "xp", "relative", 350),
				Grant("x2", "xp", "absolute", 150), Grant("v", "vip", "Relative", 60), Grant("s", "spins", "relative", 5), Grant("bad", "coins", "relative", "many")) + "]");
			Start();
			var given = new List<int>();
			// Records the new balance for grant changes and -1 for any other source, so only grant
			// amounts survive the filter at the end.
			Player.Instance.Wallet.CoinsChanged += (s, e) => given.Add(e.Source == "Grant" ? e.NewCoins : -1);
			Click(Header + "GiftButton");
			Assert.Contains(Dialogs + "LoadingVeil(Clone)/Text: Please wait...", Texts());
			Assert.Equal("+100 COINS\n+50 COINS\n+350 XP\n+150 XP\n+60 VIP", GrantDialog());
			Assert.Equal(new[] { 1, 150, 1, 60 }, Levels(Player.Instance));
			Assert.Contains("GrantsChecked {\"Location\":\"Lobby\",\"Source\":\"Header\",\"Success\":true}", Output);

			Click(Dialogs + "GrantResultDialog(Clone)/CloseButton");
			Click(Header + "GiftButton");
			Assert.Equal("Nothing was given", GrantDialog());
			Assert.Contains("\"Success\":false}", Output);
			// The balances are 100 and then 150: the absolute grant sets the balance and the
			// relative one adds to it, while the second click changed nothing.
			Assert.Equal(new[] { 100, 150 }, given.Where(c => c >= 0));
		}

		[Fact]
		public void FacebookLogInSavesThePlayerInTheCloudUntilLogOutAndANewInstallMergesIt()
		{
			Start();
			// Facebook is off without the config entries, so the click leaves the button at LOG IN
			// and no one is logged in.
			Click(Header + "FacebookButton");
			Assert.Contains(Header + "FacebookButton/Text: LOG IN", Texts());
			Assert.False(FB.IsLoggedIn);

			Config(FacebookOn);
			Start();
			Click(Header + "FacebookButton");
			Assert.Contains(Header + "FacebookButton/Text: LOG OUT", Texts());
			Player.Instance.Progression.Experience.TotalProgressPoints = 150;
			Player.Instance.JackpotSchedule.RedeemJackpot(1);
			// With no days to wait, writes are allowed at once; the log-in is kept at the next start, which writes again.
			Assert.True(Host.RunUntil(() => Cloud().Data != null && (long)At(Cloud().Data, "progression", "experience", "level") == 1, 10), Output);
			var written = Cloud().WriteToken;
			Restart();
			Assert.Contains(Header + "FacebookButton/Text: LOG OUT", Texts());
			Assert.True(Host.RunUntil(() => Cloud().WriteToken != written, 10));
			var saved = Cloud();
			// Level 1, progress .25 and one redeemed jackpot at level 1 are what the player had
			// before the restart.
			Assert.Equal(new object[] { 1L, .25, 1L }, new[] { At(saved.Data, "progression", "experience", "level"), At(saved.Data, "progression", "experience", "progress"),
				At(saved.Data, "jackpot-schedule", "jackpot-counts", "1") });

			Click(Header + "FacebookButton");
			Assert.Contains(Header + "FacebookButton/Text: LOG IN", Texts());
			Player.Instance.Progression.Experience.TotalProgressPoints = 350;
			// After logging out, the raised experience must not reach the cloud, so the token
			// stays the one from before.
			Host.Wait(.3f);
			Assert.Equal(saved.WriteToken, Cloud().WriteToken);

			// A new folder is a new install. Logging in brings back the cloud save's 150 points
			// and redeemed jackpot, not the 350 set after logging out.
			Start();
			Click(Header + "FacebookButton");
			var xp = Player.Instance.Progression.Experience;
			Assert.True(Host.RunUntil(() => xp.Level == 1, 10), Output);
			Assert.Equal(150, xp.TotalProgressPoints);
			Assert.Equal(-1, Player.Instance.JackpotSchedule.GetJackpotsRemaining(1));
		}

		[Fact]
		public void ACoinPackageIsCreditedOnlyWhenPaidAndAPaidOneLeftUnfulfilledOnceAtTheNextStart()
		{
			Config("\"Jackpots.PayerAppointments\":\"[{\\\"level\\\":1,\\\"min-win\\\":5,\\\"max-win\\\":10}]\"");
			// Not to the lobby yet, so the store catalogue can be filled before the game queries
			// it.
			Start(toLobby: false);
			GoogleIAB.Catalogue.Add(new GoogleSkuInfo { productId = "coins_small", title = "Coins", price = "$1.99" });
			ToLobby();
			var small = IapManager.Instance.Inventory.Products.Single(x => x.Available);
			// The store's coins_small appears as coins-small, and it is the only available
			// product.
			Assert.Equal("coins-small", small.Id);
			Assert.Single(GenericDataStore.Instance.GetData<IList<object>>("cachedproducts"));
			var p = Player.Instance;
			// Zero coins, so the spin opens the out-of-coins dialog with the package.
			p.Wallet.ModifyCoins(0, "Test");
			Click("Canvas/Scenes/SceneLayer/Lobby/Machines/Cherries(Clone)");
			Assert.True(Host.RunUntil(() => Host.Find(Spin) != null, 10));
			Click(Spin);
			Assert.Contains(Entry + ": 5,000 COINS  $1.99", Texts());
			Click(Entry);
			Assert.Equal(0, p.Wallet.Coins);
			Assert.Empty(Adjust.TrackedEvents);

			GoogleIAB.PayNextPurchase = true;
			Click(Entry);
			// Once paid, the player has 5,000 coins, a spend of 199 from the $1.99 price, and one
			// jackpot remaining at level 1.
			Assert.Equal(new[] { 5000, 199, 1 }, new[] { p.Wallet.Coins, p.Statistics.TotalSpend, p.JackpotSchedule.GetJackpotsRemaining(1) });
			Assert.InRange(DateTime.UtcNow - p.Statistics.LastSpendDate, TimeSpan.Zero, TimeSpan.FromMinutes(1));
			var e = Adjust.TrackedEvents.Single();
			Assert.Equal("googleplay-iap 1.99 USD", e.EventToken + " " + e.Revenue + " " + e.Currency);
			Assert.Equal(new KeyValuePair<float, string>(1.99f, "USD"), FB.LoggedPurchases.Single());

			// The next start: the store holds a paid, unconsumed purchase and a new price.
			Host.Quit();
			Start(SaveDir, toLobby: false);
			GoogleIAB.Catalogue.Add(new GoogleSkuInfo { productId = "coins_small", title = "Coins", price = "$2.49" });
			GoogleIAB.init("");
			GoogleIAB.PayNextPurchase = true;
			// Bought straight from the store before the game reaches the lobby, so the game finds
			// it paid but not yet consumed.
			GoogleIAB.purchaseProduct("coins_small", "p");
			string cachedPrice = null;
			Action<List<GooglePurchase>, List<GoogleSkuInfo>> peek = null;
			// Removes itself on the first inventory success and records the price shown at that
			// moment, which is the one cached from the last run.
			GoogleIABManager.queryInventorySucceededEvent += peek = (o, s) =>
			{
				GoogleIABManager.queryInventorySucceededEvent -= peek;
				cachedPrice = IapManager.Instance.Inventory.Products[0].FormattedPrice;
			};
			ToLobby();
			Host.Wait(.2f);
			p = Player.Instance;
			Assert.Equal("$1.99 $2.49", cachedPrice + " " + IapManager.Instance.Inventory.Products[0].FormattedPrice);
			// The held purchase is credited once: the coins double and the spend rises by another
			// 199.
			Assert.Equal(new[] { 10000, 398 }, new[] { p.Wallet.Coins, p.Statistics.TotalSpend });
			// Consumed: it can be bought again.
			GoogleIAB.PayNextPurchase = true;
			IapManager.Instance.Purchase(IapManager.Instance.Inventory.Products[0]);
			Assert.Equal(15000, p.Wallet.Coins);
		}

		[Fact]
		public void NotificationsFollowTheConfigRegisterOnPauseAndSurviveARestart()
		{
			Start();
			// Noon tomorrow UTC, so both notifications are in the future and fall in the same
			// hour.
			var t = DateTime.UtcNow.Date.AddDays(1).AddHours(12);
			NotificationManager.Instance.ScheduleLocalNotification("a", "Neon", "Spin!", t);
			NotificationManager.Instance.ScheduleLocalNotification("b", "Neon", "Spin!", t.AddMinutes(10));
			// Notifications.MaxPerHour is 1 in the config, no limit by default.
			Restart();
			Assert.Equal("a " + t, NotificationManager.Instance.ActiveNotifications.Select(n => n.ReferenceName + " " + n.Time).Single());
			AndroidJavaObject.Calls.Clear();
			Host.Pause(true);
			// Only a is registered, and it is recognised by its reference name encoded as the
			// plugin receives it.
			Assert.StartsWith(Plugin + "scheduleLocalNotification(" + Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes("a")) + ", ", AndroidJavaObject.Calls.Single());
			AndroidJavaObject.Calls.Clear();
			Host.Pause(false);
			Assert.Equal(new[] { Plugin + "cancelPendingLocalNotifications()", Plugin + "clearLocalNotifications()" }, AndroidJavaObject.Calls);
		}

		[Fact]
		public void SupportButtonsOpenAMailWithThePlayersDetailsAndTheConfiguredPages()
		{
			Config("\"Support.Email.Address\":\"help@neon.test\"");
			Start();
			foreach (var b in new[] { "SupportEmailButton", "SupportPageButton", "RateButton" })
				Click(Header + b);
			var v = TrackedBundleVersion.Current.version;
			// The mail link carries the version in its subject, and the user id, coin count and
			// version in its percent-encoded body. Lines are cut after the nine characters of
			// "OpenURL: " and trimmed of any carriage return.
			Assert.Equal(new[] { "mailto:help@neon.test?subject=Neon%20support%20(" + v + ")&body=%0A%0A--%0AUser%3A%20" + Player.Instance.Identity.UserId
				+ "%0ACoins%3A%205000%0AVersion%3A%20" + v, "https://example.com/help", "market://details?id=com.zentenix.neon" },
				Output.Split('\n').Where(l => l.StartsWith("OpenURL: ")).Select(l => l.Substring(9).TrimEnd('\r')));
		}

		[Fact]
		public void AdjustStartsAsThePrefabSaysAndFacebookActivatesAtStartAndOnEachResume()
		{
			Start(toLobby: false);
			var prefab = Scenes.AdjustPrefab.GetComponent<Adjust>();
			// Changed on the prefab before entering the lobby, so Adjust starts with these values.
			prefab.environment = AdjustEnvironment.Production;
			prefab.logLevel = AdjustLogLevel.Warn;
			ToLobby();
			var c = Adjust.StartedConfig;
			Assert.Equal("googleplay-app-token Production Warn", c.AppToken + " " + c.Environment + " " + c.LogLevel);
			Host.Pause(true);
			Host.Pause(false);
			Host.Pause(false);
			// One activation at start and one for each Pause(false), including the repeated one.
			Assert.Equal(3, Output.Split('\n').Count(l => l.StartsWith("[Facebook] ActivateApp")));
		}
	}

	// A server of its own: the Facebook user's cloud save starts empty.
	public class CloudConflictTests : ServiceTestBase
	{
		public CloudConflictTests(GameServerFixture server) : base(server) { }

		[Fact]
		public void AWriteWithAStaleTokenMergesTheCloudSaveWhereItIsAheadAndWritesAgain()
		{
			Config(FacebookOn);
			Start();
			Click(Header + "FacebookButton");
			Restart();
			Assert.True(Host.RunUntil(() => Cloud().WriteToken != "", 10));
			var p = Player.Instance;
			p.Progression.Vip.TotalProgressPoints = 60;
			Host.Wait(.3f);

			// Another device saves: experience ahead of this one's, VIP behind it.
			SetUserDataRequest.Result other = null;
			// Written with the current token, so this write succeeds and the local game's token
			// goes stale.
			API.SetUserData(x => other = x, Me, Cloud().WriteToken, MiniJSON.Json.Deserialize("{\"progression\":{\"experience\":{\"level\":3,\"progress\":0.5},"
				+ "\"vip\":{\"level\":0,\"progress\":0.9}},\"jackpot-schedule\":{\"scheduled-appts\":[],\"jackpot-counts\":{\"2\":1}}}"));
			Assert.True(Host.RunUntil(() => other != null, 10) && other.Success);
			// This change leads to a write with the stale token, which merges the cloud save
			// before writing again.
			p.Progression.Experience.TotalProgressPoints = 150;
			Assert.True(Host.RunUntil(() => p.Progression.Experience.Level == 3, 10), Output);
			// After the merge, experience takes the cloud's level 3 and 1100 points, VIP keeps the
			// local level 1 and 60 points, and the cloud's redeemed jackpot at level 2 is taken.
			Assert.Equal(new[] { 3, 1100, 1, 60 }, Levels(p));
			Assert.Equal(-1, p.JackpotSchedule.GetJackpotsRemaining(2));
			Assert.True(Host.RunUntil(() => Cloud().WriteToken != other.WriteToken, 10));
			Assert.Equal(new object[] { 3L, 1L }, new[] { At(Cloud().Data, "progression", "experience", "level"), At(Cloud().Data, "progression", "vip", "level") });
		}
	}
}
