using UnityEngine;

/// <summary>
/// Keeps an object's renderers inside a world box: moved in when it sticks out, centred when it is
/// larger. An empty area limits nothing.
/// </summary>
public class BoundsLimiter : MonoBehaviour
{
    public Rect area;

    public void Limit()
    {
        if (area.width <= 0f || area.height <= 0f) return;
        var renderers = GetComponentsInChildren<SpriteRenderer>();
        if (renderers.Length == 0) return;
        Bounds b = renderers[0].bounds;
        foreach (var r in renderers)
            b.Encapsulate(r.bounds);
        transform.position += new Vector3(Shift(b.min.x, b.max.x, area.xMin, area.xMax), Shift(b.min.y, b.max.y, area.yMin, area.yMax), 0f);
    }

    static float Shift(float min, float max, float lo, float hi)
    {
        if (max - min > hi - lo) return (lo + hi - min - max) / 2f;
        return Mathf.Max(0f, lo - min) + Mathf.Min(0f, hi - max);
    }
}
