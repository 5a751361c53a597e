// The lobby and the slot machine scenes with their assets and prefabs, as the editor's files would
// hold them. Placeholder art: each reel's window names the symbol image in its middle.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ZenteNix.Neon;

public static partial class Scenes
{
	// A machine: its id (scene and asset name), the lobby's required level, valid bets, XP per bet
	// coin, symbols (the last one the joker), a reel strip ("-" a blank; reel n starts 4n slots on)
	// and payouts "name;prize in bets;match;prize animation[;near miss]".
	class Spec
	{
		/// <summary>
		/// Symbols and Strip are split on single spaces by MachineAsset, so names hold no spaces;
		/// Id also names the scene registered for the machine.
		/// </summary>
		public string Id, Symbols, Strip;
		public int Level;
		public int[] Bets;
		public float Xp;
		public string[] Payouts;
	}

	/// <summary>
	/// The order here is the lobby's default machine order and the order of its provider mappings.
	/// </summary>
	static readonly Spec[] Specs =
	{
		new Spec { Id = "Cherries", Level = 0, Bets = new[] { 10, 50, 100, 500, 1000, 10000, 25000 }, Xp = 2, Symbols = "Cherry Bell Bar Seven Wild",
			Strip = "Cherry - Bell - Bar - Seven - Cherry - Wild - Bell - Bar -",
			Payouts = new[] { "Three Wilds;100;Wild,Wild,Wild;Big", "Three Sevens;50;Seven,Seven,Seven;Big;near", "Three Bars;15;Bar,Bar,Bar;Small",
				"Three Bells;10;Bell,Bell,Bell;Small", "Three Cherries;5;Cherry,Cherry,Cherry;Small", "Any Three;1;*,*,*;Small", "Cherry;1;Cherry;Small" } },
		new Spec { Id = "Sevens", Level = 2, Bets = new[] { 50, 100, 500, 1000, 5000 }, Xp = 1, Symbols = "Seven Bar Diamond Star",
			Strip = "Seven - Bar - Diamond - Seven - Bar - Star - Diamond - Bar -",
			Payouts = new[] { "Three Stars;100;Star,Star,Star;Big", "Three Sevens;40;Seven,Seven,Seven;Big;near", "Three Diamonds;15;Diamond,Diamond,Diamond;Small",
				"Sevens And Bars;2;Seven|Bar,Seven|Bar,Seven|Bar;Small", "Two Sevens;1;Seven,Seven,?;Small" } },
	};

	// Made when the lobby or a machine is first built.
	static LobbyMachineProvider _lobbyMachines;
	static GameObject _slotPrefab;
	/// <summary>
	/// Shared by every payout of every machine; MachineAsset reads it, so MachineAssets must run
	/// before any machine asset is built.
	/// </summary>
	static PrizeAnimationMappings _prizeAnimations;

	/// <summary>
	/// Clearing _lobbyMachines makes the next lobby or machine scene rebuild the shared assets.
	/// Each registered lambda captures its own spec, since a foreach variable is fresh on each
	/// iteration.
	/// </summary>
	static void RegisterMachines()
	{
		_lobbyMachines = null;
		Host.RegisterScene("Lobby", Lobby);
		foreach (var spec in Specs) Host.RegisterScene(spec.Id, () => MachineScene(spec));
	}

	/// <summary>
	/// Builds the shared assets once. Only _lobbyMachines is checked, as all three fields are set
	/// together here.
	/// </summary>
	static void MachineAssets()
	{
		if (_lobbyMachines != null) return;
		_lobbyMachines = Set(ScriptableObject.CreateInstance<LobbyMachineProvider>(), "_mappings", Specs.Select(s => LobbyMachine(s.Id)).ToArray());

		_slotPrefab = Host.Prefab("Slot");
		_slotPrefab.AddComponent<RectTransform>();
		_slotPrefab.AddComponent<Animator>();
		// The slot has two image children, main then blur. ReelWindow compares the first two
		// images under a slot and takes the first when their alpha is equal.
		Add<SlotDisplay>(_slotPrefab, "_image", Obj("Image", _slotPrefab).AddComponent<Image>(), "_blurImage", Obj("Blur", _slotPrefab).AddComponent<Image>());
		// Small and Big are the names that payouts give as their animation in the fourth payout
		// field.
		_prizeAnimations = Set(ScriptableObject.CreateInstance<PrizeAnimationMappings>(), "_mappings",
			new[] { PrizeAnimation("Small", "WIN", .1f), PrizeAnimation("Big", "BIG WIN", .3f) });
	}

