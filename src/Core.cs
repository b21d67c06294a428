/*
 * Keeps one persistent object that drives startup and holds the session data read through static
 * properties. Regaining focus, unpausing or loading the main scene calls StartGame, which checks
 * connectivity and then chains version loading, localization loading, an optional language choice
 * and a login attempt. The initializationStarted flag keeps a second chain from starting until
 * failure or a main-scene reload clears it. After login, stored car edits are uploaded before the
 * Updates scene loads, and later server responses merge currency and per-car rating fields into
 * the cached auth data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using VoxelBusters.NativePlugins;
using LitJson;

public class Core : MonoBehaviour
{
    public static string sessionID = string.Empty;
    public static JsonData authData = null;
    private static bool initializationStarted = false;
    public static int timeDiff;
    public static AuthService service;
    public static Core self;

    /// <summary>
    /// Empty while no auth data or user object is held.
    /// </summary>
    public static string userID => user != null ? user["id"].ToString() : string.Empty;
    public static JsonData user => authData != null ? authData["user"] : null;
    public static JsonData cars => authData != null ? authData["cars"] : null;
    public static JsonData server_version => authData != null ? authData["sv"] : null;
    /// <summary>
    /// Logged in means a nonempty sessionID; OnLogout clears it.
    /// </summary>
    public static bool isAuthorized => !string.IsNullOrEmpty(sessionID);
    public static bool isInternetReachable => Application.internetReachability != NetworkReachability.NotReachable;
    /// <summary>
    /// The main scene is the one at build index 0.
    /// </summary>
    public static bool isMainScene => SceneManager.GetActiveScene().buildIndex == 0;

    private void Awake()
    {
        // The first instance becomes the singleton and survives scene loads; any later copy
        // destroys itself, so OnSceneLoaded is subscribed only once.
        if (self == null)
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
            self = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Clearing the flag lets the next focus, unpause or main-scene load start the chain again.
    /// </summary>
    public static void StopInitialization(string error)
    {
        ConfirmPanel.Show(error);
        initializationStarted = false;
    }

    private void StartGame()
    {
        if (!initializationStarted)
            Gui.LoadingOverlay(true);
        if (!isInternetReachable)
        {
            ConfirmPanel.Show("Game needs internet connection.");
            return;
        }

        // Starts a chain only when none is running, no session exists and the main scene is
        // active; OnApplicationPause and OnApplicationFocus may both call here, and the flag stops
        // the second call.
        if (!initializationStarted && !isAuthorized && isMainScene)
        {
            initializationStarted = true;
            this.StartCoroutine(BundlesManager.LoadVersions(OnVersionsLoaded));
        }
    }

    void OnVersionsLoaded()
    {
        BundlesManager.Load<LocalizationsObject>("langs", OnLangObjectLoaded);
    }

    void OnLangObjectLoaded(LocalizationsObject lo)
    {
        if (lo == null) { StopInitialization("Can't load localizations file. Check your internet connection and try again."); return; }
        Localization.Load(lo);
        string lang = PlayerPrefs.GetString("lang", string.Empty);
        // No stored language means the player must pick one first, and OnLangSelected resumes via
        // TryAutorize; otherwise login is tried by name after one second.
        if (string.IsNullOrEmpty(lang))
        {
            Gui.LoadingOverlay(false);
            PanelLangs.Init();
        }
        else
            this.Invoke("TryAutorize", 1.0f);
    }

    public static void OnLangSelected()
    {
        // Relies on self having been set in Awake.
        self.TryAutorize();
    }

    void TryAutorize()
    {
        // The rate-app texts are localized here, so this must run after Localization.Load.
        NPSettings.Utility.RateMyApp.Title = Localization.Get("rate_app_title");
        NPSettings.Utility.RateMyApp.Message = Localization.Get("rate_app_message");
        NPSettings.Utility.RateMyApp.RateItButtonText = Localization.Get("rate_app_ok");
        NPSettings.Utility.RateMyApp.RemindMeLaterButtonText = Localization.Get("rate_app_later");
        NPSettings.Utility.RateMyApp.DontAskButtonText = Localization.Get("rate_app_dontask");
        Gui.LoadingOverlay(false);

        // State is checked again because the delay or the language choice may have let it change.
        if (!isAuthorized && isInternetReachable && isMainScene)
            LoginPanel.TryAutorize();
    }

    private void OnApplicationPause(bool pause)
    {
        if (!pause)
            StartGame();
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
            StartGame();
    }
    
    public void ExitGame()
    {
        ConfirmPanel.Show(Localization.Get("exit_confirm"), ExitGameConfirm);
    }
    private void ExitGameConfirm(bool result)
    {
        if (result)
            Application.Quit();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Localization.ClearEmptyFields();
        if (isMainScene)
        {
            // Resetting the flag lets a return to the main scene restart the chain.
            initializationStarted = false;
            StartGame();
        }
    }

    public static void OnAutorize()
    {
        NotificationManager.Init();
        SaveCarsFromPrefs();
    }

    public static void OnLogout()
    {
        sessionID = string.Empty;
        authData = null;
        Hangar.editedCar = null;
        Hangar.carEdited = false;
        Hangar.SelectedCarID = null;
        SceneManager.LoadScene("Login");
    }

    static void SaveCarsFromPrefs()
    {
        // Edits are stored per user as a JSON string under a key built from userID.
        string carsStr = PlayerPrefs.GetString("edited_cars_" + userID, null);
        if (!string.IsNullOrEmpty(carsStr))
        {
            // If the stored text fails to parse or the request throws, the upload is skipped and
            // the Updates scene loads.
            try
            {
                PHP.Request(PHPAction.SaveCars, JsonMapper.ToObject(carsStr), SaveCarsFromPrefsCallback, false);
            }
            catch
            {
                SceneManager.LoadScene("Updates");
            }
        }
        else
            SceneManager.LoadScene("Updates");
    }
    static void SaveCarsFromPrefsCallback(JsonData response)
    {
        // The key is deleted whether or not the save succeeded, so failed edits are not retried.
        if (PHP.IsSuccess(response))
            authData["cars"] = response["cars"];
        PlayerPrefs.DeleteKey("edited_cars_" + userID);
        SceneManager.LoadScene("Updates");
    }

    /// <summary>
    /// Lets static code run coroutines on the singleton.
    /// </summary>
    public static Coroutine Coroutine(IEnumerator routine)
    {
        return self.StartCoroutine(routine);
    }

    public static void CoroutineStop(IEnumerator routine)
    {
        self.StopCoroutine(routine);
    }

    /// <summary>
    /// Copies gold, silver and crystal from the "u" object when present, and for each car key under
    /// "mmr" copies its mmr, global and local fields; for example
    /// {"u":{"gold":5,"mmr":{"12":{"mmr":1500}}}} sets user gold to 5 and cars["12"]["mmr"] to
    /// 1500, then refreshes the currency display.
    /// </summary>
    public static void OnUpdates(JsonData responce)
    {
        if (responce.ContainsKey("u") && Core.user != null)
        {
            JsonData u = responce["u"];
            if (u.ContainsKey("gold"))
                user["gold"] = u["gold"];
            if (u.ContainsKey("silver"))
                user["silver"] = u["silver"];
            if (u.ContainsKey("crystal"))
                user["crystal"] = u["crystal"];
            if (u.ContainsKey("mmr") && u["mmr"].GetJsonType() == JsonType.Object)
            {
                foreach (string k in u["mmr"].Keys)
                {
                    if (u["mmr"][k].ContainsKey("mmr"))
                        cars[k]["mmr"] = u["mmr"][k]["mmr"];
                    if (u["mmr"][k].ContainsKey("global"))
                        cars[k]["global"] = u["mmr"][k]["global"];
                    if (u["mmr"][k].ContainsKey("local"))
                        cars[k]["local"] = u["mmr"][k]["local"];
                }
            }
            MainMenu.SetCurrency();
        }
    }
}
