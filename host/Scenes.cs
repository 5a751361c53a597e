// The host's scenes and prefabs: what the editor's scene files would hold, built in code, with
// placeholder art and sounds.
using UnityEngine;
using UnityEngine.UI;
using ZenteNix.IAP;
using ZenteNix.LocalNotifications;
using ZenteNix.Neon;
using ZenteNix.Unity.Economy;

/// <summary>
/// Program's --api and --cert flags replace these defaults. SplashTime serves both as the splash
/// label's life and as StartupManager's splash time.
/// </summary>
public class HostSettings
{
	public string ApiUrl = "http://127.0.0.1:8080/";
	public string Base64Certificate = "";
	public float SplashTime = 1f;
}

public static partial class Scenes
{
	// The prefabs that the code spawns; made by the first scene built.
	public static GameObject LoadingVeil, GrantResultDialog, AlertDialog, OutOfCoinsDialog, RatingDialog, AdjustPrefab;

	/// <summary>
	/// Clearing LoadingVeil makes the next Startup rebuild the shared prefabs. The scene names
	/// registered here and in RegisterMachines are the ones given to SceneManager in Startup.
	/// </summary>
	public static void Register(HostSettings settings)
	{
		LoadingVeil = null;
		Host.RegisterScene("Startup", () => Startup(settings));
		Host.RegisterScene("Loading", () => Label("LoadingText", null, "Loading..."));
		Host.RegisterScene("Header", Header);
		RegisterMachines();
	}

	static void Startup(HostSettings s)
	{
		// Runs first because AlertDialog, RatingDialog and AdjustPrefab are used below, and Header
		// later uses LoadingVeil and GrantResultDialog.
		MakePrefabs();

		// The player and its save data: the tracker loads the save on Awake, after the player's.
		var playerObject = Obj("Player", null);
		var player = playerObject.AddComponent<Player>();
		Set(playerObject.GetComponent<JackpotSchedule>(),
			"_fixedAppointments", new JackpotAppointment[0], "_payerAppointments", new JackpotAppointment[0]);
		var progression = playerObject.GetComponent<Progression>();
		// Sets level thresholds per stat, with server keys such as
		// Progression.Experience.LevelRequirements and no level rewards.
		Stat(progression.Experience, "Progression.Experience", 1000, 2000, 4000, 8000);
		Stat(progression.Vip, "Progression.Vip", 100, 300, 1000);
		playerObject.AddComponent<GenericDataStore>();
		var tracker = playerObject.AddComponent<PersistenceTracker>();

		var canvas = Obj("Canvas", null);
		canvas.AddComponent<Canvas>();
		Add<SelfDestruct>(Label("Splash", canvas, Application.productName).gameObject, "_onStart", true, "_delay", s.SplashTime);
		var scenes = Obj("Scenes", canvas);
		// Loading, Header and Lobby must be names registered in Register or RegisterMachines.
		var sceneManager = Add<SceneManager>(scenes, "_loadingSceneName", "Loading", "_persistentSceneNames", new[] { "Header" },
			"_initialSceneName", "Lobby", "_fpsTracker", scenes.AddComponent<FpsTracker>());
		var quitter = Obj("BackButtonQuitter", canvas);
		Add<AlertDialogs>(quitter, "_dialogPrefab", AlertDialog);
		Add<BackButtonQuitter>(quitter, "_title", "Quit {0}?", "_message", "Do you want to leave {0}?", "_positiveOption", "QUIT", "_negativeOption", "STAY");

		var services = Obj("Services", null);
		// The service settings copy the host's API URL and certificate.
		var cymeLix = ScriptableObject.CreateInstance<ZenteNix.CymeLix.Settings>();
		cymeLix.ApiUrl = s.ApiUrl;
		cymeLix.Base64Certificate = s.Base64Certificate;
		var iap = Obj("Iap", services);
		var platform = Add<GooglePlayPlatform>(iap, "_publicKey", "PLACEHOLDER-PUBLIC-KEY");
		// Product ids use hyphens and are what each CoinPackage refers to. The SKUs coins_small
		// and coins_large and the cents 199 and 499 match the catalogue entries that Program adds.
		Add<IapManager>(iap, "_platform", platform, "_products", new[] { Product("coins-small", "coins_small", 199), Product("coins-large", "coins_large", 499) });
		Add<EconomyPackages>(iap, "_coinPackages", new[] { Set(new CoinPackage(), "_coins", 5000, "_productId", "coins-small"),
			Set(new CoinPackage(), "_coins", 15000, "_productId", "coins-large") });
		var notifications = Obj("LocalNotifications", services);
		Add<NotificationManager>(notifications, "_androidIconName", "app_icon", "_androidLaunchActivityClassName", "com.unity3d.player.UnityPlayerActivity");
		var items = new MonoBehaviour[]
		{
			// The config comes before the player, whose Initialize reads it (starting coins, levels).
			Add<CymeLixStartup>(Obj("CymeLix", services), "_currentSettings", cymeLix),
			Add<RuntimeConfigurationStartup>(Obj("RuntimeConfiguration", services)),
			player,
			Add<IapStartup>(iap),
			Add<LocalNotificationsStartup>(notifications, "_defaultSettings", new NotificationSettings
				{ BlackoutTimes = new NotificationSettings.BlackoutTime[0], Priorities = new string[0] }),
			Add<FacebookStartup>(Obj("Facebook", services), "_persistenceTracker", tracker),
			Add<AdjustStartup>(Obj("Adjust", services), "_adjustPrefab", AdjustPrefab, "_iosPlatform", Platform("ios-app-token", "ios-iap"),
				"_googlePlayPlatform", Platform("googleplay-app-token", "googleplay-iap"), "_amazonPlatform", Platform("amazon-app-token", "amazon-iap")),
		};
		// StartupManager sits beside the SceneManager on the scenes object and gets the items in
		// the order above.
		Add<StartupManager>(scenes, "_sceneManager", sceneManager, "_startupItems", items, "_splashTime", s.SplashTime);

		// The clip names are the ones the machines' reels and prize animations ask for: Windup,
		// Spin, Winddown and Win.
		Add<AudioManager>(Obj("Audio", services), "_clips", new[] { AudioClip.Create("Click", .1f), AudioClip.Create("Windup", .5f),
			AudioClip.Create("Spin", 1f), AudioClip.Create("Winddown", .5f), AudioClip.Create("Win", 2f) });
		Obj("KeepScreenOn", services).AddComponent<KeepScreenOn>();
		var rating = Obj("RatingFlow", services);
		Add<RatingFlow>(rating, "_dialogPrefab", RatingDialog, "_reviewPageOpener", rating.AddComponent<ReviewPageOpener>());
		Obj("AdDisplayRequirements", services).AddComponent<AdDisplayRequirements>();
		Obj("PlayerAssistance", services).AddComponent<PlayerAssistance>();
	}