	// A lobby entry prefab (a button that taps through its locked state) and its art.
	static LobbyMachineProvider.Mapping LobbyMachine(string id)
	{
		// Each machine gets two prefabs: its art, named by the id plus Art, and its lobby entry,
		// named by the id.
		var art = Host.Prefab(id + "Art");
		Label("Name", art, id.ToUpper());
		Add<LobbyMachineArt>(art, "_unlockedObjects", new[] { Label("Play", art, "TAP TO PLAY") }, "_lockedObjects", new[] { Label("Padlock", art, "LOCKED") });
		var entry = Host.Prefab(id);
		var level = Label("Level", entry, "");
		var info = Label("Info", entry, "");
		// The level label is the passive state and the info label the expanded one; both get a
		// format whose {0} slot takes a level.
		var locked = Add<LobbyMachineLockedState>(entry, "_levelTexts", new[] { LevelText(level, "LEVEL {0}"), LevelText(info, "REACH LEVEL {0} TO UNLOCK") },
			"_passiveState", level, "_expandedState", info, "_expandRevertDelay", 3f);
		// The launched event starts with no listeners.
		var controller = Add<LobbyMachineController>(entry, "_artContainer", Obj("Art", entry), "_lockedState", locked, "_launched", new UnityEvent());
		// The listener is named by a string, so Interact must stay a method on
		// LobbyMachineController.
		entry.AddComponent<Button>().onClick.AddPersistentListener(controller, "Interact");
		return Set(new LobbyMachineProvider.Mapping(), "_id", id, "_controllerPrefab", controller, "_art", art);
	}

	static LobbyMachineLockedState.TextElement LevelText(Text text, string format)
	{
		return Set(new LobbyMachineLockedState.TextElement(), "_text", text, "_format", format);
	}

	/// <summary>
	/// The sound name Win must match a clip registered with the AudioManager in Startup. The effect
	/// prefab removes itself one second after it starts.
	/// </summary>
	static PrizeAnimationMappings.Mapping PrizeAnimation(string name, string text, float separationDelay)
	{
		var effect = Host.Prefab(name + "WinEffect");
		Label("Text", effect, text);
		Add<SelfDestruct>(effect, "_onStart", true, "_delay", 1f);
		var animation = Host.Prefab(name + "Win");
		Add<BasicPrizeAnimationController>(animation, "_separationDelay", separationDelay, "_reelEffect", effect, "_soundEffect", "Win", "_blockingDurationSeconds", .5f);
		return Set(new PrizeAnimationMappings.Mapping(), "_name", name, "_prizeAnimation", animation);
	}

	static void Lobby()
	{
		// Runs first because _lobbyMachines is handed to the controller below and is null until
		// then.
		MachineAssets();
		Label("Title", null, "LOBBY");
		var controller = Obj("Controller", null);
		var machines = Obj("Machines", null);
		Label("ComingSoon", machines, "MORE MACHINES SOON");
		// MachineProperties is non-public, so its entries are made by reflection. CreateInstance
		// with true allows a non-public constructor. A renamed type would leave entryType null and
		// make that call throw.
		var entryType = typeof(LobbyController).GetNestedType("MachineProperties", BindingFlags.NonPublic);
		Add<LobbyController>(controller, "_sceneChanger", controller.AddComponent<SceneChanger>(), "_machinesContainer", machines,
			"_defaultMachineOrder", Specs.Select(s => Set(Activator.CreateInstance(entryType, true), "_machineId", s.Id, "_requiredLevel", s.Level)).ToArray(),
			"_machineOrderConfigKey", "Lobby.MachineOrder", "_machineProvider", _lobbyMachines);
	}

