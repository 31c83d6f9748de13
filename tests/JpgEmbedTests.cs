using System.Collections;
using System.IO;
using System.Text;
using Melvotro;
using UnityEngine;
using Xunit;

public class JpgEmbedTests
{
    readonly LoadingAnim m_Anim = new GameObject("anim").AddComponent<LoadingAnim>();

    static readonly byte[] Secret = Encoding.UTF8.GetBytes("The key is under the blue pot.");

    // Runs the coroutine as the engine does, frame by frame, until nothing is left running.
    void Run(IEnumerator routine)
    {
        m_Anim.StartCoroutine(routine);
        EngineLoop.RunUntilIdle();
    }

    // Noise over a gradient, so the JPEG has plenty of AC coefficients of 2 or more.
    static Texture2D Picture(int w, int h)
    {
        var random = new System.Random(5);
        var px = new Color32[w * h];
        for (int i = 0; i < px.Length; i++)
            px[i] = new Color32((byte)(i % w / 2 + random.Next(60)), (byte)(i / w / 2 + random.Next(60)), (byte)random.Next(256), 255);
        var tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
        tex.SetPixels32(px);
        tex.Apply();
        return tex;
    }

    // The callback's bytes; an empty array means it was never called.
    byte[] Embed(EmbedderJPG embedder, byte[] secret)
    {
        byte[] jpg = new byte[0];
        Run(embedder.Embed(Picture(400, 300), secret, "hunter2", "txt", new Vector2Int(400, 300), (d, e) => jpg = d));
        return jpg;
    }

    (byte[] data, string ext) Extract(byte[] jpg, string password)
    {
        (byte[], string) result = (new byte[0], null);
        Run(new EmbedderJPG(new Crypto(), m_Anim).Extract(jpg, password, (d, e) => result = (d, e)));
        return result;
    }

    [Fact]
    public void ChangedCoefficientsAreWrittenAndReadBack()
    {
        var jpeg = new MelvotroJpeg();
        Run(jpeg.SafeSnapDecompressAsync(Picture(64, 48), m_Anim));
        for (int i = 1; i < jpeg.ImageData.Length; i += 5)
            jpeg.ImageData[i] += 3;
        short[] changed = (short[])jpeg.ImageData.Clone();
        var output = new MemoryStream();
        Run(jpeg.SafeSnapCompressAsync(output, m_Anim));

        var again = new MelvotroJpeg();
        Run(again.SafeSnapDecompressAsync(new MemoryStream(output.ToArray()), m_Anim));
        Assert.Equal(changed, again.ImageData);
    }

    [Fact]
    public void WrongPasswordRevealsNothing()
    {
        byte[] jpg = Embed(new EmbedderJPG(new Crypto(), m_Anim), Secret);
        Assert.Null(Extract(jpg, "hunter3").data);
    }

    [Fact]
    public void FileThatIsNoJpegRevealsNothing()
    {
        Assert.Null(Extract(Encoding.ASCII.GetBytes("not a picture"), "hunter2").data);
    }

    [Fact]
    public void SecretLargerThanThePictureAsksForResize()
    {
        var embedder = new EmbedderJPG(new Crypto(), m_Anim);
        byte[] noise = new byte[60000];
        new System.Random(1).NextBytes(noise);
        Assert.Null(Embed(embedder, noise));
        Assert.True(embedder.TryPercentageResizeAttempt > 1f);
    }
}
