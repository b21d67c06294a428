/*
 * Button for a Jumper: each frame it shows the reload fill from GetReloadingTime and hides itself
 * once the jumper is missing or dead; Action forwards presses only to a living jumper.
 */
using UnityEngine;
using UnityEngine.UI;

public class JumpButton : MonoBehaviour
{
	public Image reload;

	[HideInInspector] public Jumper jumper;
	
	private void Update()
	{
		if (jumper && jumper.isAlive)
		{
			reload.fillAmount = jumper.GetReloadingTime();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
	
	public void Action()
	{
		if (jumper && jumper.isAlive)
		{
			jumper.Action();
		}
	}
}
