/*
 * Sizes the 2D box collider to this UI element's rect each time the object is enabled.
 */
using UnityEngine;

public class ColliderToRectTransform : MonoBehaviour {

    private RectTransform rect { get { return transform as RectTransform; } }

    public BoxCollider2D boxCollider;
	
	void OnEnable () 
	{
        boxCollider.size = new Vector2(rect.rect.width, rect.rect.height);
    }
}
