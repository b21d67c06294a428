/*
 * Wraps one detail, keyed into Laboratory.labData, with the player's count, level and research
 * timer for it, and exposes the lab's prices and limits. Research, Buy, Upgrade, Sell and
 * FinishResearch each check local rules first. Each then opens ConfirmPanel with its matching
 * *Confirm method as the callback. On a yes, that method shows the loading indicator and posts the
 * selected car and this key to the server. Every request returns into BuyCallback, which hides the
 * indicator, applies the reply through Refresh and updates Hangar, Laboratory and LabDetailsPanel.
 */
using UnityEngine;
using LitJson;


public class DetailInfo
{
    public string key;
    public int currentCount;
    public int count;
    public int maxCount;
    public int level;
    public int maxLevel;
    public int rating;
    /// <summary>
    /// Timestamp
    /// </summary>
    public int researchEndTime;
    public bool IsOpened;
    public bool researched;
    public DetailType type;

    public int categoryIndex = -1;
    public int subCategoryIndex = -1;

    /// <summary>
    /// Number of pieces chosen in Sell, kept until SellConfirm sends it to the server.
    /// </summary>
    int sell_count;

    public DetailInfo(string key)
    {
        this.key = key;

        // data is looked up through key, so key must be set first and must exist in
        // Laboratory.labData.
        rating = CWUtils.ToInt(data["r"]);

        SetType();        
    }

    public int crystal { get { return data != null ? (int)data["cr"] : 0; } }
    public int buyCrystal { get { return data != null ? (int)data["bcr"] : 0; } }
    /// <summary>
    /// Every price, limit and parent link is read live from this lab entry on each access, not
    /// cached.
    /// </summary>
    public LitJson.JsonData data { get { return Laboratory.labData[key]; } }

    public string detailName
    {
        get
        {
            // A key "abc" at level 3 gives "abc-3"; at level 0 or 1 it gives the bare key.
            return key + (level > 1 ? "-" + level : string.Empty);
        }
    }

    #region Proparties

    public int freeCount
    {
        get
        {
            return data == null ? 0 : (int)data["c"];
        }
    }

    public bool IsFlag
    {
        get { return key == "flag"; }
    }

    public DetailInfo parent
    {
        get 
        {
            // Yields null when the parent key is not among the hangar's current details; the
            // implicit bool operator lets callers test the result directly.
            return Hangar.currentDetails.ContainsKey(data["p"].ToString()) ? 
                Hangar.currentDetails[data["p"].ToString()] : null;
        } 
    }

    #endregion

    public void SetType()
    {
        // Looks for the sub-category whose labHierarchy value is the top ancestor's key and parses
        // that entry's key into subCategoryIndex. If nothing matches, the index stays -1, the
        // second loop never reaches it, and categoryIndex and type keep their defaults.
        var main = GetMainParent();
        foreach(var sc in Laboratory.labHierarchy.Keys) 
        {
            if(main == Laboratory.labHierarchy[sc].ToString() && 
                int.TryParse(sc, out subCategoryIndex)) 
            {
                break;
            }
        }

        // labCategs is matched by position, not by key. Its entry at enumeration index
        // subCategoryIndex supplies the text before the first dot as categoryIndex, and the second
        // dot-separated part of its value as type, so a value "x.2" gives (DetailType)2.
        var i = 0;
        foreach(var c in Laboratory.labCategs.Keys) 
        {
            if(i == subCategoryIndex) 
            {
                categoryIndex = c.ToString().Split('.')[0].ToInt(-1);
                var args = Laboratory.labCategs[c].ToString().Split('.');
                type = (DetailType)args[1].ToInt(0);
                break;
            }
            i++;
        }
    }

    /// <summary>
    /// Follows "p" links through Laboratory.labData until a link is "0", then returns the last key
    /// reached. For a chain a → b → "0", a yields b, and b yields its own key.
    /// </summary>
    public string GetMainParent()
    {
        string parId = data["p"].ToString();
        if(parId == "0") 
        {
            return key;
        }
        else 
        {
            while(Laboratory.labData[parId]["p"].ToString() != "0") 
            {
                parId = Laboratory.labData[parId]["p"].ToString();
            }
        }

        return parId;
    }

    #region Methods

    public void Refresh(int count, int level, int researchEndTime = 0, bool researched = true)
    {
        this.count = count;
        this.level = level;
        this.researchEndTime = researchEndTime;
        this.researched = researched;

        // The detail counts as opened only when research is marked done and its end time has
        // already passed on the local clock.
        this.IsOpened = researched ? researchEndTime <= CWUtils.GetTimeStamp() : false;

        // A timer still running registers this detail with Laboratory as the item being
        // researched.
        if(researchEndTime > CWUtils.GetTimeStamp())
        {
            Laboratory.SetResearchingItem(this);
        }

        maxLevel = 1;
        if(data.ContainsKey("l"))
        {
            // Each entry of "l" is one upgrade step, so three entries give maxLevel 4; with no "l"
            // the detail stays at level 1.
            maxLevel = data["l"].Count + 1;
        }

        maxCount = (int)data["m"];
    }

