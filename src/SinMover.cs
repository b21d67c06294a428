/*
 * Oscillates the object around the position it had at Start, in local or world space, by offset
 * times the sine of time since level load; speed scales the rate in radians per second.
 */
using UnityEngine;

public class SinMover : MonoBehaviour
{
    public bool useLocalPosition;
    public Vector3 offset;
    private Vector3 initPosition;
    public float speed = 1f;

    void Start()
    {
        if(useLocalPosition)
        {
            initPosition = transform.localPosition;
        }
        else
        {
            initPosition = transform.position;
        }
    }

    void Update()
    {
        if (useLocalPosition)
        {
            // Example: with offset (0,2,0) and speed 1, the object is 2 units above its start at
            // about 1.57 s and 2 units below it at about 4.71 s.
            transform.localPosition = initPosition + offset * Mathf.Sin(Time.timeSinceLevelLoad * speed);
        }
        else
        {
            transform.position = initPosition + offset * Mathf.Sin(Time.timeSinceLevelLoad * speed);
        }
    }
}
