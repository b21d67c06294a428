using UnityEngine;

/// <summary>
/// Background layer with optional effect objects that can be switched on or off.
/// </summary>
public class ParallaxRepeater : MonoBehaviour
{
    public float width;
    public bool attachedToCamera;
    public float parallax;
    public GameObject[] fx;

    [HideInInspector]
    public int index;

    [HideInInspector]
    public Vector3 initialPosition;

    public void ParallaxUpdate()
    {
    }

    public void SetFX(bool state)
    {
        // Every entry in fx must be non-null, or this throws.
        foreach (GameObject go in fx)
            go.SetActive(state);
    }
}
