/*
 * Keeps the hangar's selected car and its editing UI in static state shared across the scene.
 * Setting SelectedCarID fills in any missing sections of that car's JSON in Core.cars and rebuilds
 * currentDetails from Laboratory.labData. SelectCar puts a switch off until the hangar is active,
 * through selectOnEnableCar and OnEnable. When the current car has unsaved edits, SelectCar sends
 * a save first and SaveCarCallback finishes the switch through nextSelectedCar. Edits go into
 * editedCar and are copied into PlayerPrefs while carEdited is set; a successful save of the
 * still-selected car copies them into Core.cars.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ExitGames.Client.Photon;
using LitJson;

public class Hangar : MonoBehaviour, IAwakeable
{
    public HangarItem itemPrefab;
    [Header("Details")]
    public GameObject btnInfo;
    public GameObject btnSell;
    [Header("Selected Car")]
    public Text carLevel;
    public PreviewVehicle editingVehicle;
    public InputField editingVehicleTitle;
    public Button removeDetailButton;
    public GameObject hangarHint;

    [HideInInspector]
    public int activeTab;

    /// <summary>
    /// Row whose icon FlagChanged updates when a flag is chosen; it is left alone while unset.
    /// </summary>
    public static HangarItem flagItem;
    /// <summary>
    /// Working copy of the selected car's title, car and settings; the editing methods change it,
    /// and Save sends it. SelectCarAfterSave rebuilds it from Core.cars except in offline mode,
    /// where the existing value is kept and shown.
    /// </summary>
    public static JsonData editedCar;
    /// <summary>
    /// Car to switch to once a pending save succeeds. An empty value means there is nothing queued.
    /// </summary>
    static string nextSelectedCar;
    /// <summary>
    /// Car id from a SelectCar call made while the hangar was inactive; OnEnable selects it after a
    /// short delay.
    /// </summary>
    public static string selectOnEnableCar;
    static string selectedCarID;
    /// <summary>
    /// Set while editedCar holds changes not yet saved; SelectCar saves before switching to a
    /// different car while it is set.
    /// </summary>
    public static bool carEdited;
    public static Hangar self;
    public static string SelectedCarID
    {
        get
        {
            return selectedCarID;
        }
        set
        {
            // The id is stored even when it is empty or unknown; the rest is then skipped and
            // currentDetails keeps its previous contents.
            selectedCarID = value;
            if (!string.IsNullOrEmpty(selectedCarID) && Core.cars.ContainsKey(selectedCarID))
            {
                // Each section is recreated when missing or of the wrong JSON type, so later reads
                // such as ContainsKey have an object or array to work on. "settings" and
                // "purchases" are made before their nested keys are checked.
                if (currentCarBuilds == null || currentCarBuilds.GetJsonType() != JsonType.Array)
                {
                    currentCar["builds"] = new JsonData();
                    currentCar["builds"].SetJsonType(JsonType.Array);
                }
                if (currentCarDetails == null || currentCarDetails.GetJsonType() != JsonType.Object)
                {
                    currentCar["details"] = new JsonData();
                    currentCar["details"].SetJsonType(JsonType.Object);
                }
                if (currentCarSettings == null || currentCarSettings.GetJsonType() != JsonType.Object)
                {
                    currentCar["settings"] = new JsonData();
                    currentCar["settings"].SetJsonType(JsonType.Object);
                }
                if (!currentCarSettings.ContainsKey("hangar"))
                {
                    currentCarSettings["hangar"] = new JsonData();
                    currentCarSettings["hangar"].SetJsonType(JsonType.Object);
                }
                if (!currentCarSettings.ContainsKey("phrases"))
                {
                    currentCarSettings["phrases"] = new JsonData();
                    currentCarSettings["phrases"].SetJsonType(JsonType.Object);
                }
                if (currentCarPurchases == null || currentCarPurchases.GetJsonType() != JsonType.Object)
                {
                    currentCar["purchases"] = new JsonData();
                    currentCar["purchases"].SetJsonType(JsonType.Object);
                }
                if (!currentCarPurchases.ContainsKey("phrases"))
                {
                    currentCarPurchases["phrases"] = new JsonData();
                }
                if (!currentCarPurchases.ContainsKey("flag"))
                {
                    currentCarPurchases["flag"] = GameSettings.DefaultFlag;
                }
                // Research and detail state belonging to the previous car is cleared before the
                // details are rebuilt.
                Laboratory.SetResearchingItem(null);
                HangarDetails.Clear();
                Laboratory.ClearDetails();
                currentDetails = new Dictionary<string, DetailInfo>();
                foreach (string key in Laboratory.labData.Keys)
                {
                    if (currentCarDetails.Count > 0 && currentCarDetails.ContainsKey(key))
                    {
                        // The stored value has the form "count-level-time", as SetDetail writes
                        // it. For example, "3-2-100" with Core.timeDiff 5 gives count 3, level 2
                        // and searchTime 105. A missing or empty third part leaves searchTime at
                        // 0.
                        string[] vals = currentCarDetails[key].ToString().Split('-');
                        int count = int.Parse(vals[0]);
                        int level = int.Parse(vals[1]);
                        int searchTime = 0;
                        if (vals.Length > 2 && vals[2] != string.Empty)
                        {
                            searchTime = int.Parse(vals[2]) + Core.timeDiff;
                        }
                        currentDetails.Add(key, new DetailInfo(key));
                        currentDetails[key].Refresh(count, level, searchTime, true);
                    }
                    else
                    {
                        // Parts this car has never recorded. If a part costs no g, no s and no
                        // crystal cost, it is granted with its default count "c". Otherwise it
                        // starts at count 0.
                        int crystalCost = Laboratory.labData[key].ContainsKey("cr") ? (int)Laboratory.labData[key]["cr"] : 0;
                        if ((int)Laboratory.labData[key]["g"] == 0 && (int)Laboratory.labData[key]["s"] == 0 && crystalCost == 0)
                        {
                            int count = (int)Laboratory.labData[key]["c"];
                            currentDetails.Add(key, new DetailInfo(key));
                            currentDetails[key].Refresh(count, 1, 0, true);
                        }
                        else
                        {
                            currentDetails.Add(key, new DetailInfo(key));
                            currentDetails[key].Refresh(0, 1, 0, false);
                        }
                    }
                }
                // Builds are refreshed last, after currentDetails holds the new car's parts.
                CarBuilds.Refresh();
            }
        }
    }

    /// <summary>
    /// True when the car owns a flag (count is not zero) and no copy is left unplaced.
    /// ReplaceDetail lowers currentCount as copies are placed, and ResetDetailCounts sets it back
    /// to count.
    /// </summary>
    public static bool isFlagPlacedOnCar
    {
        get
        {
            if (currentDetails.ContainsKey("flag"))
            {
                return (currentDetails["flag"].count != 0 && currentDetails["flag"].currentCount == 0);
            }
            return false;
        }
    }

    /// <summary>
    /// One entry per key of Laboratory.labData, rebuilt each time SelectedCarID is assigned a known
    /// car.
    /// </summary>
    public static Dictionary<string, DetailInfo> currentDetails = new Dictionary<string, DetailInfo>();

    /// <summary>
    /// Expects SelectedCarID to name an entry in Core.cars; the section properties below all read
    /// through it.
    /// </summary>
    public static JsonData currentCar
    {
        get
        {
            return Core.cars[SelectedCarID];
        }
    }

    public static JsonData currentCarBuilds
    {
        get
        {
            return currentCar["builds"];
        }
        set
        {
            currentCar["builds"] = value;
        }
    }

    public static JsonData currentCarDetails
    {
        get
        {
            return currentCar["details"];
        }
    }

    public static JsonData currentCarSettings
    {
        get
        {
            return currentCar["settings"];
        }
    }

    public static JsonData currentCarPurchases
    {
        get
        {
            return currentCar["purchases"];
        }
    }

    /// <summary>
    /// Registers the instance; most static members dereference self.
    /// </summary>
    void IAwakeable.OnAwake()
    {
        self = this;
    }

    void IAwakeable.OnStart()
    {
    }

    /// <summary>
    /// Runs only when a selection was put off. The 0.2 s delay goes to DelayedSelectCar, which
    /// checks again that the hangar is still active.
    /// </summary>
    void OnEnable()
    {
        if (!string.IsNullOrEmpty(selectOnEnableCar))
        {
            Invoke("DelayedSelectCar", 0.2f);
        }
    }

    void DelayedSelectCar()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        SelectCar(selectOnEnableCar);
    }

    /// <summary>
    /// Does nothing unless the user is authorized and the hangar is registered. With no car
    /// selected, it picks the first key Core.cars enumerates; otherwise it reapplies the current
    /// car to refresh the view.
    /// </summary>
    public static void Init()
    {
        if (Core.isAuthorized)
        {
            if (!self)
            {
                return;
            }
            if (string.IsNullOrEmpty(SelectedCarID))
            {
                foreach (string key in Core.cars.Keys)
                {
                    SelectCar(key);
                    break;
                }
            }
            else {
                SelectCar(SelectedCarID);
            }
            Profile.Init();
        }
    }

    /// <summary>
    /// Needs self to be set. While the hangar is inactive, the id is only remembered. In offline
    /// mode the requested id is ignored and the current selection is reapplied. Online, a switch to
    /// a different car with unsaved edits is queued behind Save; otherwise it applies at once.
    /// </summary>
    public static void SelectCar(string carId)
    {
        if (!self.gameObject.activeInHierarchy)
        {
            selectOnEnableCar = carId;
            return;
        }
        selectOnEnableCar = string.Empty;
        if (MatchController.offlineMode)
        {
            nextSelectedCar = SelectedCarID;
            SelectCarAfterSave();
        }
        else
        {
            nextSelectedCar = carId;
            if (carEdited && carId != SelectedCarID)
            {
                Save();
            }
            else
            {
                SelectCarAfterSave();
            }
        }
    }

    /// <summary>
    /// Does nothing when no car is queued. The queue is cleared right after the id is assigned, so
    /// the switch applies once.
    /// </summary>
    static void SelectCarAfterSave()
    {
        if (!string.IsNullOrEmpty(nextSelectedCar))
        {
            SelectedCarID = nextSelectedCar;
            nextSelectedCar = string.Empty;
            if (!MatchController.offlineMode)
            {
                editedCar = new JsonData();
                editedCar["title"] = currentCar["title"];
                editedCar["car"] = currentCar["car"];
                editedCar["settings"] = currentCarSettings;
            }
            // The listeners are detached while the title text is set in code, so the change does
            // not reach them, and then restored.
            InputField.OnChangeEvent titleListener = self.editingVehicleTitle.onValueChanged;
            self.editingVehicleTitle.onValueChanged = null;
            self.editingVehicleTitle.text = editedCar["title"].ToString();
            self.editingVehicleTitle.onValueChanged = titleListener;
            self.editingVehicle.Construct(editedCar["car"], false);

            // Publishes the selected car id as the Photon player custom property "car".
            Hashtable properties = new Hashtable();
            properties["car"] = SelectedCarID;
            PhotonNetwork.player.SetCustomProperties(properties);

            // While edits are still flagged, this writes the current editedCar into PlayerPrefs
            // under the selected id.
            if (carEdited)
            {
                self.SetCarEdited(carEdited);
            }
            // Offline mode lasts only until the first car is applied.
            MatchController.offlineMode = false;
        }
    }

    /// <summary>
    /// Setting true stores the editedCar snapshot for the selected car. Setting false deletes the
    /// whole per-user key, which drops the stored entries of every car at once.
    /// </summary>
    public void SetCarEdited(bool state)
    {
        carEdited = state;
        if (state)
        {
            AddCarToPlayerPrefs(SelectedCarID);
        }
        else
        {
            PlayerPrefs.DeleteKey("edited_cars_" + Core.userID);
        }
    }

    /// <summary>
    /// SetDetail("x", 2, 3, 0) stores "2-3-0". The time is stored as given; the SelectedCarID
    /// setter adds Core.timeDiff when reading it back.
    /// </summary>
    public static void SetDetail(string key, int count, int level, int time)
    {
        currentCarDetails[key] = (count + "-" + level + "-" + time);
    }

    /// <summary>
    /// Unknown keys are not owned. Phrases whose g and s are both 0 are free and always owned; any
    /// other phrase must be listed in the car's purchases.
    /// </summary>
    public static bool IsOwnedPhrase(string key)
    {
        if (!Laboratory.labPhrases.ContainsKey(key))
        {
            return false;
        }
        if ((int)Laboratory.labPhrases[key]["g"] == 0 && (int)Laboratory.labPhrases[key]["s"] == 0)
        {
            return true;
        }
        if (currentCarPurchases.ContainsKey("phrases") && currentCarPurchases["phrases"].Contains(key))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The icon and the purchase record are updated even without a registered hangar. Reloading the
    /// preview flag and notifying Laboratory need self.
    /// </summary>
    public static void FlagChanged(string code)
    {
        if (flagItem)
        {
            flagItem.SetIcon(Flag.Bundle.GetTexture(code));
        }
        currentCarPurchases["flag"] = code;
        if (!self)
        {
            return;
        }
        if (self.editingVehicle && self.editingVehicle.flag)
        {
            self.editingVehicle.flag.LoadFlag();
        }
        Laboratory.OnFlagChanged();
    }

    /// <summary>
    /// Needs self and editedCar. The stored value is a JSON object of entries keyed by car id;
    /// unreadable stored text is replaced by a new object, and an existing entry for id is
    /// overwritten.
    /// </summary>
    public static void AddCarToPlayerPrefs(string id)
    {
        // The title is taken from the input field first, so the stored copy matches what the user
        // typed.
        editedCar["title"] = self.editingVehicleTitle.text;
        JsonData list;
        try
        {
            list = JsonMapper.ToObject(PlayerPrefs.GetString("edited_cars_" + Core.userID, "{}"));
        }
        catch
        {
            list = new JsonData();
        }
        JsonData item = new JsonData();
        item["title"] = editedCar["title"];
        item["car"] = editedCar["car"];
        item["settings"] = editedCar["settings"];
        list[id] = item;
        PlayerPrefs.SetString("edited_cars_" + Core.userID, list.ToJson(false));
        PlayerPrefs.Save();
    }

    public void SetActiveTab(int i)
    {
        activeTab = i;
    }

    public static void RefreshDetails()
    {
        HangarDetails.Refresh(false);
        Laboratory.RefreshDetails();
    }

    /// <summary>
    /// Marks every copy as unplaced again by setting currentCount back to count.
    /// </summary>
    public static void ResetDetailCounts()
    {
        foreach(string key in currentDetails.Keys)
        {
            currentDetails[key].currentCount = currentDetails[key].count;
        }
    }

    public static HangarItem selectedDetail;
    /// <summary>
    /// Passing null only deselects. Highlight, remove button and hint are reset first. While in a
    /// Photon room, selection is refused with a message. The highlight and hint appear only when
    /// unplaced copies remain, and the sell button only when SellCount is above zero.
    /// </summary>
    public static void SelectDetail(HangarItem item)
    {
        self.editingVehicle.HightlightDetail();
        self.removeDetailButton.gameObject.SetActive(false);
        self.hangarHint.SetActive(false);

        if (selectedDetail)
        {
            selectedDetail.IsSelected = false;
            selectedDetail = null;
            self.btnSell.SetActive(false);
            self.btnInfo.SetActive(false);
        }
        if (item)
        {
            if (PhotonNetwork.room != null)
			{
                ConfirmPanel.Show(Localization.Get("editing_while_bid"));
            }
			else
			{
                selectedDetail = item;
                selectedDetail.IsSelected = true;
                if (item.currentCount > 0)
                {
                    self.editingVehicle.HightlightDetail(item.key);
                    self.hangarHint.SetActive(true);
                }
                self.btnInfo.SetActive(true);
                if (currentDetails[selectedDetail.key].SellCount() > 0)
                {
                    self.btnSell.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// After the sale, the part is deselected when count minus 1 is 0 or less: a count of 1
    /// deselects, and a count of 2 keeps it selected.
    /// </summary>
    public void SellSelectedDetail()
    {
        if (selectedDetail && currentDetails.ContainsKey(selectedDetail.key))
        {
            currentDetails[selectedDetail.key].Sell();
            if (currentDetails[selectedDetail.key].count - 1 <= 0)
            {
                selectedDetail.IsSelected = false;
                SelectDetail(null);
            }
        }
    }

    public void InfoSelectedDetail()
    {
        if (selectedDetail && currentDetails.ContainsKey(selectedDetail.key))
        {
            LabDetailsPanel.Show(currentDetails[selectedDetail.key]);
        }
    }

    /// <summary>
    /// The body slot "b" is checked first; a match there takes detailName without using up a copy.
    /// Otherwise each "h" slot starting with oldDetail takes detailName while unplaced copies
    /// remain, using one each, and later matches get "0". For example, two matches with
    /// currentCount 1 give detailName and then "0".
    /// </summary>
    public static void ReplaceDetail(string oldDetail, string newDetail)
    {
        string key = Laboratory.GetLabItemKey(newDetail);
        if (string.IsNullOrEmpty(key))
        {
            return;
        }
        bool carIsChanged = false;
        if (editedCar["car"]["b"].ToString().StartsWith(oldDetail))
        {
            editedCar["car"]["b"] = currentDetails[key].detailName;
            carIsChanged = true;
        }
        else
        {
            // The keys are copied, so the loop runs over a fixed list while the values in "h" are
            // reassigned.
            List<string> keys = new List<string>(editedCar["car"]["h"].Keys);
            foreach (string k in keys)
            {
                if (editedCar["car"]["h"][k].ToString().StartsWith(oldDetail))
                {
                    editedCar["car"]["h"][k] = currentDetails[key].currentCount > 0 ? currentDetails[key].detailName : "0";
                    if (currentDetails[key].currentCount > 0)
                    {
                        currentDetails[key].currentCount--;
                    }
                    carIsChanged = true;
                }
            }
        }
        // The preview is rebuilt and the car marked edited only when a slot changed and a preview
        // exists.
        if (carIsChanged && self.editingVehicle)
        {
            self.editingVehicle.Construct(editedCar["car"], false);
            self.SetCarEdited(true);
        }
    }

    public static Additional activeDetail;
    /// <summary>
    /// Refused while in a Photon room. The previous part loses its highlight, and the new one gains
    /// it; null clears the selection. The remove button is hidden for BodyBase parts.
    /// </summary>
    public static void SetActiveDetail(Additional additional)
    {
        if (PhotonNetwork.room != null)
        {
            ConfirmPanel.Show(Localization.Get("editing_while_bid"));
            return;
        }
        if (activeDetail)
        {
            activeDetail.HightLight(false);
            self.removeDetailButton.gameObject.SetActive(false);
        }
        activeDetail = additional;
        if (activeDetail)
        {
            activeDetail.HightLight(true);
            self.removeDetailButton.gameObject.SetActive(!(activeDetail is BodyBase));
        }
    }

    /// <summary>
    /// The part is removed from the preview first; editedCar is then re-serialized from the
    /// preview, and the preview is rebuilt from that data.
    /// </summary>
    public void RemoveActiveDetail()
    {
        if (activeDetail)
        {
            activeDetail.RemoveFromCar();
            editedCar["car"] = editingVehicle.Serialize();
            editingVehicle.Construct(editedCar["car"], false);
            activeDetail = null;
            removeDetailButton.gameObject.SetActive(false);
            SetCarEdited(true);
        }
    }

    public void SaveCar()
    {
        Save();
    }

    /// <summary>
    /// Sends only when there are edits and no SaveCar request is pending. When one is pending,
    /// nothing new is sent, and that request's callback acts on whatever nextSelectedCar then
    /// holds. The loading screen shown here is hidden in SaveCarCallback.
    /// </summary>
    public static void Save()
    {
        if (carEdited && !PHP.Contains(PHPAction.SaveCar))
        {
            Gui.Loading();
            editedCar["title"] = self.editingVehicleTitle.text;
            JsonData data = new JsonData();
            data["id"] = SelectedCarID;
            data["title"] = editedCar["title"];
            data["car"] = editedCar["car"];
            data["settings"] = editedCar["settings"];
            PHP.Request(PHPAction.SaveCar, data, SaveCarCallback);
        }
    }

    /// <summary>
    /// On success, Core.cars is updated, with the rating the server returns, only when the saved id
    /// is still the selected car.
    /// </summary>
    static void SaveCarCallback(JsonData response)
    {
        bool saved = PHP.IsSuccess(response);
        if (saved)
        {
            string savedCar = response["id"].ToString();
            if (savedCar == SelectedCarID)
            {
                editedCar["rating"] = response["rating"];
                Core.cars[savedCar]["title"] = editedCar["title"];
                Core.cars[savedCar]["car"] = editedCar["car"];
                Core.cars[savedCar]["settings"] = editedCar["settings"];
                Core.cars[savedCar]["rating"] = editedCar["rating"];
                Profile.Init();
            }
        }
        else
        {
            // A details_error discards the local edits and reloads the car from Core.cars, or
            // switches to the car queued by SelectCar.
            if (response["r"].ToString() == "details_error" && response["id"].ToString() == SelectedCarID)
            {
                if (!self)
                {
                    return;
                }
                self.SetCarEdited(false);
                // With carEdited now false, SelectCar goes straight to SelectCarAfterSave, so
                // editedCar is rebuilt from the unchanged Core.cars entry.
                SelectCar(string.IsNullOrEmpty(nextSelectedCar) ? SelectedCarID : nextSelectedCar);
            }
        }
        if (!self)
        {
            return;
        }
        Gui.Loading(false);
        // A save clears the edited flag and completes any switch queued by SelectCar; a failed one
        // keeps the edits for another save and drops the switch.
        if (saved)
        {
            self.SetCarEdited(false);
            SelectCarAfterSave();
        }
        else
        {
            nextSelectedCar = string.Empty;
        }
    }
}