	/// <summary>
	/// Builds a new Machine asset on every call, so each load of a machine scene gets its own.
	/// </summary>
	static Machine MachineAsset(Spec s)
	{
		var machine = ScriptableObject.CreateInstance<Machine>();
		machine.name = s.Id;
		// The last symbol becomes the joker: Wild for Cherries and Star for Sevens. Each symbol's
		// sprites are named by its key and by its key plus Blur.
		var keys = s.Symbols.Split(' ');
		// Reel r starts 4r entries into the strip and wraps round. Cherries' strip splits into 16
		// entries, so reel 1 starts at its fifth, Bar, and reel 2 at its ninth, the second Cherry.
		// A - entry becomes an empty key reference.
		var strip = s.Strip.Split(' ');
		// Payout fields are split on semicolons, and the prize must parse as an int. Highlights
		// hold one flag per reel, true where the match has an entry that isn't ?. So Seven,Seven,?
		// gives true, true, false, and the single-entry Cherry gives true, false, false. Any fifth
		// field, such as near, turns the near miss on.
		return Set(machine, "_validBets", s.Bets, "_xpPerBetCoin", s.Xp,
			"_symbols", keys.Select(k => Set(new Symbol(), "_key", k, "_joker", k == keys.Last(), "_mainImage", Sprite.Create(k), "_blurImage", Sprite.Create(k + "Blur"))).ToArray(),
			"_reels", Enumerable.Range(0, 3).Select(r => Set(new Reel(), "_slots", strip.Skip(4 * r).Concat(strip.Take(4 * r))
				.Select(k => Set(new Reel.Slot(), "_keyReference", k == "-" ? "" : k)).ToArray())).ToArray(),
			"_payouts", s.Payouts.Select(p => p.Split(';')).Select(p => Set(new Payout(), "_friendlyName", p[0], "_prize", int.Parse(p[1]), "_match", p[2],
				"_slotHighlights", Enumerable.Range(0, 3).Select(i => i < p[2].Split(',').Length && p[2].Split(',')[i] != "?").ToArray(),
				"_triggersNearMiss", p.Length > 4, "_prizeAnimations", _prizeAnimations, "_winAnimationName", p[3])).ToArray());
	}

	static void MachineScene(Spec s)
	{
		MachineAssets();
		// Comes after MachineAssets, since MachineAsset reads _prizeAnimations.
		var machine = MachineAsset(s);
		// First, so the spec's overrides are in before the payout texts read it.
		var root = Obj("Machine", null);
		Label("Title", root, s.Id.ToUpper());

		var display = Obj("Display", null);
		var reelsAnimator = Obj("Reels", display).AddComponent<Animator>();
		// Three reels, named Reel1 to Reel3, sit under the animated Reels object. Their ideal spin
		// times are 0.8, 1.1 and 1.4 seconds.
		var reels = Enumerable.Range(1, 3).Select(i => Reel(reelsAnimator.gameObject, "Reel" + i, .5f + .3f * i)).ToArray();
		var spin = Button("Spin", display, "SPIN");
		spin.gameObject.AddComponent<Animator>();
		// OutOfCoinsDialog is set by MakePrefabs while the Startup scene is built, so it is null
		// if a machine scene is built before Startup.
		var machineDisplay = Add<MachineDisplay>(display, "_logDebug", true, "_reels", reels, "_winText", Label("Win", display, ""), "_winTextFormat", "WIN {0:N0}",
			"_spinButton", spin, "_outOfCoinsDialog", OutOfCoinsDialog, "_reelsAnimator", reelsAnimator, "_adDisplay", root.AddComponent<AdDisplayPoint>(),
			"_coinCountUpMultiplier", 10f);
		spin.onClick.AddPersistentListener(machineDisplay, "Spin");
		// A tap calls Spin; holding the button for 0.8 seconds raises held, which calls HoldSpin.
		var held = new UnityEvent();
		held.AddPersistentListener(machineDisplay, "HoldSpin");
		Add<ButtonHoldListener>(spin.gameObject, "_seconds", .8f, "_held", held);

		var betObject = Obj("Bet", null);
		// The bet label uses {0:N0}, so a bet of 25000 shows with group separators, as BET 25,000
		// in an English culture.
		var bet = Add<BetController>(betObject, "_text", Label("Text", betObject, ""), "_format", "BET {0:N0}");
		Button("Minus", betObject, "-").onClick.AddPersistentListener(bet, "DecrementBet");
		Button("Plus", betObject, "+").onClick.AddPersistentListener(bet, "IncrementBet");
		Button("Max", betObject, "MAX BET").onClick.AddPersistentListener(bet, "MaximizeBet");

		var controller = Add<MachineController>(root, "_machineSpec", machine, "_machineDisplay", machineDisplay, "_betController", bet);
		var dev = Obj("DevelopmentBuildOnly", root);
		dev.AddComponent<DevelopmentBuildOnly>();
		var forceWin = Button("ForceWin", dev, "FORCE WIN: OFF");
		// Wire puts the toggle on the button's own object; its label is the Text child that Button
		// made.
		Wire<ForceWinToggle>(forceWin, "Toggle", "_machine", controller, "_text", forceWin.GetComponentInChildren<Text>());

		var payouts = Obj("Payouts", null);
		// Makes one empty label per parsed payout, named by the payout's friendly name, which is
		// also the name handed to its PayoutText.
		foreach (var payout in machine.Payouts)
		{
			var text = Label(payout.FriendlyName, payouts, "");
			Add<PayoutText>(text.gameObject, "_machine", machine, "_payoutName", payout.FriendlyName, "_texts", new[] { text });
		}
	}

