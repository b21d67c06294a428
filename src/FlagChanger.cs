/*
 * Lets the player choose and buy a flag for the selected car. Init fills the grid with one toggle
 * item per sprite in the flag bundle, and each item reports its choice through Select into the
 * shared static selectedFlag. Buy asks for confirmation and then sends the purchase request. A
 * successful reply hides the panel and hands the flag to Hangar, while a failed one rebuilds the
 * list. OnAwake must have run first, because every static method goes through self.
 */
using UnityEngine;
using LitJson;
using UnityEngine.UI;

public class FlagChanger : MonoBehaviour, IAwakeable
{
	static FlagChanger self;
	static string selectedFlag;

	public Text price;
	public FlagChangerItem itemPrefab;
	public Transform grid;
	public ToggleGroup group;

	public void OnAwake()
	{
		self = this;
	}
	public void OnStart()
	{
	}

	public static void Init()
	{
		self.gameObject.SetActive(true);
		self.grid.RemoveChildren();

		// selectedFlag starts as the car's current flag, so Buy does nothing until a different
		// item is chosen.
		selectedFlag = Hangar.currentCarPurchases["flag"].ToString();
		self.price.text = GameSettings.FlagPrice.ToString();

		foreach (Sprite sprite in Flag.Bundle.textures)
		{
			FlagChangerItem item = CWUtils.Instantiate<FlagChangerItem>(self.itemPrefab, self.grid, true, true, true);
			item.toggle.group = self.group;
			if (selectedFlag == sprite.name)
			{
				// The current flag's item is switched on after a delay instead of at once; see
				// FlagChangerItem.SetOnDelayed.
				item.SetOnDelayed();
			}
			item.back.sprite = sprite;
			item.key = sprite.name;
		}
	}

	public static void Select (string flag)
	{
		selectedFlag = flag;
	}

	public void Buy()
	{
		// Confirmation is asked only for a non-empty choice that differs from the flag the car
		// already has.
		if (!string.IsNullOrEmpty(selectedFlag) && selectedFlag != Hangar.currentCarPurchases["flag"].ToString())
		{
			ConfirmPanel.Show(Localization.Get("flag_change_confirm"), OnFlagConfirmed, GameSettings.FlagPrice, 0, 0);
		}
	}
	
	private void OnFlagConfirmed(bool confirmed)
	{
		if (confirmed)
		{
			Gui.Loading(true, "loading");
			JsonData data = new JsonData();
			data["car"] = Hangar.SelectedCarID;
			data["key"] = selectedFlag;
			PHP.Request(PHPAction.BuyFlag, data, FlagBuyCallback);
		}
	}
	
	private static void FlagBuyCallback(JsonData responce)
	{
		Gui.Loading(false, "loading");
		if (PHP.IsSuccess(responce, true))
		{
			self.gameObject.SetActive(false);
			Hangar.FlagChanged(selectedFlag);
		}
		else
		{
			// On failure the grid is rebuilt, and selectedFlag is reset to the car's stored flag.
			Init();
		}
	}
}
