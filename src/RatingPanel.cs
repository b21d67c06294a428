/*
 * One row of a rating table. The JSON overload takes the rank and mmr from the entry. For the
 * player's own row, it takes the car, name and flag from local hangar and user data. For other
 * rows, it takes them from the entry's "title", "user" and optional "flag". The string overload
 * sets ready-made texts.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class RatingPanel : MonoBehaviour
{
    public Text rating;
    public Text mmr;
    public Text car;
    public Text user;
    public Image flag;

    public void Init(JsonData jsonData, bool myPos)
    {
        // Hidden first and shown only when a flag sprite is found.
        flag.gameObject.SetActive(false);

        // "r" is zero-based, so 0 shows as 1.
        this.rating.text = (CWUtils.ToInt(jsonData["r"]) + 1).ToString();
        this.mmr.text = jsonData["mmr"].ToString();

        if (myPos)
        {
            car.text = Hangar.currentCar["title"].ToString();
            user.text = Core.user["name"].ToString();

            if (Hangar.isFlagPlacedOnCar)
            {
                flag.sprite = Flag.Bundle.GetTexture(Hangar.currentCarPurchases["flag"].ToString());
                if (flag.sprite)
                {
                    flag.gameObject.SetActive(true);
                }
            }
        }
        else
        {
            car.text = jsonData["title"].ToString();
            user.text = jsonData["user"].ToString();

            if (jsonData.ContainsKey("flag"))
            {
                flag.sprite = Flag.Bundle.GetTexture(jsonData["flag"].ToString());
                if (flag.sprite)
                {
                    flag.gameObject.SetActive(true);
                }
            }
        }
    }

    public void Init(string rating, string mmr, string car, string user, string flag)
    {
        this.rating.text = rating;
        this.mmr.text = mmr;
        this.car.text = car;
        this.user.text = user;

        this.flag.gameObject.SetActive(false);

        // Here the flag is shown whenever a name is given, even if no sprite is found for it.
        if (!string.IsNullOrEmpty(flag))
        {
            this.flag.gameObject.SetActive(true);
            this.flag.sprite = Flag.Bundle.GetTexture(flag);
        }
    }
}
