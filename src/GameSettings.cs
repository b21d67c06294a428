/*
 * Holds the client's fixed tuning in one static class: store and reward numbers, timings, layer
 * indices, ad identifiers and JSON tables that LitJson parses once, when the class is first used.
 * Most values are constants, which the compiler inlines where they are used. The two URLs are
 * plain static fields, and GameApp overwrites them with the running backend's addresses before any
 * scene loads. Prefabs and the click sound are loaded lazily from Resources on first access.
 */
using UnityEngine;
using LitJson;

/// <summary>
/// Client settings. The prices and rewards the server also applies must match its values.
/// </summary>
public static class GameSettings
{
    public const int GameVersion = 1;

    // The backend and the bundle host run on this machine; the start and tests set the port.
    public static string PHPUrl = "http://127.0.0.1:8080/";
    public static string BundlesUrl = "http://127.0.0.1:8080/bundles/";

    public const bool UseExtarnalBundles = false;
    public const bool UseCache = true;
    public const string DefaultLang = "en";
    public const string DefaultFlag = "ru";
    public const string AdsAndroidId = "1000000";
    public const string GoogleAdMobAndroidId = "ca-app-pub-0000000000000000/0000000000";

    // Layer indices, not masks.
    public const int LayerBody = 8;
    /// <summary>
    /// A physics mask needs a shift: 1 &lt;&lt; LayerBody is 256 and 1 &lt;&lt; LayerMaster is 512.
    /// </summary>
    public const int LayerMaster = 9;
    public const int LayerClient = 10;

    public static readonly Color DamageColor = Color.red;
    public const float DetailHightLightAlpha = 0.3f;
    public const float DetailHightLightSpeed = 5f;

    static FlyDamage flyDamagePrefab;
    /// <summary>
    /// Unity's bool test on an Object is false for null and for a destroyed object. The prefab is
    /// therefore loaded from Resources on first use and again after it is destroyed, and a path
    /// Resources.Load cannot find leaves null and is retried on every access.
    /// </summary>
    public static FlyDamage FlyDamagePrefab { get { return flyDamagePrefab ? flyDamagePrefab : (flyDamagePrefab = Resources.Load<FlyDamage>("Prefabs/FlyDamage")); } }
    static DriverSpeach driverSpeachPrefab;
    public static DriverSpeach DriverSpeachPrefab { get { return driverSpeachPrefab ? driverSpeachPrefab : (driverSpeachPrefab = Resources.Load<DriverSpeach>("Prefabs/DriverSpeach")); } }
    static AudioClip buttonClickSound;
    public static AudioClip ButtonClickSound { get { return buttonClickSound ? buttonClickSound : (buttonClickSound = Resources.Load<AudioClip>("Sounds/click")); } }

    // Times in seconds.
    public const float SpeechExpirationTime = 3f;
    public const float FastUpdateDilation = 10f;
    public const float BattlesRefreshFrequency = 5f;
    public const float UpdateOnlineInfoFrequency = 10f;
    public const float BattleExpirationTime = 30f;
    public const bool EnableBot = true;
    public const float MaxRoomWaitTime = 20f;
    public const float TimeDamageInterval = 1f;
    public const float PeriodicDamage = 5f;
    public const int TimeBeforeDamage = 5;

    public const int MaxDriverPhrases = 5;
    public const int BattlesForAds = 3;
    public const int MinLevel = 0;

    // Also applied by the server.
    public const int SilverForWin = 100;
    public const int SilverForEasy = 50;
    public const int SilverForNormal = 100;
    public const int SilverForHard = 150;
    public const int WinMMR = 10;
    public const int LooseMMR = 5;
    public const float MmrGoldMulti = 0.1f;
    public const float MmrSilverMulti = 1f;
    public const int CarPriceGold = 10;
    public const int CarPriceSilver = 1000;
    public const int FlagPrice = 10;
    public const float DetailSellPrice = 0.5f;
    public const int GoldForAds = 1;
    public const int SilverForAds = 100;
    public const int MinRatingToRange = 10;
    public const int BattleRatingRange = 5;

    /// <summary>
    /// Store products by key suffix: [price, amount, bonus, promo].
    /// </summary>
    public static readonly JsonData Products = JsonMapper.ToObject(@"{""gold100"":[1,100,0,0],""silver1000"":[1,1000,0,0],""crystal10"":[2,10,0,0]}");
    /// <summary>
    /// Seven entries, as many as the Day1 to Day7 bounty rows the Main scene builds; each holds one
    /// currency key and its amount.
    /// </summary>
    public static readonly JsonData DailyBounties = JsonMapper.ToObject(@"[{""silver"":100},{""silver"":200},{""gold"":5},{""silver"":300},{""silver"":400},{""gold"":10},{""gold"":20}]");
    public static readonly JsonData BotTrialsBounty = JsonMapper.ToObject(@"{""s"":50}");
    public static readonly JsonData Notifications = JsonMapper.ToObject(@"{""daily"":{""repeat"":true,""date"":""2020-01-01T18:00:00""}}");
}
