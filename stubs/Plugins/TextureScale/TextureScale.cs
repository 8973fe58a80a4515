// Stand-in for the TextureScale plugin: bilinear resize of a Texture2D in place.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        Color[] source = tex.GetPixels();
        int w = tex.width, h = tex.height;
        var result = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            float fy = newHeight > 1 ? (float)y * (h - 1) / (newHeight - 1) : 0;
            int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, h - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float fx = newWidth > 1 ? (float)x * (w - 1) / (newWidth - 1) : 0;
                int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, w - 1);
                Color top = Lerp(source[y1 * w + x0], source[y1 * w + x1], fx - x0);
                Color bottom = Lerp(source[y0 * w + x0], source[y0 * w + x1], fx - x0);
                result[y * newWidth + x] = Lerp(bottom, top, fy - y0);
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(result);
        tex.Apply();
    }

    private static Color Lerp(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
