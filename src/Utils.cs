using System.IO;
using Unity.Services.Analytics;
using UnityEngine;

public static class Utils
{
    /// <summary>
    /// Longest side the app hands the engine as a texture.
    /// </summary>
    const int MaxTextureSize = 8192;

    /// <summary>
    /// FNV-1a over the UTF-16 chars: the same on every run and machine, which string.GetHashCode
    /// is not. Null hashes as the empty string.
    /// </summary>
    public static int GetHash(string text)
    {
        uint hash = 2166136261;
        foreach (char c in text ?? string.Empty)
            hash = (hash ^ c) * 16777619;
        return (int)hash;
    }

    /// <summary>
    /// Logs the code and reports it as an error event; logCode keeps the first non-zero code of
    /// the run.
    /// </summary>
    public static void LogError(byte code, ref byte logCode)
    {
        Debug.LogError("SnapCrypt error " + code);
        AnalyticsService.Instance.RecordEvent(new CustomAnalytics.ErrorEvent { Code = code });
        if (logCode == 0) logCode = code;
    }

    /// <summary>
    /// The folder saved under key if it still exists, else defaultPath.
    /// </summary>
    public static void SetStoragePath(string key, string defaultPath, ref string path)
    {
        string saved = OptionsData.GetString(key, defaultPath);
        path = !string.IsNullOrEmpty(saved) && Directory.Exists(saved) ? saved : defaultPath;
    }

    public static bool IsTextureUnityCompatible(Texture2D texture)
    {
        var f = texture.format;
        return (f == TextureFormat.RGBA32 || f == TextureFormat.ARGB32 || f == TextureFormat.RGB24)
            && Mathf.Max(texture.width, texture.height) <= MaxTextureSize;
    }

    /// <summary>
    /// Converts another format to RGBA32 and shrinks an oversized texture, in place.
    /// </summary>
    public static void EnsureTextureIsUnityCompatible(Texture2D texture)
    {
        if (IsTextureUnityCompatible(texture)) return;
        var f = texture.format;
        if (f != TextureFormat.RGBA32 && f != TextureFormat.ARGB32 && f != TextureFormat.RGB24)
        {
            Color32[] pixels = texture.GetPixels32();
            texture.Reinitialize(texture.width, texture.height, TextureFormat.RGBA32, false);
            texture.SetPixels32(pixels);
            texture.Apply();
        }
        ResizeTextureToMaxDimension(texture, MaxTextureSize);
    }

    /// <summary>
    /// Scales the texture in place so its longer side is at most max, keeping the aspect.
    /// </summary>
    public static void ResizeTextureToMaxDimension(Texture2D texture, int max)
    {
        int w = texture.width, h = texture.height;
        if (w <= max && h <= max) return;
        int nw = w >= h ? max : Mathf.Max(1, Mathf.RoundToInt((float)w * max / h));
        int nh = w >= h ? Mathf.Max(1, Mathf.RoundToInt((float)h * max / w)) : max;
        Color32[] pixels = Scale(texture.GetPixels32(), w, h, nw, nh);
        texture.Reinitialize(nw, nh);
        texture.SetPixels32(pixels);
        texture.Apply();
    }

    /// <summary>
    /// Bilinear rescale of w x h pixels to nw x nh, sampling at pixel centres.
    /// </summary>
    internal static Color32[] Scale(Color32[] src, int w, int h, int nw, int nh)
    {
        var dst = new Color32[nw * nh];
        for (int y = 0; y < nh; y++)
        {
            float fy = Mathf.Clamp((y + 0.5f) * h / nh - 0.5f, 0, h - 1);
            int y0 = (int)fy, y1 = Mathf.Min(y0 + 1, h - 1);
            float ty = fy - y0;
            for (int x = 0; x < nw; x++)
            {
                float fx = Mathf.Clamp((x + 0.5f) * w / nw - 0.5f, 0, w - 1);
                int x0 = (int)fx, x1 = Mathf.Min(x0 + 1, w - 1);
                float tx = fx - x0;
                Color32 a = src[y0 * w + x0], b = src[y0 * w + x1], c = src[y1 * w + x0], d = src[y1 * w + x1];
                dst[y * nw + x] = new Color32(
                    Mix(a.r, b.r, c.r, d.r, tx, ty), Mix(a.g, b.g, c.g, d.g, tx, ty),
                    Mix(a.b, b.b, c.b, d.b, tx, ty), Mix(a.a, b.a, c.a, d.a, tx, ty));
            }
        }
        return dst;
    }

    static byte Mix(byte a, byte b, byte c, byte d, float tx, float ty)
    {
        float top = a + (b - a) * tx, bottom = c + (d - c) * tx;
        return (byte)(top + (bottom - top) * ty + 0.5f);
    }
}
