// Stand-in for the TextureScale helper (TextureScale): resizes a texture in place with bilinear sampling.
using System;
using UnityEngine;

public static class TextureScale
{
    // Each new pixel samples the old image at its centre, between the four nearest old pixels.
    public static void Bilinear(Texture2D texture, int newWidth, int newHeight)
    {
        Color[] source = texture.GetPixels();
        int width = texture.width;
        int height = texture.height;
        var scaled = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            float sy = Math.Clamp((y + 0.5f) * height / newHeight - 0.5f, 0f, height - 1);
            int y0 = (int)sy;
            int y1 = Math.Min(y0 + 1, height - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float sx = Math.Clamp((x + 0.5f) * width / newWidth - 0.5f, 0f, width - 1);
                int x0 = (int)sx;
                int x1 = Math.Min(x0 + 1, width - 1);
                Color bottom = Lerp(source[y0 * width + x0], source[y0 * width + x1], sx - x0);
                Color top = Lerp(source[y1 * width + x0], source[y1 * width + x1], sx - x0);
                scaled[y * newWidth + x] = Lerp(bottom, top, sy - y0);
            }
        }
        texture.Resize(newWidth, newHeight);
        texture.SetPixels(scaled);
        texture.Apply();
    }

    private static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
