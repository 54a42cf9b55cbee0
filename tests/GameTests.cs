/*
 * Drives the example through Example.Type, line by line as a user types, and reads back
 * Example.Screen, PlayerPrefs and the managers' fields. The engine and the save are static, so
 * each test rebuilds from scratch: the constructor points PlayerPrefs at a fresh file and resets
 * the time scale, then Example.Start or Race loads scene 0. Race types any menu lines, presses
 * Play, and returns the GameManager of the race scene, which Type has already run one frame of.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using RunPhase = PlayerController.RunPhase;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job of shared/JOBS.md, typed to the example as a user would.
public class GameTests
{
	// Each test starts from an empty save file of its own.
	public GameTests()
	{
		// The stub's PlayerPrefs rereads its file whenever this path differs from the one it
		// loaded, so the last test's save is dropped; GetTempFileName creates the file empty.
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.GetTempFileName());
		// Time.timeScale is static, so a Pause left at 0 by an earlier test would freeze every
		// frame here.
		Time.timeScale = 1;
	}

	static string Type(params string[] lines)
	{
		// Each line must return "", so a missing button, a button that is off or an unknown key
		// fails the test at once.
		foreach(var line in lines) Assert.Equal("", Example.Type(line));
		return Example.Screen();
	}

	static GameManager Race(params string[] menuLines)
	{
		Example.Start();
		Type(menuLines.Append("Play").ToArray());
		// Type runs one frame after a scene change, so by now scene 1 is built and its GameManager
		// is found.
		return UnityEngine.Object.FindObjectOfType<GameManager>();
	}

	[Fact]
	public void MenuOpensFromTheSave()
	{
		PlayerPrefs.SetInt("money", 1234);
		PlayerPrefs.SetInt("level", 4);
		PlayerPrefs.SetInt("modelId", 1);
		PlayerPrefs.SetInt("bModels_1", 1);
		PlayerPrefs.SetFloat("raceTime0", 65.25f);
		PlayerPrefs.SetInt("speedLvl1", 3);
		Example.Start();
		var screen = Type("wait 0.1");
		Assert.Contains("Model1\nMoney: 1234\nLevel: 4\nTime0: 01:05:250\n", screen);
		// Speed level 3 of the eight levels fills 3 / 8 = 0.375 of the bar.
		Assert.Contains("SpeedBar: 0.375", screen);
		Assert.Contains("[BuyOrSelect] off\nBuyText: SELECTED\n", screen);
		Assert.DoesNotContain("AddMoney", screen);
		Assert.DoesNotContain("Loading", screen);
	}

	[Fact]
	public void MenuShowsPricesAndTheBuyButton()
	{
		PlayerPrefs.SetInt("staminaLvl0", 8);
		PlayerPrefs.SetInt("bModels_1", 1);
		Example.Start();
		var screen = Example.Screen();
		Assert.Contains("StaminaPrice: MAX\nSpeedPrice: 100\n", screen);
		// Level 8 is the top, so the price reads MAX and the bar is full at 8 / 8.
		Assert.Contains("StaminaBar: 1.000", screen);
		Assert.Contains("[BuyOrSelect]\nBuyText: SELECT\n", Type("Next"));
		Assert.Contains("[BuyOrSelect]\nPrice: 800\n", Type("Next"));
	}

	[Fact]
	public void BrowsingWrapsAtBothEnds()
	{
		Example.Start();
		Assert.StartsWith("== scene 0 ==\nModel2\n", Type("Prev"));
		Assert.StartsWith("== scene 0 ==\nModel0\n", Type("Next"));
	}

	[Fact]
	public void BuyingTakesTheMoneyAndOwnedModelsAreSelected()
	{
		Example.Start();
		// Model 1 costs 300 and the save holds 0, so nothing is bought; after AddMoney, 1000 - 300
		// leaves 700.
		Assert.Contains("Money: 0", Type("Next", "BuyOrSelect"));
		Assert.Contains("Money: 700", Type("Cheats", "AddMoney", "BuyOrSelect"));
		Assert.Equal(1, PlayerPrefs.GetInt("bModels_1"));
		Assert.Equal(1, PlayerPrefs.GetInt("modelId"));
		Assert.Contains("Money: 700", Type("Prev", "BuyOrSelect"));
		Assert.Equal(0, PlayerPrefs.GetInt("modelId"));
	}

	[Fact]
	public void LevelWrapsWithinOneToTen()
	{
		Example.Start();
		// Level starts at 1, so going down wraps to 10 and going up from there wraps back to 1.
		Assert.Contains("Level: 10\n", Type("LevelDown"));
		Assert.Contains("Level: 1\n", Type("LevelUp"));
	}

	[Fact]
	public void TheChosenDistanceIsRaced()
	{
		Assert.Equal(2, Race("Race2").idDistance);
	}

	[Fact]
	public void PlaySavesTheLevelAndLoadsTheRace()
	{
		Assert.Equal(3, Race("LevelUp", "LevelUp").missionLevel);
		Assert.StartsWith("== scene 1 ==", Example.Screen());
	}

	[Fact]
	public void UpgradesCostMoneyAndStopAtEight()
	{
		PlayerPrefs.SetInt("money", 300);
		PlayerPrefs.SetInt("dashLvl0", 8);
		Example.Start();
		// From 300: speed 0 to 1 costs 100 (200 left), dash at 8 costs nothing, speed 1 to 2 costs
		// 150 (50 left), and the next speed price of 200 is more than 50, so the level stays 2.
		var screen = Type("UpgradeSpeed", "UpgradeDash", "UpgradeSpeed", "UpgradeSpeed");
		Assert.Contains("Money: 50", screen);
		Assert.Contains("SpeedPrice: 200\nDashPrice: MAX\n", screen);
		Assert.Equal(2, PlayerPrefs.GetInt("speedLvl0"));
		Assert.Equal(8, PlayerPrefs.GetInt("dashLvl0"));
	}

	[Fact]
	public void LeavingTheShopDropsThePreview()
	{
		Example.Start();
		var screen = Type("Shop", "Next", "ExitShop");
		Assert.Equal(1, PlayerPrefs.GetInt("adsShop"));
		Assert.StartsWith("== scene 0 ==\nModel0\nMoney", screen);
		Assert.Contains("BuyText: SELECTED", screen);
	}

	[Fact]
	public void RewardPaysTheRemoteConfigValue()
	{
		Example.Start();
		Assert.Contains("Money: 150", Type("wait 0.1", "Reward"));
		var setting = RemoteConfig.path;
		try
		{
			RemoteConfig.path = Path.GetTempFileName();
			File.WriteAllText(RemoteConfig.path, "reward0=42.9\n");
			Example.Start();
			// The save still holds the first reward of 150, so a reward of 42.9 brings it to 192,
			// the fraction dropped.
			Assert.Contains("Money: 192", Type("wait 0.1", "Reward"));
			Assert.Equal(0, RemoteConfig.GetDelay("reward1", false));
			Assert.Throws<KeyNotFoundException>(() => RemoteConfig.GetDelay("reward1", true));
		}
		finally
		{
			RemoteConfig.path = setting;
		}
	}

	[Fact]
	public void CheatsAddMoneyAndClearTheSave()
	{
		Example.Start();
		Assert.Contains("Money: 1000", Type("Cheats", "AddMoney"));
		var screen = Type("ClearPrefs");
		Assert.Contains("Money: 0", screen);
		Assert.DoesNotContain("AddMoney", screen);
		Assert.Contains("Money: 1000", Type("Cheats", "AddMoney"));
		Assert.Equal(1000, PlayerPrefs.GetInt("money"));
		Type("key S");
		// Pressing S deletes the save, so the missing key gives the -1 default.
		Assert.Equal(-1, PlayerPrefs.GetInt("money", -1));
	}

	[Fact]
	public void RaceIsSetUpFromTheSave()
	{
		PlayerPrefs.SetInt("level", 5);
		PlayerPrefs.SetInt("modelId", 1);
		PlayerPrefs.SetInt("speedLvl1", 3);
		var game = Race();
		Assert.Same(game.runners[7], game.player);
		Assert.False(game.player.isBot);
		Assert.Equal(3, game.player.speedLevel);
		// With level 5 saved, every bot gets a speed level of 4 or 5, while the player keeps the 3
		// bought for model 1.
		Assert.All(game.runners.Take(7), r => Assert.True(r.isBot && r.speedLevel >= 4 && r.speedLevel <= 5));
		Assert.Same(game.player.transform, game.camBox.parent);
	}

	[Fact]
	public void CountdownEndsInTheGoSignal()
	{
		var game = Race();
		Assert.Contains("[Start] off\n", Example.Screen());
		// At 2.5 s the start image is red; at 3.7 s it is green and the bots are in Attention, and
		// by 5 s the Start button is on.
		Assert.Contains("Start: 1.000 RGBA(1.000, 0.000, 0.000, 1.000)\n", Type("wait 2.5"));
		Assert.Contains("Start: 1.000 RGBA(0.000, 1.000, 0.000, 1.000)\n", Type("wait 1.2"));
		Assert.All(game.runners.Take(7), r => Assert.Equal(RunPhase.Attention, r.phase));
		Assert.Contains("[Start] off\n", Type("wait 0.5"));
		Assert.Contains("[Start]\n", Type("wait 0.8"));
		Assert.Same(game.startIcon, game.startButton.GetComponent<Image>().sprite);
		Assert.All(game.runners, r => Assert.True(r.march));
		Assert.Contains("[Left] off\n[Right]\n", Type("Start"));
		Assert.Equal(RunPhase.March, game.player.phase);
	}

	[Fact]
	public void EarlyStartPressCostsInTheRedAndGainsInTheGreen()
	{
		foreach(var (wait, gains) in new[] { ("3", false), ("3.7", true) })
		{
			var game = Race();
			Type("wait " + wait);
			var dash = game.player.dash;
			var left = game.startTimer;
			Type("Start");
			// A press in the red divides the player's dash by the countdown left, one in the green
			// multiplies it by that; either way the player is not yet running.
			Assert.Equal(gains ? dash * left : dash / left, game.player.dash, 4);
			Assert.Equal(RunPhase.Attention, game.player.phase);
		}
	}

	[Fact]
	public void TapsAlternateAndShowTheRun()
	{
		var game = Race();
		Type("wait 5", "Start");
		var dash = game.player.dash;
		var screen = Type("Right");
		// One tap in the 100 m race costs 2 of the 100 stamina a level-0 runner has, so the bar
		// reads 98 / 100.
		Assert.Contains("Stamina: 0.980", screen);
		Assert.Contains("[Left] off\n[Right] off\n", screen);
		Assert.Equal(dash + game.player.speed, game.player.dash, 4);
		screen = Type("wait 0.5");
		Assert.Contains("[Left]\n[Right] off\n", screen);
		Assert.DoesNotContain("Speed: 4 m/s", screen);
		Assert.DoesNotContain("Distance: 0.00", screen);
	}

	[Fact]
	public void TapRulesByStaminaAndDistance()
	{
		var game = Race("Race1");
		Type("wait 5", "Start");
		// Below 10 stamina a tap does nothing and the button stays on.
		game.player.staminaCurrent = 9;
		var dash = game.player.dash;
		Assert.Contains("[Right]\n", Type("Right"));
		Assert.Equal(dash, game.player.dash);
		game.player.staminaCurrent = 50;
		// In the 200 m race a tap costs 5 (50 to 45) and the cooldown is 1.5 s, so Left is still
		// off at 1.4 s and on by 1.6 s.
		Assert.Contains("[Left] off\n[Right] off\n", Type("Right", "wait 1.4"));
		Assert.Equal(45, game.player.staminaCurrent);
		Assert.Contains("[Left]\n", Type("wait 0.2"));
	}

	[Fact]
	public void PromptTapsWinTheRace()
	{
		var game = Race();
		var screen = Type("wait 5", "Start");
		// Alternate taps every 0.5 s, at most 60 rounds, until the win window shows RaceTime.
		for(int i = 0; i < 60 && !screen.Contains("RaceTime"); i++) screen = Type(i % 2 == 0 ? "Right" : "Left", "wait 0.5");
		Assert.True(game.wndWin.activeSelf);
		Assert.InRange(game.raceTime, 10, 30);
		Assert.All(game.runners.Take(7), r => Assert.InRange(r.distanceTravelled, 50, 100));
		Assert.InRange(game.player.transform.position.z, 99, 101);
	}

	[Fact]
	public void WinIsPaidAndTheMenuShowsIt()
	{
		var game = Race("Race1");
		var screen = Type("wait 5", "Start", "wait 2", "Cheats", "WinLevel");
		int reward = Mathf.CeilToInt(20 * game.raceTime);
		Assert.Contains($"Reward: {reward}\n", screen);
		// Substring(10) drops the "RaceTime: " label to keep just the time.
		var time = screen.Split('\n').Single(l => l.StartsWith("RaceTime: 00:02:")).Substring(10);
		screen = Type("Menu");
		Assert.Contains($"Money: {reward}\n", screen);
		Assert.Contains($"Time1: {time}\n", screen);
	}

	[Fact]
	public void NoTapsLoseTheRace()
	{
		var game = Race();
		// With no taps a level-0 player holds 4 m/s, so 100 m takes 25 s and 26 s is enough to end
		// the race, the bots first.
		var screen = Type("wait 5", "Start", "wait 26");
		Assert.True(game.wndLose.activeSelf);
		Assert.True(game.player.distanceTravelled >= 100);
		Assert.Contains("[Restart]", screen);
		Assert.DoesNotContain("RaceTime", screen);
	}

	[Fact]
	public void CameraCycles()
	{
		Race();
		var screen = Type("Camera");
		Assert.Contains("Cam1\n", screen);
		Assert.DoesNotContain("Cam0", screen);
		// Three cameras, so two more presses bring Cam0 back.
		Assert.Contains("Cam0\n", Type("Camera", "Camera"));
	}

	[Fact]
	public void PauseStopsTheRaceAndIsCounted()
	{
		var game = Race();
		var left = game.startTimer;
		// At time scale 0 each frame's deltaTime is 0, so the countdown does not move.
		Type("Pause", "wait 1");
		Assert.Equal(left, game.startTimer);
		Assert.Equal(1, PlayerPrefs.GetInt("adsPause"));
		Type("Resume", "wait 1");
		Assert.True(game.startTimer < left);
	}

	[Fact]
	public void EndWindowsGoBackToTheMenuOrRaceAgain()
	{
		Race();
		// Restart reloads scene 1, whose Start button is off again until the countdown ends.
		Assert.Contains("[Start] off", Type("Cheats", "LoseLevel", "Restart"));
		Assert.StartsWith("== scene 0 ==", Type("Cheats", "LoseLevel", "Menu"));
	}

	[Fact]
	public void CheatLosesTheRace()
	{
		var game = Race();
		Assert.DoesNotContain("LoseLevel", Example.Screen());
		Type("Cheats", "LoseLevel");
		Assert.True(game.wndLose.activeSelf);
		Assert.False(game.wndGame.activeSelf);
	}
}
