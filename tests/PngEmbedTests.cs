using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

public class PngEmbedTests
{
    static readonly int[] Steps = { 100, 250, 500, 1000, 2000, 3000, 4000, 5000, 6000, 7000, 8000 };

    // Steps the coroutine as the engine would, running nested IEnumerators to their end.
    static void Run(IEnumerator routine)
    {
        while (routine.MoveNext())
            if (routine.Current is IEnumerator nested) Run(nested);
    }

    static EmbedderPNG NewEmbedder() =>
        new EmbedderPNG(new Crypto(), new GameObject("anim").AddComponent<LoadingAnim>());

    static Texture2D Picture(int w, int h)
    {
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        var px = new Color32[w * h];
        for (int i = 0; i < px.Length; i++)
            px[i] = new Color32((byte)(i * 7), (byte)(i / w * 3), (byte)(i % w), 255);
        tex.SetPixels32(px);
        tex.Apply();
        return tex;
    }

    static (byte[] data, string ext) Extract(byte[] png, string password)
    {
        (byte[], string) result = default;
        Run(NewEmbedder().Extract(png, password, (d, e) => result = (d, e)));
        return result;
    }

    static byte[] Embed(Texture2D tex, byte[] secret, string password, EmbedderPNG embedder)
    {
        byte[] png = null;
        Run(embedder.Embed(tex, secret, password, "txt", new Vector2Int(tex.width, tex.height), (d, e) => png = d));
        return png;
    }

    static readonly byte[] Secret = Encoding.Unicode.GetBytes("Meet at the old mill at nine.");

    [Fact]
    public void SecretRoundTripsThroughPng()
    {
        byte[] png = Embed(Picture(200, 150), Secret, "s3cret", NewEmbedder());
        Assert.NotNull(png);
        var (data, ext) = Extract(png, "s3cret");
        Assert.Equal(Secret, data);
        Assert.Equal("txt", ext);
    }

    [Fact]
    public void WrongPasswordRevealsNothing()
    {
        byte[] png = Embed(Picture(200, 150), Secret, "s3cret", NewEmbedder());
        Assert.Null(Extract(png, "wrong").data);

        // Another password's header spot rarely passes EmbedderPNG's checks; Decrypt must refuse too.
        var output = new MemoryStream();
        new Crypto().Encrypt(new byte[0], 0, Secret, "s3cret", output).Dispose();
        output.Position = 0;
        byte[] raw = null, payload = null; byte extLength = 0; long length = 0;
        Assert.Throws<CryptographicException>(() => new Crypto().Decrypt(output, "wrong", ref raw, ref extLength, ref payload, ref length));
    }

    [Fact]
    public void TooSmallPictureAsksForResizeAndGrowsFromOriginal()
    {
        Texture2D original = Picture(4, 4);
        var embedder = NewEmbedder();
        Assert.Null(Embed(original, Secret, "pw", embedder));
        Assert.True(embedder.TryPercentageResizeAttempt > 1f);

        Texture2D texture = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        Assert.True(embedder.TryResize(ref texture, Steps, original));
        Assert.Equal((100, 100, TextureFormat.RGBA32), (texture.width, texture.height, texture.format));
        Assert.Equal(original.GetPixel(3, 3), texture.GetPixel(99, 99));

        embedder.TryPercentageResizeAttempt = 10000f;
        Assert.False(embedder.TryResize(ref texture, Steps, original));
        Assert.Equal(100, texture.width);
    }

    // A secret that fills most of an 8x8 picture (stride 2.775). The password puts the walk on the
    // header start (pw4), across it (pw0) or past it (pw1); the secret must come back each time.
    [Theory]
    [InlineData("pw4")]
    [InlineData("pw0")]
    [InlineData("pw1")]
    public void SmallPictureRoundTripsWhereverThePasswordPutsTheHeader(string password)
    {
        byte[] secret = Encoding.Unicode.GetBytes("Meet at nine.");
        byte[] png = Embed(Picture(8, 8), secret, password, NewEmbedder());
        Assert.Equal(secret, Extract(png, password).data);
    }
}
