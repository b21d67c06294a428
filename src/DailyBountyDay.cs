/*
 * Fills one day cell of the daily reward list with the day number and the reward amount. Gold is
 * shown instead of silver when the data has both.
 */
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class DailyBountyDay : MonoBehaviour
{
  public Color activeColor;
  public Color silverColor;
  public Color goldColor;

  public Text day;
  public Text count;
  public GameObject silver;
  public GameObject gold;

  public void Init(int day, JsonData data, bool active)
  {
    this.day.text = day + " " + Localization.Get("day");
    // The amount defaults to silverColor; the active day switches it to goldColor and highlights
    // the day label.
    count.color = silverColor;
    if (active)
    {
      count.color = goldColor;
      this.day.color = activeColor;
    }

    if (data.ContainsKey("gold"))
    {
      count.text = data["gold"].ToString();
      silver.SetActive(false);
      gold.SetActive(true);
    }
    else if (data.ContainsKey("silver"))
    {
      count.text = data["silver"].ToString();
      silver.SetActive(true);
      gold.SetActive(false);
    }
  }
}
