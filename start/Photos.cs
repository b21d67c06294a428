using System.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>The device's photo library, as the player fills it (typed "Photos.Take w h").</summary>
public static class Photos
{
    /// <summary>Takes a w×h photo (a colour gradient); it is the one MediaLibrary.PickImage hands over.</summary>
    public static void Take(int w, int h)
    {
        var t = new Texture2D(w, h);
        t.SetPixels(Enumerable.Range(0, w * h).Select(i => new Color(i % w / (float)w, i / w / (float)h, 0.5f, 1)).ToArray());
        t.Apply();
        NativePluginsHost.PickedImage = t;
    }
}
