/*
 * Runs the menu and shop on top of PlayerPrefs, the store that the race scene reads. Start loads
 * money, the equipped model, owned models, per-model skill levels and best race times into fields.
 * Buttons then change only these fields, and Save writes them back. Update redraws every label,
 * bar and the buy/select state each frame from the fields. StartGame stores the chosen level and
 * loads scene 1, where GameManager picks the values up.
 */
using System;
using System.Linq;
using Unity.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour {

	[SerializeField] GameObject canvasLoading;
	
	[Space(20)]
	public int money;
	public int selectedLevel;
	public int selectedModel;
	/// <summary>
	/// modelId is the equipped model; selectedModel is only the one previewed in the shop until it
	/// is bought or selected.
	/// </summary>
	public int modelId;
	public int[] modelPrices;
	public bool[] boughtModels;
	public GameObject[] models;

	public Text levelText;
	public Text moneyText;
	public Text[] racesTime;

	public Button buyOrSelectButton;
	public Text price;
	public Text btnBuyText;
	TimeSpan timeSpan;

	//	Skills
	public int[] staminaLvl;
	public int[] speedLvl;
	public int[] dashLvl;
	public Image staminaBar;
	public Image speedBar;
	public Image dashBar;

	public int[] pricesSkills;

	public Text staminaPrice;
	public Text speedPrice;
	public Text dashPrice;

	private void OnDestroy()
	{
		GameEvents.OnAddMoney -= CheatAddMoney;
		GameEvents.OnClearPrefs -= CheatClearPrefs;
	}

	void Start () {
		var canvasMenu = SceneManager.GetActiveScene().GetRootGameObjects().ToList().OfComponent<GameEvents>().FirstOrDefault();
		if (canvasMenu)
		{
			canvasMenu.gameObject.SetActive(true);
			var children = canvasMenu.gameObject.Children();
			children.ForEach(x => x.SetActive(false));
		}
		GameEvents.OnAddMoney += CheatAddMoney;
		GameEvents.OnClearPrefs += CheatClearPrefs;
		
		// Shows a loading canvas until BootLoader reports it has loaded, then removes all
		// listeners on that event.
		if (!BootLoader.Instance.IsLoaded) {
			canvasLoading.SetActive(true);
			BootLoader.Instance.OnLoaded.AddListener(delegate() {
				BootLoader.Instance.OnLoaded.RemoveAllListeners();
				canvasLoading.SetActive(false);
			});
		}
		
		money = PlayerPrefs.GetInt("money", 0);
		// Writes the money back so the key exists even on a first run.
		PlayerPrefs.SetInt("money", money);
		modelId = selectedModel = PlayerPrefs.GetInt("modelId");
		selectedLevel = PlayerPrefs.GetInt("level", 1);

		boughtModels = new bool[models.Length];
		for(int i = 0; i < models.Length; i++)
		{
			boughtModels[i] = PlayerPrefs.GetInt("bModels_" + i) != 0;
		}
		// Model 0 is always owned, whatever is saved.
		boughtModels[0] = true;
		foreach(var model in models)
		{
			model.SetActive(false);
		}
		models[modelId].SetActive(true);
		for(int i = 0; i < racesTime.Length; i++)
		{
			timeSpan = TimeSpan.FromSeconds(PlayerPrefs.GetFloat("raceTime" + i));
			racesTime[i].text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Minutes, timeSpan.Seconds, timeSpan.Milliseconds);
		}
		for(int i = 0; i < staminaLvl.Length; i++)
		{
			staminaLvl[i] = PlayerPrefs.GetInt("staminaLvl" + i);
		}
		// Every skill loop is bounded by staminaLvl.Length, so speedLvl and dashLvl need at least
		// as many entries.
		for(int i = 0; i < staminaLvl.Length; i++)
		{
			speedLvl[i] = PlayerPrefs.GetInt("speedLvl" + i);
		}
		for(int i = 0; i < staminaLvl.Length; i++)
		{
			dashLvl[i] = PlayerPrefs.GetInt("dashLvl" + i);
		}
	}

	private void CheatClearPrefs()
	{
		SceneManager.LoadScene(0);
	}

	private void CheatAddMoney(int value)
	{
		money += value;
		Save();
	}

	void Update () {
		if(Input.GetKeyDown(KeyCode.S))
		{
			// Clears the saved data only; the fields already loaded stay until Save rewrites them.
			PlayerPrefs.DeleteAll();
		}
		moneyText.text = money.ToString();
		levelText.text = selectedLevel.ToString();

		price.text = modelPrices[selectedModel].ToString();

		// Skill levels run from 0 to 8; the price shown is pricesSkills at the current level, so
		// that array needs eight entries.
		staminaBar.fillAmount = (float)staminaLvl[modelId] / 8;
		speedBar.fillAmount = (float)speedLvl[modelId] / 8;
		dashBar.fillAmount = (float) dashLvl[modelId] / 8;
		if(staminaLvl[modelId] < 8)
			staminaPrice.text = pricesSkills[staminaLvl[modelId]].ToString();
		else
			staminaPrice.text = "MAX";
		if(speedLvl[modelId] < 8)
			speedPrice.text = pricesSkills[speedLvl[modelId]].ToString();
		else
			speedPrice.text = "MAX";
		if(dashLvl[modelId] < 8)
			dashPrice.text = pricesSkills[dashLvl[modelId]].ToString();
		else
			dashPrice.text = "MAX";

		if(boughtModels[selectedModel])
		{
			price.gameObject.SetActive(false);
			if(selectedModel == modelId)
			{
				btnBuyText.text = "SELECTED";
				btnBuyText.gameObject.SetActive(true);
				buyOrSelectButton.interactable = false;
			}
			else
			{
				btnBuyText.text = "SELECT";
				btnBuyText.gameObject.SetActive(true);
				buyOrSelectButton.interactable = true;
			}
		}
		else
		{
			price.gameObject.SetActive(true);
			btnBuyText.gameObject.SetActive(false);
			buyOrSelectButton.interactable = true;
		}
	}

	public void ChangeSelectedModel(int side)
	{
		selectedModel += side;
		// Wraps one step past either end, so side is expected to be -1 or +1.
		if(selectedModel < 0) selectedModel = models.Length - 1;
		if(selectedModel == models.Length) selectedModel = 0;

		foreach(var model in models)
		{
			model.SetActive(false);
		}
		models[selectedModel].SetActive(true);
	}
	public void BuyOrSelectModel()
	{
		// An owned model is just equipped; an unowned one is bought only if money covers its
		// price, otherwise nothing changes.
		if(boughtModels[selectedModel])
		{
			modelId = selectedModel;
			Save();
		}
		else if(money >= modelPrices[selectedModel])
		{
			money -= modelPrices[selectedModel];
			modelId = selectedModel;
			boughtModels[selectedModel] = true;
			Save();
		}
	}
	//	From 1 to 10;
	public void ChangeLevel(int side)
	{
		selectedLevel += side;
		if(selectedLevel < 1) selectedLevel = 10;
		if(selectedLevel > 10) selectedLevel = 1;		
	}

	public void SelectRace(int idRace)
	{
		// Stored as the race distance id that GameManager reads into idDistance.
		PlayerPrefs.SetInt("idRace", idRace);
	}

	public void StartGame()
	{
		PlayerPrefs.SetInt("level", selectedLevel);
		SceneManager.LoadScene(1);
	}

	public void Save()
	{
		PlayerPrefs.SetInt("money", money);
		PlayerPrefs.SetInt("modelId", modelId);
		for(int i = 0; i < models.Length; i++)
		{
			PlayerPrefs.SetInt("bModels_" + i, boughtModels[i] ? 1 : 0);
		}
		for(int i = 0; i < staminaLvl.Length; i++)
		{
			PlayerPrefs.SetInt("staminaLvl" + i, staminaLvl[i]);
		}
		for(int i = 0; i < staminaLvl.Length; i++)
		{
			PlayerPrefs.SetInt("speedLvl" + i, speedLvl[i]);
		}
		for(int i = 0; i < staminaLvl.Length; i++)
		{
			PlayerPrefs.SetInt("dashLvl" + i, dashLvl[i]);
		}
	}
	public void ExitShop()
	{
		// Discards the preview and shows the equipped model again.
		selectedModel = modelId;
		foreach(var model in models)
		{
			model.SetActive(false);
		}
		models[modelId].SetActive(true);
	}

	public void UpgradeSkill(int idSkill)
	{
		switch(idSkill)
		{
			case 0:
				// An upgrade needs a level below 8 and enough money. It charges the price for the
				// current level, then raises the level by one.
				if(staminaLvl[modelId] < 8 && money >= pricesSkills[staminaLvl[modelId]])
				{
					money -= pricesSkills[staminaLvl[modelId]];
					staminaLvl[modelId]++;
					// Counts upgrades and resets to 0 at the fifth one.
					PlayerPrefs.SetInt("adsStats", PlayerPrefs.GetInt("adsStats", 0) + 1);
					if(PlayerPrefs.GetInt("adsStats") == 5) PlayerPrefs.SetInt("adsStats", 0);
					Save();
				}
				break;
			case 1:
				if(speedLvl[modelId] < 8 && money >= pricesSkills[speedLvl[modelId]])
				{
					money -= pricesSkills[speedLvl[modelId]];
					speedLvl[modelId]++;
					PlayerPrefs.SetInt("adsStats", PlayerPrefs.GetInt("adsStats", 0) + 1);
					if(PlayerPrefs.GetInt("adsStats") == 5) PlayerPrefs.SetInt("adsStats", 0);
					Save();
				}
				break;
			case 2:
				if(dashLvl[modelId] < 8 && money >= pricesSkills[dashLvl[modelId]])
				{
					money -= pricesSkills[dashLvl[modelId]];
					dashLvl[modelId]++;
					PlayerPrefs.SetInt("adsStats", PlayerPrefs.GetInt("adsStats", 0) + 1);
					if(PlayerPrefs.GetInt("adsStats") == 5) PlayerPrefs.SetInt("adsStats", 0);
					Save();
				}
				break;
		}
	}

	public void EnterInShop()
	{
		// Counts shop visits and resets to 0 at the sixth one.
		PlayerPrefs.SetInt("adsShop", PlayerPrefs.GetInt("adsShop", 0) + 1);
		if(PlayerPrefs.GetInt("adsShop") == 6) PlayerPrefs.SetInt("adsShop", 0);
	}

	public void Reward()
	{
		// Adds the remote value stored under "reward0", cut to an int, and saves at once.
		money += (int)RemoteConfig.GetDelay("reward0", false);
		Save();
	}
}
