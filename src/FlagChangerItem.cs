/*
 * A flag entry in the FlagChanger grid. Selected(true) passes its key to FlagChanger.Select, and
 * SetOnDelayed switches its toggle on 0.2 s later and notifies the group.
 */
using UnityEngine;
using UnityEngine.UI;

public class FlagChangerItem : MonoBehaviour
{
	public string key;

	public Image checkmark;
	public Toggle toggle;
	public Image back;

	public void Selected(bool isOn)
	{
		if (isOn)
		{
			FlagChanger.Select(key);
		}
	}

	public void SetOnDelayed()
	{
		Invoke("SetOnDelay", 0.2f);
	}

	public void SetOnDelay()
	{
		toggle.isOn = true;
		toggle.group.NotifyToggleOn(toggle);
	}
}
