/*
 * Turns pointer drags on an on-screen stick into steering for the mechanism given to Init, and a
 * tap into its Action. OnDrag moves the knob and reports strength and angle, Up decides between
 * tap and drag, and Update shows weapon reload progress until the mechanism is missing or dead.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MechControl : MonoBehaviour
{
	public RectTransform point;
	public Image reload;
	public bool useDragDelta;
	public float maxLength = 2f;

	Canvas canvas;
	MechanismBase mech;
	/// <summary>
	/// Set by any drag and cleared on release, so Up can tell a tap from a drag.
	/// </summary>
	bool dragged;

	void Start()
	{
		canvas = point.GetComponentInParentRecursively<Canvas>();
	}

	public void Init(MechanismBase mech)
	{
		this.mech = mech;
	}

	public void OnDrag(BaseEventData eventData)
	{
		dragged = true;
		PointerEventData data = eventData as PointerEventData;
		if (data == null) return;

		// The limit is divided by the canvas x scale, e.g. maxLength 2 on a canvas scaled 0.5
		// allows a radius of 4.
		float length = maxLength / canvas.transform.localScale.x;
		if (useDragDelta)
			point.localPosition = Vector3.ClampMagnitude((Vector2)point.localPosition + data.delta, length);
		else
			point.localPosition = Vector3.ClampMagnitude(data.position - (Vector2)Camera.main.WorldToScreenPoint(transform.position), length);

		if (mech)
		{
			// Squared ratio of knob distance to the limit: at half the limit this gives 0.25, at
			// the limit 1.
			float magnitude = point.localPosition.sqrMagnitude / (length * length);
			Vector2 normalized = point.localPosition.normalized;
			// The dot product with left is 1 when pointing left and -1 when pointing right,
			// remapped over 1..-1 to 0..180, then made positive below the centre and negative
			// above.
			mech.SetNextMechState(magnitude, Vector2.Dot(normalized, Vector2.left).Remap(1, -1, 0, 180) * (point.localPosition.y < 0 ? 1 : -1));
		}
	}

	public void Down()
	{

	}

	public void Up()
	{
		// Only a release with no drag since the previous release counts as a tap.
		if (!dragged)
			Action();

		dragged = false;
	}

	public void Action()
	{
		// Action runs when AdminController.self is set or the match is in progress.
		if (AdminController.self || MatchController.self.state == MatchState.InProgress)
			mech.Action();
	}

	void Update()
	{
		if (mech && mech.isAlive)
		{
			// Every living weapon slot writes the fill in turn, so the last one in slots decides
			// it.
			foreach (var slot in mech.slots)
			{
				if (slot.additional && slot.additional is Weapon)
				{
					Weapon weapon = slot.additional as Weapon;
					if (weapon && weapon.isAlive)
					{
						reload.fillAmount = weapon.GetReloadingTime();
					}
				}
			}
		}
		else
		{
			gameObject.SetActive(false);
			reload.fillAmount = 1;
		}
	}
}
