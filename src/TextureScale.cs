/*
 * Resamples a texture on the CPU. Bilinear reads every source pixel and maps each target pixel
 * back to a fractional source position so that the corner pixels of both line up. It blends the
 * four neighbours and hands the applied new texture to the callback before returning.
 */
using UnityEngine;
using System;

/// <summary>
/// Resamples textures.
/// </summary>
public static class TextureScale
{
    /// <summary>
    /// Makes a width x height bilinear copy of src, applied, and passes it to done.
    /// </summary>
    public static void Bilinear(Texture2D src, int width, int height, Action<Texture2D> done)
    {
        int sw = src.width, sh = src.height;
        Color[] from = src.GetPixels(0, 0, sw, sh);
        Color[] to = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            // With sh 4 and height 7, y 3 maps to fy = 3·3/6 = 1.5, so rows 1 and 2 blend half and
            // half; a target one pixel high samples row 0 only.
            float fy = height > 1 ? (float)y * (sh - 1) / (height - 1) : 0f;
            int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, sh - 1);
            for (int x = 0; x < width; x++)
            {
                float fx = width > 1 ? (float)x * (sw - 1) / (width - 1) : 0f;
                // Clamping x1 keeps the last column from reading past its row; there fx - x0 is 0,
                // so the repeated neighbour has no weight.
                int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, sw - 1);
                Color top = Color.Lerp(from[y0 * sw + x0], from[y0 * sw + x1], fx - x0);
                Color bottom = Color.Lerp(from[y1 * sw + x0], from[y1 * sw + x1], fx - x0);
                to[y * width + x] = Color.Lerp(top, bottom, fy - y0);
            }
        }
        var result = new Texture2D(width, height);
        result.SetPixels(to);
        result.Apply();
        done(result);
    }
}
