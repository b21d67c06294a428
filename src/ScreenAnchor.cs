/*
 * Context-menu helpers that record this object's vertical screen position as a fraction of screen
 * height and later move it back to that fraction, keeping x and z.
 */
using UnityEngine;

public class ScreenAnchor : MonoBehaviour {

	public float anchorY;	
	public float Width;		
	public float maxWidth;	
	
	void Start () {}
	
	[ContextMenu("Anchor To Current")]
	public void TakeAnchor()
	{
		anchorY = Camera.main.WorldToScreenPoint(transform.position).y / Screen.height;
	}
	
	[ContextMenu("Use Anchor")]
	public void UserAnchor()
	{
		Vector3 newPos = transform.position;
		newPos.y = Camera.main.ScreenToWorldPoint(new Vector3(0,anchorY * Screen.height,newPos.z - Camera.main.transform.position.z)).y;
		transform.position = newPos;
	}

	void Update () {
	}
}
