/*
 * A grid cell of HangarDetails: either one owned part, or an empty filler when Init gets no key.
 * With a key, it subscribes to language changes to rebuild its level text, shows the count, and
 * loads its icon. The flag part takes the car's flag from the flag bundle, and any other part
 * loads a sprite named "ic_" plus its detail name. Clicking toggles the selection through
 * Hangar.SelectDetail, and IsSelected recolours the cell's Image.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class HangarItem : MonoBehaviour, IPointerClickHandler
{
	public GameObject back;
	public GameObject over;
	public Image icon;
	
	public Color idle;
	public Color selected;
	
	public Text level;
	public Text count;
	
	public string key;
	
	public int currentCount;
	
	private bool isSelected;
	public bool IsSelected
	{
		get
		{
			return isSelected;
		}
		set
		{
			isSelected = value;
			GetComponent<Image>().color = isSelected ? selected : idle;
		}
	}
	
	/// <summary>
	/// Looked up afresh from Hangar.currentDetails on every access; returns null once the key is no
	/// longer there. Init and SetLevel expect the key to be present.
	/// </summary>
	public DetailInfo info
	{
		get
		{
			if (Hangar.currentDetails.ContainsKey(key))
			{
				return Hangar.currentDetails[key];
			}
			return null;
		}
	}
	
	private void SetLevel()
	{
		if (level) level.text = info.data["r"] + " " + Localization.Get("lvl", Localization.CaseVariant.Normal);
	}

	private void OnDestroy()
	{
		Localization.OnLangChangedEvent -= SetLevel;
	}
	
	public void Init(string key = null)
	{
		if (!string.IsNullOrEmpty(key))
		{
			this.key = key;
			// Removing before adding keeps a single subscription when Refresh calls Init again.
			Localization.OnLangChangedEvent -= SetLevel;
			Localization.OnLangChangedEvent += SetLevel;
			
			level.text = info.data["r"] + " " + Localization.Get("lvl", Localization.CaseVariant.Normal);
			
			currentCount = info.currentCount;
			count.text = "x" + currentCount;
			
			if (info.IsFlag)
			{
				Hangar.flagItem = this;
				// If reading the car's flag or its texture throws, the default flag is shown
				// instead.
				try
				{
					SetIcon(Flag.Bundle.GetTexture(Hangar.currentCarPurchases["flag"].ToString()));
				}
				catch
				{
					SetIcon(Flag.Bundle.GetTexture(GameSettings.DefaultFlag));
				}
			}
			else
			{
				BundlesManager.Load<Sprite>("ic_" + info.detailName, SetIcon);
			}
		}
		else
		{
			back.SetActive(false);
			over.SetActive(false);
		}
	}
	
	public void SetIcon(Sprite image)
	{
		// SetIcon is also a bundle-load callback, so it may arrive after this item was destroyed;
		// Unity's destroyed-object check makes it return early.
		if (!this)
		{
			return;
		}
		
		if (image && icon)
		{
			icon.sprite = image;
			icon.color = Color.white;
		}
	}
	
	public void Refresh()
	{
		Init(key);
	}
	
	public void Click()
	{
		if (!string.IsNullOrEmpty(key))
		{
			if (!IsSelected)
			{
				Hangar.SelectDetail(this);
			}
			else
			{
				// Clicking a selected item clears the selection, and a filler cell always clears
				// it.
				Hangar.SelectDetail(null);
			}
		}
		else
		{
			Hangar.SelectDetail(null);
		}
	}
	
	public void OnPointerClick(PointerEventData eventData)
	{
		this.Click();
	}
}
