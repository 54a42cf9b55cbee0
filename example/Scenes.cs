// The two scenes as their scene files would hold them (shared/SCENES.md), built in code for the
// Unity stand-in in stubs/.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
	/// <summary>
	/// Each new object first joins the active scene's roots, so a builder must run while its own
	/// scene is active, as Host.Load arranges; a parent then moves it under that parent at the same
	/// world position.
	/// </summary>
	static GameObject Obj(string name, Transform parent = null)
	{
		var o = new GameObject(name);
		if(parent != null) o.transform.parent = parent;
		return o;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component, new()
	{
		return Obj(name, parent).AddComponent<T>();
	}

	static Button Click(string name, Action action, Transform parent = null)
	{
		var button = Add<Button>(name, parent);
		button.onClick.AddListener(action);
		return button;
	}

	// The Cheats root: its button shows or hides the children.
	static GameEvents Cheats()
	{
		// The Cheats root carries both GameEvents and a Button named Cheats, so typing Cheats
		// toggles whichever panel buttons are added under it afterwards.
		var events = Add<GameEvents>("Cheats");
		events.gameObject.AddComponent<Button>().onClick.AddListener(events.TogglePanel);
		return events;
	}

	public static void Menu()
	{
		var menu = Add<MenuManager>("Menu");
		menu.modelPrices = new[] { 0, 300, 800 };
		menu.pricesSkills = new[] { 100, 150, 200, 300, 400, 500, 700, 1000 };
		// One level slot per model, matching the three models and their prices.
		menu.staminaLvl = new int[3];
		menu.speedLvl = new int[3];
		menu.dashLvl = new int[3];
		// Roots print in creation order, so the screen lists the models, then Money, Level and the
		// times, the order the tests look for.
		menu.models = new[] { Obj("Model0"), Obj("Model1"), Obj("Model2") };
		menu.moneyText = Add<Text>("Money");
		menu.levelText = Add<Text>("Level");
		menu.racesTime = new[] { Add<Text>("Time0"), Add<Text>("Time1"), Add<Text>("Time2") };
		menu.staminaPrice = Add<Text>("StaminaPrice");
		menu.speedPrice = Add<Text>("SpeedPrice");
		menu.dashPrice = Add<Text>("DashPrice");
		menu.staminaBar = Add<Image>("StaminaBar");
		menu.speedBar = Add<Image>("SpeedBar");
		menu.dashBar = Add<Image>("DashBar");
		menu.buyOrSelectButton = Click("BuyOrSelect", menu.BuyOrSelectModel);
		menu.price = Add<Text>("Price", menu.buyOrSelectButton.transform);
		menu.btnBuyText = Add<Text>("BuyText", menu.buyOrSelectButton.transform);
		var loading = Obj("Loading");
		loading.SetActive(false);
		// canvasLoading is not public, so it is set through reflection; if that field is renamed,
		// GetField gives null and SetValue throws.
		typeof(MenuManager).GetField("canvasLoading", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(menu, loading);
		Click("Prev", () => menu.ChangeSelectedModel(-1));
		Click("Next", () => menu.ChangeSelectedModel(1));
		Click("LevelDown", () => menu.ChangeLevel(-1));
		Click("LevelUp", () => menu.ChangeLevel(1));
		for(int i = 0; i < 3; i++)
		{
			// Each lambda needs its own copy: capturing i itself would leave all three buttons
			// calling SelectRace(3) once the loop ends.
			int id = i;
			Click("Race" + id, () => menu.SelectRace(id));
		}
		Click("Play", menu.StartGame);
		Click("UpgradeStamina", () => menu.UpgradeSkill(0));
		Click("UpgradeSpeed", () => menu.UpgradeSkill(1));
		Click("UpgradeDash", () => menu.UpgradeSkill(2));
		Click("Shop", menu.EnterInShop);
		Click("ExitShop", menu.ExitShop);
		Click("Reward", menu.Reward);
		Add<BootLoader>("BootLoader");
		var cheats = Cheats();
		Click("AddMoney", () => cheats.AddMoney(1000), cheats.transform);
		Click("ClearPrefs", cheats.ClearPrefs, cheats.transform);
	}

	public static void Race()
	{
		var game = Add<GameManager>("GameManager");
		game.gameObject.AddComponent<AudioSource>();
		game.disRaces = new[] { 100, 200, 400 };
		game.startIcon = new Sprite();
		game.camBox = Obj("CamBox").transform;
		game.cams = new[] { Obj("Cam0", game.camBox), Obj("Cam1", game.camBox), Obj("Cam2", game.camBox) };
		// Only Cam0 starts active; the other two show as the camera is changed.
		game.cams[1].SetActive(false);
		game.cams[2].SetActive(false);
		game.raceTracks = new Transform[8];
		game.runners = new PlayerController[8];
		for(int i = 0; i < 8; i++)
		{
			game.raceTracks[i] = Obj("Track" + i).transform;
			// Tracks sit one unit apart on x, each with waypoints straight ahead at z 50 and 400,
			// so a runner led along them moves only along z: after 100 m on track 3 it stands at
			// (3, 0, 100).
			game.raceTracks[i].position = new Vector3(i, 0, 0);
			Obj("Waypoint", game.raceTracks[i]).transform.position = new Vector3(i, 0, 50);
			Obj("Waypoint", game.raceTracks[i]).transform.position = new Vector3(i, 0, 400);
			game.runners[i] = Add<PlayerController>("Runner" + i);
			game.runners[i].transform.position = game.raceTracks[i].position;
		}

		var window = Obj("Game").transform;
		game.wndGame = window.gameObject;
		game.startTimerText = Add<Text>("StartTimer", Obj("StartTimerPanel", window).transform);
		game.startImage = Add<Image>("StartImage", window);
		game.disTraveled = Add<Slider>("Distance", window);
		game.staminaBar = Add<Image>("Stamina", window);
		game.speedText = Add<Text>("Speed", window);
		game.tap = Obj("Tap", window);
		game.startButton = Click("Start", game.SetPhase, window);
		// The Start button also has an Image, so the screen gives both its button line and a line
		// with its fill and colour.
		game.startButton.gameObject.AddComponent<Image>();
		game.controllPanel = Obj("Controls", window);
		game.btnRunLeft = Click("Left", () => game.AddSpeed(false), game.controllPanel.transform);
		game.btnRunRight = Click("Right", () => game.AddSpeed(true), game.controllPanel.transform);
		game.tapRun1 = Obj("TapRun1", game.controllPanel.transform);
		game.tapRun2 = Obj("TapRun2", game.controllPanel.transform);
		// Hiding Controls also hides Left, Right and the tap hints, since inactive objects and all
		// below them are skipped.
		game.controllPanel.SetActive(false);
		Click("Camera", game.ChangeCamera, window);
		Click("Pause", () => game.SetTimeScale(0), window);
		Click("Resume", () => game.SetTimeScale(1), window);

		game.wndWin = Obj("Win");
		game.raceTimeText = Add<Text>("RaceTime", game.wndWin.transform);
		game.raceRewardText = Add<Text>("Reward", game.wndWin.transform);
		game.wndLose = Obj("Lose");
		// Both end windows hold buttons named Menu and Restart; they start hidden, and a typed
		// name finds the first active match, so the button of the window shown is pressed.
		foreach(var end in new[] { game.wndWin, game.wndLose })
		{
			Click("Menu", () => game.LoadLevel(0), end.transform);
			Click("Restart", () => game.LoadLevel(1), end.transform);
			end.SetActive(false);
		}
		var cheats = Cheats();
		Click("WinLevel", cheats.WinLevel, cheats.transform);
		// LoseLevel calls GameManager directly, while WinLevel goes through the GameEvents event.
		Click("LoseLevel", game.CheatLoseLevel, cheats.transform);
	}
}
