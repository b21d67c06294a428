/*
 * Drives one shop tile, which is either a store product or a free currency reward for watching an
 * ad. Both Init overloads read the same JSON array: price at index 0 or a localized string, count
 * at 1, bonus at 2 and an action flag at 3. They pick the currency icon from the product id
 * prefix. InitForAds marks the tile as an ad tile. Buy then runs CheckForAds, and after a finished
 * video the server is asked for the reward.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using LitJson;

public class ProductPanel : MonoBehaviour
{
	public Text count;
	public Text bonus;
	public Text price;
	public GameObject action;
	public Image goldImage;
	public Image silverImage;
	public Image crystalImage;

	string id;

	bool forAd;
	bool isGold;
	public void Init(string id, string localizedPrice, JsonData data)
	{
		this.id = id;
		this.price.text = localizedPrice;
		this.count.text = data[1].ToString();
		this.bonus.text = "+"+data[2];
		// The bonus is hidden when it is zero, and the action marker is shown when its flag is
		// nonzero.
		this.bonus.gameObject.SetActive((int)data[2] != 0);
		this.action.gameObject.SetActive((int)data[3] != 0);
		// An id without any of the three prefixes shows no currency icon.
		this.goldImage.gameObject.SetActive(id.StartsWith(Application.identifier+".gold"));
		this.silverImage.gameObject.SetActive(id.StartsWith(Application.identifier+".silver"));
		this.crystalImage.gameObject.SetActive(id.StartsWith(Application.identifier+".crystal"));
	}

	public void Init(string id, JsonData data)
	{
		this.id = id;
		// The price text is built from the raw value followed by " $".
		this.price.text = data[0]+" $";
		this.count.text = data[1].ToString();
		this.bonus.text = "+"+data[2];
		this.bonus.gameObject.SetActive((int)data[2] != 0);
		this.action.gameObject.SetActive((int)data[3] != 0);
		this.goldImage.gameObject.SetActive(id.StartsWith(Application.identifier+".gold"));
		this.silverImage.gameObject.SetActive(id.StartsWith(Application.identifier+".silver"));
		this.crystalImage.gameObject.SetActive(id.StartsWith(Application.identifier+".crystal"));
	}

	public void InitForAds(bool isGold)
	{
		forAd = true;
		this.isGold = isGold;
		this.bonus.gameObject.SetActive(false);
		this.action.gameObject.SetActive(false);
		this.count.text = isGold ? GameSettings.GoldForAds.ToString() : GameSettings.SilverForAds.ToString();
		this.price.text = Localization.Get("free");
		// The crystal image is not touched here.
		this.goldImage.gameObject.SetActive(isGold);
		this.silverImage.gameObject.SetActive(!isGold);
	}

	public void Buy()
	{
		if (forAd)
		{
			// forAd stays false for tiles set up by Init, so those go to Purchaser.
			StartCoroutine(CheckForAds());
		}
		else
		{
			Purchaser.BuyProduct(id);
		}
	}

	IEnumerator CheckForAds()
	{
		Gui.Loading(true, "loading");
		int seconds = 0;
		// This waits up to 11 one-second steps for the video while the loading overlay is shown.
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
		else
		{
			ConfirmPanel.Show(Localization.Get("ad_result_not_ready"));
		}
		Gui.Loading(false, "loading");
	}
	
	void HandleAdsResult (ShowResult result)
	{
		switch (result) {
		case ShowResult.Finished:
			Gui.Loading(true, "loading");
			var request = new JsonData();
			// The isGold flag tells the server whether to grant gold or silver.
			request["gold"] = isGold;
			PHP.Request(PHPAction.RewardForAds, request, RewardForAdsCallback);
			break;
		case ShowResult.Skipped:
			ConfirmPanel.Show(Localization.Get("ad_result_skipped"));
			break;
		case ShowResult.Failed:
			ConfirmPanel.Show(Localization.Get("ad_result_failed"));
			break;
		}
	}

	void RewardForAdsCallback(JsonData responce)
	{
		// The loading overlay opened on Finished is closed once the response has been passed to
		// IsSuccess.
		PHP.IsSuccess(responce, true);
		Gui.Loading(false, "loading");
	}
}
