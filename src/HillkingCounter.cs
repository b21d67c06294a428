/*
 * Shows the King of the Hill countdown and level, but only while at least one of
 * activeObjectsToShow is active in the hierarchy. Check sets the level text and phrase for a
 * running or an upcoming round, then starts Timer once a second. Timer counts down to endDate or
 * startDate, and calls Check again when the started state flips.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HillkingCounter : MonoBehaviour
{
	public GameObject[] activeObjectsToShow;
	public Text timer;
	public Text level;
	public Localization text;
	
	private bool started = false;
	
	public void Check()
	{
		bool active = false;
		foreach (GameObject go in activeObjectsToShow)
		{
			if (go.activeInHierarchy)
			{
				active = true;
			}
		}
		
		if (!active)
		{
			return;
		}
		
		// Cancelled before restarting so repeated Check calls never stack several timers.
		CancelInvoke("Timer");
		gameObject.SetActive(true);
		if (HillKing.IsStarted())
		{
			started = true;
			// Example: days 7 and 5 levels give level 7 % 5 + 1 = 3 while running; an upcoming
			// round shows (7 + 1) % 5 + 1 = 4.
			level.text = Localization.Get("lvl", Localization.CaseVariant.Normal).ToUpper() + " " + ((HillKing.days % CWUtils.ToInt(HillKing.configs["levels"])) + 1);
			text.SetPhrase("hillking_in_run");
		}
		else
		{
			started = false;
			level.text = Localization.Get("lvl", Localization.CaseVariant.Normal).ToUpper() + " " + ((HillKing.days + 1) % CWUtils.ToInt(HillKing.configs["levels"]) + 1);
			text.SetPhrase("hill_king_soon");
		}
		InvokeRepeating("Timer", 0, 1);
	}
	
	private void Timer()
	{
		if (HillKing.IsStarted())
		{
			timer.text = CWUtils.FormatTime((int)(HillKing.endDate - DateTime.Now).TotalSeconds, false, true, false);
			// started holds the state from the last Check; a mismatch means the round began or
			// ended, so the texts are rebuilt.
			if (!started)
			{
				CancelInvoke("Timer");
				Check();
			}
		}
		else if (!HillKing.IsStarted())
		{
			timer.text = CWUtils.FormatTime((int)(HillKing.startDate - DateTime.Now).TotalSeconds, false, true, false);
			if (started)
			{
				CancelInvoke("Timer");
				Check();
			}
		}
	}
}
