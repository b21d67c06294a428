using UnityEngine;

/// <summary>
/// Scales a world object shown over the UI (a preview car) with the canvas, so it keeps its size
/// on screen. VehicleBase then leaves its scale alone.
/// </summary>
public class ScaleByCanvas : MonoBehaviour
{
    public float scale = 1f;

    void LateUpdate()
    {
        if (Gui.canvas)
            transform.localScale = Vector3.one * (scale * Gui.canvasScale);
    }
}