	static ReelDisplay Reel(GameObject parent, string name, float idealSpinTime)
	{
		var reel = Obj(name, parent);
		var slots = Obj("Slots", reel).AddComponent<RectTransform>();
		// Both the window and the reel are told three visible slots; ReelWindow divides the slots'
		// height by this number.
		Add<ReelWindow>(Label("Window", reel, "").gameObject, "_slots", slots, "_numVisibleSlots", 3f);
		// The three sound names must match clips registered with the AudioManager in Startup.
		return Add<ReelDisplay>(reel, "_numVisibleSlots", 3f, "_slotsPerSecond", 24f, "_idealSpinTime", idealSpinTime, "_maxEdgeAngle", 30f, "_minEdgeScale", .8f,
			"_windup", new AnimationCurve(new Keyframe(0, 0), new Keyframe(.2f, -.3f)), "_winddown", new AnimationCurve(new Keyframe(0, .3f), new Keyframe(.2f, 0)),
			"_slotPrefab", _slotPrefab, "_slotsParent", slots, "_windupSfxName", "Windup", "_spinSfxName", "Spin", "_winddownSfxName", "Winddown", "_minSpinPasses", 1);
	}
}

// Placeholder art for a reel: names the symbol image nearest the middle of the window (its blur
// image while blurred), "-" when a blank is there.
public class ReelWindow : MonoBehaviour
{
	/// <summary>
	/// Parent of the slot instances; iterating a Transform visits its children.
	/// </summary>
	[SerializeField] private RectTransform _slots;
	[SerializeField] private float _numVisibleSlots;

	void Update()
	{
		// Takes the slot whose first image is enabled and whose y offset is nearest zero, the
		// window's middle.
		var slot = _slots.Cast<RectTransform>().Where(x => x.GetComponentInChildren<Image>().enabled).OrderBy(x => Mathf.Abs(x.anchoredPosition.y)).FirstOrDefault();
		// A slot counts only within a quarter of a slot's height. With a 300-unit rect and 3
		// visible slots that limit is 25, so a slot at y 30 gives -.
		var images = slot == null || Mathf.Abs(slot.anchoredPosition.y) > _slots.rect.height / _numVisibleSlots / 4 ? null : slot.GetComponentsInChildren<Image>();
		// Of the first two images, the more opaque one names the text; when their alpha is equal,
		// the first is chosen.
		GetComponent<Text>().text = images == null ? "-" : (images[1].color.a > images[0].color.a ? images[1] : images[0]).sprite.name;
	}
}

// The inspector's part in a development build: turns the machine's force-win setting on and off.
public class ForceWinToggle : MonoBehaviour
{
	[SerializeField] private MachineController _machine;
	[SerializeField] private Text _text;

	public void Toggle()
	{
		// The state lives only in the controller's private _forceWin, which Host reads and writes
		// by name, so the label follows it on each toggle.
		var on = !Host.GetField<bool>(_machine, "_forceWin");
		Host.SetField(_machine, "_forceWin", on);
		_text.text = "FORCE WIN: " + (on ? "ON" : "OFF");
	}
}
