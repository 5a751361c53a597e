/*
 * Tests the slot-machine game end to end, then the Machine rules on their own. The scene tests
 * edit the game server's config file and call Start. They drive the UI with Click and read it back
 * through Texts(), whose lines have the form "path: text", while Host.RunUntil runs frames until a
 * condition holds. Open subscribes to the controller's Spun event, so every finished spin lands in
 * _results, which Spin waits on. The last tests build small Machines in code with Set and
 * NewMachine and check Spin, ForcedWinSpin, IsExcitingSpin and OverrideValues directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using ZenteNix.Neon;

namespace ZenteNix.Tests
{
	public class MachineTests : GameTests
	{
		/// <summary>
		/// M is the layer path of the Cherries machine scene.
		/// </summary>
		const string Layer = "Canvas/Scenes/SceneLayer/", Lobby = Layer + "Lobby/Machines/", Header = Layer + "Header/Header/", M = Layer + "Cherries/";
		/// <summary>
		/// Prefix of every entry line in the out-of-coins dialog.
		/// </summary>
		const string Dialogs = "Canvas/Scenes/DialogsLayer/", Entry = Dialogs + "OutOfCoinsDialog(Clone)/Entries/Entry(Clone): ";
		/// <summary>
		/// Filled by the Spun handler that Open attaches. Results from every machine opened in a
		/// test pile up here.
		/// </summary>
		readonly List<SpinResult> _results = new List<SpinResult>();

		public MachineTests(GameServerFixture server) : base(server) { }

		static MachineDisplay Display => UnityEngine.Object.FindObjectOfType<MachineDisplay>();
		static MachineController Controller => UnityEngine.Object.FindObjectOfType<MachineController>();
		/// <summary>
		/// Takes the first line that starts with path followed by ": " and returns the rest.
		/// "…/Bet/Text: BET 10" gives "BET 10". First throws when no such line exists.
		/// </summary>
		string Text(string path) => Texts().First(t => t.StartsWith(path + ": ")).Substring(path.Length + 2);
		/// <summary>
		/// Parses the last word and allows thousands separators, so "BET 10" gives 10 and "15,000"
		/// gives 15000.
		/// </summary>
		int Number(string path) => int.Parse(Text(path).Split(' ').Last(), NumberStyles.AllowThousands);
		/// <summary>
		/// Keeps the first path segment after Lobby, splitting on both '/' and ':', so the entries
		/// come back in the order they appear. "Sevens(Clone)/Level: LEVEL 2" yields
		/// "Sevens(Clone)" and "ComingSoon: …" yields "ComingSoon".
		/// </summary>
		IEnumerable<string> Order() => Texts().Where(t => t.StartsWith(Lobby)).Select(t => t.Substring(Lobby.Length).Split('/', ':')[0]).Distinct();
		string[] Windows() => Enumerable.Range(1, 3).Select(i => Text(M + "Display/Reels/Reel" + i + "/Window")).ToArray();
		/// <summary>
		/// A null symbol becomes "-", the same mark NewMachine uses for a blank slot.
		/// </summary>
		static string[] Keys(SpinResult r) => r.Symbols.Select(s => s == null ? "-" : s.Key).ToArray();

		// The shipped config with these keys added.
		void Config(params string[] pairs)
		{
			// Overwrites each given key with the given text, keeps the rest of the shipped config,
			// and writes the file back. It must run before Start for the game to load the change.
			var config = (Dictionary<string, object>)MiniJSON.Json.Deserialize(File.ReadAllText(Server.ConfigFile));
			for (int i = 0; i < pairs.Length; i += 2) config[pairs[i]] = pairs[i + 1];
			File.WriteAllText(Server.ConfigFile, MiniJSON.Json.Serialize(config));
		}

		void Open(string id = "Cherries")
		{
			// Waits until the machine's bet text is on screen. Only then does the Controller
			// exist, so the Spun handler is attached after the wait.
			Click(Lobby + id + "(Clone)");
			Assert.True(Host.RunUntil(() => Texts().Any(t => t.StartsWith(Layer + id + "/Bet/Text: ")), 5), Output);
			Controller.Spun += (s, e) => _results.Add(e.SpinResult);
		}

		void BackToLobby()
		{
			Click(Header + "LobbyButton");
			// The lobby has returned once it lists any entry.
			Assert.True(Host.RunUntil(() => Order().Any(), 5));
		}

		// Clicks spin (again at once when fast: a tap during the spin) and runs until the spin is over.
		SpinResult Spin(bool fast = true, Action eachFrame = null)
		{
			// The count is taken before the click, so the wait ends only on a new result, and only
			// once the display lets the player spin again.
			int count = _results.Count;
			Click(M + "Display/Spin");
			if (fast) Click(M + "Display/Spin");
			Assert.True(Host.RunUntil(() => { eachFrame?.Invoke(); return _results.Count > count && Host.GetField<bool>(Display, "_spinAvailable"); }, 10), Output);
			Host.Frame();
			return _results.Last();
		}

		[Fact]
		public void LobbyListsMachinesInConfigOrderExpandsALockedOneAndLaunchesAnOpenOneWithTheHeaderLeadingBack()
		{
			// Sevens is locked at level 5, Nope is an id with no machine, and Cherries is open.
			Config("Lobby.MachineOrder", "[{\"machine-id\":\"Sevens\",\"required-level\":5},{\"machine-id\":\"Nope\",\"required-level\":0},{\"machine-id\":\"Cherries\",\"required-level\":0}]");
			Start();
			// The first lobby is built while the startup loads, before the config arrives.
			Assert.Equal(new[] { "Cherries(Clone)", "Sevens(Clone)", "ComingSoon" }, Order());
			Assert.Contains(Lobby + "Sevens(Clone)/Level: LEVEL 2", Texts());
			Open();
			Assert.Contains("[Event] MachineStart {\"Location\":\"Lobby\",\"MachineName\":\"Cherries\"}", Output);

			BackToLobby();
			// On the return, the configured order applies. Nope is dropped with a logged
			// ArgumentException instead of breaking the lobby.
			Assert.Equal(new[] { "Sevens(Clone)", "Cherries(Clone)", "ComingSoon" }, Order());
			Assert.Contains("ArgumentException: No matching machine with id Nope", Output);
			Assert.DoesNotContain("[button] " + Header + "LobbyButton", Texts());
			Assert.Contains(Lobby + "Sevens(Clone)/Art/SevensArt(Clone)/Padlock: LOCKED", Texts());
			Assert.Contains(Lobby + "Cherries(Clone)/Art/CherriesArt(Clone)/Play: TAP TO PLAY", Texts());

			// Clicking a locked machine swaps its level line for the unlock hint for a while, then
			// swaps it back, and it never starts the machine.
			Click(Lobby + "Sevens(Clone)");
			Assert.Contains(Lobby + "Sevens(Clone)/Info: REACH LEVEL 5 TO UNLOCK", Texts());
			Assert.DoesNotContain(Lobby + "Sevens(Clone)/Level: LEVEL 5", Texts());
			Assert.True(Host.RunUntil(() => Texts().Contains(Lobby + "Sevens(Clone)/Level: LEVEL 5"), 5));
			Assert.DoesNotContain(Lobby + "Sevens(Clone)/Info: REACH LEVEL 5 TO UNLOCK", Texts());
			Assert.DoesNotContain("\"MachineName\":\"Sevens\"", Output);

			Open();
			Assert.Contains("[button] " + Header + "LobbyButton", Texts());

			// An order with a bad entry keeps the default one.
			RuntimeConfiguration.Instance.AllValues["Lobby.MachineOrder"] = "[{\"machine-id\":\"Sevens\",\"required-level\":5},{\"machine-id\":\"Cherries\"}]";
			BackToLobby();
			Assert.Equal(new[] { "Cherries(Clone)", "Sevens(Clone)", "ComingSoon" }, Order());
		}

		[Fact]
		public void SpinTakesTheBetStopsOnTheResultCountsUpTheWinAndALevelUpRewardsAndUnlocks()
		{
			// The first level-up comes at 20 points, so this single spin levels up.
			Config("Progression.Experience.LevelRequirements", "[20, 1000]");
			Start(dev: true);
			Open();
			Click(M + "Machine/DevelopmentBuildOnly/ForceWin");
			// Caps the forced win at 20 bets, which the InRange check below relies on.
			Host.SetField(Controller, "_forcedWinMaxWin", 20);
			var coins = new HashSet<int>();
			var wins = new HashSet<int>();
			// Records every coin and win value shown during the spin, to prove both count up
			// through values in between.
			var r = Spin(false, () => { coins.Add(Number(Header + "Coins")); wins.Add(Number(M + "Display/Win")); });

			Assert.Equal(Keys(r), Windows());
			Assert.InRange(r.NormalizedWinnings, 1, 20);
			// 4990 is the starting 5,000 coins less the bet of 10, seen right after the bet is
			// taken.
			Assert.Contains(4990, coins);
			Assert.Contains(coins, c => c > 4990 && c < 4990 + r.Winnings);
			Assert.Contains(wins, w => w > 0 && w < r.Winnings);
			// The extra 1,000 above 4990 arrives with the level-up, and then the counted win is
			// added.
			Assert.True(Host.RunUntil(() => Number(Header + "Coins") == 5990 + r.Winnings, 5), Output);
			Assert.Equal(r.Winnings, Number(M + "Display/Win"));
			Assert.Equal(5990 + r.Winnings, Player.Instance.Wallet.Coins);
			var xp = Player.Instance.Progression.Experience;
			Assert.Equal(new[] { 20, 1 }, new[] { xp.TotalProgressPoints, xp.Level });
			var stats = Player.Instance.Statistics;
			Assert.Equal(new long[] { 1, 1, 10, r.Winnings }, new long[] { stats.Spins, stats.Streak, stats.TotalBets, stats.TotalWinnings });
			// RawNetWin is the win less the bet of 10.
			Assert.Contains("[Event] Spin {\"Location\":\"Cherries\",\"Bet\":10,\"RawNetWin\":" + (r.Winnings - 10) + ",", Output);

			BackToLobby();
			// The level-up has unlocked Sevens, which must now open.
			Assert.Contains(Lobby + "Sevens(Clone)/Art/SevensArt(Clone)/Play: TAP TO PLAY", Texts());
			Open("Sevens");
		}

		[Fact]
		public void FirstBetFollowsLevelOrWalletShareAndTheButtonsStayWithinTheValidBets()
		{
			Start();
			Open();
			Assert.Equal("BET 10", Text(M + "Bet/Text"));
			// Traced: Minus at the smallest bet stays at 10, each Plus steps to the next valid
			// bet, Max jumps to 1,000, and Plus then climbs to 25,000 and stays there.
			var steps = new[] { "Minus", "Plus", "Plus", "Max", "Plus", "Plus", "Plus" }.Select(b => { Click(M + "Bet/" + b); return Number(M + "Bet/Text"); }).ToArray();
			Assert.Equal(new[] { 10, 50, 100, 1000, 10000, 25000, 25000 }, steps);

			// Above the level limit: the largest bet within 5% of the wallet, else the smallest.
			RuntimeConfiguration.Instance.AllValues["InitialBet.MinBetMaxLevel"] = "-1";
			BackToLobby();
			Open();
			Assert.Equal("BET 100", Text(M + "Bet/Text"));
			Player.Instance.Wallet.ModifyCoins(100, "Test");
			BackToLobby();
			Open();
			Assert.Equal("BET 10", Text(M + "Bet/Text"));
			Click(M + "Bet/Max");
			Assert.Equal("BET 100", Text(M + "Bet/Text"));
		}

		[Fact]
		public void HoldingSpinAutoSpinsUntilATapAndATapDuringASpinFastFinishesIt()
		{
			Start();
			Open();
			// Holding the spin button starts automatic spins. Two results show that it repeats,
			// and the tap ends it.
			Host.Hold(Host.Find(M + "Display/Spin"), 1);
			Assert.True(Host.RunUntil(() => _results.Count >= 2, 10));
			Click(M + "Display/Spin");
			Assert.True(Host.RunUntil(() => Host.GetField<bool>(Display, "_spinAvailable"), 10));
			int count = _results.Count;
			// Waiting half a unit without a new result shows the automatic spins have stopped.
			Host.Wait(.5f);
			Assert.Equal(count, _results.Count);
			Assert.Equal(new[] { "SetBool(AutoSpin, true)", "SetBool(AutoSpin, false)" }, Host.Find(M + "Display/Spin").GetComponent<Animator>().Calls);

			// The first click starts a spin, which makes every reel offer a fast finish. The
			// second click uses it.
			Click(M + "Display/Spin");
			Assert.True(Display.GetComponentsInChildren<ReelDisplay>().All(x => x.FastFinishAvailable));
			Click(M + "Display/Spin");
			// A whole spin takes 1.8 s or more.
			Assert.True(Host.RunUntil(() => Windows().SequenceEqual(Keys(_results.Last())) && !Display.GetComponentsInChildren<ReelDisplay>().Any(x => x.FastFinishAvailable), 1));
		}

		[Fact]
		public void ABetAboveTheWalletOffersTheCoinPackagesCoveringTheDeficitOrTheLargest()
		{
			Start(toLobby: false);
			// The coin packages are added to the Google catalogue before the lobby loads, so the
			// store can list them.
			foreach (var sku in new[] { "coins_small", "coins_large" }) Prime31.GoogleIAB.Catalogue.Add(new Prime31.GoogleSkuInfo { productId = sku, price = "$1" });
			ToLobby();
			Open();
			// Six Plus clicks from 10 reach 25,000, a deficit of 20,000 that no package covers, so
			// only the largest (15,000) is offered. One Minus then gives 10,000, a deficit of
			// 5,000, which both packages cover.
			foreach (var clicks in new[] { 6, 1 })
			{
				for (int i = 0; i < clicks; i++) Click(M + "Bet/" + (clicks > 1 ? "Plus" : "Minus"));
				Click(M + "Display/Spin");
				Assert.Equal(clicks > 1 ? new[] { "15,000 COINS" } : new[] { "5,000 COINS", "15,000 COINS" },
					Texts().Where(t => t.StartsWith(Entry)).Select(t => t.Substring(Entry.Length).Split(new[] { "  " }, StringSplitOptions.None)[0]));
				Click(Dialogs + "OutOfCoinsDialog(Clone)/CloseButton");
			}
			Assert.Contains("[Event] NotEnoughCoins {\"Location\":\"Cherries\",\"Bet\":25000}", Output);
			Assert.Contains("[Event] NotEnoughCoins {\"Location\":\"Cherries\",\"Bet\":10000}", Output);
			// The dialog neither takes coins nor spins.
			Assert.Equal(5000, Player.Instance.Wallet.Coins);
			Assert.Empty(_results);
		}

		[Fact]
		public void AScheduledJackpotAndTheRatingRewardWinLandInTheirRangesThenThePromptFollows()
		{
			// Levels need 10 points and then 100000. One jackpot is due at level 0 paying 5 to 10
			// bets. The rating flow may prompt from the first spin with no days between prompts.
			Config("Progression.Experience.LevelRequirements", "[10, 100000]", "Jackpots.FixedAppointments", "[{\"level\":0,\"min-win\":5,\"max-win\":10}]",
				"RatingFlow.MinSpins", "0", "RatingFlow.DaysBetweenPrompts", "0");
			Start();
			Open();
			// Without dev: true, the ForceWin button is absent.
			Assert.DoesNotContain(Texts(), t => t.Contains("ForceWin"));
			// The points left to the level up (10) over the jackpots left (1) make a bet of 10 sure to win it.
			Assert.InRange(Spin().NormalizedWinnings, 5, 10);
			Assert.Contains("[Event] Jackpot {\"Location\":\"Cherries\",\"MinWin\":5,\"MaxWin\":10}", Output);
			Assert.Equal(0, Player.Instance.JackpotSchedule.GetJackpotsRemaining(0));

			// Spins at most three more times until the rating reward has been paid. The win that
			// used it must be 10 to 20 bets.
			for (int i = 0; i < 3 && RatingFlow.Instance.RewardAvailable; i++) Spin();
			Assert.False(RatingFlow.Instance.RewardAvailable);
			Assert.InRange(_results.Last().NormalizedWinnings, 10, 20);
			// Each win of 10 to 20 bets prompts once its count-up ends.
			int prompts = _results.Count(x => x.NormalizedWinnings >= 10 && x.NormalizedWinnings <= 20);
			Assert.True(Host.RunUntil(() => Output.Split('\n').Count(l => l.Contains("[Event] RatingFlowShown")) == prompts, 5), Output);
			Assert.Contains(Dialogs + "RatingDialog(Clone)/Message: Enjoying Neon? Please rate us!", Texts());
			// Once the count-up ends, the header shows exactly the wallet.
			Assert.Equal(Player.Instance.Wallet.Coins, Number(Header + "Coins"));
			// A jackpot that no win fits stays for a later spin.
			var xp = Player.Instance.Progression.Experience;
			// Puts the player 10 points short of level 2 and schedules one more jackpot. After the
			// spin it must still be pending, and the log must still hold only the first jackpot
			// event.
			xp.TotalProgressPoints = xp.GetTotalPointsForLevel(2) - 10;
			Player.Instance.JackpotSchedule.ScheduleJackpot(1, 100000, -1);
			Spin();
			Assert.Equal(1, Player.Instance.JackpotSchedule.GetJackpotsRemaining(1));
			Assert.Single(Output.Split('\n'), l => l.Contains("[Event] Jackpot"));
		}

		[Fact]
		public void AWinPlaysItsPrizeAnimationOnItsReelsAndPayoutTextsShowThePrizes()
		{
			Start(dev: true);
			Open();
			// The payout list is read from the controller's private field, so every payout text
			// can be checked against its name and prize.
			var machine = Host.GetField<Machine>(Controller, "_machineSpec");
			Assert.All(machine.Payouts, p => Assert.Contains(M + "Payouts/" + p.FriendlyName + ": Bet x" + p.Prize, Texts()));
			Click(M + "Machine/DevelopmentBuildOnly/ForceWin");
			var shown = new List<string>();
			// Effects and the disabled spin button show only during the spin, so texts are
			// collected every frame.
			var r = Spin(true, () => shown.AddRange(Texts().Where(t => t.Contains("WinEffect(Clone)/Text") || t.EndsWith("Spin (disabled)"))));

			// The effect object is named after the payout's win animation, and its text is "BIG
			// WIN" only for BigWin.
			var effect = r.Payout.WinAnimation.name + "Effect(Clone)/Text: " + (r.Payout.WinAnimation.name == "BigWin" ? "BIG WIN" : "WIN");
			Assert.All(new[] { 1, 2, 3 }, i => Assert.Contains(M + "Display/Reels/Reel" + i + "/" + effect, shown));
			Assert.Contains("[button] " + M + "Display/Spin (disabled)", shown);
			var reels = Display.GetComponentsInChildren<ReelDisplay>();
			for (int i = 0; i < 3; i++)
			{
				// Blank slots may have no object and are skipped. A slot gets the Win trigger
				// exactly when its reel is highlighted or it shows a joker.
				var slot = reels[i].Slots[r.StopIndices[i]];
				if (slot != null)
					Assert.Equal(r.Payout.SlotHighlights[i] || r.Symbols[i].Joker, slot.GetComponent<Animator>().Calls.Contains("SetTrigger(Win)"));
			}
			Assert.True(Host.RunUntil(() => !Texts().Any(t => t.Contains("WinEffect")), 3));
		}

		[Fact]
		public void MachineSpecConfigChangesTheMachineBeforeItStartsAndAMetAdPlacementShowsBeforeTheSpin()
		{
			// The override limits bets to 5 and 25, gives 3 points per bet coin, and sets the
			// Cherry prize to 7. In-game ads may show from the first spin.
			Config("MachineSpec.Cherries", "{\"valid-bets\":[5,25],\"xp-per-bet-coin\":3,\"prizes\":{\"Cherry\":7}}",
				"Ads.InGame.Enabled", "true", "Ads.InGame.MinSpins", "1");
			Start();
			Open();
			Assert.Equal("BET 5", Text(M + "Bet/Text"));
			Assert.Equal("Bet x7", Text(M + "Payouts/Cherry"));
			Click(M + "Bet/Max");
			Spin();
			Assert.DoesNotContain("[Ad] shown", Output);
			// Max picks 25, and one spin of 25 at 3 points per coin gives 75 points.
			Assert.Equal(75, Player.Instance.Progression.Experience.TotalProgressPoints);
			Spin();
			// No ad shows before the first spin; one shows between the first and the last spin
			// event.
			Assert.InRange(Output.IndexOf("[Ad] shown InGame"), Output.IndexOf("[Event] Spin {"), Output.LastIndexOf("[Event] Spin {"));
		}

		// A machine of symbols A, B and the joker J: reels as strips ("-" a blank) split by ',',
		// payouts "name;prize;match[;near miss]".
		static Machine NewMachine(string reels, params string[] payouts)
		{
			var m = ScriptableObject.CreateInstance<Machine>();
			Host.SetField(m, "_symbols", "A B J".Split(' ').Select(k => Set(new Symbol(), "_key", k, "_joker", k == "J")).ToArray());
			Host.SetField(m, "_reels", reels.Split(',').Select(r => Set(new Reel(), "_slots", r.Split(' ').Select(k => Set(new Reel.Slot(), "_keyReference", k == "-" ? "" : k)).ToArray())).ToArray());
			Host.SetField(m, "_payouts", payouts.Select(p => p.Split(';')).Select(p => Set(new Payout(), "_friendlyName", p[0], "_prize", int.Parse(p[1]), "_match", p[2], "_triggersNearMiss", p.Length > 3)).ToArray());
			Host.SetField(m, "_validBets", new List<int> { 1, 2 });
			return m;
		}

		/// <summary>
		/// Sets name and value pairs through Host.SetField and returns the target, so it can be
		/// used inside an expression.
		/// </summary>
		static T Set<T>(T target, params object[] fields)
		{
			for (int i = 0; i < fields.Length; i += 2) Host.SetField(target, (string)fields[i], fields[i + 1]);
			return target;
		}

		/// <summary>
		/// Three reels of six slots each. Only the first payout, AAA, triggers a near miss.
		/// </summary>
		const string Strips = "A B - J A B,B - A J A -,A A B - B J";
		static readonly string[] Payouts = { "AAA;5;A,A,A;near", "BBB;8;B,B,B", "Any;1;*,*,*" };

		static void AssertAgrees(Machine m, SpinResult r)
		{
			// The symbols must be the slots at the stop indices. Winnings are bet × prize ×
			// multiplier, or 0 without a payout. For example, bet 2, prize 5 and ×2 give 20,
			// normalized 10, net 9.
			for (int i = 0; i < 3; i++) Assert.Equal(m.Reels[i].Slots[r.StopIndices[i]].KeyReference, r.Symbols[i] == null ? "" : r.Symbols[i].Key);
			Assert.Equal(r.Payout == null ? 0 : r.Bet * r.Payout.Prize * r.Multiplier, r.Winnings);
			Assert.Equal(new[] { (float)r.Winnings / r.Bet, (float)(r.Winnings - r.Bet) / r.Bet }, new[] { r.NormalizedWinnings, r.NormalizedNetWinnings });
		}

		[Fact]
		public void SpinResultsAgreeWithTheirStopsAndPayThePayoutPayingMostWithJokers()
		{
			var m = NewMachine(Strips, Payouts);
			// A fixed seed makes the 500 spins the same on every run.
			var rng = new System.Random(3);
			for (int i = 0; i < 500; i++) AssertAgrees(m, m.Spin(2, 0, rng));

			// One slot a reel fixes the result.
			Func<string, SpinResult> fixedSpin = reels => NewMachine(reels, "AAA;5;A,A,A", "A first;1;A", "Blank;3;?,-", "B or A;2;B|A,B|A,B|A").Spin(2, 0, rng);
			var cases = new[] { "A,A,J", "J,A,J", "J,J,J", "B,-,B", "B,A,B", "B,B,-" }.Select(fixedSpin)
				.Select(r => r.Payout == null ? "none" : r.Payout.FriendlyName + " x" + r.Multiplier + " " + r.Winnings);
			// At bet 2: "A,A,J" is AAA ×2, so 2×5×2=20. "J,A,J" is ×4, so 40. "J,J,J" is A first
			// ×2, so 4. "B,-,B" is Blank 2×3=6. "B,A,B" is B or A 2×2=4. "B,B,-" pays nothing.
			Assert.Equal(new[] { "AAA x2 20", "AAA x4 40", "A first x2 4", "Blank x1 6", "B or A x1 4", "none" }, cases);
		}

		[Fact]
		public void ForcedWinLandsWithinItsRangeInBetsOrIsNull()
		{
			var m = NewMachine(Strips, Payouts);
			var rng = new System.Random(5);
			// Each range is min and max in bets, and a max of -1 means no upper bound, as the
			// InRange below maps it.
			foreach (var range in new[] { new[] { 1, -1 }, new[] { 5, 10 }, new[] { 16, 16 }, new[] { 30, -1 } })
				for (int i = 0; i < 20; i++)
				{
					var r = m.ForcedWinSpin(3, rng, range[0], range[1]);
					AssertAgrees(m, r);
					Assert.InRange(r.NormalizedWinnings, range[0], range[1] < 0 ? float.MaxValue : range[1]);
				}
			// Wins are 1, 5, 10, 20, 8, 16 or 32 bets.
			Assert.Null(m.ForcedWinSpin(3, rng, 3, 4));
			Assert.Null(m.ForcedWinSpin(3, rng, 33, -1));
		}

		[Fact]
		public void AssistGivesExtraDrawsKeepingTheBestAndIsExcitingSpinWatchesNearMissesBeforeTheLastReel()
		{
			var m = NewMachine(Strips, Payouts);
			// Every assist level reuses seed 9 for 3000 spins at bet 1, and the mean winnings must
			// rise strictly with assist.
			var means = new[] { 0f, .5f, 1f, 3f }.Select(a => { var rng = new System.Random(9); return Enumerable.Range(0, 3000).Average(i => m.Spin(1, a, rng).Winnings); }).ToArray();
			Assert.True(means[0] < means[1] && means[1] < means[2] && means[2] < means[3], string.Join(" ", means));

			Func<string, bool> exciting = reels => { var x = NewMachine(reels, Payouts); return x.IsExcitingSpin(x.Spin(1, 0, new System.Random())); };
			// After two reels, "A,A,-" and "A,J,B" could still make AAA, the near-miss payout, and
			// "A,A,A" did. "A,-,A" is already broken, and BBB has no near miss, so "B,B,-" is not
			// exciting.
			Assert.Equal(new[] { true, true, true, false, false }, new[] { "A,A,-", "A,J,B", "A,A,A", "A,-,A", "B,B,-" }.Select(exciting));
		}

		[Fact]
		public void OverrideValuesChangeOnlyTheGivenBetsXpAndPrizesByName()
		{
			var m = NewMachine("A", Payouts);
			// "Nope" names no payout and is ignored, AAA and Any keep their prizes, and
			// xp-per-bet-coin keeps its value of 1.
			m.OverrideValues(MiniJSON.Json.Deserialize("{\"valid-bets\":[5,25],\"prizes\":{\"BBB\":9,\"Nope\":1}}"));
			Assert.Equal(new[] { 5, 25 }, m.ValidBets);
			Assert.Equal(new[] { 5, 9, 1 }, m.Payouts.Select(p => p.Prize));
			Assert.Equal(1f, m.XpPerBetCoin);
			// A partial override changes only the key it gives, so the two valid bets stay.
			m.OverrideValues(MiniJSON.Json.Deserialize("{\"xp-per-bet-coin\":2.5}"));
			Assert.Equal(new object[] { 2.5f, 2 }, new object[] { m.XpPerBetCoin, m.ValidBets.Count });
		}
	}
}
