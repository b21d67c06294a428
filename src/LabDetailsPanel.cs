/*
 * Shows the details of one DetailInfo in a panel whose instance and displayed item live in static
 * fields, so the static Show, Refresh and SavePhrases work through the instance recorded by
 * OnAwake. Show requests the Additional bundle of every level of the detail. OnPreload then fills
 * the attribute grid, picks the upgrade section or the research section from IsOpened and
 * researched, and loads the detail's GameObject. If that object has a Driver component, InitDriver
 * builds the phrase editor. Update keeps a running research countdown current, and the button
 * handlers pass each action to DetailInfo.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class LabDetailsPanel : MonoBehaviour, IAwakeable
{
    public LabDetailsLine linePrefab;
    public Transform grid;

    public Image icon;

    public Color32 colorIdle, colorCurrentLevel;

    [Header("Level")]
    public GameObject upgradePanel;
    public GameObject priceSilver, priceGold, upgradeBtn;
    public Text levelText, silverText, goldText;
    public Localization btnBuyText;

    [Header("Count")]
    public GameObject countPriceSilver;
    public GameObject countPriceGold, countBtn, sellPanel;
    public Text countText, countSilverText, countGoldText;
    public NumInput sellNum;

    [Header("Research")]
    public GameObject researchPanel;
    public GameObject researchPriceSilver, researchPriceGold;
    public Text researchSilverText, researchGoldText;
    public GameObject researchBtn;
    public Localization researchBtnText;
    public ProgressBar researchProgress;
    public Text researchTime;
    public Text researchAllTime;

    [Header("Phrases")]
    public LabDetailsPhraseCategory phrasePrefab;
    public GameObject phrasesPanel;
    public Transform phrasesGrid;

    /// <summary>
    /// Set in OnAwake; every static entry point dereferences it, so OnAwake must run before Show is
    /// called.
    /// </summary>
    static LabDetailsPanel self;
    /// <summary>
    /// The detail on display, kept static so Refresh can redraw it; Hide sets it to null, which
    /// also stops the countdown in Update.
    /// </summary>
    static DetailInfo item;

    /// <summary>
    /// Rebuilt by InitDriver from the car's saved settings and written back under item.key by
    /// SavePhrases.
    /// </summary>
    public static List<string> phrases;
    /// <summary>
    /// Assigned by InitDriver from the loaded object; SavePhrases does nothing while it is null.
    /// </summary>
    static Driver driver;

    public void OnAwake()
    {
        self = this;
    }

    public void OnStart()
    {
        
    }


    /// <summary>
    /// Builds one bundle id per level: the bare key for level 1 and key-n for later levels, so key
    /// "x" with maxLevel 3 gives "x", "x-2", "x-3". A null item does nothing, and the loading
    /// indicator stays off.
    /// </summary>
    public static void Show(DetailInfo item)
    {
        if (item)
        {
            Gui.Loading(true, "loading");

            LabDetailsPanel.item = item;
            List<string> ids = new List<string>();

            ids.Add(item.key);
            if (item.maxLevel > 1)
            {
                for (int i = 2; i <= item.maxLevel; i++)
                {
                    ids.Add(item.key + "-" + i);
                }
            }

            BundlesManager.Load<Additional>(ids, self.OnPreload);
        }
    }

    /// <summary>
    /// Called with no argument, or with the item already shown, it redraws the current item; any
    /// other item is ignored.
    /// </summary>
    public static void Refresh(DetailInfo item = null)
    {
        if (!item || LabDetailsPanel.item == item)
        {
            Show(LabDetailsPanel.item);
        }
    }

    void Init()
    {
        Show(item);
    }


    /// <summary>
    /// The bundle callback can arrive after this object is destroyed, and Unity's bool check on
    /// this is false in that case, so nothing is touched.
    /// </summary>
    void OnPreload(Dictionary<string, Additional> details)
    {
        if (this)
        {
            Gui.Loading(false, "loading");
            gameObject.SetActive(true);
            List<Dictionary<string, string>> attributeCollection = new List<Dictionary<string, string>>();


            // Rebuilds the same ids as Show. A level whose bundle is missing or null is skipped,
            // so later levels move down one index in attributeCollection.
            for (int i = 1; i <= item.maxLevel; i++)
            {
                string addKey = item.key;
                if (i > 1)
                {
                    addKey = item.key + "-" + i;
                }


                if (details.ContainsKey(addKey) && details[addKey])
                {
                    // The icon is requested for level 1 and again for the current level; for a
                    // non-flag detail both requests load the same sprite name.
                    if (i == item.level || i == 1)
                    {
                        if (item.IsFlag)
                        {
                            SetIcon(Flag.Bundle.GetTexture(Hangar.currentCarPurchases["flag"].ToString()));
                        }
                        else
                        {
                            BundlesManager.Load<Sprite>("ic_" + item.detailName, SetIcon);
                        }
                    }

                    attributeCollection.Add(details[addKey].GetListOfParams());
                }
            }

            grid.RemoveChildren();

            string format = "<color={0}>{1}</color>";

            // Row names come from the first collected level. Each later level that has the same
            // key appends " / value", and the current level is drawn in colorCurrentLevel. For
            // example, at level 2 with values 10, 15, 20, the row shows 10 idle, 15 highlighted
            // and 20 idle. Keys that appear only in later levels get no row.
            if (attributeCollection.Count > 0)
            {
                foreach (var attr in attributeCollection[0])
                {
                    LabDetailsLine line = CWUtils.Instantiate(linePrefab, grid);

                    string value = string.Format(format, item.level == 1 ? colorCurrentLevel.ToHex() : colorIdle.ToHex(), attr.Value);
                    for (int i = 1; i < attributeCollection.Count; i++)
                    {
                        if (attributeCollection[i].ContainsKey(attr.Key))
                        {
                            value += " / " + string.Format(format, item.level == i + 1 ? colorCurrentLevel.ToHex() : colorIdle.ToHex(), attributeCollection[i][attr.Key]);
                        }
                    }

                    line.Init(attr.Key, value);
                }
            }


            int s = 0;
            int g = 0;

            upgradePanel.SetActive(item.IsOpened);
            researchPanel.SetActive(!item.IsOpened);

            // Shows the detail's "r" data field, not item.level.
            levelText.text = item.data["r"].ToString();

            if (item.IsOpened)
            {
                upgradeBtn.SetActive(item.level < item.maxLevel);
                if (item.level < item.maxLevel)
                {
                    // The next upgrade's price is read at index level-1 of "l", so level 1 reads
                    // l[0]. It is only read while a higher level exists.
                    g = (int)item.data["l"][item.level - 1]["g"];
                    s = (int)item.data["l"][item.level - 1]["s"];

                    priceGold.SetActive(g != 0);
                    priceSilver.SetActive(s != 0);

                    goldText.text = g.ToString();
                    silverText.text = s.ToString();
                }
                else
                {
                    priceGold.gameObject.SetActive(false);
                    priceSilver.gameObject.SetActive(false);
                }

                // g and s are reused here for the buy price; the sell panel check below tests
                // these buy values, not the upgrade price.
                g = (int)item.data["bg"];
                s = (int)item.data["bs"];

                countPriceGold.SetActive(g != 0);
                countPriceSilver.SetActive(s != 0);

                countGoldText.text = g.ToString();
                countSilverText.text = s.ToString();

                countText.text = item.count + "/" + item.maxCount;

                countBtn.SetActive(item.count < item.maxCount);


                btnBuyText.SetPhrase(item.count == 0 ? "buy" : "buy_enother");

                // The sell input ranges from one up to the number owned.
                sellNum.min = 1;
                sellNum.max = item.count;

                // Selling is offered only when more copies are owned than the "c" field allows and
                // the detail has a nonzero buy price.
                sellPanel.SetActive(item.count > (int)item.data["c"] && (s != 0 || g != 0));
            }
            else if (!item.researched)
            {
                // Not yet researched: shows the research price and the total time "t".
                g = (int)item.data["g"];
                s = (int)item.data["s"];

                researchProgress.gameObject.SetActive(false);

                researchPriceGold.SetActive(g != 0);
                researchPriceSilver.SetActive(s != 0);

                researchGoldText.text = g.ToString();
                researchSilverText.text = s.ToString();

                researchAllTime.gameObject.SetActive(true);
                researchAllTime.text = CWUtils.FormatTimeLeft((int)item.data["t"]);
                researchBtnText.SetPhrase("research");
            }
            else
            {
                // Research is running: the bar shows elapsed time as t minus remaining. For
                // example, t = 600 with 200 left gives a value of 400. The finish button is priced
                // in gold from the remaining time.
                researchAllTime.gameObject.SetActive(false);
                researchProgress.gameObject.SetActive(true);

                int timeNow = CWUtils.GetTimeStamp();

                researchProgress.Min = 0;
                researchProgress.Max = (int)item.data["t"];
                researchProgress.Value = researchProgress.Max - (Hangar.currentDetails[item.key].researchEndTime - timeNow);

                researchTime.text = CWUtils.FormatTimeLeft(Hangar.currentDetails[item.key].researchEndTime - timeNow);

                researchPriceGold.SetActive(true);
                researchPriceSilver.SetActive(false);

                researchGoldText.text = CWUtils.TimeToGold(Hangar.currentDetails[item.key].researchEndTime - timeNow).ToString();

                researchBtnText.SetPhrase("finish");

            }


            // The detail's GameObject is loaded only to find out whether it carries a Driver.
            BundlesManager.Load<GameObject>(item.detailName, InitDriver);
        }
    }

    void InitDriver(GameObject go)
    {
        if (this)
        {
            if (go)
            {
                driver = go.GetComponent<Driver>();
                if (driver)
                {
                    phrases = new List<string>();

                    // Forces the phrases node to be a JSON object, so ContainsKey here and the
                    // keyed assignment in SavePhrases treat it as a map.
                    Hangar.editedCar["settings"]["phrases"].SetJsonType(JsonType.Object);

                    if (Hangar.editedCar["settings"]["phrases"].ContainsKey(item.key))
                    {
                        var savedPhrases = Hangar.editedCar["settings"]["phrases"][item.key];
                        // At most MaxDriverPhrases saved entries are read, and keys absent from
                        // Laboratory.labPhrases are dropped.
                        for (int i = 0; i < savedPhrases.Count && i < GameSettings.MaxDriverPhrases; i++)
                        {
                            string ph = savedPhrases[i].ToString();
                            if (Laboratory.labPhrases.ContainsKey(ph))
                            {
                                phrases.Add(ph);
                            }
                        }
                    }

                    phrasesPanel.SetActive(true);

                    phrasesGrid.RemoveChildren();

                    // One category is created for each emotion except Laugh.
                    foreach (Driver.Emotion e in System.Enum.GetValues(typeof(Driver.Emotion)))
                    {
                        if (e == Driver.Emotion.Laugh)
                        {
                            continue;
                        }

                        LabDetailsPhraseCategory category = CWUtils.Instantiate(phrasePrefab, phrasesGrid, true);
                        category.Init(driver, e);
                    }

                }
                else
                {
                    phrasesPanel.SetActive(false);
                }
            }
        }
    }


    void SetIcon(Sprite image)
    {
        if (this)
        {
            if (image)
                icon.sprite = image;
        }
    }


    /// <summary>
    /// Replaces the saved list for the current item with the contents of phrases and marks the car
    /// edited, so item must still be set when it is called.
    /// </summary>
    public static void SavePhrases()
    {
        if (driver)
        {
            Hangar.editedCar["settings"]["phrases"][item.key] = new JsonData();
            foreach (string ph in phrases)
            {
                Hangar.editedCar["settings"]["phrases"][item.key].Add(ph);
            }
            Hangar.self.SetCarEdited(true);
        }
    }


    /// <summary>
    /// Runs every frame but only updates while the end time is still ahead; once it passes, the
    /// last written values remain until the panel is redrawn.
    /// </summary>
    void Update()
    {
        if (item && Hangar.currentDetails.ContainsKey(item.key))
        {
            int timenow = CWUtils.GetTimeStamp();

            if (Hangar.currentDetails[item.key].researchEndTime > timenow)
            {
                researchProgress.Value = researchProgress.Max - (Hangar.currentDetails[item.key].researchEndTime - timenow);
                researchTime.text = CWUtils.FormatTimeLeft(Hangar.currentDetails[item.key].researchEndTime - timenow);
                researchGoldText.text = CWUtils.TimeToGold(Hangar.currentDetails[item.key].researchEndTime - timenow).ToString();
            }
        }
    }

    public void Hide()
    {
        item = null;
        self.gameObject.SetActive(false);
    }

    public void Upgrade()
    {
        item.Upgrade();
    }

    public void Buy()
    {
        item.Buy();
    }

    /// <summary>
    /// Reads item.count after item.Sell and deselects the hangar's detail when the count minus the
    /// sold amount is zero or less.
    /// </summary>
    public void Sell()
    {
        item.Sell(sellNum.Value);
        if (item.count - sellNum.Value <= 0)
        {
            Hangar.selectedDetail.IsSelected = false;
            Hangar.SelectDetail(null);
        }
    }

    /// <summary>
    /// Three cases: not researched starts research, a running research is finished for gold, and a
    /// research whose end time has passed just redraws the panel.
    /// </summary>
    public void Research()
    {
        if (!Hangar.currentDetails[item.key].researched)
        {
            item.Research();
        }
        else
        {
            int timenow = CWUtils.GetTimeStamp();
            if (Hangar.currentDetails[item.key].researchEndTime > timenow)
            {
                item.FinishResearch();
            }
            else
            {
                Init();
            }
        }
    }
}
