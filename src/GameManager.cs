/*
 * Runs one race scene. Awake reads the menu's saved choices from PlayerPrefs, gives each runner
 * its track waypoints and random stats, and attaches the camera rig to runner 7, the player.
 * Update drives the HUD and a five-second start countdown whose colour windows decide how a press
 * of the start button (SetPhase) changes the player's start. After that, AddSpeed and the cooldown
 * in Update make the player alternate the left and right buttons, spending stamina on each tap.
 * EndRace(false) marks the race lost, so a later EndRace(true) shows the lose window instead of
 * paying out and saving the race time.
 */
using System;
using System.Linq;
using Unity.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
	#region Singleton
	/// <summary>
	/// Filled lazily by a scene search on first access, so it stays null if no GameManager exists
	/// in the scene.
	/// </summary>
	private static GameManager _instance;
	public static GameManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<GameManager>();
			}
			return _instance;
		}
	}
	#endregion

	#region Variables
	public GameObject[] cams;
	public Transform camBox;

	private int playerId;
	public PlayerController player;
	public Transform[] raceTracks;
	public PlayerController[] runners;

	public bool isRaceWithObstcls;
	public int idDistance;

	public int[] disRaces;
	public int[] disRacesWithObstcls;

	[Header("RaceInfo")]
	public float startTimer;
	public bool isStarted;
	public int missionLevel;
	public float raceTime;

	[Header("GUI")]
	public Text startTimerText;
	public Image startImage;
	public Slider disTraveled;
	public Image staminaBar;
	public Text speedText;
	public Button startButton;
	public GameObject controllPanel;
	public Button btnRunLeft;
	public Button btnRunRight;
	public Text raceTimeText;
	public Text raceRewardText;
	public GameObject wndGame;
	public GameObject wndWin;
	public GameObject wndLose;
	public Sprite startIcon;

	/// <summary>
	/// Cooldown after a run tap; while it is above zero both run buttons stay disabled.
	/// </summary>
	private float runButtonTimer;
	/// <summary>
	/// Side of the last accepted tap, so that when the cooldown ends the opposite button is the one
	/// enabled.
	/// </summary>
	private bool isRightBtn;

	public bool raceEnded;
	public int money;
	private TimeSpan timeSpan;
	private int camId;
	/// <summary>
	/// Set when a bot finishes or by CheatLoseLevel; it turns the player's own EndRace call into a
	/// loss.
	/// </summary>
	private bool isLose;

	public GameObject tapRun1;
	public GameObject tapRun2;
	public GameObject tap;
	#endregion

	#region Unity lifecycle
	private void OnDestroy()
	{
		// The event is static, so it is unsubscribed here to stop it calling a destroyed manager.
		GameEvents.OnWinLevel -= CheatWinLevel;
	}

	// Use this for initialization
	void Awake ()
	{
		// Activates the root object that carries GameEvents but hides all of its children.
		var canvasMenu = SceneManager.GetActiveScene().GetRootGameObjects().ToList().OfComponent<GameEvents>().FirstOrDefault();
		if (canvasMenu)
		{
			canvasMenu.gameObject.SetActive(true);
			var children = canvasMenu.gameObject.Children();
			children.ForEach(x => x.SetActive(false));
		}
		GameEvents.OnWinLevel += CheatWinLevel;
		money = PlayerPrefs.GetInt("money");
		missionLevel = PlayerPrefs.GetInt("level");
		isRaceWithObstcls = PlayerPrefs.GetInt("obstcl") == 1;
		idDistance = PlayerPrefs.GetInt("idRace");
		startTimer = 5;
		playerId = PlayerPrefs.GetInt("modelId");
		
		// Runner i follows raceTracks[i], so raceTracks needs at least as many entries as runners;
		// the player below is index 7, so at least eight runners are needed.
		for(int i = 0; i < runners.Length; i++)
		{
			runners[i].wayPoints = raceTracks[i].GetComponentsInChildren<Transform>();
			runners[i].idRunner = i;
		}

		runners[7].isBot = false;
		player = runners[7];
		camBox.parent = player.transform;
		camBox.position = player.transform.position;
		foreach(var runner in runners)
		{
			// The int overload of Random.Range excludes its upper bound, so each step adds -1 or
			// 0. For example, missionLevel 3 gives each stat 2 or 3.
			int level = missionLevel;
			do
			{
				level += UnityEngine.Random.Range(-1, 1);
			} while (level < 0);
			
			runner.dashLevel = level;
			level = missionLevel;
			do
			{
				level += UnityEngine.Random.Range(-1, 1);
			} while (level < 0);
			
			runner.staminaLevel = level;
			level = missionLevel;
			do
			{
				level += UnityEngine.Random.Range(-1, 1);
			} while (level < 0);
			
			runner.speedLevel = level;
			level = missionLevel;
			do
			{
				level += UnityEngine.Random.Range(-1, 1);
			} while (level < 0);
			
			runner.jumpSpeedLevel = level;
		}
		// The player's saved upgrades for the chosen model replace the random values; MenuManager
		// writes these keys per model id.
		player.dashLevel = PlayerPrefs.GetInt("dashLvl" + playerId);
		player.staminaLevel = PlayerPrefs.GetInt("staminaLvl" + playerId);
		player.speedLevel = PlayerPrefs.GetInt("speedLvl" + playerId);
	}

	private void CheatWinLevel()
	{
		EndRace(true);
	}
	public void CheatLoseLevel()
	{
		isLose = true;
		EndRace(true);
	}

	// Update is called once per frame
	void Update ()
	{
		// Progress is a fraction of the race length chosen by idDistance, an obstacle race's own
		// length when it has obstacles.
		disTraveled.value = player.distanceTravelled / (isRaceWithObstcls ? disRacesWithObstcls : disRaces)[idDistance];
		// Truncates to one decimal: a dash of 7.36 becomes 73, then 7.3.
		speedText.text = ((int) (player.dash * 10) / 10f).ToString() + " m/s";
		staminaBar.fillAmount = player.staminaCurrent / player.staminaMax;
		startImage.fillAmount = startTimer / 5;
		if(!isStarted)
		{
			if (startTimer > 0)
			{
				startTimerText.text = ((int) (startTimer * 10) / 10f).ToString();
				startTimer -= Time.deltaTime;
			}
			// Countdown windows: from 5 to 3 the button is disabled; from 3 to 1.5 it is red and
			// enabled; from 1.5 to 1 it is green and the bots get attention; from 1 to 0.02 the
			// player is forced into Attention.
			if (startTimer < 5 && startTimer > 3)
			{
				startButton.interactable = false;
				startImage.color = Color.white;
			}
			else if (startTimer < 3 && startTimer > 1.5f)
			{
				startButton.interactable = true;
				startButton.GetComponent<Image>().color = Color.red;
				startImage.color = Color.red;
			}
			else if(startTimer < 1.5f && startTimer >= 1)
			{
				startButton.GetComponent<Image>().color = Color.green;
				startImage.color = Color.green;
				tap.SetActive(true);
				foreach(var runner in runners)
				{
					if(runner.phase != PlayerController.RunPhase.Attention)
					{
						runner.attention = true;
					}
				}
			}
			else if(startTimer < 1 && startTimer > 0.02f)
			{
				player.phase = PlayerController.RunPhase.Attention;
				startButton.interactable = false;
				startButton.GetComponent<Image>().color = Color.white;
				startImage.color = Color.white;
				tap.SetActive(false);
			}
			else if(startTimer < 0.02f && !startButton.interactable)
			{
				startButton.interactable = true;
				startButton.GetComponent<Image>().color = Color.green;
				startImage.color = Color.green;
				startButton.GetComponent<Image>().sprite = startIcon;
				GetComponent<AudioSource>().Play();
				tap.SetActive(true);
				foreach(var runner in runners)
				{
					runner.march = true;
				}
			}
			else if(startTimer <= 0)
			{
				raceTime += Time.deltaTime;
			}
		}
		if(runButtonTimer > 0)
		{
			runButtonTimer -= Time.deltaTime;
		}
		else
		{
			// Cooldown over: the button opposite the last tap is enabled, with its matching tap
			// hint.
			btnRunLeft.interactable = isRightBtn;
			btnRunRight.interactable = !isRightBtn;
			tapRun1.SetActive(!isRightBtn);
			tapRun2.SetActive(isRightBtn);
			player.dontClick = true;
		}
		
	}
	#endregion

	public void SetPhase()
	{
		
		// Pressing during the countdown: with the timer at 4 the dash is divided by 4, and at 1.2
		// it is multiplied by 1.2. Only the first press counts, because it requires the Stop
		// phase.
		if(startTimer > 1)
		{
			if(player.phase == PlayerController.RunPhase.Stop)
			{
				player.phase = PlayerController.RunPhase.Attention;
				if(startTimer > 1.5f) player.dash /= startTimer;
				else player.dash *= startTimer;
			}
		}
		else if(startTimer <= 1)
		{
			player.phase = PlayerController.RunPhase.March;
			startButton.gameObject.SetActive(false);
			startTimerText.transform.parent.gameObject.SetActive(false);
			controllPanel.SetActive(true);
		}
	}

	/// <summary>
	/// A tap needs at least 10 stamina. Stamina cost and cooldown grow with race distance: 2 and
	/// 0.5 s, 5 and 1.5 s, or 10 and 3 s. Any other idDistance adds dash without cost or cooldown.
	/// </summary>
	public void AddSpeed(bool rBtn)
	{
		if(player.staminaCurrent >= 10)
		{
			player.dontClick = false;
			isRightBtn = rBtn;
			player.dash += player.speed;
			switch (idDistance)
			{
				case 0:
					player.staminaCurrent -= 2;
					runButtonTimer = 0.5f;
					break;
				case 1:
					player.staminaCurrent -= 5;
					runButtonTimer = 1.5f;
					break;
				case 2:
					player.staminaCurrent -= 10;
					runButtonTimer = 3f;
					break;
			}
			btnRunLeft.interactable = false;
			btnRunRight.interactable = false;
		}
	}

	public void ChangeCamera()
	{
		camId++;
		// Wraps around, so the calls cycle through every camera, with only one active at a time.
		if(camId == cams.Length)
		{
			camId = 0;
		}
		foreach(var cam in cams)
		{
			cam.SetActive(false);
		}
		cams[camId].SetActive(true);
	}

	public void SetTimeScale(int t)
	{
		Time.timeScale = t;
		if(t == 0)
		{
			// Counts pauses and resets to 0 at the third one.
			PlayerPrefs.SetInt("adsPause", PlayerPrefs.GetInt("adsPause", 0) + 1);
			if(PlayerPrefs.GetInt("adsPause") == 3) PlayerPrefs.SetInt("adsPause", 0);
		}
	}

	public void LoadLevel(int idLevel)
	{
		SceneManager.LoadScene(idLevel);
	}

	public void EndRace(bool isPlayer)
	{
		if(isPlayer)
		{
			if(!isLose)
			{
				PlayerPrefs.SetInt("adsRace", PlayerPrefs.GetInt("adsRace", 0) + 1);
				if(PlayerPrefs.GetInt("adsRace") >= 5) PlayerPrefs.SetInt("adsRace", 0);
				
				wndGame.SetActive(false);
				raceEnded = true;
				if(isPlayer)
				{
					wndWin.SetActive(true);
					// Reward is ceil((20 + sum of the three levels) × raceTime). Levels 1, 2 and 3
					// in 30.5 s give 26 × 30.5 = 793.
					money += Mathf.CeilToInt((20 + (player.dashLevel + player.staminaLevel + player.speedLevel)) * raceTime);
					PlayerPrefs.SetInt("money", money);
					raceRewardText.text = Mathf.CeilToInt((20 + (player.dashLevel + player.staminaLevel + player.speedLevel)) * raceTime).ToString();

					timeSpan = TimeSpan.FromSeconds(raceTime);
					// Milliseconds can take three digits, so 75.25 s shows as 01:15:250.
					raceTimeText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
					PlayerPrefs.SetFloat("raceTime" + idDistance, raceTime);
				}
			}
			else
			{
				wndGame.SetActive(false);
				wndLose.SetActive(true);
			}
		}
		else
		{
			isLose = true;
		}
	}
}
