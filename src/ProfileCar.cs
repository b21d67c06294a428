/*
 * A car tile on the profile screen. With a known id it shows the car's preview, title, level and
 * rating and marks the selected car; without one it shows a buy button. Clicking selects the car
 * in Hangar and refreshes all tiles; buying asks for confirmation, stores the new car and rebuilds
 * the profile.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using LitJson;

public class ProfileCar : MonoBehaviour, IPointerClickHandler
{
	public PreviewVehicle vehicle;
	public Text title;
	public Text level;
	public Text rating;
	public Button buy;
	public Image border;

	private string id;

	private void SetLevel()
	{
		// Redraws the level and rating labels when the language changes; skipped if the car is
		// gone from Core.cars.
		if (id != null && Core.cars != null && Core.cars.ContainsKey(id))
		{
			if (level)
			{
				level.text = Localization.Get("lvl") + " " + Core.cars[id]["rating"].ToString();
			}

			if (rating)
			{
				rating.text = Localization.Get("rating") + " " + Core.cars[id]["mmr"].ToString();
			}
		}	
	}

	public void Init(string id)
	{
		if (!string.IsNullOrEmpty(id) && Core.cars != null && Core.cars.ContainsKey(id))
		{
			this.id = id;

			vehicle.flagCode = Core.cars[id].ContainsKey("flag") ? Core.cars[id]["flag"].ToString() : string.Empty;
			vehicle.Construct(Core.cars[id]["car"], true);
			title.text = Core.cars[id]["title"].ToString();

			// Removing before adding keeps a repeated Init from subscribing twice.
			Localization.OnLangChangedEvent -= SetLevel;
			Localization.OnLangChangedEvent += SetLevel;
			level.text = Localization.Get("lvl") + " " + Core.cars[id]["rating"].ToString();
			rating.text = Localization.Get("rating") + " " + Core.cars[id]["mmr"].ToString();
			border.gameObject.SetActive(id == Hangar.SelectedCarID);
		}
		else
		{
			// Any id that is null, empty or unknown turns the tile into the buy tile.
			buy.gameObject.SetActive(true);
		}
	}

	public void Refresh()
	{
		if (!string.IsNullOrEmpty(id))
		{
			// A pending selectOnEnableCar takes priority over SelectedCarID when marking the
			// border.
			if (!string.IsNullOrEmpty(Hangar.selectOnEnableCar))
				border.gameObject.SetActive(id == Hangar.selectOnEnableCar);
			else
				border.gameObject.SetActive(id == Hangar.SelectedCarID);
		}
	}

	public void Buy()
	{
		// Both currencies must cover the price; otherwise the panel shows each shortfall clamped
		// at zero, e.g. 50 gold against a 100 price shows 50.
		if ((int)Core.user["gold"] < GameSettings.CarPriceGold ||
				(int)Core.user["silver"] < GameSettings.CarPriceSilver)
		{
			ConfirmPanel.Show(Localization.Get("no_currency"),
				null,
				Mathf.Max(GameSettings.CarPriceGold - (int)Core.user["gold"], 0),
				Mathf.Max(GameSettings.CarPriceSilver - (int)Core.user["silver"], 0));
		}
		else
		{
			ConfirmPanel.Show(Localization.Get("buy_car_confirm"), BuyConfirm, GameSettings.CarPriceGold, GameSettings.CarPriceSilver);
		}
	}

	public void BuyConfirm(bool state)
	{
		if (state)
		{
			PHP.Request(PHPAction.BuyCar, null, BuyCallback, true);
		}
	}

	void BuyCallback(JsonData response)
	{
		if (PHP.IsSuccess(response))
		{
			// The new car is keyed by its id, then Profile.Init rebuilds every tile, this one
			// included.
			Core.cars[response["car"]["id"].ToString()] = response["car"];

			Profile.Init();
		}
	}

	void OnDestroy()
	{
		// Unsubscribes so a destroyed tile is no longer called on language change.
		Localization.OnLangChangedEvent -= SetLevel;
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (!string.IsNullOrEmpty(id))
		{
			// Selecting again is skipped when this car already matches the pending or current
			// selection.
			if (!string.IsNullOrEmpty(Hangar.selectOnEnableCar))
			{
				if (id != Hangar.selectOnEnableCar)
				{
					Hangar.SelectCar(id);
					Profile.Refresh();
				}
			}
			else if (id != Hangar.SelectedCarID)
			{
				Hangar.SelectCar(id);
				Profile.Refresh();
			}
		}
	}
}