	static void Header()
	{
		var header = Obj("Header", null);
		header.tag = "Header";
		var coins = Label("Coins", header, "");
		var display = Add<CoinAmountDisplay>(coins.gameObject, "_text", coins);
		var lobby = Button("LobbyButton", header, "LOBBY");
		// The lobby button changes to the Lobby scene through its own SceneChanger.
		Wire<SceneChanger>(lobby, "ChangeScene", "_sceneName", "Lobby");
		Add<HeaderController>(header, "_lobbyButton", lobby.gameObject, "_coinAmountDisplay", display);
		var facebook = Button("FacebookButton", header, "");
		Wire<FacebookLoginButton>(facebook, "Toggle", "_text", facebook.GetComponentInChildren<Text>(), "_eventSource", "Header");
		var gift = Button("GiftButton", header, "GIFT");
		// Uses prefabs that MakePrefabs built, so Header must follow Startup. The event sender is
		// added to the gift button's own object.
		Wire<GrantChecker>(gift, "CheckGrants", "_loadingVeilPrefab", LoadingVeil, "_resultDialogPrefab", GrantResultDialog,
			"_eventSender", Add<SendEvent>(gift.gameObject, "_eventName", "GrantsChecked", "_propertiesJson", "{\"Source\": \"Header\"}"),
			"_eventSuccessKey", "Success");
		// The address, subject and body each pair a config key with a default.
		Wire<EmailSender>(Button("SupportEmailButton", header, "E-MAIL SUPPORT"), "Send",
			"_toAddressConfigKey", "Support.Email.Address", "_defaultToAddress", "support@example.com",
			"_subjectConfigKey", "Support.Email.Subject", "_defaultSubject", "%PRODUCTNAME% support (%VERSION%)",
			"_bodyConfigKey", "Support.Email.Body", "_defaultBody", "\n\n--\nUser: %USERID%\nCoins: %COINS%\nVersion: %VERSION%");
		Wire<UrlOpener>(Button("SupportPageButton", header, "HELP"), "Open", "_urlConfigKey", "Support.Url", "_defaultUrl", "https://example.com/support");
		Wire<ReviewPageOpener>(Button("RateButton", header, "RATE US"), "Open");
		var dev = Obj("DevelopmentBuildOnly", header);
		dev.AddComponent<DevelopmentBuildOnly>();
		Label("Text", dev, "DEV");
	}

