/*
 * Draws a two-point line between two transforms every frame once Init has been called, stretching
 * the texture to the line's length. Disconnect swaps the end point for a new, small, free physics
 * object so the loose end falls away.
 */
using UnityEngine;

public class Chain : MonoBehaviour
{
    public LineRenderer line;

    public Transform start, end;

    /// <summary>
    /// Update draws nothing until Init has supplied both ends.
    /// </summary>
    bool inited;

    public void Init(Transform start, Transform end)
    {
        this.start = start;
        this.end = end;
        inited = true;
    }

    void Update()
    {
        if(inited)
        {
            line.SetPosition(0, start.position);
            line.SetPosition(1, end.position);
            // The texture's x scale equals the distance, for example 3 when the ends are 3 units
            // apart.
            line.material.mainTextureScale = new Vector2(Vector3.Distance(start.position, end.position), 1);
        }
    }

    /// <summary>
    /// Guards Disconnect so that only one loose end is ever created.
    /// </summary>
    bool detached;

    public void Disconnect()
    {
        if (!detached)
        {
            detached = true;
            // The new end starts where the old one was, with a Rigidbody2D and a 0.02-radius
            // circle collider on the "Destroyed Details" layer.
            var newEnd = new GameObject().transform;
            newEnd.position = end.position;
            newEnd.gameObject.AddComponent<Rigidbody2D>();
            newEnd.gameObject.SetLayer(LayerMask.NameToLayer("Destroyed Details"));
            var col = newEnd.gameObject.AddComponent<CircleCollider2D>();
            col.radius = 0.02f;
            end = newEnd;
        }
    }
}
