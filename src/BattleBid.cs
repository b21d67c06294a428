/*
 * Displays one open battle room (opponent name, rating and car preview) and lets the local player
 * join it. Rooms rated below the player's current car must fall inside a window derived from
 * GameSettings, or an error panel is shown instead.
 */
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class BattleBid : MonoBehaviour
{
    public Text player;
    public Text level;
    public PreviewVehicle vehicle;

    public string roomKey;

    public int lvl;

    public void Init(JsonData room)
    {
        roomKey = room["room"].ToString();
        vehicle.Construct(room["car"], false);
        player.text = room["name"].ToString();
        lvl = CWUtils.ToInt(room["rating"]);
        level.text = lvl.ToString() + " " + Localization.Get("lvl");
    }

    /// <summary>
    /// Rebuilds the entry only when the room key changed, so refreshing the same room does not
    /// reconstruct the preview vehicle.
    /// </summary>
    public void Check(JsonData room)
    {
        if (roomKey != room["room"].ToString())
        {
            Init(room);
        }
    }

    public void TakeBid()
    {
        int currentlvl = CWUtils.ToInt(Hangar.currentCar["rating"]);
        // Rooms at or above the player's own rating are always joinable; only lower-rated rooms
        // are checked. Example: rating 10, range 3, minimum 5 gives the window 7..13, so a room at
        // 6 is refused.
        if (lvl < currentlvl)
        {
            int minLvl = GameSettings.MinRatingToRange;
            int ratingRange = GameSettings.BattleRatingRange;
            int min = currentlvl - ratingRange;
            int max = currentlvl + ratingRange;
            // At or below the minimum rating the window starts at the player's own rating, so
            // every lower-rated room is refused.
            if (currentlvl < minLvl)
            {
                min = max = currentlvl;
            }
            else if (currentlvl == minLvl)
            {
                min = currentlvl;
                max = currentlvl + ratingRange;
            }
            if (lvl >= min && lvl <= max)
            {
                BattlesList.TakeBid(roomKey);
            }
            else
            {
                ConfirmPanel.Show(Localization.Get("battle_level_error"));
            }
        }
        else
        {
            BattlesList.TakeBid(roomKey);
        }
    }
}