    public bool AvailableForResearch()
    {
        // A detail with no parent in the hangar is always available; otherwise its parent must be
        // researched.
        if(parent)
        {
            return parent.researched;
        }

        return true;
    }

    public bool HasMoneyForResearch()
    {
        // The research prices "g", "s" and crystal must each be covered by the user's gold, silver
        // and crystal.
        var g = (int)data["g"];
        var s = (int)data["s"];

        if((int)Core.user["gold"] < g ||
            (int)Core.user["silver"] < s ||
            (int)Core.user["crystal"] < crystal)
        {
            return false;
        }

        return true;
    }

    public bool HasMoneyForBuy()
    {
        // Buying uses its own price set: "bg", "bs" and buyCrystal.
        var g = (int)data["bg"];
        var s = (int)data["bs"];

        if((int)Core.user["gold"] < g ||
            (int)Core.user["silver"] < s ||
            (int)Core.user["crystal"] < buyCrystal)
        {
            return false;
        }

        return true;
    }

    public void FinishResearch() 
    {
        var timestamp = CWUtils.GetTimeStamp();
        if(data != null && researchEndTime > timestamp) 
        {
            // The gold price comes from the seconds left, converted by CWUtils.TimeToGold.
            var goldPrice = CWUtils.TimeToGold(Hangar.currentDetails[key].researchEndTime - timestamp);
            if((int)Core.user["gold"] < goldPrice)
            {
                ConfirmPanel.Show(Localization.Get("no_currency"), null);
                return;
            }

            ConfirmPanel.Show(Localization.Get("finish_research_confirm"), FinishResearchConfirm, goldPrice, 0, 0);
        }
    }

    public void FinishResearchConfirm(bool confirmed) 
    {   
        if(confirmed)
        {
            Gui.Loading(true);

            var request = new JsonData();
            request["car"] = Hangar.SelectedCarID;
            request["key"] = key;

            PHP.Request(PHPAction.FinishResearch, request, BuyCallback);
        }
    }

    public void Research() 
    {
        // Only one research may run at a time; a detail already researched does nothing.
        if(Laboratory.IsResearchInProgress()) 
        {
            ConfirmPanel.Show(Localization.Get("another_research_in_progress"), null);
            return;
        }

        if(data != null && !researched)
        {
            if(!HasMoneyForResearch())
            {
                ConfirmPanel.Show(Localization.Get("no_currency"), null);
                return;
            }

            var g = (int)data["g"];
            var s = (int)data["s"];

            ConfirmPanel.Show(Localization.Get("research_confirm"), ResearchConfirm, g, s, crystal);
        }
    }

    public void ResearchConfirm(bool confirmed) 
    {
        if(confirmed)
        {
            Gui.Loading(true);

            var request = new JsonData();
            request["car"] = Hangar.SelectedCarID;
            request["key"] = key;

            PHP.Request(PHPAction.ResearchDetail, request, BuyCallback);
        }
    }

    public void Buy()
    {
        if(data != null) 
        {
            // maxCount is the "m" limit that Refresh copied from the lab data.
            if(count >= maxCount) 
            {
                ConfirmPanel.Show(Localization.Get("detail_max_count"), null);
                return;
            }

            if(!HasMoneyForBuy())
            {
                ConfirmPanel.Show(Localization.Get("no_currency"), null);
                return;
            }

            var g = (int)data["bg"];
            var s = (int)data["bs"];

            ConfirmPanel.Show(Localization.Get("buy_detail_confirm"), BuyConfirm, g, s, buyCrystal);
        }       
    }

    public void BuyConfirm(bool confirmed) 
    {
        if(confirmed) 
        {
            Gui.Loading(true);

            var request = new JsonData();
            request["car"] = Hangar.SelectedCarID;
            request["key"] = key;

            PHP.Request(PHPAction.BuyDetail, request, BuyCallback);
        }
    }

    public void Upgrade() 
    {
        // Only levels 1 to maxLevel - 1 can upgrade, which keeps level - 1 inside the "l" array;
        // upgrades cost gold and silver only.
        if(data != null && level > 0 && level < maxLevel) 
        {
            // уровни для детали начинаются с 1 только не начинаются с 0
            var g = (int)data["l"][level - 1]["g"];
            var s = (int)data["l"][level - 1]["s"];

            if((int)Core.user["gold"] < g ||
                (int)Core.user["silver"] < s) 
            {
                ConfirmPanel.Show(Localization.Get("no_currency"), null);
                return;
            }

            ConfirmPanel.Show(Localization.Get("upgrade_detail_confirm"), UpgradeConfirm, g, s, 0);
        }
    }

    public void UpgradeConfirm(bool confirmed) 
    {   
        if(confirmed) 
        {
            Gui.Loading(true);

            var request = new JsonData();
            request["car"] = Hangar.SelectedCarID;
            request["key"] = key;

            PHP.Request(PHPAction.UpgradeDetail, request, BuyCallback);
        }
    }

