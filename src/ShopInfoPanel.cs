/*
 * Pop-up describing one detail for the shop, lab or research list. Show stores the detail and list
 * type, turns on the loading indicator and loads the detail's Additional bundle. OnLoaded then
 * hides the indicator and fills the attribute rows, localized title and description, rating and
 * price, or shows a message when the bundle is null. The icon loads separately and can arrive
 * before or after. Action sells one copy, buys or researches according to the type passed to Show,
 * so Show must be called first.
 */
using System;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class ShopInfoPanel : MonoBehaviour
{
    public Text[] attrNames;
    public Text[] attrValues;
    public Text title, description, descpritionHeader;

    public Text rating;
    public Text price;
    public Image icon;
    public Image silver, gold;
    public Button changeFlagButton;

    public DetailInfo info;
    LabPanel.Type panelType;

    public void Show(DetailInfo info, LabPanel.Type panelType)
    {
        this.info = info;
        this.panelType = panelType;

        Gui.Loading(true, "loading");
        // The panel becomes visible only in OnLoaded, after this bundle arrives.
        BundlesManager.Load<Additional>(info.detailName, OnLoaded);

        if (info.IsFlag)
        {
            SetIcon(Flag.Bundle.GetTexture(Hangar.currentCarPurchases["flag"].ToString()));
        }
        else
        {
            BundlesManager.Load<Sprite>("ic_" + info.detailName, SetIcon);
        }
    }

    public void SetIcon(Sprite image)
    {
        if (icon)
            icon.sprite = image;
    }

    void OnLoaded(Additional detail)
    {
        Gui.Loading(false, "loading");

        if (detail)
        {
            gameObject.SetActive(true);

            changeFlagButton.gameObject.SetActive(info.IsFlag);

            detail.ImportAttributes();

            // Attributes fill rows in order up to the shorter of the two arrays, and any further
            // attributes are dropped: with 4 rows and 6 attributes, only the first 4 appear.
            int i = 0;
            foreach (var attr in detail.GetListOfParams())
            {
                if (attrNames.Length > i && attrValues.Length > i)
                {
                    attrNames[i].text = Localization.Get(attr.Key);
                    attrValues[i].text = attr.Value;
                    i++;
                }
            }

            // Rows left over from a previous detail are blanked, so 4 rows with 2 attributes clear
            // rows 2 and 3.
            for (int j = i; j < attrNames.Length; j++)
            {
                attrNames[j].text = string.Empty;
                attrValues[j].text = string.Empty;
            }

            // The description is JSON keyed by language. Text that does not parse, or a missing or
            // empty entry, clears the body and hides the header.
            try
            {
                JsonData descriptions = JsonMapper.ToObject(detail.description);
                if (descriptions.ContainsKey(Localization.CurrentLang) && !string.IsNullOrEmpty(descriptions[Localization.CurrentLang].ToString()))
                {
                    descpritionHeader.gameObject.SetActive(true);
                    description.text = descriptions[Localization.CurrentLang].ToString();
                }
                else
                {
                    description.text = string.Empty;
                    descpritionHeader.gameObject.SetActive(false);
                }
            }
            catch
            {
                description.text = string.Empty;
                descpritionHeader.gameObject.SetActive(false);
            }

            try
            {
                // The title follows the same language lookup, but failure only hides the title and
                // leaves its old text.
                JsonData titles = JsonMapper.ToObject(detail.title);
                if (titles.ContainsKey(Localization.CurrentLang) && !string.IsNullOrEmpty(titles[Localization.CurrentLang].ToString()))
                {
                    title.gameObject.SetActive(true);
                    title.text = titles[Localization.CurrentLang].ToString();
                }
                else
                {
                    title.gameObject.SetActive(false);
                }
            }
            catch
            {
                title.gameObject.SetActive(false);
            }

            rating.text = "+" + info.rating + " " + Localization.Get("to_rating");

            Currency currency;

            // Lab shows the scaled sell price the same way LabItem computes it, Shop the rounded
            // buy price, and any other type the research price.
            if (panelType == LabPanel.Type.Lab)
            {
                price.text = Mathf.RoundToInt(info.GetBuyPrice(out currency) * GameSettings.DetailSellPrice).ToString();
            }
            else if (panelType == LabPanel.Type.Shop)
            {
                price.text = Mathf.RoundToInt(info.GetBuyPrice(out currency)).ToString();
            }
            else
            {
                price.text = Mathf.RoundToInt(info.GetResearchPrice(out currency)).ToString();
            }

            // Only gold and silver icons exist here, so any other currency shows neither.
            gold.gameObject.SetActive(currency == Currency.Gold);
            silver.gameObject.SetActive(currency == Currency.Silver);
        }
        else
        {
            // A null bundle shows a message and leaves the panel hidden.
            ConfirmPanel.Show(Localization.Get("no_detail"));
        }
    }

    public void Action()
    {
        if (panelType == LabPanel.Type.Lab)
        {
            info.Sell(1);
        }
        else if (panelType == LabPanel.Type.Shop)
        {
            info.Buy();
        }
        else if (panelType == LabPanel.Type.Research)
        {
            info.Research();
        }
    }

    public void ChangeFlag()
    {
        FlagChanger.Init();
    }
}
