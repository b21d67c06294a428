/*
 * Fills one profile car card from JSON: a flag code (empty when absent), the vehicle preview, the
 * title, the level from "rating" and the rating from "mmr". When the preview finishes
 * constructing, it sets the preview's sorting layer.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatProfileCar : MonoBehaviour
{
    public PreviewVehicle vehicle;
    public Text title;
    public Text rating;
    public Text level;

    public void Init(LitJson.JsonData data)
    {
        vehicle.flagCode = data.ContainsKey("flag") ? data["flag"].ToString() : string.Empty;
        vehicle.Construct(data["car"], true);
        vehicle.OnConstruct += SetLayerOnConstruct;        
        title.text = data["title"].ToString();
        level.text = Localization.Get("lvl") + ' ' + data["rating"];
        rating.text = Localization.Get("rating") + ' ' + data["mmr"];
    }

    void SetLayerOnConstruct(VehicleBase veh)
    {
        vehicle.SetSortingLayerName("After Car");
    }
}
