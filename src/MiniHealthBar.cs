/*
 * Shows the health of one Additional as a small bar. Init reads the starting values and subscribes
 * to its damage and death events, which update or hide the bar; LateUpdate can hold the bar level
 * in world space.
 */
using UnityEngine;

public class MiniHealthBar : MonoBehaviour
{
	public ProgressBar progressBar;
	public bool fitDirection;
	public Additional additional;
	public bool keepWorldRotation = true;
	public bool locationAsOffset = true;

	public void Init(Additional additional)
	{
		this.additional = additional;

		// Fills left to right for the first vehicle in MatchController.vehicles, right to left for
		// any other.
		if (fitDirection)
			progressBar.Direction = additional.vehicle == MatchController.self.vehicles[0] ? ProgressBar.ProgressBarDirection.LeftToRight : ProgressBar.ProgressBarDirection.RightToLeft;

		// Range runs from 0 to the modded health, starting at the current health.
		progressBar.SetValues(0, additional.modedAttributes[VehicleAttribute.Health], additional.currentAttributes[VehicleAttribute.Health]);
		progressBar.DelayedRecount(0.5f);

		additional.OnDamage += OnDamage;
		additional.OnDeath += OnDeath;
	}

	void OnDamage(Additional additional)
	{
		progressBar.Value = additional.currentAttributes[VehicleAttribute.Health];
	}

	void OnDeath(Additional additional)
	{
		gameObject.SetActive(false);
	}

	void LateUpdate()
	{
		if (keepWorldRotation)
			transform.rotation = Quaternion.identity;
	}
}
