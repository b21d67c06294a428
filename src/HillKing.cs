/*
 * Runs a repeating timed event. Each cycle lasts the configured duration plus a waiting time,
 * counted in minutes from a configured start date. CalcTime works out the current window
 * (startDate, endDate), the cycle count and the required car level into static fields that
 * IsStarted and the text updates read. OnConnectedToPhoton, also reached from OnEnable once a
 * region is known, recalculates the window, toggles the battle and reward buttons, starts the
 * one-second Timer and requests the ratings list, which OnGetList puts into the rating rows.
 * ToBattle checks connection, room and car before calling BattlesList.RandomMatch.
 */
using LitJson;
using System;
using UnityEngine;
using UnityEngine.UI;

public class HillKing : MonoBehaviour, IAwakeable
{
    public HillkingCounter counter;
    public GameObject loading;
    public HillkingRating[] ratings;
    public GameObject battleButton;
    public GameObject cancelButton;
    public GameObject getReward;
    public Text rewardText;
    public GameObject playersText;
    public Text timer;
    public Text playersCount;
    public Localization timerDest;
    public Text requirements;

    static HillKing self;
    public static int level;
    public static int days;
    public static DateTime startDate;
    public static DateTime endDate;
    public static int fullBounty = 0;
    /// <summary>
    /// Returns the last region that was not none, taken from BattlesList.CloudRegion; it stays none
    /// until one is seen.
    /// </summary>
    static CloudRegionCode lastRegion;
    static CloudRegionCode LastRegion
    {
        get
        {
            if (BattlesList.CloudRegion != CloudRegionCode.none)
            {
                lastRegion = BattlesList.CloudRegion;
            }
            return lastRegion;
        }
    }
    /// <summary>
    /// After the first successful list, OnConnectedToPhoton requests it again only during the event
    /// and for ten minutes after it.
    /// </summary>
    bool gotList;
    bool firstLoad = true;

    #region Config
    /// <summary>
    /// Event settings from Core.authData; Duration, Waiting and Notif are minutes, as CalcTime
    /// passes them to AddMinutes.
    /// </summary>
    public static JsonData configs
    {
        get
        {
            return Core.authData["configs"]["hillking"];
        }
    }

    static int Duration
    {
        get
        {
            return configs["duration"].ToInt();
        }
    }

    static int Waiting
    {
        get
        {
            return configs["waiting"].ToInt();
        }
    }

    public static int Notif
    {
        get
        {
            return configs["notif"].ToInt();
        }
    }

    public static int MaxBounty
    {
        get
        {
            return configs["max_bounty"].ToInt();
        }
    }
    #endregion

    public void OnAwake()
    {
        self = this;
    }

    public void OnStart()
    {
        CalcTime();
    }

    /// <summary>
    /// Elapsed hours are cut to whole hours, turned into minutes and divided by the cycle length.
    /// For example, with duration 60 and waiting 1380 (cycle 1440), 50.5 hours after the config
    /// date gives 3000 / 1440, floored to days 2. startDate is then 48 h and endDate 49 h; since 49
    /// h is already past, both move one cycle on, to 72 h and 73 h.
    /// </summary>
    public void CalcTime()
    {
        DateTime curDate = DateTime.Now;
        DateTime startDateCfg = DateTime.Parse(configs["date"].ToString());
        float durationNextStart = Duration + Waiting;
        days = Mathf.FloorToInt((int)(curDate - startDateCfg).TotalHours * 60 / durationNextStart);
        startDate = startDateCfg.AddMinutes(days * durationNextStart);
        endDate = startDate.AddMinutes(Duration);
        if (endDate < curDate)
        {
            startDate = startDate.AddMinutes(durationNextStart);
            endDate = endDate.AddMinutes(durationNextStart);
        }
        // The notification is timed Notif minutes before start and is scheduled only when that
        // moment falls within the next hour.
        TimeSpan notifTime = startDate.AddMinutes(-Notif) - curDate;
        counter.Check();
        if (notifTime.TotalHours <= 1 && notifTime.TotalHours > 0)
        {
            CancelInvoke("StartNotif");
            Invoke("StartNotif", (float)notifTime.TotalSeconds);
        }
        // Level runs from 1 to the configured count: days 2 with 5 levels gives 3.
        level = days % configs["levels"].ToInt() + 1;
        OnLangChanged();
    }

