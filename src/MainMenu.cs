/*
 * Runs the main menu screen. On Start it requests the player state from the server and sets up the
 * currency counters, and it asks for updates on every start after the first. SetCurrency stores
 * new currency targets along with speeds that let each counter reach its target in
 * currencyChangeTime seconds, and Update steps the shown values toward those targets every frame.
 * OnBattleResult leaves a bonus in static fields, which the next Update shows once in the bonus
 * panel and then clears. BotMatch and TestCar refuse to start while in a Photon room or with an
 * unfinished vehicle, and otherwise load the War scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class MainMenu : MonoBehaviour
{
	public Text gold;
	public Text silver;
	public Text crystal;
	public GameObject randomBonusPanel;
	public Text randomBonusText;
	public GameObject randomBonusGoldIcon;
	public float currencyChangeTime = 1;

	public static MainMenu self;
	static int loadForAds = 0;
	/// <summary>
	/// This is static, so it survives scene reloads and skips GetUpdates only on the first Start.
	/// </summary>
	static bool firstLoad = true;

	/// <summary>
	/// These are static so OnBattleResult can set them when no menu instance exists; Update reads
	/// them and resets them.
	/// </summary>
	static int randomBonusGold = 0;
	static int randomBonusSilver = 0;

	/// <summary>
	/// The current fields are the targets, the last fields are the shown values, and the speed
	/// fields are units per second.
	/// </summary>
	float currentGold;
	float currentSilver;
	float currentCrystal;
	float lastGold;
	float lastSilver;
	float lastCrystal;
	float goldSpeed;
	float silverSpeed;
	float crystalSpeed;

	void Awake()
	{
		self = this;
	}

	void Start ()
	{
		var request = new JsonData();
		request["in"] = "menu";
		request["l"] = Localization.CurrentLang;
		PHP.Request(PHPAction.PlayerState, request, null, false);

		Resources.UnloadUnusedAssets();

		SetCurrency();
		if (!firstLoad) GetUpdates();
		firstLoad = false;
	}

	void Update ()
	{
		// Gold wins when both are set. Resetting both means the panel text is written once per
		// bonus.
		if (randomBonusGold > 0 || randomBonusSilver > 0)
		{
			randomBonusPanel.SetActive(true);
			if (randomBonusGold > 0)
			{
				randomBonusText.text = randomBonusGold.ToString();
				randomBonusGoldIcon.SetActive(true);
			}
			else {
				randomBonusText.text = randomBonusSilver.ToString();
				randomBonusGoldIcon.SetActive(false);
			}
			randomBonusGold = 0;
			randomBonusSilver = 0;
		}
		if (currentGold != lastGold || currentSilver != lastSilver || currentCrystal != lastCrystal)
		{
			if (currentGold != lastGold)
			{
				// MoveTowards never overshoots. Going from 100 to 200 with a change time of 1
				// gives a speed of 100 per second, which is about 1.7 per frame at 60 fps, so the
				// target is reached in about one second. The text shows the value truncated to an
				// int.
				lastGold = Mathf.MoveTowards(lastGold, currentGold, goldSpeed*Time.deltaTime);
				self.gold.text = ((int)lastGold).ToString();
			}
			if (currentSilver != lastSilver)
			{
				lastSilver = Mathf.MoveTowards(lastSilver, currentSilver, silverSpeed*Time.deltaTime);
				self.silver.text = ((int)lastSilver).ToString();
			}
			if (currentCrystal != lastCrystal)
			{
				lastCrystal = Mathf.MoveTowards(lastCrystal, currentCrystal, crystalSpeed*Time.deltaTime);
				self.crystal.text = ((int)lastCrystal).ToString();
			}
		}
	}

	public void OpenBot()
	{

	}

	public void OpenPVP()
	{

	}

	IEnumerator CheckForAds()
	{
		// Each call below the threshold only counts. At the threshold the count resets, and the
		// loop waits up to 11 one-second steps for the ad; the ad is shown only if it became
		// ready.
		if (loadForAds >= GameSettings.BattlesForAds)
		{
			
			loadForAds = 0;
			int seconds = 0;
			while (!Advertisement.IsReady("rewardedVideo"))
			{
				seconds++;
				yield return new WaitForSeconds(1);
				if (seconds > 10) break;
			}

			if (Advertisement.IsReady("rewardedVideo"))
			{
				var options = new ShowOptions { resultCallback = HandleAdsResult };
				Advertisement.Show("rewardedVideo", options);
			}
		}
		else
		{
			loadForAds ++;
		}
	}

	void HandleAdsResult (ShowResult result)
	{
		switch (result) {
		case ShowResult.Finished:
			break;
		case ShowResult.Skipped:
			break;
		case ShowResult.Failed:
			break;
		}
	}

	public void BotMatch(int map)
	{
		Resources.UnloadUnusedAssets();

		if (PhotonNetwork.inRoom)
		{
			ConfirmPanel.Show(Localization.Get("test_while_bid"));
			return;
		}
		if (!Hangar.self.editingVehicle.IsFinished())
		{
			ConfirmPanel.Show(Localization.Get("car_not_finished"));
			return;
		}
		Gui.Loading(true, "loading");
		// A bot match sets matchWithBot; TestCar clears it and also clears simulateEnemy.
		MatchController.matchWithBot = true;
		SceneManager.LoadScene("War");
	}

	public void TestCar(int map)
	{
		Resources.UnloadUnusedAssets();

		if (PhotonNetwork.inRoom)
		{
			ConfirmPanel.Show(Localization.Get("test_while_bid"));
			return;
		}
		if (!Hangar.self.editingVehicle.IsFinished())
		{
			ConfirmPanel.Show(Localization.Get("car_not_finished"));
			return;
		}
		Gui.Loading(true, "loading");
		MatchController.matchWithBot = false;
		MatchController.simulateEnemy = false;
		SceneManager.LoadScene("War");
	}

	public static void SetCurrency()
	{
		// Nothing happens without a user or a menu instance.
		if (Core.user != null && self)
		{
			if (self.gold)
			{
				self.currentGold = CWUtils.ToInt(Core.user["gold"]);
				// The speed is measured from the shown value, so a change that arrives
				// mid-animation still takes currencyChangeTime.
				self.goldSpeed = Mathf.Abs(self.currentGold - self.lastGold)/self.currencyChangeTime;
			}
			if (self.silver)
			{
				self.currentSilver = CWUtils.ToInt(Core.user["silver"]);
				self.silverSpeed = Mathf.Abs(self.currentSilver - self.lastSilver)/self.currencyChangeTime;
			}
			if (self.crystal)
			{
				self.currentCrystal = CWUtils.ToInt(Core.user["crystal"]);
				self.crystalSpeed = Mathf.Abs(self.currentCrystal - self.lastCrystal)/self.currencyChangeTime;
			}
		}
	}

	public static void GetUpdates()
	{
		PHP.Request(PHPAction.Updates, null, Core.OnUpdates, false);
	}

	public static void OnBattleResult(JsonData responce)
	{
		if (PHP.IsSuccess(responce, true))
		{
			// Only one bonus is recorded, and gold is checked before silver.
			if (responce.ContainsKey("gold"))
			{
				randomBonusGold = CWUtils.ToInt(responce["gold"]);
			}
			else if (responce.ContainsKey("silver"))
			{
				randomBonusSilver = CWUtils.ToInt(responce["silver"]);
			}

		}
	}
}
