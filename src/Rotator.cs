/*
 * Spins the object around its local z axis at speed degrees per second, independent of frame rate.
 */
using UnityEngine;

public class Rotator : MonoBehaviour
{
    public float speed;

    void Update()
    {
        transform.Rotate(Vector3.forward * speed * Time.deltaTime);
    }
}
