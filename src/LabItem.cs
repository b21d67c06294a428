/*
 * One tile in a laboratory list. It reads its DetailInfo from Hangar.currentDetails by key and
 * lays itself out by the owning LabPanel's type: Lab shows the owned count and sell price, Shop
 * the remaining stock and buy price, and Research the research price. Action dispatches to sell,
 * buy or research by the same type. Each action goes through DetailInfo and does nothing once the
 * key is gone. Refresh repeats Init with the stored key and panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class LabItem : MonoBehaviour
{
    [HideInInspector]
    public string key;

    public GameObject researchBack;
    public GameObject labBack, labOver;

    public Image icon;

    public Text levelText, countText;

    public Localization actionTitle;

    [Header("Buy")]
    public Button btnBuy;
    public Image buyGoldIcon, buySilverIcon, buyCrystalIcon;
    public Text buyPriceText;

    [Header("Sell")]
    public Button btnSell;
    public Image sellGoldIcon, sellSilverIcon, sellCrystalIcon;
    public Text sellPriceText;

    LabPanel panel;
    /// <summary>
    /// Looked up on every access, so it follows changes to currentDetails and returns null when the
    /// key is absent.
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

    public void Init(string key, LabPanel panel)
    {
        this.panel = panel;
        this.key = key;

        if (info)
        {
            // Research tiles use the research background; Lab and Shop tiles use the lab
            // background and overlay.
            researchBack.SetActive(panel.type == LabPanel.Type.Research);
            labBack.SetActive(panel.type != LabPanel.Type.Research);
            labOver.SetActive(panel.type != LabPanel.Type.Research);

            if (panel.type == LabPanel.Type.Lab)
            {
                countText.text = info.count.ToString();

                btnSell.gameObject.SetActive(true);

                Currency currency;
                // The sell price is the buy price times DetailSellPrice, rounded; a factor of 0.5
                // would turn 100 into 50. The icon follows the currency that GetBuyPrice reports.
                sellPriceText.text = Mathf.RoundToInt(info.GetBuyPrice(out currency) * GameSettings.DetailSellPrice).ToString();

                sellGoldIcon.gameObject.SetActive(currency == Currency.Gold);
                sellSilverIcon.gameObject.SetActive(currency == Currency.Silver);
                sellCrystalIcon.gameObject.SetActive(currency == Currency.Crystal);

                actionTitle.GetComponent<Text>().alignment = TextAnchor.MiddleRight;
                actionTitle.SetPhrase("sell");
            }
            else
            {
                btnBuy.gameObject.SetActive(true);

                actionTitle.GetComponent<Text>().alignment = TextAnchor.MiddleLeft;
                Currency currency;

                if (panel.type == LabPanel.Type.Shop)
                {
                    // Shows the remaining stock, for example a maximum of 5 with 2 owned shows 3.
                    countText.text = (info.maxCount - info.count).ToString();

                    buyPriceText.text = info.GetBuyPrice(out currency).ToString();

                    actionTitle.SetPhrase("buy");
                }
                else
                {
                    countText.gameObject.SetActive(false);

                    buyPriceText.text = info.GetResearchPrice(out currency).ToString();

                    actionTitle.SetPhrase("research");
                }

                buyGoldIcon.gameObject.SetActive(currency == Currency.Gold);
                buySilverIcon.gameObject.SetActive(currency == Currency.Silver);
                buyCrystalIcon.gameObject.SetActive(currency == Currency.Crystal);
            }



            levelText.text = info.rating + " " + Localization.Get("lvl");

            if (info.IsFlag)
            {
                SetIcon(Flag.Bundle.GetTexture(Hangar.currentCarPurchases["flag"].ToString()));
            }
            else
            {
                BundlesManager.Load<Sprite>("ic_" + info.detailName, SetIcon);
            }
        }
        else
        {
            // An unknown key only logs a warning and leaves the tile as it was.
            Debug.LogWarningFormat("LabItem with key '{0}' doesn't exists in Laboratory", key);
        }
    }

    public void Refresh()
    {
        Init(key, panel);
    }


    /// <summary>
    /// The sprite callback can arrive after the tile's image is gone, so a missing icon or a null
    /// sprite is ignored.
    /// </summary>
    public void SetIcon(Sprite image)
    {
        if (!icon)
        {
            return;
        }
        if (image && icon)
            icon.sprite = image;
    }


    public void ShowInfo()
    {
        panel.ShowInfo(info);
    }

    public void Action()
    {
        if (panel.type == LabPanel.Type.Lab)
        {
            Sell();
        }
        else if (panel.type == LabPanel.Type.Shop)
        {
            Buy();
        }
        else if (panel.type == LabPanel.Type.Research)
        {
            Research();
        }
    }

    public void Research()
    {
        if (info)
        {
            info.Research();
        }
    }

    public void FinishResearch()
    {
        if (info)
        {
            info.FinishResearch();
        }
    }

    public void Buy()
    {
        if (info)
        {
            info.Buy();
        }
    }

    /// <summary>
    /// Sells one copy unless told otherwise.
    /// </summary>
    public void Sell(int count = 1)
    {
        if (info)
        {
            info.Sell(count);
        }
    }

    public void Upgrade()
    {
        if (info)
        {
            info.Upgrade();
        }
    }
}
