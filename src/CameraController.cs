using UnityEngine;

/// <summary>
/// Battle camera: follows the middle of the two cars. Distance is their horizontal distance and
/// MaxDistance the widest the camera frames, in world units.
/// </summary>
public class CameraController : MonoBehaviour
{
    public static float Distance;
    public static float MaxDistance = 20f;

    public float maxDistance = 20f;

    void Awake()
    {
        Distance = 0f;
        MaxDistance = maxDistance;
    }

    void LateUpdate()
    {
        var match = MatchController.self;
        if (!match || match.vehicles.Length < 2 || !match.vehicles[0] || !match.vehicles[1])
            return;
        Vector3 a = match.vehicles[0].transform.position, b = match.vehicles[1].transform.position;
        Distance = Mathf.Abs(a.x - b.x);
        transform.position = new Vector3((a.x + b.x) / 2f, transform.position.y, transform.position.z);
    }
}
