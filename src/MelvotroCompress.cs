using System.IO;
using System.IO.Compression;

/// <summary>
/// Deflate on the secret before it is encrypted.
/// </summary>
public static class MelvotroCompress
{
    public static byte[] Compress(byte[] data)
    {
        using var output = new MemoryStream();
        using (var deflate = new DeflateStream(output, CompressionLevel.Optimal))
            deflate.Write(data, 0, data.Length);
        return output.ToArray();
    }

    public static byte[] Decompress(byte[] data)
    {
        using var output = new MemoryStream();
        using (var deflate = new DeflateStream(new MemoryStream(data), CompressionMode.Decompress))
            deflate.CopyTo(output);
        return output.ToArray();
    }
}