    /// <summary>
    /// Regaining focus reruns OnEnable, so the window and the list are refreshed.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            OnEnable();
        }
    }

    /// <summary>
    /// The handler is removed before it is added, so repeated enables do not subscribe it twice.
    /// With no region known, only the loading indicator is shown.
    /// </summary>
    void OnEnable()
    {
        if (firstLoad)
        {
            Localization.OnLangChangedEvent -= OnLangChanged;
            Localization.OnLangChangedEvent += OnLangChanged;
        }
        if (LastRegion != CloudRegionCode.none)
        {
            OnConnectedToPhoton();
        }
        else
        {
            if (firstLoad)
            {
                loading.SetActive(true);
            }
        }
    }

    void HideRatings()
    {
        foreach (HillkingRating r in ratings)
        {
            r.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Both bounds are exclusive.
    /// </summary>
    public static bool IsStarted()
    {
        return (DateTime.Now > startDate && DateTime.Now < endDate);
    }

    /// <summary>
    /// Outside the window, the battle button is hidden and a HillKing room is cancelled. Inside it,
    /// the button shows unless already in a HillKing room, and the reward button is hidden.
    /// CancelInvoke comes first so repeated calls keep a single Timer.
    /// </summary>
    public static void OnConnectedToPhoton()
    {
        if (!self)
        {
            return;
        }
        self.CalcTime();
        if (!IsStarted())
        {
            self.battleButton.SetActive(false);
            if (PhotonNetwork.room != null && MatchController.matchType == MatchController.MatchType.HillKing)
            {
                self.CancelBattle();
            }
        }
        else
        {
            if (PhotonNetwork.room == null || MatchController.matchType != MatchController.MatchType.HillKing)
            {
                self.battleButton.SetActive(true);
            }
            self.getReward.SetActive(false);
        }
        self.CancelInvoke("Timer");
        self.InvokeRepeating("Timer", 0f, 1f);
        if (!self.gotList || (DateTime.Now > startDate && DateTime.Now < endDate.AddMinutes(10)))
        {
            JsonData data = new JsonData();
            data["region"] = LastRegion.ToString();
            PHP.Request(PHPAction.HillKingGetList, data, OnGetList);
        }
    }

    static void OnGetList(JsonData responce)
    {
        if (!self)
        {
            return;
        }
        self.loading.SetActive(false);
        if (PHP.IsSuccess(responce, false))
        {
            self.gotList = true;
            if (responce.ContainsKey("bounty"))
            {
                if (!IsStarted() && responce["bounty"].ToInt() > 0)
                {
                    self.getReward.SetActive(true);
                    self.rewardText.text = responce["bounty"].ToString();
                }
                else
                {
                    self.getReward.SetActive(false);
                }
            }
            // In the hour before start, the pool and player count are cleared and the rows are not
            // updated.
            if (DateTime.Now > startDate.AddHours(-1) && DateTime.Now < startDate)
            {
                fullBounty = 0;
                self.playersCount.text = string.Empty;
                self.playersText.gameObject.SetActive(false);
                return;
            }
            if (responce.ContainsKey("all"))
            {
                // "all" is both stored as fullBounty and shown as the players count.
                fullBounty = responce["all"].ToInt();
                self.playersText.gameObject.SetActive(true);
                self.playersCount.text = fullBounty.ToString();
            }
            if (responce.ContainsKey("list"))
            {
                int myWins = -1;
                bool myItemIsExists = false;
                if (responce.ContainsKey("my"))
                {
                    myWins = responce["my"]["wins"].ToInt();
                }
                // Index of the last row filled, at most 9 or the last index of ratings.
                int lastRow = 0;
                for (int i = 0; i < responce["list"].Count; i++)
                {
                    if (i < 10 && self.ratings.Length > i)
                    {
                        lastRow = i;
                        // A row is the player's when it has the player's wins at the player's
                        // zero-based place, so another player with the same wins keeps their name.
                        if (myWins == responce["list"][i]["wins"].ToInt() && responce["my"]["place"].ToInt() == i)
                        {
                            myItemIsExists = true;
                            JsonData fakeData = new JsonData();
                            fakeData["name"] = Core.user["name"];
                            fakeData["wins"] = myWins;
                            self.ratings[i].Init(i, fakeData);
                        }
                        else
                        {
                            self.ratings[i].Init(i, responce["list"][i]);
                        }
                    }
                }
                // When the player is not among the shown rows, their entry goes on the row after
                // the last filled one, labelled with their real place. For example, with 10 rows
                // filled and 11 ratings, row 10 shows it.
                if (!myItemIsExists && responce.ContainsKey("my"))
                {
                    lastRow++;
                    if (self.ratings.Length > lastRow)
                    {
                        responce["my"]["name"] = Core.user["name"];
                        self.ratings[lastRow].Init(responce["my"]["place"].ToInt(), responce["my"]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// From Notif minutes before start until the end, the required level is shown: the current
    /// level once started, or the next cycle's level ((days + 1) % levels + 1) before that. At
    /// other times the results text is shown.
    /// </summary>
    void OnLangChanged()
    {
        if (DateTime.Now > startDate.AddMinutes(-Notif) && DateTime.Now < endDate)
        {
            if (DateTime.Now > startDate)
            {
                requirements.text = Localization.Get("hillking_req").Replace("{0}", level.ToString());
            }
            else
            {
                requirements.text = Localization.Get("hillking_req").Replace("{0}", ((days + 1) % configs["levels"].ToInt() + 1).ToString());
            }
        }
        else
        {
            requirements.text = Localization.Get("hillking_results");
        }
    }

    void StartNotif()
    {
        counter.Check();
        OnLangChanged();
    }

    /// <summary>
    /// Counts down to the end during the event and to the start otherwise. When the truncated count
    /// is exactly 0, the timer stops and OnEnable reruns one second later to compute the next
    /// window.
    /// </summary>
    void Timer()
    {
        if (gameObject.activeInHierarchy == false)
        {
            return;
        }
        int timerSeconds = 0;
        if (IsStarted())
        {
            timerSeconds = (int)(endDate - DateTime.Now).TotalSeconds;
            timer.text = CWUtils.FormatTime(timerSeconds);
            timerDest.SetPhrase("time_to_end");
        }
        else
        {
            timerSeconds = (int)(startDate - DateTime.Now).TotalSeconds;
            timer.text = CWUtils.FormatTime(timerSeconds);
            timerDest.SetPhrase("time_to_start");
        }
        if (timerSeconds == 0)
        {
            CancelInvoke("Timer");
            Invoke("OnEnable", 1f);
        }
    }

    /// <summary>
    /// Checks run in order: event running, connected (otherwise it connects and returns, so the
    /// player must press again), on the master server, not in a room, car finished, and car level
    /// equal to the event level. Only then does it switch buttons and start a random HillKing
    /// match.
    /// </summary>
    public void ToBattle()
    {
        if (!IsStarted())
        {
            ConfirmPanel.Show(Localization.Get("hillking_not_started"));
            return;
        }
        if (!PhotonNetwork.connected)
        {
            BattlesList.Connect();
            return;
        }
        if (PhotonNetwork.Server != ServerConnection.MasterServer)
        {
            return;
        }
        if (PhotonNetwork.room != null)
        {
            if (MatchController.matchType == MatchController.MatchType.HillKing)
            {
                battleButton.SetActive(false);
                cancelButton.SetActive(true);
            }
            else
            {
                ConfirmPanel.Show(Localization.Get("er_match_hillking"));
            }
            return;
        }
        if (!Hangar.self.editingVehicle.IsFinished())
        {
            ConfirmPanel.Show(Localization.Get("car_not_finished"));
            return;
        }
        if (Hangar.self.editingVehicle.level != level)
        {
            ConfirmPanel.Show(Localization.Get("hillking_req").Replace("{0}", level.ToString()));
            return;
        }
        battleButton.SetActive(false);
        cancelButton.SetActive(true);
        BattlesList.RandomMatch(MatchController.MatchType.HillKing);
    }

    public void CancelBattle()
    {
        BattlesList.CancelMatch(MatchController.MatchType.HillKing);
    }

    public static void OnCancelMatch()
    {
        if (self)
        {
            self.battleButton.SetActive(true);
            self.cancelButton.SetActive(false);
        }
    }

    /// <summary>
    /// Allowed only after the event has ended. It uses the current region rather than LastRegion,
    /// so nothing is sent while no region is set.
    /// </summary>
    public void GetBounty()
    {
        if (IsStarted())
        {
            ConfirmPanel.Show(Localization.Get("hillking_not_finished"));
            return;
        }
        if (BattlesList.CloudRegion != CloudRegionCode.none)
        {
            JsonData data = new JsonData();
            data["region"] = BattlesList.CloudRegion.ToString();
            PHP.Request(PHPAction.HillKingGetBounty, data, OnGetBounty);
        }
    }
    /// <summary>
    /// The reward button is hidden only when the claim succeeds.
    /// </summary>
    void OnGetBounty(JsonData responce)
    {
        if (PHP.IsSuccess(responce))
        {
            getReward.SetActive(false);
        }
    }

    /// <summary>
    /// Unsubscribes the handler added in OnEnable, so the event no longer reaches a destroyed
    /// object.
    /// </summary>
    void OnDestroy()
    {
        Localization.OnLangChangedEvent -= OnLangChanged;
    }
}
