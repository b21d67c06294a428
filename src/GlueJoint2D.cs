/*
 * Each physics step, stretches this object along local X by its distance to the target divided by
 * initialWidth, and turns it toward the target.
 */
using UnityEngine;

public class GlueJoint2D : MonoBehaviour {
	public float initialWidth;
	public Transform target;
	float currentWidth;
	
	void Start () {

	}
	void FixedUpdate () {
		if(target == null || initialWidth == 0) return;
		
		float dist = Vector2.Distance(transform.position, target.transform.position);
		if(dist != currentWidth){
			float newScale = dist / initialWidth;
			transform.localScale = new Vector3(newScale, 1, 1);
			currentWidth = dist;
		}
		
		Quaternion newRot = Quaternion.LookRotation(target.transform.position - transform.position, transform.TransformDirection(Vector3.up));
		transform.rotation = new Quaternion(0,0,newRot.z,newRot.w);
	}
}