    public void Sell(int count = 1) 
    {
        // A zero or negative SellCount refuses every request, so the retained minimum can never be
        // sold.
        if(SellCount() >= count) 
        {
            int g = (int)data["bg"];
            int s = (int)data["bs"];
            int c = buyCrystal;

            if(g != 0 || s != 0 || c != 0) 
            {
                sell_count = count;
                // Sale prices start from the buy prices; CWUtils.DetailSellPrice receives count
                // and writes the adjusted gold, silver and crystal back.
                CWUtils.DetailSellPrice(count, ref g, ref s, ref c);
                ConfirmPanel.Show(Localization.Get("sell_detail_confirm"), SellConfirm, g, s, c);
            }
        }
        else 
        {
            ConfirmPanel.Show(Localization.Get("cant_sell_detail"), null);
        }
    }

    public void SellConfirm(bool confirmed) 
    {
        // Sends the count that Sell stored, and only while count is above the free "c" amount.
        if(confirmed && count > (int)data["c"] && data != null) 
        {
            Gui.Loading(true);

            var request = new JsonData();
            request["car"] = Hangar.SelectedCarID;
            request["key"] = key;
            request["count"] = sell_count;

            PHP.Request(PHPAction.SellDetail, request, BuyCallback);
        }
    }

    /// <summary>
    /// Gives how many pieces can be sold. The answer is 0 when the detail has no buy price in any
    /// currency. Body, Driver, Weapon, Suspension and Wheel may also hold back a required minimum.
    /// </summary>
    public int SellCount() 
    {
        if(data == null || ((int)data["bg"] == 0 && (int)data["bs"] == 0 && buyCrystal == 0)) 
        {
            return 0;
        }

        var realCount = count;
        if(type != DetailType.None) 
        {
            var othersCount = 0;
            foreach(var detail in Hangar.currentDetails.Values) 
            {
                if(detail.type == type && detail != this) 
                {
                    othersCount += detail.count;
                }
            }

            // Body, Driver and Weapon keep one piece when no other detail of the type is owned;
            // Suspension and Wheel keep up to two. At least freeCount is always kept. A Wheel with
            // count 3, other wheels totalling 1 and freeCount 0 keeps max(1, 0) = 1 and can sell
            // 2. Once the others cover the minimum, all of count is sellable.
            switch(type) 
            {
                case DetailType.Body:
                case DetailType.Driver:
                case DetailType.Weapon:
                    if(othersCount < 1) 
                    {
                        realCount = count - Mathf.Max(1, freeCount);
                    }
                    break;
                case DetailType.Suspension:
                case DetailType.Wheel:
                    if(othersCount < 2) 
                    {
                        realCount = count - Mathf.Max(2 - othersCount, freeCount);
                    }
                    break;
            }
        }

        return realCount;
    }

    void BuyCallback(JsonData response) 
    {
        Gui.Loading(false);

        if(PHP.IsSuccess(response)) 
        {
            // "t" is absent when no timer starts, so the end time becomes 0 plus Core.timeDiff.
            // Adding Core.timeDiff makes it comparable with CWUtils.GetTimeStamp.
            int researchEndTime = response.ContainsKey("t") ? (int)response["t"] : 0;
            this.researchEndTime = researchEndTime + Core.timeDiff;
            // Refresh runs with researched left at true, and reapplies count, level and the opened
            // state from the reply.
            Refresh((int)response["c"], (int)response["l"], researchEndTime + Core.timeDiff);

            currentCount = count;

            Hangar.SetDetail(key, count, level, researchEndTime);            

            if(this.researchEndTime > CWUtils.GetTimeStamp())
            {
                Laboratory.SetResearchingItem(this);
            }

            Hangar.ReplaceDetail(key, key); // force rebuild
            LabDetailsPanel.Refresh(this);
            Hangar.RefreshDetails();
        }
    }

    /// <summary>
    /// Returns the first nonzero price in the order gold, silver, crystal. The crystal price is
    /// returned even when it is 0. With bg 0 and bs 50 the result is 50 in Currency.Silver.
    /// </summary>
    public int GetBuyPrice(out Currency currency) 
    {
        var gold = (int)data["bg"];
        if(gold > 0)
        {
            currency = Currency.Gold;
            return gold;
        }

        var silver = (int)data["bs"];
        if(silver > 0)
        {
            currency = Currency.Silver;
            return silver;
        }

        currency = Currency.Crystal;
        return buyCrystal;
    }

    /// <summary>
    /// Uses the same gold, silver, crystal order on the research prices.
    /// </summary>
    public int GetResearchPrice(out Currency currency) 
    {
        var gold = (int)data["g"];
        if(gold > 0) 
        {
            currency = Currency.Gold;
            return gold;
        }

        var silver = (int)data["s"];
        if(silver > 0) 
        {
            currency = Currency.Silver;
            return silver;
        }

        currency = Currency.Crystal;
        return crystal;
    }

    #endregion

    /// <summary>
    /// Lets code such as if(parent) test a detail for null.
    /// </summary>
    public static implicit operator bool(DetailInfo di) 
    {
        return di != null;
    }
}
