/*
 * One phrase in the lab's list for the selected car. Init sets the text and loads the clip from
 * Resources under "Speech/". It then decides whether the phrase is open, meaning bought for this
 * car or free in both gold and silver, and either allows toggling or shows the price with the
 * toggle locked. Toggling adds the key to LabDetailsPanel.phrases or removes it, and saves. Buying
 * checks both currencies and asks for confirmation. It then sends the request, records the
 * purchase in currentCarPurchases, and refreshes the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using LitJson;

public class LabDetailPhrase : MonoBehaviour
{
	public Toggle toggle;
	public Localization text;
	public Button playButton;
	public Button buyButton;
	public Image goldImage;
	public Image silverImage;
	public Text priceText;
	
	public AudioSource audioSource;
	
	private bool isOpen;
	
	private Driver.Phrase phrase;
	
	public void Init(Driver.Phrase phrase, LabDetailsPhraseCategory category)
	{
		this.phrase = phrase;
		toggle.group = category.toggleGroup;
		text.SetPhrase(phrase.key);
		audioSource.clip = Resources.Load<AudioClip>("Speech/" + phrase.audio);
		audioSource.loop = false;
		// With no clip found there is nothing to play, so the play button is hidden.
		if (!audioSource.clip)
		{
			playButton.gameObject.SetActive(false);
		}
		if (Hangar.currentCarPurchases["phrases"].Contains(phrase.key) || ((int)Laboratory.labPhrases[phrase.key]["g"] == 0 && (int)Laboratory.labPhrases[phrase.key]["s"] == 0))
		{
			isOpen = true;
			buyButton.gameObject.SetActive(false);
			// An open phrase starts checked only if it is already in the chosen set.
			if (LabDetailsPanel.phrases.Contains(phrase.key))
			{
				toggle.isOn = true;
			}
		}
		else
		{
			if (LabDetailsPanel.phrases.Contains(phrase.key))
			{
				// A locked phrase is taken out of the chosen set, so only open phrases stay
				// chosen.
				LabDetailsPanel.phrases.Remove(phrase.key);
			}
			toggle.interactable = false;
			// A gold price is shown when it is non-zero; the silver price is shown only when gold
			// is zero.
			if ((int)Laboratory.labPhrases[phrase.key]["g"] != 0)
			{
				goldImage.gameObject.SetActive(true);
				priceText.text = Laboratory.labPhrases[phrase.key]["g"].ToString();
			}
			else
			{
				silverImage.gameObject.SetActive(true);
				priceText.text = Laboratory.labPhrases[phrase.key]["s"].ToString();
			}
		}
	}
	
	public void Play()
	{
		audioSource.Play();
	}
	
	public void Check(bool state)
	{
		if (state)
		{
			if (!LabDetailsPanel.phrases.Contains(phrase.key))
			{
				LabDetailsPanel.phrases.Add(phrase.key);
				LabDetailsPanel.SavePhrases();
			}
		}
		else
		{
			if (LabDetailsPanel.phrases.Contains(phrase.key))
			{
				LabDetailsPanel.phrases.Remove(phrase.key);
				LabDetailsPanel.SavePhrases();
			}
		}
	}
	
	public void Buy()
	{
		if (!isOpen)
		{
			int gold = (int)Laboratory.labPhrases[phrase.key]["g"];
			int silver = (int)Laboratory.labPhrases[phrase.key]["s"];
			// Both balances must cover their price; if either falls short, no_currency is shown
			// and nothing is sent.
			if ((int)Core.user["gold"] < gold || (int)Core.user["silver"] < silver)
			{
				ConfirmPanel.Show(Localization.Get("no_currency"));
				return;
			}
			ConfirmPanel.Show(Localization.Get("buy_phrase_confirm"), BuyConfirm, gold, silver);
		}
	}
	
	public void BuyConfirm(bool confirmed)
	{
		if (confirmed)
		{
			Gui.Loading(true, "loading");
			
			JsonData data = new JsonData();
			data["car"] = Hangar.SelectedCarID;
			data["key"] = phrase.key;
			PHP.Request(PHPAction.BuyPhrase, data, BuyCallback);
		}
	}
	
	void BuyCallback(JsonData responce)
	{
		if (PHP.IsSuccess(responce, true))
		{
			// The purchase is recorded even if this item was destroyed during the request; the
			// panel is refreshed only while the item still exists.
			Hangar.currentCarPurchases["phrases"].Add(phrase.key);
			
			if (this)
			{
				LabDetailsPanel.Refresh();
			}
		}
		// Loading is hidden on failure too, and when the item was destroyed during the request.
		Gui.Loading(false, "loading");
	}
}
