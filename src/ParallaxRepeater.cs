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

    /// <summary>
    /// Moves by the parallax share of the camera's movement (all of it when attached to the camera);
    /// the art repeats every width, so the layer steps whole widths to stay under the camera.
    /// </summary>
    public void ParallaxUpdate()
    {
        if (!Camera.main)
            return;
        float cam = Camera.main.transform.position.x;
        float x = initialPosition.x + cam * (attachedToCamera ? 1f : parallax);
        if (width > 0)
            index = Mathf.RoundToInt((cam - x) / width);
        transform.position = new Vector3(x + index * width, initialPosition.y, initialPosition.z);
    }

    public void SetFX(bool state)
    {
        // Every entry in fx must be non-null, or this throws.
        foreach (GameObject go in fx)
            go.SetActive(state);
    }
}
