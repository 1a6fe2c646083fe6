/*
 * Builds the game at startup and routes between its screens. Start makes the main camera, loads
 * the GUI prefab and finds its Root and Overlay controls, makes the table, registers six screens
 * with a ScreenManager and shows the start screen. The Show methods give each screen the callbacks
 * that lead to the next one, so the path between screens is set here. Ads that start or show are
 * asked for only when Stats lacks adFree, and Update and FixedUpdate forward to the manager.
 */
using System;
using com.beltelor.LORVARELGame;
using com.beltelor.LORVARELLib.Concurrent;
using Store;
using UnityEngine;
using Views;

/// <summary>
/// The start: makes what the scene holds (cameras, the GUI with its root and overlay, the table),
/// the screens, and wires the screens' callbacks to one another.
/// </summary>
public class Main : MonoBehaviour {
	/// <summary>
	/// These are static so other classes reach the GUI, manager, camera and table without a
	/// reference. Start sets them all, so they are null before it runs; fetchedProducts is set
	/// later still.
	/// </summary>
	public static dfControl root, rootOverlay;
	public static dfLabel overlayText;
	public static ScreenManager sm;
	public static dfGUIManager manager;
	public static Camera camera;
	public static GameObject backgroundTable;
	public static Data.FetchedProduct[] fetchedProducts;

	StartScreen startScreen;
	WorldSelectScreen worldSelectScreen;
	LevelSelectScreen levelSelectScreen;
	StoryScreen storyScreen;
	GameScreen gameScreen;
	ShopScreen shopScreen;
	Stats stats;

	public static void RequestProductData() {
		// fetchedProducts stays null until the request's callback runs.
		Data.COINS.requestProductData(products => fetchedProducts = products);
	}

	void Start() {
		var cameraObject = new GameObject("Main Camera");
		cameraObject.tag = "MainCamera";
		// At z -10 the camera sits in front of the table, which is at z 5.
		cameraObject.transform.position = new Vector3(0, 0, -10);
		camera = cameraObject.AddComponent<Camera>();

		var gui = ResourceLoader.Instantiate("Views/GUI");
		manager = gui.GetComponent<dfGUIManager>();
		// The GUI renders through the camera on its own prefab, not through the main camera.
		manager.RenderCamera = gui.GetComponent<Camera>();
		root = gui.GetComponent<dfControl>().Find("Root");
		rootOverlay = gui.GetComponent<dfControl>().Find("Overlay");
		overlayText = rootOverlay.Find<dfLabel>("Overlay Text");
		// Root and overlay span the whole screen, for example 480x800 under the example host.
		root.Size = rootOverlay.Size = new Vector2(Screen.width, Screen.height);

		backgroundTable = new GameObject("Table");
		backgroundTable.transform.position = new Vector3(0, 0, 5);
		backgroundTable.AddComponent<MeshRenderer>();

		// Because Stats comes from ModelLocator, this is the same instance that Sounds reads for
		// muted.
		stats = ModelLocator.GetModelInstance<Stats>();
		sm = new ScreenManager(root);
		sm.AddScreen(startScreen = new StartScreen());
		sm.AddScreen(worldSelectScreen = new WorldSelectScreen());
		sm.AddScreen(levelSelectScreen = new LevelSelectScreen());
		sm.AddScreen(storyScreen = new StoryScreen());
		sm.AddScreen(gameScreen = new GameScreen());
		sm.AddScreen(shopScreen = new ShopScreen());
		ShowStart();

		// Ads runs the action once the ads future succeeds, which may happen after Start returns.
		if (!stats.adFree) Ads(ads => ads.showStartInterstitial());
		IAP.init(Settings.PUBLIC_KEY);
		RequestProductData();
	}

	static void Ads(Action<LORVARELAds> act) {
		LORVARELGame.instance.ads.onSuccess(act);
	}

	void ShowStart() {
		sm.ShowScreen(() => {
			// The start screen's three callbacks lead to the worlds, to quitting and to the shop,
			// whose back button returns here.
			startScreen.Init(ShowWorlds, Quit, () => sm.ShowScreen(() => shopScreen.Init(ShowStart)));
			return startScreen;
		});
	}

	/// <summary>Quits once the quit interstitial has had its delay, at once when none is scheduled.</summary>
	void Quit() {
		// scheduled is read right after the Ads call, so it is true only if that callback has
		// already run by then. Otherwise, or for adFree players, the game quits at once.
		var scheduled = false;
		if (!stats.adFree) Ads(ads => scheduled = ads.showQuitInterstitial());
		if (!scheduled) {
			Application.Quit();
			return;
		}
		// Waits for the quitDelay of the configured interstitials before quitting.
		LORVARELGame.instance.configuration.onSuccess(config =>
			config.interstitials.flatMap(i => i.quitDelay).each(delay => ASync.WithDelay(delay, Application.Quit)));
	}

	void ShowWorlds() {
		// Menus stop the mid-game interstitials that Play starts.
		Ads(ads => ads.stopMidgameInterstitials());
		sm.ShowScreen(() => {
			worldSelectScreen.Init(ShowStart, world => {
				// A locked world reports -1 stars, so tapping it does nothing.
				if (stats.GetWorldStars(world) >= 0) ShowLevels(world);
			});
			return worldSelectScreen;
		});
	}

	void ShowLevels(int world) {
		Ads(ads => ads.stopMidgameInterstitials());
		sm.ShowScreen(() => {
			levelSelectScreen.Init(ShowWorlds, ShowStory, world, Play);
			return levelSelectScreen;
		});
	}

	void ShowStory() {
		sm.ShowScreen(() => storyScreen.Init(() => ShowLevels(1)));
	}

	void Play(int world, int level) {
		// The back and Next callbacks each keep the world and level they were made with.
		sm.ShowScreen(() => gameScreen.Init(() => ShowLevels(world), world, level, () => Next(world, level)));
		if (!stats.adFree) Ads(ads => ads.startMidgameInterstitials());
	}

	/// <summary>After a world's last level comes the next world's level select, when it is open.</summary>
	void Next(int world, int level) {
		// Levels run from 1 to 15 and worlds from 1 to 6. After 3-15 comes world 4's level select,
		// provided GetWorldStars(4) is not -1 (that is, at least NeedStars[3] = 45 stars in
		// total); otherwise the world select follows. After 6-15 the world select always follows.
		if (level < 15) {
			Play(world, level + 1);
		} else if (world < 6 && stats.GetWorldStars(world + 1) >= 0) {
			ShowLevels(world + 1);
		} else {
			ShowWorlds();
		}
	}

	void Update() {
		sm.Update();
	}

	void FixedUpdate() {
		sm.FixedUpdate();
	}

	void OnGUI() {
		// On each OnGUI call, GUI.Toggle returns the toggle's new state, and that state is written
		// straight back into Settings.
		if (!Settings.GUI_SETTINGS) {
			return;
		}
		Settings.SEED = GUI.Toggle(new Rect(10, 40, 200, 30), Settings.SEED, "Seed");
		Settings.JUMPER_CONTROL = GUI.Toggle(new Rect(10, 80, 200, 30), Settings.JUMPER_CONTROL, "Jumper control");
		Settings.OTHERS_CONTROL = GUI.Toggle(new Rect(10, 120, 200, 30), Settings.OTHERS_CONTROL, "Others control");
		Settings.BEST_SCORES = GUI.Toggle(new Rect(10, 160, 200, 30), Settings.BEST_SCORES, "Best scores");
		Settings.ALWAYS_GIFT = GUI.Toggle(new Rect(10, 200, 200, 30), Settings.ALWAYS_GIFT, "Always gift");
	}
}
