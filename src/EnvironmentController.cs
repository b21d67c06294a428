using UnityEngine;

/// <summary>
/// The battle background: its parallax layers and their optional effects (pref "fx").
/// </summary>
public class EnvironmentController : MonoBehaviour
{
    static EnvironmentController self;

    ParallaxRepeater[] layers;

    void Awake()
    {
        self = this;
        layers = GetComponentsInChildren<ParallaxRepeater>(true);
        foreach (var layer in layers)
            layer.initialPosition = layer.transform.position;
    }

    void Start()
    {
        SetFX(PlayerPrefs.GetInt("fx", 0) == 1);
    }

    void LateUpdate()
    {
        foreach (var layer in layers)
            layer.ParallaxUpdate();
    }

    /// <summary>
    /// Does nothing outside battle, where there is no environment.
    /// </summary>
    public static void SetFX(bool state)
    {
        if (!self) return;
        foreach (var layer in self.layers)
            layer.SetFX(state);
    }
}
