/*
 * Runs one two-vehicle battle scene: online over Photon, against a bot, or as an offline car test.
 * Start builds both vehicles, each reports through OnVehicleConstructed, and once two exist the
 * clients exchange OnReady until the master client calls StartMatch, whose countdown sets
 * InProgress. Update drives the clock, time-out kills, facing and, online, an opponent-activity
 * watchdog that pauses and can forfeit the match. EndMatch settles the result once, reports it,
 * shows the outcome and schedules the return to Main. The scene instance is exposed statically as
 * self so vehicles and UI can register controls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using LitJson;

public class MatchController : Photon.PunBehaviour
{
    public WeaponControl controlPrefab;
    public MechControl mechControlPrefab;
    public Transform weaponsGrid;
    public Transform mechsGrid;
    /// <summary>
    /// Match length in seconds; matchTime counts up toward it and the timer shows the remaining
    /// whole seconds.
    /// </summary>
    public float maxMatchDuration;
    public float matchTime;
    /// <summary>
    /// Seconds spent in the current pause; reset each time the opponent is detected in the
    /// background.
    /// </summary>
    public float pauseTime;
    /// <summary>
    /// Delay in seconds between the end of the match and loading the Main scene.
    /// </summary>
    public float leaveMatchTime;
    public static MatchType matchType;
    [HideInInspector]
    public MatchState state;
    /// <summary>
    /// State restored when the opponent comes back from the background.
    /// </summary>
    private MatchState prevState;
    /// <summary>
    /// Counts vehicles that finished construction; the match becomes ready at exactly two.
    /// </summary>
    private int constructedVehicles;

    /// <summary>
    /// Times the opponent went to the background this match; reaching maxBackgroundSwitches
    /// forfeits the match for them.
    /// </summary>
    private int enemyInBackgroundCounter;
    /// <summary>
    /// Time.timeSinceLevelLoad of the last activity ping received from the opponent.
    /// </summary>
    private float enemyLastActivity;
    /// <summary>
    /// Countdown value for StartTime, set in Awake per mode; it falls by one per step, 0 starts the
    /// fight and the next negative value hides the panel.
    /// </summary>
    private int matchStartTime = 3;


    public static JsonData trialsCarData;
    /// <summary>
    /// Trials mode holds whenever trialsIndex is non-negative; LeaveMatch resets it to -1.
    /// </summary>
    public static bool isBotTrials { get { return trialsIndex >= 0; } }
    public static int trialsIndex = -1;
    /// <summary>
    /// Filled by EndMatch for a trials win and read by ShowEndMessage; the prize fields change only
    /// when the result scores.
    /// </summary>
    private int trialStars;
    private int triaslPrize;
    private bool isTrialsPrizeGold;

    public enum MatchType { Standard, HillKing }

    public int matchStartTimeOnline = 6;
    public int matchStartTimeBot = 3;

    /// <summary>
    /// Set in Awake; with matchWithBot it gives three modes: online, bot match, and car test
    /// (offline without a bot).
    /// </summary>
    public static bool offlineMode;
    /// <summary>
    /// Awake clears this whenever a Photon room is joined, so an online match never takes the bot
    /// path.
    /// </summary>
    public static bool matchWithBot;
    public static MatchController self;
    public static bool carTest { get { return offlineMode && !matchWithBot; } }
    public static AIController.Difficulty difficulty;

    public static bool simulateEnemy;

    #region UI
    [Header("UI")]
    public Button giveUpButton;
    public Text timer;
    public GameObject goldIcon;
    public Text silverForWinner, ratingWin, ratingLoose;
    public GameObject winMessage, looseMessage;

    public GameObject stars;
    public GameObject star1;
    public GameObject star2;
    public GameObject star3;

    public MiniHealthBar miniBarPrefab;
    public RectTransform miniBarsMaster, miniBarsClient;

    public JumpButton jumpButton;
    public Slider carMoveSlider;
    public AccelerateButton accelerateButton;
    #endregion

    #region LeaveSettings
    [Header("Leave Settings")]
    public float activitySendRate = 1f;
    /// <summary>
    /// Seconds without an opponent ping before the match pauses.
    /// </summary>
    public float enemyActivityTrashhold = 2f;
    public int maxBackgroundSwitches = 3;
    /// <summary>
    /// Seconds a pause may last before the absent opponent loses.
    /// </summary>
    public float backgroundWaitTime = 10f;
    #endregion

    /// <summary>
    /// Index 0 is the master client's vehicle online and the local one offline; index 1 is the
    /// other player's, the bot's or the car-test copy.
    /// </summary>
    public PlayerVehicle[] vehicles;

    /// <summary>
    /// Timestamp from CWUtils.GetTimeStamp of the last damage, compared by ApplyDamageOverTime.
    /// </summary>
    private static int lastDamageTime;
    public static int LastDamageTime { get { return lastDamageTime; } }

    public GameObject startTimerPanel;
    public Localization startTimerText;
    public Animator startTimerAnimator;

    public GameObject waitPanel;
    public Text waitTimer;

    public static bool isBattleScene { get { return self != null; } }
    public static bool ApplyDamageOverTime 
    { 
        // True once more than GameSettings.TimeBeforeDamage has passed since the last damage, in
        // the units CWUtils.GetTimeStamp returns.
        get { return CWUtils.GetTimeStamp() - LastDamageTime > GameSettings.TimeBeforeDamage; } 
    }
    public static bool CanMoveBackward
    {
        // Backward movement is allowed while the camera is more than one unit short of its maximum
        // distance.
        get { return CameraController.Distance < CameraController.MaxDistance - 1f; }
    }
    public static float DistanceBetweenCars
    {
        get 
        {
            // Horizontal gap between the two vehicles' forward points, or 0 when no battle scene
            // is loaded.
            return self ? Mathf.Abs(self.vehicles[0].ForwardPoint.x - self.vehicles[1].ForwardPoint.x) : 0f; 
        }
    }

    private void Awake()
    {
        // Registered in Awake so static helpers work before any component's Start uses them.
        self = this;

        // The bot countdown is the default; being in a Photon room switches to the online
        // countdown and rules out a bot match.
        matchStartTime = matchStartTimeBot;
        if (PhotonNetwork.inRoom)
        {
            matchStartTime = matchStartTimeOnline;
            matchWithBot = false;
        }

        // Offline means no room at all or a bot opponent; only offline matches show the give-up
        // button.
        offlineMode = PhotonNetwork.room == null || matchWithBot;
        giveUpButton.gameObject.SetActive(offlineMode);
    }

    void Start()
    {
        // Reports whether the player is in a bot or online battle before anything is built.
        JsonData data = new JsonData();
        data["in"] = offlineMode ? "bot" : "battle";
        PHP.Request(PHPAction.PlayerState, data);

        Gui.Loading();

        // Unauthorized players leave the match immediately.
        if (Core.isAuthorized)
        {
            if (!offlineMode)
            {
                // Buffered to all so a client that loads later still builds this player's vehicle;
                // the flag code is sent empty when no flag is placed.
                photonView.RPC(
                    "InstantiateVehicle",
                    PhotonTargets.AllBuffered,
                    Hangar.currentCar["car"].ToJson(false),
                    Hangar.isFlagPlacedOnCar ? Hangar.currentCarPurchases["flag"].ToString() : string.Empty,
                    PhotonNetwork.player);
            }
            else
            {
                // Offline the local player always drives vehicles[0], built from the edited car
                // rather than the current one.
                vehicles[0].SetOwner(PhotonNetwork.player);
                vehicles[0].flagCode = Hangar.isFlagPlacedOnCar ? Hangar.currentCarPurchases["flag"].ToString() : string.Empty;
                vehicles[0].Construct(Hangar.editedCar["car"], false);
                if (matchWithBot)
                {
                    // The bot is an AIController added to vehicles[1]; trials also pass their
                    // fixed car data. Without a bot, vehicles[1] is built from the same edited
                    // car.
                    var ai = vehicles[1].gameObject.AddComponent<AIController>();
                    if (isBotTrials)
                        ai.Init(vehicles[1], vehicles[0], difficulty, trialsCarData);
                    else
                        ai.Init(vehicles[1], vehicles[0], difficulty);
                }
                else vehicles[1].Construct(Hangar.editedCar["car"], false);
            }
        }
        else LeaveMatch();
    }

    void Update()
    {
        if (state == MatchState.InProgress)
        {
            // Online, the match ends locally with the loss message once the room is gone or no
            // longer holds exactly two players.
            if (!offlineMode && (PhotonNetwork.room == null || PhotonNetwork.room.PlayerCount != 2))
            {
                state = MatchState.Ended;
                ShowEndMessage(false);
                PhotonNetwork.LeaveRoom();
                Invoke("LeaveMatch", leaveMatchTime);
            }
            else
            {
                matchTime += Time.deltaTime;
                // Shows remaining whole seconds clamped at zero; e.g. 90 s max with 30.4 s elapsed
                // shows 59. The text turns red in the last 20 seconds.
                timer.text = CWUtils.FormatTime(Mathf.Max(0, Mathf.FloorToInt(maxMatchDuration - matchTime)), false, true, false);

                // At time-out in an online or bot match, the vehicle with the lower health
                // fraction takes 999999 damage, and a tie goes against vehicles[1]; e.g. 40/100
                // against 30/60 (0.5) hits vehicles[0].
                if (matchTime > maxMatchDuration)
                {
                    if (!offlineMode || matchWithBot)
                    {
                        if (vehicles[0].isAlive && vehicles[1].isAlive)
                        {
                            float health1 = vehicles[0].body.currentAttributes[VehicleAttribute.Health] / vehicles[0].body.modedAttributes[VehicleAttribute.Health];
                            float health2 = vehicles[1].body.currentAttributes[VehicleAttribute.Health] / vehicles[1].body.modedAttributes[VehicleAttribute.Health];

                            if (health1 >= health2) vehicles[1].ApplyDamage(999999f, null, false, DamageType.Physical);
                            else vehicles[0].ApplyDamage(999999f, null, false, DamageType.Physical);
                        }
                    }
                }
                else if (maxMatchDuration - matchTime <= 20f)
                    timer.color = Color.red;

                // Once more than 5 units apart, each vehicle is turned to face the other.
                if (vehicles[0].isAlive && vehicles[1].isAlive)
                    if (Mathf.Abs(vehicles[0].transform.position.x - vehicles[1].transform.position.x) > 5f)
                    {
                        if (vehicles[0].transform.position.x > vehicles[1].transform.position.x)
                        {
                            vehicles[0].SetDirection(VehicleOrientation.Left, false);
                            vehicles[1].SetDirection(VehicleOrientation.Right, false);
                        }
                        else
                        {
                            vehicles[1].SetDirection(VehicleOrientation.Left, false);
                            vehicles[0].SetDirection(VehicleOrientation.Right, false);
                        }
                    }

                // Online, a gap longer than enemyActivityTrashhold since the last opponent ping
                // pauses the match.
                if (!offlineMode)
                {
                    if (enemyActivityTrashhold < Time.timeSinceLevelLoad - enemyLastActivity)
                        EnemyGetsBackground(true);
                }
            }
        }
        else if (state == MatchState.Paused)
        {
            // While paused, the local player wins if the opponent stays away for
            // backgroundWaitTime; until then the wait panel counts down the whole seconds left.
            pauseTime += Time.deltaTime;
            if (pauseTime >= backgroundWaitTime)
            {
                EndMatch(vehicles[0].player.IsLocal ? vehicles[1] : vehicles[0]);
                waitPanel.SetActive(false);
            }
            else waitTimer.text = Mathf.Max(0, Mathf.FloorToInt(backgroundWaitTime - pauseTime)).ToString();
        }
    }

    #region PhotonStuff

    /// <summary>
    /// True while the app is unfocused and for one second after focus returns, so a disconnect seen
    /// in that window does not end the match.
    /// </summary>
    private bool wasPaused;
    private void OnApplicationFocus(bool focus)
    {
        wasPaused = true;
        if (focus)
            Invoke("SetWasPaused", 1f);
    }

    private void SetWasPaused()
    {
        wasPaused = false;
    }

    /// <summary>
    /// Repeated every activitySendRate seconds from StartMatch; no ping is sent offline or after
    /// the match ended.
    /// </summary>
    private void SetLastActivity()
    {
        if (state != MatchState.Ended && !offlineMode)
            photonView.RPC("OnSetLastActivity", PhotonTargets.Others);
    }

    [PunRPC]
    private void OnSetLastActivity()
    {
        // Any ping refreshes the timestamp, and one arriving during a pause resumes the match.
        enemyLastActivity = Time.timeSinceLevelLoad;
        if (state == MatchState.Paused)
            EnemyGetsBackground(false);
    }

    /// <summary>
    /// Entering a pause counts one switch and restarts pauseTime; with maxBackgroundSwitches 3 the
    /// third pause ends the match at once against the opponent. Leaving restores the saved state.
    /// </summary>
    private void EnemyGetsBackground(bool enemyInBG)
    {
        if (state != MatchState.Ended)
        {
            if (enemyInBG)
            {
                // Saved only when not already paused, so Paused is never stored as the state to
                // return to.
                if (state != MatchState.Paused) prevState = state;

                state = MatchState.Paused;

                enemyInBackgroundCounter++;
                pauseTime = 0f;

                if (enemyInBackgroundCounter >= maxBackgroundSwitches)
                {
                    EndMatch(vehicles[0].player.IsLocal ? vehicles[1] : vehicles[0]);
                    waitPanel.SetActive(false);
                }
                else
                    waitPanel.SetActive(true);
            }
            else
            {
                state = prevState;
                waitPanel.SetActive(false);
            }
        }
    }

    [PunRPC]
    private void InstantiateVehicle(string car, string flag, PhotonPlayer player)
    {
        JsonData decodedData = JsonMapper.ToObject(car);
        // The master client's vehicle always goes into vehicles[0], matching the input and talk
        // routing below.
        PlayerVehicle instance = player.IsMasterClient ? vehicles[0] : vehicles[1];
        instance.flagCode = flag;
        instance.SetOwner(player);
        instance.Construct(decodedData, false);
    }

    public static void OnVehicleConstructed(PlayerVehicle vehicle)
    {
        // EndMatch is subscribed to each vehicle's death, so either vehicle dying settles the
        // match.
        vehicle.OnDeath += self.EndMatch;

        self.constructedVehicles++;
        // Online the other side is told this client is ready; offline the match starts at once.
        if (self.constructedVehicles == 2)
        {
            if (!offlineMode) self.photonView.RPC("OnReady", PhotonTargets.Others);
            else self.StartMatch();
        }
    }

    [PunRPC]
    public void OnReady(PhotonMessageInfo mi)
    {
        // Ignored unless both vehicles are built here and the match is still loading. The master
        // then starts the match for everyone; a non-master echoes OnReady so a master that became
        // ready first still learns of it.
        if (state == MatchState.Loading && constructedVehicles == 2)
        {
            if (PhotonNetwork.player.IsMasterClient)
                photonView.RPC("StartMatch", PhotonTargets.AllBuffered);
            else
                photonView.RPC("OnReady", PhotonTargets.Others);
        }
    }

    [PunRPC]
    void StartMatch()
    {
        // Guarded by Loading because the buffered RPC can arrive more than once; leaving Loading
        // here also stops an echoed OnReady from starting the match again during the countdown.
        if (state == MatchState.Loading)
        {
            // Initialization blocks input and the clock until StartTime sets InProgress; both
            // vehicles start facing each other.
            state = MatchState.Initialization;
            vehicles[0].SetDirection(VehicleOrientation.Right, false);
            vehicles[1].SetDirection(VehicleOrientation.Left, false);

            // Trials show BotTrialsDialog instead of starting the countdown here; StartTimer is
            // the public entry that starts it.
            if (isBotTrials)
                BotTrialsDialog.Init();
            else
                StartTime();

            // Activity pings start immediately and repeat every activitySendRate seconds.
            InvokeRepeating("SetLastActivity", 0f, activitySendRate);
        }

        // The loading overlay from Start is hidden even when the guard skips.
        Gui.Loading(false);
    }

    public static void StartTimer()
    {
        self.StartTime();
    }

    /// <summary>
    /// Runs the countdown by rescheduling itself: a positive value is shown and the next step
    /// follows after 1 s, 0 starts the fight and follows after 1.5 s, and the negative call hides
    /// the panel. With 3 it shows 3, 2, 1, the fight phrase, then hides.
    /// </summary>
    private void StartTime()
    {
        startTimerPanel.SetActive(true);

        if (matchStartTime == 0)
        {
            startTimerText.SetPhrase("start_fight");
            startTimerAnimator.SetTrigger("trigger");
            // Resetting the damage clock here keeps ApplyDamageOverTime false for TimeBeforeDamage
            // after the fight begins.
            lastDamageTime = CWUtils.GetTimeStamp();
            state = MatchState.InProgress;

            if (!offlineMode)
            {
                // Online vehicle views switch to reliable delta-compressed sync only once fighting
                // starts.
                vehicles[0].photonView.synchronization = ViewSynchronization.ReliableDeltaCompressed;
                vehicles[1].photonView.synchronization = ViewSynchronization.ReliableDeltaCompressed;
            }

            // Applies the slider's current position so input held during the countdown takes
            // effect as the fight starts.
            ProccesMoveInput(carMoveSlider.value);

            matchStartTime--;

            Invoke("StartTime", 1.5f);
        }
        else if (matchStartTime < 0)
        {
            startTimerPanel.SetActive(false);
        }
        else
        {
            startTimerAnimator.SetTrigger("trigger");
            Invoke("StartTime", 1f);
            startTimerText.text.text = matchStartTime.ToString();
            matchStartTime--;
        }
    }

    public static void SetLastDamageTime()
    {
        lastDamageTime = CWUtils.GetTimeStamp();
    }

    public static void ShowMessage(bool isWinner)
    {
        self.ShowEndMessage(isWinner);
    }

    /// <summary>
    /// Fills the win or loss panel by mode: online shows silver and rating change from
    /// GameSettings, trials show the prize and stars set in EndMatch, other bot matches show silver
    /// by difficulty, car tests show 0.
    /// </summary>
    private void ShowEndMessage(bool isWinner)
    {
        if (isWinner)
        {
            winMessage.SetActive(true);

            if (!carTest)
            {
                if (!matchWithBot)
                {
                    silverForWinner.text = GameSettings.SilverForWin.ToString();
                    // Shows the car's current mmr with the win bonus as text; mmr itself is not
                    // changed here.
                    ratingWin.text = Localization.Get("rating") + " " + Hangar.currentCar["mmr"] + " (+" + GameSettings.WinMMR + ")";
                }
                else
                {
                    if (isBotTrials)
                    {
                        silverForWinner.text = triaslPrize.ToString();
                        goldIcon.SetActive(isTrialsPrizeGold);

                        stars.SetActive(true);
                        star1.SetActive(trialStars >= 1);
                        star2.SetActive(trialStars >= 2);
                        star3.SetActive(trialStars >= 3);
                    }
                    else
                    {
                        if (difficulty == AIController.Difficulty.Easy)
                            silverForWinner.text = GameSettings.SilverForEasy.ToString();
                        else if (difficulty == AIController.Difficulty.Normal)
                            silverForWinner.text = GameSettings.SilverForNormal.ToString();
                        else if (difficulty == AIController.Difficulty.Hard)
                            silverForWinner.text = GameSettings.SilverForHard.ToString();
                    }
                }
            }
            else silverForWinner.text = "0";
        }
        else
        {
            looseMessage.SetActive(true);
            if (!carTest && !matchWithBot)
                ratingLoose.text = Localization.Get("rating") + " " + Hangar.currentCar["mmr"] + " (-" + GameSettings.LooseMMR + ")";
        }
    }

    /// <summary>
    /// A disconnect ends the match against the leaving player's vehicle unless focus was just lost
    /// or the match is already over.
    /// </summary>
    public override void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
    {
        if (!wasPaused && state != MatchState.Ended)
            EndMatch(vehicles[0].player == otherPlayer ? vehicles[0] : vehicles[1]);
    }

    private void EndMatch(VehicleBase looser)
    {
        // Unity's destroyed-object check: nothing happens once this controller or the registered
        // instance is destroyed.
        if (!this || !self) return;

        // Only the first call settles the result; later calls go straight to leaving the room and
        // scheduling the scene load.
        if (state != MatchState.Ended)
        {
            state = MatchState.Ended;

            // In a bot match vehicles[0] losing is a loss; otherwise the local side wins unless
            // the loser's player is local, and a null loser or one without a player counts as a
            // win.
            bool isWinner = true;
            if (matchWithBot && looser == vehicles[0])
            {
                isWinner = false;
            }
            else if (looser != null && looser.vPlayer.player != null)
            {
                isWinner = !looser.vPlayer.player.IsLocal;
            }

            if (isBotTrials)
            {
                if (isWinner)
                {
                    // Stars are remaining health in thirds of full health, rounded up; e.g. 250 of
                    // 600 gives 250 / 200 = 1.25, so 2 stars.
                    float health = vehicles[0].body.currentAttributes[VehicleAttribute.Health];
                    float normalHealth = vehicles[0].body.modedAttributes[VehicleAttribute.Health] / 3f;

                    trialStars = Mathf.CeilToInt(health / normalHealth);

                    // Sent only when BotTrialsPanel.IsScored accepts these stars; OnTrialsResult
                    // records them locally only after a successful reply.
                    if (BotTrialsPanel.IsScored(trialsIndex, trialStars))
                    {
                        triaslPrize = BotTrialsPanel.GetBounty(trialsIndex, out isTrialsPrizeGold, trialStars);

                        JsonData trialsData = new JsonData();
                        trialsData["c"] = BotTrialsPanel.chapter;
                        trialsData["i"] = trialsIndex;
                        trialsData["s"] = trialStars;

                        PHP.Request(PHPAction.BotTrial, trialsData, OnTrialsResult);
                    }
                }
                BotTrialsDialog.ShowEndMessage(isWinner);
                // Trials return here, skipping the room leave and the scheduled scene load below.
                return;
            }
            else
            {
                // Car tests report nothing; a win sends whether it was a bot match plus either the
                // room id and loser slot online or the difficulty and car id against a bot.
                if (!carTest)
                    if (isWinner)
                    {
                        JsonData data = new JsonData();
                        data["t"] = matchWithBot;
                        if (!matchWithBot)
                        {
                            // The local car's win counter is raised before the request is sent.
                            Hangar.currentCar["wins"] = int.Parse(Hangar.currentCar["wins"].ToString()) + 1;
                            // w is 1 when vehicles[0], the master's vehicle, lost.
                            data["w"] = looser == vehicles[0] ? 1 : 0;
                            data["id"] = PhotonNetwork.room.CustomProperties["id"].ToString();
                        }
                        else
                        {
                            Hangar.currentCar["bot_wins"] = int.Parse(Hangar.currentCar["bot_wins"].ToString()) + 1;
                            data["b"] = (int)difficulty;
                            data["car"] = Hangar.SelectedCarID;
                        }

                        PHP.Request(PHPAction.WinGame, data, MainMenu.OnBattleResult);
                    }

                ShowEndMessage(isWinner);
            }
        }

        // Reached on every non-trials call, including repeats, so the scene load is always
        // scheduled after leaveMatchTime.
        if (PhotonNetwork.inRoom) PhotonNetwork.LeaveRoom();
        Invoke("LeaveMatch", leaveMatchTime);
    }

    private void OnTrialsResult(JsonData responce)
    {
        if (PHP.IsSuccess(responce, true))
            BotTrialsPanel.SetStars(trialsIndex, trialStars);
    }

    /// <summary>
    /// Giving up deals 999999 physical damage to the local player's vehicle instead of calling
    /// EndMatch directly.
    /// </summary>
    public void GiveUp()
    {
        (vehicles[0].player.IsLocal ? vehicles[0] : vehicles[1]).ApplyDamage(999999f, null, false, DamageType.Physical);
    }

    /// <summary>
    /// Clears trials data so the next scene starts outside trials mode, and cancels any pending
    /// scheduled LeaveMatch before loading Main.
    /// </summary>
    public void LeaveMatch()
    {
        trialsCarData = null;
        trialsIndex = -1;
        CancelInvoke("LeaveMatch");
        SceneManager.LoadScene("Main");
    }
    #endregion

    /// <summary>
    /// Any vehicle other than vehicles[0] gets vehicles[0] back as its enemy.
    /// </summary>
    public static PlayerVehicle GetEnemyCar(PlayerVehicle vehicle)
    {
        return self.vehicles[0] == vehicle ? self.vehicles[1] : self.vehicles[0];
    }

    public static MiniHealthBar MakeHealthBar(Additional additional, Transform parent = null)
    {
        MiniHealthBar prefab = self.miniBarPrefab;
        Transform container;
        // An explicit parent wins; otherwise bars for vehicles[0] go under miniBarsMaster and all
        // others under miniBarsClient.
        if (parent) container = parent;
        else if (additional.vehicle == self.vehicles[0]) container = self.miniBarsMaster;
        else container = self.miniBarsClient;
        var bar = CWUtils.Instantiate(prefab, container, true, true, false);
        bar.Init(additional);
        return bar;
    }

    /// <summary>
    /// These registration helpers create UI only in play mode and all need self to be set.
    /// </summary>
    public static void MakeSliderForVehicle(VehicleBase vehicle, ControllerIcon icon)
    {
        if (Application.isPlaying)
        {
            var slider = CWUtils.Instantiate(self.controlPrefab, self.weaponsGrid, false, true, false);
            slider.Init(vehicle, icon);
        }
    }

    public static void RegisterWeapon(Additional additional)
    {
        if (Application.isPlaying)
        {
            var slider = CWUtils.Instantiate(self.controlPrefab, self.weaponsGrid, false, true, false);
            slider.Init(additional);
        }
    }

    public static void RegisterMech(MechanismBase mech)
    {
        if (Application.isPlaying)
        {
            var control = CWUtils.Instantiate(self.mechControlPrefab, self.mechsGrid, false, true, false);
            control.Init(mech);
        }
    }

    /// <summary>
    /// Only one jumper and one accelerator are shown; a later registration replaces the earlier
    /// one.
    /// </summary>
    public static void RegisterJumper(Jumper jumper)
    {
        if (Application.isPlaying)
        {
            self.jumpButton.jumper = jumper;
            self.jumpButton.gameObject.SetActive(true);
        }
    }

    public static void RegisterAccelerator(ExhaustBase exhaust)
    {
        if (Application.isPlaying)
        {
            self.accelerateButton.exhaust = exhaust;
            self.accelerateButton.gameObject.SetActive(true);
        }
    }

    public static void RegisterPhrases(List<Driver.Phrase> phrases, Driver driver)
    {
        if (Application.isPlaying)
        {
            PhrasesMenu.SetPhrases(phrases, driver);
        }
    }

    public void ProccesMoveInput(float direction)
    {
        if (state == MatchState.InProgress)
        {
            // Input drives vehicles[0] offline or on the master client and vehicles[1] on the
            // other client, and is ignored outside InProgress.
            var vehicle = (offlineMode || PhotonNetwork.player.IsMasterClient) ? vehicles[0] : vehicles[1];
            vehicle.MoveInDirection(direction);
        }
    }

    public void StopMoveInput(float direction)
    {
        if (state == MatchState.InProgress)
        {
            var vehicle = (offlineMode || PhotonNetwork.player.IsMasterClient) ? vehicles[0] : vehicles[1];
            vehicle.StopMoving(direction);
        }
    }

    public static void SendPhrase(string phrase)
    {
        if (!offlineMode)
        {
            // Online the phrase is buffered to everyone with its sender, and Talk picks the
            // speaker's vehicle by master status.
            self.photonView.RPC("Talk", PhotonTargets.AllBuffered, phrase, PhotonNetwork.player);
        }
        else
        {
            self.Talk(phrase, PhotonNetwork.player);
        }
    }

    [PunRPC]
    public void Talk(string phrase, PhotonPlayer player)
    {
        // Offline every phrase is spoken by vehicles[0].
        var vehicle = (offlineMode || player.IsMasterClient) ? vehicles[0] : vehicles[1];
        vehicle.driver.Talk(phrase);
    }
}
