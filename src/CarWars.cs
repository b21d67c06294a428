/*
 * Holds the game's UI-side plumbing: a root canvas component that relays awake, start and update
 * hooks to child components, a localization table loaded from an asset bundle or a comma-separated
 * text asset, a touch raycaster that picks the topmost clickable sprite, local notification
 * scheduling, and a form-post client for server actions. Gui.self and Gui.canvas are set in Gui's
 * Awake, and the raycaster reads Gui.self every frame. Localization keeps one shared dictionary
 * and a list of registered components, and a successful load refills the dictionary before
 * refreshing their texts. The server client posts JSON with session fields, retries on network
 * errors, hands each parsed reply to Core.OnUpdates and then to the caller's callback, and records
 * which actions are in flight.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using LitJson;

/// <summary>
/// Root canvas component that exposes itself and its Canvas statically and passes lifecycle calls
/// to child IAwakeable and IUpdateable components.
/// </summary>
public class Gui : MonoBehaviour {
    public static Canvas canvas;
    /// <summary>
    /// Reads only the x scale of the canvas transform. It is null until Awake has run.
    /// </summary>
    public static float canvasScale { get { return canvas.transform.localScale.x; } }
    public static Gui self;
    public ProgressBar progress;
    public GameObject loadingOverlay;
    public GameObject loading;
     
    public IAwakeable[] awakeables;
    public IUpdateable[] updateables;

    void Awake() {
        self = this;
        canvas = GetComponent<Canvas>();
		// Passing true also gathers components on inactive children, so hidden panels still get
		// OnAwake, OnStart and OnUpdate.
		awakeables = GetComponentsInChildren<IAwakeable>(true);
        // Both arrays are built once here, so children added later are never called.
        updateables = GetComponentsInChildren<IUpdateable>(true);

        foreach(var awakeable in awakeables) {
            awakeable.OnAwake();
        }
	}
	
	void Start() {
        foreach(var awakeable in awakeables) {
            awakeable.OnStart();
        }
    }

	/// <summary>
	/// Does nothing if Gui has not awoken or no indicator is assigned. MobileRaycaster ignores
	/// touches while this indicator is active.
	/// </summary>
	public static void Loading(bool state = true, string text = "loading") {
		if(self && self.loading) {
            self.loading.SetActive(state);
		}
	}

	/// <summary>
	/// Like Loading, this is a no-op without an awoken Gui or an assigned overlay, and an active
	/// overlay also blocks touches in MobileRaycaster.
	/// </summary>
	public static void LoadingOverlay(bool state) {
		if(self && self.loadingOverlay) {
            self.loadingOverlay.SetActive(state);
		}
	}

	/// <summary>
	/// OnUpdate runs each frame for every collected child, including those on inactive objects.
	/// </summary>
	void Update() {
        foreach(var updateable in updateables) {
            updateable.OnUpdate();
        }
	}
}

[AddComponentMenu("Localization")]
public class Localization : MonoBehaviour {
	public enum CaseVariant { Normal, Lower, Upper }
	[HideInInspector]public CaseVariant caseVariant = CaseVariant.Normal;
	[HideInInspector]public string prefix = string.Empty;
	[HideInInspector]public string phrase = string.Empty;
	[HideInInspector]public string postfix = string.Empty;
	[HideInInspector]public Text text;

	private static string _currentLang;
	public static string CurrentLang { get { return _currentLang; } }
	public static List<string> langs = new List<string>();
	public static Dictionary<string, string> dictionary = new Dictionary<string, string>();
	public static List<Localization> fields = new List<Localization>();
    public static System.Action OnLangChangedEvent;

	/// <summary>
	/// OnLangChanged runs first because it fills text from GetComponent when it is unassigned.
	/// Registration then happens only if a Text was found.
	/// </summary>
	void Start() {
		OnLangChanged();

        if(text) {
			Register(this);
		}
	}

	/// <summary>
	/// The text is rebuilt only when the phrase actually changes.
	/// </summary>
	public void SetPhrase(string phrase) {
		if(this.phrase != phrase) {
			this.phrase = phrase;
			OnLangChanged();
		}
	}

	public void SetPhrase(string phrase, CaseVariant caseVariant) {
		if(this.phrase != phrase || this.caseVariant != caseVariant) {
			this.phrase = phrase;
			this.caseVariant = caseVariant;
			OnLangChanged();
		}
	}

    /// <summary>
    /// Each part is looked up in Normal case and caseVariant is applied once to the joined result.
    /// An empty phrase leaves the current text unchanged even when prefix or postfix are set.
    /// </summary>
    public void OnLangChanged() {
        if (!text) {
            text = GetComponent<Text>();
        }
		
		if(text && !string.IsNullOrEmpty(phrase)) {
			text.text = FormatCase(Get(prefix, CaseVariant.Normal) + Get(phrase, CaseVariant.Normal) + Get(postfix, CaseVariant.Normal), caseVariant);

			// Outside play mode an active object is switched off and on again after its text
			// changes. Inactive objects are left as they are.
			if(!Application.isPlaying && gameObject.activeSelf) {
				gameObject.SetActive(false); gameObject.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Returns true only for a real translation: a missing key, an empty value or a value equal to
	/// the key all count as untranslated. Unlike Get, it does not lower-case the key.
	/// </summary>
	public static bool ContainsKey(string key) {
		string value; if(dictionary.TryGetValue(key, out value)) {
			return !string.IsNullOrEmpty(value) && value != key;
		} else {
			return false;
		}
	}

	public static string FormatCase(string text, CaseVariant variant) {
		if(variant == CaseVariant.Lower) {
			text = text.ToLower();
		} else if(variant == CaseVariant.Upper) {
			text = text.ToUpper();
		}
		return text;
	}

	/// <summary>
	/// The phrase is lower-cased before lookup, so dictionary keys containing capitals are never
	/// found here. A missing key or empty value falls back to the lowered phrase, e.g.
	/// Get("Hello_Key") with no entry returns "hello_key".
	/// </summary>
	public static string Get(string phrase, CaseVariant variant = CaseVariant.Normal) {
		phrase = phrase.ToLower();

		if(string.IsNullOrEmpty(phrase)) {
			return string.Empty;
		}

		string value; if(dictionary.TryGetValue(phrase, out value)) {
			if(string.IsNullOrEmpty(value)) {
				return FormatCase(phrase, variant);
			} else {
				return FormatCase(value, variant);
			}
		} else {
			return FormatCase(phrase, variant);
		}
	}

	/// <summary>
	/// There is no duplicate check. Destroyed components stay in the list until removed, and the
	/// play-mode refresh skips them with a null check.
	/// </summary>
	public static void Register(Localization field) {
        fields.Add(field);
    }

	public static void ClearEmptyFields() {
		fields.RemoveAll(CWUtils.ObjectPredicate);
	}

	/// <summary>
	/// The choice is always saved to PlayerPrefs, but reloading happens only when it differs from
	/// CurrentLang, and the server is told only for an authorized user.
	/// </summary>
	public static void SetLang(string lang) {
		PlayerPrefs.SetString("lang", lang);
		PlayerPrefs.Save();

		if(CurrentLang != lang) {
			_currentLang = lang;

			Load();

			if(Core.isAuthorized) {
				var JSONRequest = new JsonData();
				JSONRequest["l"] = lang;
				PHP.Request(PHPAction.SetLang, JSONRequest);
			}
		}
	}

	[ContextMenu("Reload")]
	void Reload() {
		Load();
	}

	private static bool loading;

	/// <summary>
	/// The guard flag stops a second bundle load while one is pending. Load(LocalizationsObject)
	/// clears it, also when the asset is missing.
	/// </summary>
	public static void Load() {
        if (loading) {
            return;
        }

        loading = true;
		BundlesManager.Load<LocalizationsObject>("langs", Load);
	}

	/// <summary>
	/// The indexes assume list[0] holds the keys and each later list holds one language whose key
	/// is its code. Entry 0 of every inner list is skipped.
	/// </summary>
	public static void Load(LocalizationsObject file) {
		if(!file) {
			loading = false;
        	return;
        }

		dictionary.Clear();
		langs.Clear();

		// The language is resolved in this order: the value already set, then the saved
		// preference, then "ru" for a Russian system language, else GameSettings.DefaultLang.
		if(string.IsNullOrEmpty(CurrentLang)) {
			_currentLang = PlayerPrefs.GetString("lang", string.Empty);
		}

		if(string.IsNullOrEmpty(CurrentLang)) {
			_currentLang = (Application.systemLanguage == SystemLanguage.Russian) ? "ru" : GameSettings.DefaultLang;
		}

		// If CurrentLang matches no language, the index stays 0 and each phrase is paired with the
		// key column's own entry.
		int currentLangID = 0;
		for(int i = 1; i < file.list.Count; i++) {
			langs.Add(file.list[i].key);
			if(CurrentLang == file.list[i].key) {
				currentLangID = i;
			}
		}

		for(int i = 1; i < file.list[0].list.Count; i++) {
			AddPhrase(file.list[0].list[i], file.list[currentLangID].list[i]);
		}

		// In play mode only registered fields are refreshed. In the editor every Localization
		// under each canvas found by FindObjectsOfType is refreshed, inactive children included.
		if(Application.isPlaying) {
			foreach(var field in fields) {
                if (field) {
                    field.OnLangChanged();
                }
			}
		} else {
			var canvases = FindObjectsOfType<Canvas>();
			foreach(var _canvas in canvases) {
				var components = _canvas.GetComponentsInChildren<Localization>(true);
				foreach(var field in components) {
					field.OnLangChanged();
				}
			}
		}

        // Listeners run only after all texts are refreshed, and the guard is cleared last.
        OnLangChangedEvent?.Invoke();
        loading = false;
	}

	/// <summary>
	/// Expects row 0 to list language codes from column 1, and each later row to be a key followed
	/// by one cell per language. Unlike the bundle loader it leaves the loading guard alone, fires
	/// no OnLangChangedEvent and replaces the dictionary instead of clearing it.
	/// </summary>
	public static void Load(TextAsset file) {
		if(!file) {
        	return;
        }

		var lines = file.text.Split('\n');
		var line0 = lines[0].Split(',');

		if(string.IsNullOrEmpty(CurrentLang)) {
			_currentLang = PlayerPrefs.GetString("lang", string.Empty);
		}

		// In the editor the system-language fallback is skipped, so an unset language falls
		// through to the first column below.
		if(string.IsNullOrEmpty(CurrentLang) && Application.isPlaying) {
			_currentLang = (Application.systemLanguage == SystemLanguage.Russian) ? "ru" : GameSettings.DefaultLang;
		}

		langs.Clear();
		int currentLangID = 0;
		for(int i = 1; i < line0.Length; i++) {
			langs.Add(line0[i]);
			if(CurrentLang == line0[i]) {
				currentLangID = i;
			}
		}

		// An unknown or empty language falls back to the first listed one. For example, header
		// "key,en,ru" with CurrentLang "de" sets CurrentLang to "en" and reads column 1.
		if(currentLangID == 0) {
			_currentLang = langs[0];
			currentLangID = 1;
		}

		// Rows absent from this file leave no stale entries, but code holding the previous
		// dictionary reference keeps the old table.
		dictionary = new Dictionary<string, string>();
		for(int i = 1; i < lines.Length; i++) {
			// Lines are split on '\n' only, so a row ending in '\r' keeps that character in its
			// last cell.
			var col = lines[i].Split(',');

			string key = col[0];
			int index = 1;
			string val = string.Empty;
			bool multiline = false;

			// Split(',') also breaks quoted cells that contain commas. Pieces are rejoined from an
			// odd run of leading quotes until one, the first included, with an odd run of trailing
			// quotes (read from val, which has the opening quote cut off). index counts logical
			// cells, not split pieces, so a quoted cell advances it only once.
			for(int c = 1; c < col.Length; c++) {
				if(!multiline) {
					if(IsStart(col[c])) {
						val = col[c].Substring(1);
						multiline = true;
					} else {
						if(index == currentLangID) {
							AddPhrase(key, col[c]);
						}

						index++;
					}
				} else {
					val += "," + col[c];
				}

				// Tracing row k,a,"x,y",b: a is stored as cell 1. The piece "x opens a quoted cell
				// with val x, then y" is appended to make x,y" with one trailing quote, so x,y is
				// stored as cell 2 and b as cell 3.
				if(multiline && IsEnd(val)) {
					// Strips the closing quote and turns doubled quotes into single ones. For
					// example, the cell "He said ""hi""" arrives here as He said ""hi""" and
					// becomes He said "hi".
					val = val.Substring(0, val.Length - 1).Replace("\"\"", "\"");
					multiline = false;

					if(index == currentLangID) {
						AddPhrase(key, val);
					}

					index++;
				}
			}
		}

		if(Application.isPlaying) {
			foreach(var field in fields) {
                if (field) {
                    field.OnLangChanged();
                }			
            }
		} else {
			var canvases = FindObjectsOfType<Canvas>();
			foreach(var _canvas in canvases) {
				var components = _canvas.GetComponentsInChildren<Localization>(true);
				foreach(var field in components) {
					field.OnLangChanged();
				}
			}
		}
	}

	/// <summary>
	/// Counts only the run of quotes at the very start of the text. An odd count opens a quoted
	/// cell, while an even run such as "" is read as escaped quotes: "\"\"\"a" has three and opens
	/// one.
	/// </summary>
	static bool IsStart(string text) {
		int quotes = 0;
		for(int i = 0; i < text.Length; i++) {
			if(text[i] == '"') {
				quotes++;
			} else {
				break;
			}
		}

		return quotes % 2 != 0;
	}

	/// <summary>
	/// Mirrors IsStart on the trailing run of quotes. Empty text has zero quotes and never ends a
	/// cell.
	/// </summary>
	static bool IsEnd(string text) {
		int quotes = 0;
		for(int i = text.Length - 1; i >= 0; i--) {
			if(text[i] == '"') {
				quotes++;
			} else {
				break;
			}
		}
		return quotes % 2 != 0;
	}

	/// <summary>
	/// A repeated key overwrites the earlier value instead of throwing as Dictionary.Add would.
	/// </summary>
	public static void AddPhrase(string key, string val) {
		if(!dictionary.ContainsKey(key)) {
			dictionary.Add(key, val);
		} else {
			dictionary[key] = val;
		}
	}
}

/// <summary>
/// Turns touches into IClickable calls on the topmost hit object. It remembers the object pressed
/// on touch-down, so a release can count as a tap, a release elsewhere, or a cancel.
/// </summary>
public class MobileRaycaster : MonoBehaviour {
	public Camera camera;
	IClickable lastHitObject;
	TouchPhase phase;

	void Start() {
        if (!camera) {
            camera = GetComponent<Camera>();
        }
	}

    void Update () {
        if (!camera) {
            return;
        }

		// Touches are ignored while the Gui loading indicator or overlay is active, and this check
		// needs Gui.self to be set.
		if(
			(Gui.self.loading && Gui.self.loading.activeInHierarchy) ||
			(Gui.self.loadingOverlay && Gui.self.loadingOverlay.activeInHierarchy)
		) {
			return;
		}
        
        Vector2 clickPosition = Vector2.zero;

		// Here no fingers remain, for example after a release over empty space, so any object
		// still remembered as pressed is cancelled.
		if(Input.touchCount <= 0) { //do something if finger is moved off obj
			if(lastHitObject != null) {
				lastHitObject.OnTouchCanceled(); lastHitObject = null;
			}
		}

        // Every touch is scanned, but only the Began and Ended phases raycast. lastHitObject is
        // shared across fingers, so a later finger's Began replaces an earlier press.
        for(int i=0; i < Input.touchCount; i++) {
            clickPosition = Input.GetTouch(i).position;
			phase = Input.GetTouch(i).phase;
			if(phase == TouchPhase.Began || phase == TouchPhase.Ended) {
				// Every 2D hit along the ray is resolved to an IClickable on its collider or a
				// parent. Hits with no clickable, or whose clickable has no renderer, are skipped.
				var hitsArray = Physics2D.GetRayIntersectionAll(camera.ScreenPointToRay(clickPosition));

                SpriteRenderer topRenderer = null;
                IClickable topHitObject = null;

                foreach(var hit in hitsArray) {
                    var _collider = hit.collider;
                    if (_collider) {
                        IClickable hitObject = _collider.GetComponentInParentRecursively<IClickable>();
                        if (hitObject != null) {
							var hitRenderer = hitObject.GetRenderer();

                            if (hitRenderer) {
                                if (!topRenderer) {
                                    topHitObject = hitObject;
                                    topRenderer = hitRenderer;
                                } else {
                                    // The first hit with a renderer becomes the top. A later hit
                                    // replaces it only when CWUtils.CompareSorting returns true
                                    // for the new renderer against the current top.
                                    if (CWUtils.CompareSorting(hitRenderer, topRenderer)) {
                                        topHitObject = hitObject;
                                        topRenderer = hitRenderer;
                                    }
                                }
                            }
                        }
                    }
                }

                if (topHitObject != null) {
                    if (phase == TouchPhase.Began) {
						lastHitObject = topHitObject;
						topHitObject.OnTouchDown();
					} else if(phase == TouchPhase.Ended) {
						// A release on the object that was pressed counts as a button tap. A
						// release on another object cancels the pressed one and sends OnTouchUp to
						// the new one.
						if(lastHitObject == topHitObject) {
							topHitObject.OnTouchUpAsButton();
						} else {
							if(lastHitObject != null) {
								lastHitObject.OnTouchCanceled();
							}
							topHitObject.OnTouchUp();
						}

						// Cleared after any Ended touch that hit something, so the next press
						// starts fresh.
						lastHitObject = null;
					}
                }
            }
        }
    }
}

public class NotificationManager : MonoBehaviour {
    /// <summary>
    /// Registers alert and sound types and cancels every pending local notification. It reschedules
    /// from GameSettings.Notifications only when CurrentLang is "ru", so other languages end up
    /// with none; each entry needs a bool "repeat" and a parseable "date".
    /// </summary>
    public static void Init() {
        NPBinding.NotificationService.RegisterNotificationTypes(
            VoxelBusters.NativePlugins.NotificationType.Alert | VoxelBusters.NativePlugins.NotificationType.Sound
        );

        NPBinding.NotificationService.CancelAllLocalNotification();

        if(Localization.CurrentLang == "ru") {
            if(GameSettings.Notifications != null) {
                foreach(string id in GameSettings.Notifications.Keys) {

                    var repeatInterval = VoxelBusters.NativePlugins.eNotificationRepeatInterval.NONE;
                    if((bool)GameSettings.Notifications[id]["repeat"]) {
                        repeatInterval = VoxelBusters.NativePlugins.eNotificationRepeatInterval.DAY;
                    }

                    // DateTime.Parse uses the current culture and throws on text it cannot parse,
                    // which stops scheduling for the remaining entries.
                    var notifDate = DateTime.Parse(GameSettings.Notifications[id]["date"].ToString());
                    var currentDate = DateTime.Now;

                    // A one-off date already in the past is dropped. A daily one moves forward a
                    // day at a time until it is not before now, e.g. a date 3 days and 1 hour ago
                    // ends 23 hours from now after four steps.
                    if((repeatInterval == VoxelBusters.NativePlugins.eNotificationRepeatInterval.NONE) && notifDate < currentDate) {
                        continue;
                    }

                    while(notifDate < currentDate) {
                        notifDate = notifDate.AddDays(1);
                    }

                    // The title and body come from the localization keys notif_title_ and
                    // notif_desc_ followed by the entry id.
                    var notification = CreateNotification(Localization.Get("notif_title_"+id), Localization.Get("notif_desc_"+id), notifDate, repeatInterval);
                    NPBinding.NotificationService.ScheduleLocalNotification(notification);
                }
            }
        }
    }
    
    /// <summary>
    /// Builds one notification from the given text, fire time and repeat interval. The Android
    /// title is set apart from the alert body, and the sound and large icon are fixed file names.
    /// </summary>
    static VoxelBusters.NativePlugins.CrossPlatformNotification CreateNotification(string title, string description, DateTime fireDate, VoxelBusters.NativePlugins.eNotificationRepeatInterval _repeatInterval) {
		// Set iOS specific properties
        var iOSProperties                  = new VoxelBusters.NativePlugins.CrossPlatformNotification.iOSSpecificProperties();
        {    
            iOSProperties.HasAction        = false;         // Set true, if you want to launch application on notification tap
            iOSProperties.AlertAction      = string.Empty;
        }
     
        // Set Android specific properties
        var androidProperties              = new VoxelBusters.NativePlugins.CrossPlatformNotification.AndroidSpecificProperties();
        {
            androidProperties.ContentTitle = title;
            androidProperties.LargeIcon    = "cw_notif_image.png";
        }
     
        // Create notification object
        var notification            = new VoxelBusters.NativePlugins.CrossPlatformNotification();
        {
            // Configure notification
            notification.AlertBody          = description;
            notification.FireDate           = fireDate;
            notification.RepeatInterval     = _repeatInterval;
            notification.SoundName          = "cw_notif_sound.wav";       
         
            // Set platform specific properties
            notification.iOSProperties      = iOSProperties;
            notification.AndroidProperties  = androidProperties;
        }        
     
        // Return new notification object
        return notification;
    }
}

/// <summary>
/// Maps each PHPAction to a path under GameSettings.PHPUrl and posts requests as coroutines run
/// through Core.
/// </summary>
public class PHP : MonoBehaviour {
    static Dictionary<PHPAction, string> actions = new Dictionary<PHPAction, string>() {
		{ PHPAction.Singup, "auth/singup/" },
		{ PHPAction.Login, "auth/login/" },
		{ PHPAction.Regcode, "auth/confirm/" },
		{ PHPAction.BindSocial, "auth/bind/" },

		{ PHPAction.SaveBuild, "save/build/" },
		{ PHPAction.SaveCar, "save/car/" },
		{ PHPAction.SaveCars, "save/cars/" },
		{ PHPAction.ChangeNickName, "save/nickname/" },

		{ PHPAction.SetAvatar, "save/avatar/" },
		{ PHPAction.GetAvatar, "game/avatar/" },

		{ PHPAction.WinGame, "game/win/" },
		{ PHPAction.CloseRoom, "game/close/" },
		{ PHPAction.ListRooms, "game/get_list/" },
		{ PHPAction.RandomRoom, "game/random/" },
		{ PHPAction.UpdateRoom, "game/update_room/" },
		{ PHPAction.Updates, "game/get_updates/" },
		{ PHPAction.GetRatings, "game/get_mmr_list/" },
		{ PHPAction.UpdateOnlineInfo, "game/get_online/" },

		{ PHPAction.CheckReceipt, "shop/check/" },
		{ PHPAction.BuyCar, "shop/buy_car/" },
		{ PHPAction.BuyDetail, "shop/buy_detail/" },
        { PHPAction.UpgradeDetail, "shop/upgrade_detail/" },
        { PHPAction.ResearchDetail, "shop/research_detail/" },
        { PHPAction.FinishResearch, "shop/finish_research/" },
		{ PHPAction.SellDetail, "shop/sell_detail/" },
        { PHPAction.BuyPhrase, "shop/buy_phrase/" },
        { PHPAction.BuyFlag, "shop/buy_flag/" },
        { PHPAction.RewardForAds, "shop/reward/" },

		{ PHPAction.ChatGetData, "chat/get_data/" },
		{ PHPAction.ChatGetOnline, "chat/get_online/" },
		{ PHPAction.ChatCheck, "chat/check/" },
		{ PHPAction.ChatSend, "chat/send/" },
		{ PHPAction.ChatIgnore, "chat/ignore/" },
		{ PHPAction.ChatUnignore, "chat/unignore/" },
		{ PHPAction.ChatRead, "chat/read/" },
		{ PHPAction.ChatDelete, "chat/delete/" },
		{ PHPAction.ChatGetProfile, "chat/profile/" },
		{ PHPAction.SetRegion, "game/set_region/" },
		{ PHPAction.PlayerState, "game/set_state/" },
		{ PHPAction.SetLang, "game/set_lang/" },
		
		{ PHPAction.BotTrial, "trials/check_bot/" },

		{ PHPAction.HillKingGetList, "hillking/get_list/" },
		{ PHPAction.HillKingGetBounty, "hillking/get_bounty/" },
		
		{ PHPAction.CheckMMRBounty, "game/check_bounty/" },
		{ PHPAction.GetMMRBounty, "game/get_bounty/" },
	};

	static List<PHPAction> currentRequests = new List<PHPAction>();

    /// <summary>
    /// An action missing from the table makes the dictionary lookup throw KeyNotFoundException.
    /// </summary>
    public static string MakeURL(PHPAction action) {
		return GameSettings.PHPUrl + actions[action];
	}

	/// <summary>
	/// Returns at once while the request runs as a coroutine. The callback fires later, only for a
	/// parsable reply, and the JSON payload and session fields are added to the caller's form.
	/// </summary>
	public static void Request(PHPAction action, WWWForm form, JsonData data = null, System.Action<JsonData> callback = null, bool log = false) {
        Core.Coroutine(RequestIEnum(action, form, data, callback, log));
    }

    public static void Request(PHPAction action, JsonData data = null, System.Action<JsonData> callback = null, bool log = false) {
        Core.Coroutine(RequestIEnum(action, null, data, callback, log));
    }

    /// <summary>
    /// The JSON payload goes in field "d". Authorized clients send user and session IDs as "u" and
    /// "i", and others send "android" and the game version as "p" and "v".
    /// </summary>
    static System.Collections.IEnumerator RequestIEnum(PHPAction action, WWWForm form = null, JsonData data = null, System.Action<JsonData> callback = null, bool log = false) {
        if (form == null) {
            form = new WWWForm();
        }

        if(data != null) {
			if(log) {
				Debug.Log(action+" "+data.ToJson());
			}
            form.AddField("d", data.ToJson());
        }

		if(Core.isAuthorized) {
			form.AddField("u", Core.userID);
        	form.AddField("i", Core.sessionID);
		} else {
			form.AddField("p", "android");
			form.AddField("v", GameSettings.GameVersion);
		}

		// The action is recorded while in flight so Contains can report it. It is removed when the
		// request finishes or fails. Duplicates are allowed, and Remove drops one entry per
		// finished request.
		currentRequests.Add(action);

		// Allows up to four attempts, and a network error retries at once with no delay. The
		// fourth failure shows the connection panel, removes the action from the in-flight list
		// and throws, which ends the coroutine.
		int tries = 1;
		int maxTries = 4;

		while(tries <= maxTries) {
            UnityEngine.Networking.UnityWebRequest uwr = UnityEngine.Networking.UnityWebRequest.Post(MakeURL(action), form);
            yield return uwr.Send();

            if (uwr.isError) {
                if(tries == maxTries) {
                    string error = uwr.url + " " + uwr.error;
                    ConfirmPanel.Show(Localization.Get("er_connection"));
                    currentRequests.Remove(action);
                    throw new Exception(error);
                }

                tries++;
            } else {
                // After a success, pushing tries past the limit and the break below both end the
                // loop.
                tries = maxTries+1;
                
                string url = uwr.url;
                string txt = uwr.downloadHandler.text;
				
				if(log) {
					Debug.Log(action+" "+txt);
				}

				JsonData json = null;
				// A reply that is not JSON shows the connection panel and throws, so neither Core
				// nor the callback sees it.
				try {
					json = JsonMapper.ToObject(txt);
				} catch {
					ConfirmPanel.Show(Localization.Get("er_connection"));
					currentRequests.Remove(action);
					throw new Exception(url + " Cannot conver to json: " + txt);
				}

				// Core.OnUpdates sees every parsed reply before the callback does, including
				// replies that IsSuccess later rejects.
				if(json != null) {
					Core.OnUpdates(json);

					if(callback != null) {
						callback(json);
					}
				}
				
                break;
            }
		}

		currentRequests.Remove(action);
    }

    static void OpenStore() {
        NPBinding.Utility.OpenStoreLink(VoxelBusters.NativePlugins.NPSettings.Application.StoreIdentifier);
    }

    static void QuitGame() {
		Application.Quit();
	}

	/// <summary>
	/// Succeeds only when r is "1". Otherwise it checks in order: "obsolete" offers the store even
	/// when showError is false, "unauthorized" logs out silently, c equal to "1" shows r with
	/// QuitGame as the panel callback, and any other r is shown only if showError. An exception
	/// while reading the fields shows er_server when showError is set.
	/// </summary>
	public static bool IsSuccess(JsonData response, bool showError = true) {
		try {
			if(response["r"].ToString() == "1") {
				return true;
			} else if(response["r"].ToString() == "obsolete") {
				ConfirmPanel.Show(Localization.Get("client_obsolete"), OpenStore);
			} else if(response["r"].ToString() == "unauthorized") {
				Core.OnLogout();
			} else if(response["c"].ToString() == "1") {
				ConfirmPanel.Show(Localization.Get(response["r"].ToString()), QuitGame);
			} else if(showError) {
				ConfirmPanel.Show(Localization.Get(response["r"].ToString()));
			}
		} catch {
			if(showError) {
        		ConfirmPanel.Show(Localization.Get("er_server"));
			}
		}

		return false;
	}

	/// <summary>
	/// Returns true while at least one request for this action is between its start and its finish
	/// or failure.
	/// </summary>
	public static bool Contains(PHPAction action) {
		return currentRequests.Contains(action);
	}
}
