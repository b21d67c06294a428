/*
 * Health plate for a vehicle. In Awake it subscribes to the vehicle's construct and damage events;
 * on construction it writes a name with the level and shows the flag, and two seconds later it
 * sets the bar's maximum and value from the body's health. After that, OnDamage updates only the
 * current value.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class UIHealth : MonoBehaviour
{
    public Text playerName;
    public ProgressBar progress;
    public PlayerVehicle vehicle;
    public Image flag;

    private void Awake()
    {
        vehicle.OnConstruct += OnConstruct;
        vehicle.OnDamage += OnDamage;

        // Handles a vehicle that was already constructed before the subscription.
        if(vehicle.constructed)
        {
            OnConstruct(vehicle);
        }
    }

    void OnConstruct(VehicleBase vehicle)
    {
        vehicle.CalcLevel();

        // Vehicles with a player use the nickname, or Core.user's name for the local player;
        // vehicles without a player are named by match type.
        if (vehicle.vPlayer.player != null)
        {
            // The cast to JsonData gives both branches of the conditional one type, and the
            // concatenation then uses its string form.
            playerName.text = (vehicle.vPlayer.player.IsLocal ? Core.user["name"] : (JsonData)vehicle.vPlayer.player.NickName) + " " + vehicle.level + " " + Localization.Get("lvl");
        }
        else
        {
            if (MatchController.matchWithBot)
            {
                if (MatchController.simulateEnemy)
                {
                    playerName.text = "Случайное имя " + vehicle.level + " " + Localization.Get("lvl");
                }
                else
                {
                    playerName.text = "Bot" + " " + vehicle.level + " " + Localization.Get("lvl");
                }
            }
            else
            {
                playerName.text = Localization.Get("dummy") + " " + vehicle.level + " " + Localization.Get("lvl");
            }
        }

        if (!string.IsNullOrEmpty(vehicle.flagCode))
        {
            flag.sprite = Flag.Bundle.GetTexture(vehicle.flagCode);
            flag.gameObject.SetActive(true);
        }

        // Damage taken during these two seconds updates Value before Max is set.
        Invoke("SetHealth", 2f);
    }

    void SetHealth()
    {
        // The bar's maximum is the modified health value, and its fill is the current health.
        progress.Max = vehicle.body.modedAttributes[VehicleAttribute.Health];
        progress.Value = vehicle.body.currentAttributes[VehicleAttribute.Health];
    }

    void OnDamage(VehicleBase vehicle)
    {
        progress.Value = vehicle.body.currentAttributes[VehicleAttribute.Health];
    }
}
