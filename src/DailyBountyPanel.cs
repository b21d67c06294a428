/*
 * Shows the daily reward panel at most once while the app runs, and only when the user data has
 * bounty_days. It fills the day cells from the configured bounty list and marks the current day.
 * Clicking the panel hides it, requests updates and plays a sound.
 */
using LitJson;
using UnityEngine;
using UnityEngine.EventSystems;

public class DailyBountyPanel : MonoBehaviour, IAwakeable, IPointerClickHandler
{
  private static bool firstTime = true;

  public AudioClip sound;
  public DailyBountyDay[] days;

  public void OnAwake()
  {
  }

  public void OnStart()
  {
    if (firstTime)
    {
      firstTime = false;
      if (Core.user.ContainsKey("bounty_days"))
      {
        gameObject.SetActive(true);
        if (GameSettings.DailyBounties != null)
        {
          int active_day = Core.user["bounty_days"].ToInt();
          for (int i = 0; i < GameSettings.DailyBounties.Count; i++)
          {
            // Bounties beyond the number of day cells are skipped.
            if (i < days.Length)
              days[i].Init(i + 1, GameSettings.DailyBounties[i], i == active_day);
          }
        }
      }
    }
  }

  public void OnPointerClick(PointerEventData eventData)
  {
    gameObject.SetActive(false);
    MainMenu.GetUpdates();
    SoundManager.Play(sound);
  }
}
