using System.Collections;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Base of the picture embedders. SnapCrypt makes a new one for every attempt, so anything that
/// must outlast an attempt lives in the texture it hands in.
/// </summary>
public abstract class Embedder
{
    protected Embedder(Crypto crypto, LoadingAnim loadingAnim)
    {
        Crypto = crypto;
        LoadingAnim = loadingAnim;
    }

    public Crypto Crypto { get; }
    public LoadingAnim LoadingAnim { get; }

    /// <summary>
    /// Names the step that failed; 0 when none did.
    /// </summary>
    public byte ErrorCode { get; protected set; }
    public string ErrorMessage { get; protected set; }

    /// <summary>
    /// Set by a failed Embed: the factor by which the pixel count must grow for the secret to fit.
    /// 0 when no resize was asked for.
    /// </summary>
    public float TryPercentageResizeAttempt { get; set; }

    public abstract IEnumerator Embed(Texture2D sourceTexture, byte[] secretBytes, string password, string extension,
        Vector2Int? destTexSize, UnityAction<byte[], string> onCompleteCallback);

    public abstract IEnumerator Extract(byte[] fileData, string password, UnityAction<byte[], string> onCompleteCallback);

    /// <summary>
    /// Four bytes per pixel in R, G, B, A order, the RGBA32 raw layout.
    /// </summary>
    protected static byte[] Color32ArrayToByteArray(Color32[] colors)
    {
        if (colors == null) return null;
        byte[] bytes = new byte[colors.Length * 4];
        for (int i = 0; i < colors.Length; i++)
        {
            Color32 c = colors[i];
            bytes[i * 4] = c.r;
            bytes[i * 4 + 1] = c.g;
            bytes[i * 4 + 2] = c.b;
            bytes[i * 4 + 3] = c.a;
        }
        return bytes;
    }

    /// <summary>
    /// TryPercentageResizeAttempt grows the pixel count, so the longer side grows by its square
    /// root. The first step above that becomes the new longer side, and the original's pixels are
    /// scaled to it, keeping the aspect. False when no step is large enough.
    /// </summary>
    public bool TryResize(ref Texture2D texture, int[] steps, Texture2D original)
    {
        float needed = Mathf.Max(texture.width, texture.height) * Mathf.Sqrt(TryPercentageResizeAttempt);
        foreach (int step in steps)
        {
            if (step <= needed) continue;
            int w = original.width, h = original.height;
            int nw = w >= h ? step : Mathf.Max(1, Mathf.RoundToInt((float)w * step / h));
            int nh = w >= h ? Mathf.Max(1, Mathf.RoundToInt((float)h * step / w)) : step;
            var resized = new Texture2D(nw, nh, TextureFormat.RGBA32, false);
            resized.SetPixels32(Utils.Scale(original.GetPixels32(), w, h, nw, nh));
            resized.Apply();
            texture = resized;
            return true;
        }
        return false;
    }
}
