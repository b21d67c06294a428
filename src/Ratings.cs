/*
 * Drives a leaderboard window. On start it asks the server for any unclaimed rating bounty and
 * shows a claim window. Refresh requests one page of ratings for the selected car, either global
 * or using the car's flag, and Callback fills the grid with RatingPanel rows and sets the paging
 * buttons. A timer counts down to the start of next month every frame. Requests go through
 * PHP.Request with JsonData payloads, and responses are checked with PHP.IsSuccess.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class Ratings : MonoBehaviour, IAwakeable
{
    public RatingPanel prefab;
    public bool combined = false;
    public int count;
    public Toggle globalToggle;
    public Text rating;
    public Text position;
    public Text timer;
    public GridLayoutGroup grid;
    public Button pageUp;
    public Button pageDown;

    [Header("Rating Bounty")]
    public GameObject ratingsBountyWindow;
    public Text ratingsBountySilver;
    public Text ratingsBountyGold;
    public Text ratingText;

    /// <summary>
    /// Page index sent as "s"; SetGlobal resets it to 0 when switching between global and local.
    /// </summary>
    private int page = 0;

    public bool isGlobal = true;

    public void OnAwake()
    {

    }

    public void OnStart()
    {
        // Called through the IAwakeable interface, as Awaker does in its Start.
        PHP.Request(PHPAction.CheckMMRBounty, null, OnCheckBounty);
    }

    private void OnCheckBounty(JsonData responce)
    {
        if(PHP.IsSuccess(responce, true))
        {
            if(responce.ContainsKey("bounty") && responce["bounty"].Count > 0)
            {
                int mmr = 0;
                // Sums the mmr of every bounty entry, truncating each one: entries 10.7 and 5.2
                // give 10 + 5 = 15.
                for(int i = 0; i < responce["bounty"].Count; i++)
                {
                    mmr += (int)responce["bounty"][i]["mmr"].ToFloat();
                }
                if(mmr > 0)
                {
                    // Both rewards scale the summed mmr by GameSettings multipliers and round to
                    // whole numbers.
                    ratingsBountyGold.text = Mathf.Round(mmr * GameSettings.MmrGoldMulti).ToString();
                    ratingsBountySilver.text = Mathf.Round(mmr * GameSettings.MmrSilverMulti).ToString();
                    ratingText.text = mmr.ToString();
                    ratingsBountyWindow.SetActive(true);
                }
            }
        }
    }

    public void GetBounty(bool isGold)
    {
        // The window is hidden before the request is sent, regardless of the response.
        ratingsBountyWindow.SetActive(false);
        JsonData data = new JsonData();
        data["type"] = (isGold ? "gold" : "silver");
        PHP.Request(PHPAction.GetMMRBounty, data, OnGetBounty);
    }

    private void OnGetBounty(JsonData responce)
    {
        if(PHP.IsSuccess(responce, true))
        {

        }
    }

    private void Update()
    {
        System.DateTime now = System.DateTime.Now;
        // Example: at 10:00 on the 20th, endDate is midnight on the 1st of next month, and the
        // remaining seconds are formatted each frame; AddMonths rolls December into January, and
        // local time is used.
        System.DateTime endDate = new System.DateTime(now.Year, now.Month, 1).AddMonths(1);
        timer.text = CWUtils.FormatTimeLeft((int)(endDate - now).TotalSeconds);
    }

    public void SetGlobal(bool isGlobal)
    {
        this.isGlobal = isGlobal;
        page = 0;
        Refresh();
    }

    public void ScrollPage(int change)
    {
        // Both buttons are enabled first and page changes without bounds; Callback sets the
        // buttons again from the response.
        pageUp.interactable = true;
        pageDown.interactable = true;
        page += change;
        Refresh();
    }

    public void Open()
    {
        gameObject.SetActive(true);
        SetGlobal(true);
    }

    public void Refresh()
    {
        grid.transform.RemoveChildren();
        rating.text = "-";
        position.text = "-";

        // In local mode with no flag on the selected car, the grid stays empty with dashes and no
        // request is sent.
        if (!Hangar.isFlagPlacedOnCar && !isGlobal)
            return;

        Gui.Loading(true, "loading");

        JsonData data = new JsonData();
        data["editor"] = 1;
        data["car"] = Hangar.SelectedCarID;
        // In global mode, or when the car has no flag, this sends false; otherwise it sends the
        // selected car's flag purchase entry.
        data["flag"] = (isGlobal || !Hangar.isFlagPlacedOnCar) ? false : Hangar.currentCarPurchases["flag"];
        data["s"] = page;
        data["l"] = count;
        PHP.Request(PHPAction.GetRatings, data, Callback);
    }

    private void Callback(JsonData responce)
    {
        Gui.Loading(false, "loading");

        // The loading indicator is cleared first, and the destroyed-object check then stops a late
        // response from touching the UI of a component that no longer exists.
        if (!this)
            return;

        if (PHP.IsSuccess(responce, showError: true))
        {
            rating.text = Hangar.currentCar["mmr"].ToString();
            // pos is the global or local position when the player's mmr is positive, and -1
            // otherwise; it is shown plus one, so a global value of 4 displays "5" and no rating
            // displays "0".
            int pos = responce["mmr"]["mmr"].ToFloat() > 0f ? (isGlobal ? responce["mmr"]["global"].ToInt() : responce["mmr"]["local"].ToInt()) : -1;
            position.text = (pos + 1).ToString();
            bool isEnd = false;
            for (int i = 0; i < responce["ratings"].Count; i++)
            {
                if (i == 0)
                {
                    // A first row whose r is 0 marks isEnd, which disables pageUp.
                    isEnd = int.Parse(responce["ratings"][0]["r"].ToString()) == 0;
                }
                RatingPanel ratingPanel = prefab.Instantiate<RatingPanel>(grid.transform);
                // The row whose r equals the player's position is highlighted.
                ratingPanel.Init(responce["ratings"][i], pos == responce["ratings"][i]["r"].ToInt());
            }
            pageUp.interactable = !isEnd;
            // A page with fewer rows than count disables pageDown, as long as page is not
            // negative.
            pageDown.interactable = !(responce["ratings"].Count < count && page >= 0);
        }
    }
}