	static void MakePrefabs()
	{
		// Runs once per Register. Checking LoadingVeil is enough, as all the prefabs are set
		// together.
		if (LoadingVeil != null) return;
		LoadingVeil = Host.Prefab("LoadingVeil");
		Label("Text", LoadingVeil, "Please wait...");

		GrantResultDialog = Host.Prefab("GrantResultDialog");
		Add<GrantResultDialogController>(GrantResultDialog, "_text", Label("Text", GrantResultDialog, ""), "_closeButton", Button("CloseButton", GrantResultDialog, "OK"));

		AlertDialog = Host.Prefab("AlertDialog");
		var title = Label("Title", AlertDialog, "");
		var message = Label("Message", AlertDialog, "");
		var positive = Button("PositiveButton", AlertDialog, "");
		var negative = Button("NegativeButton", AlertDialog, "");
		Add<AlertDialog>(AlertDialog, "_title", title, "_message", message, "_positiveButton", positive, "_positiveText", positive.GetComponentInChildren<Text>(),
			"_negativeButton", negative, "_negativeText", negative.GetComponentInChildren<Text>());

		// This is the row template for the out-of-coins dialog: a Button and a Text on one object,
		// with no child label.
		var entry = Host.Prefab("Entry");
		entry.AddComponent<Button>();
		entry.AddComponent<Text>();
		OutOfCoinsDialog = Host.Prefab("OutOfCoinsDialog");
		Label("Title", OutOfCoinsDialog, "OUT OF COINS");
		Add<OutOfCoinsDialogController>(OutOfCoinsDialog, "_entryPrefab", entry, "_entriesContainer", Obj("Entries", OutOfCoinsDialog),
			"_closeButton", Button("CloseButton", OutOfCoinsDialog, "CLOSE"));

		RatingDialog = Host.Prefab("RatingDialog");
		Label("Message", RatingDialog, "Enjoying " + Application.productName + "? Please rate us!");
		// The rating buttons get no listeners here.
		Button("PositiveButton", RatingDialog, "RATE");
		Button("NegativeButton", RatingDialog, "LATER");

		AdjustPrefab = Host.Prefab("Adjust");
		AdjustPrefab.AddComponent<com.adjust.sdk.Adjust>();
	}

	// A new object under parent (a root of the scene being built without one); parented before it
	// gets components, so a prefab's parts never wake.
	static GameObject Obj(string name, GameObject parent)
	{
		var g = new GameObject(name);
		// With worldPositionStays false, the new object keeps its local position, rotation and
		// scale.
		if (parent != null) g.transform.SetParent(parent.transform, false);
		return g;
	}

	static Text Label(string name, GameObject parent, string text)
	{
		var t = Obj(name, parent).AddComponent<Text>();
		t.text = text;
		return t;
	}

	static Button Button(string name, GameObject parent, string label)
	{
		var b = Obj(name, parent).AddComponent<Button>();
		// The label is a child named Text, which callers reach with GetComponentInChildren<Text>.
		Label("Text", b.gameObject, label);
		return b;
	}

	// Adds T to the button's object with these fields and wires the button's onClick to method.
	static T Wire<T>(Button button, string method, params object[] fields) where T : Component
	{
		// The listener is named by a string, so method must be a method of T.
		var c = Add<T>(button.gameObject, fields);
		button.onClick.AddPersistentListener(c, method);
		return c;
	}

	static T Add<T>(GameObject g, params object[] fields) where T : Component
	{
		return Set(g.AddComponent<T>(), fields);
	}

	// Sets serialized fields as the inspector would: name, value, name, value...
	static T Set<T>(T target, params object[] fields)
	{
		// When the count is odd, the last fields[i + 1] throws, and a name that isn't a string
		// fails the cast.
		for (int i = 0; i < fields.Length; i += 2) Host.SetField(target, (string)fields[i], fields[i + 1]);
		return target;
	}

	static void Stat(LevelableStat stat, string key, params int[] requirements)
	{
		// The server keys are the stat key plus .LevelRequirements and .Rewards; the levels start
		// with no rewards.
		Set(stat, "_levelRequirementsServerKey", key + ".LevelRequirements", "_levelRequirements", requirements,
			"_levelRewardsServerKey", key + ".Rewards", "_levelRewards", new LevelableStat.RewardSet[0]);
	}

	static Product Product(string id, string sku, int usdCents)
	{
		// Always consumable, with only a Google Play SKU set.
		return new Product { Id = id, Consumable = true, Skus = new SkuSet { GooglePlay = new PlatformSku { Sku = sku, UsdCents = usdCents } } };
	}

	static AdjustStartup.Platform Platform(string appToken, string iapEventId)
	{
		return Set(new AdjustStartup.Platform(), "_appToken", appToken, "_iapEventId", iapEventId);
	}
}
