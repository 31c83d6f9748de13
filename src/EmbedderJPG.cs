using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Melvotro;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Hides a payload in a JPEG's DCT coefficients through MelvotroJpeg. Every AC coefficient with
/// |c| >= 2 carries one bit in the lowest bit of |c|; that keeps |c| at 2 or more, so Extract
/// finds the same carriers. The bits start at a password-derived carrier and wrap around.
/// </summary>
public class EmbedderJPG : Embedder
{
    // Written as the first data byte; Extract rejects any other value.
    const byte DataVersion = 0;

    short[] m_Coefficients;
    readonly List<int> m_Carriers = new List<int>();
    bool m_JpegFailed;

    public EmbedderJPG(Crypto crypto, LoadingAnim loadingAnim) : base(crypto, loadingAnim)
    {
    }

    /// <summary>
    /// Every exit after the input check runs the finally, which hands onCompleteCallback the JPEG
    /// bytes or null. ErrorCode 20 to 23 names the failed step; it stays 0 on the empty-input and
    /// image-too-small exits. The JPEG keeps sourceTexture's size, so destTexSize is not used.
    /// </summary>
    public override IEnumerator Embed(Texture2D sourceTexture, byte[] secretBytes, string password, string extension,
        Vector2Int? destTexSize, UnityAction<byte[], string> onCompleteCallback)
    {
        ErrorCode = 0;

        // This exit is outside the try, so the callback has to be called here.
        if (secretBytes == null || secretBytes.Length == 0)
        {
            onCompleteCallback(null, extension);
            yield break;
        }

        byte[] returnImageData = null;
        MelvotroJpeg jpeg = new MelvotroJpeg();
        try
        {
            yield return Load(jpeg, jpeg.SafeSnapDecompressAsync(sourceTexture, LoadingAnim));
            if (m_Coefficients == null)
            {
                ErrorCode = 20;
                yield break;
            }

            byte[] data;
            try
            {
                // Compression comes before encryption, as in EmbedderPNG. The data is the version
                // byte, then the encrypted extension and payload.
                ErrorCode = 21;
                secretBytes = MelvotroCompress.Compress(secretBytes);
                ErrorCode = 22;
                var encryptExtensionBytes = Encoding.ASCII.GetBytes(extension);
                MemoryStream encryptedDataStream = new MemoryStream();
                encryptedDataStream.WriteByte(DataVersion);
                this.Crypto.Encrypt(encryptExtensionBytes, encryptExtensionBytes.Length, secretBytes, password, encryptedDataStream).Dispose();
                data = encryptedDataStream.ToArray();
                ErrorCode = 0;
            }
            catch
            {
                // ErrorCode names the step that threw.
                yield break;
            }

            // One bit per carrier. Too few reports the growth needed: 12,000 bits over 10,000
            // carriers gives 1.2.
            long bitsNeeded = (long)data.Length * 8;
            if (bitsNeeded > m_Carriers.Count)
            {
                TryPercentageResizeAttempt = (float)bitsNeeded / m_Carriers.Count;
                yield break;
            }

            int position = FirstCarrier(password);
            foreach (byte value in data)
            {
                if (LoadingAnim.IS_NEXT_FRAME_READY)
                {
                    yield return null;
                }

                // Highest bit first; the sign is kept.
                for (int bit = 7; bit >= 0; bit--)
                {
                    int index = m_Carriers[position];
                    int magnitude = (Math.Abs((int)m_Coefficients[index]) & ~1) | ((value >> bit) & 1);
                    m_Coefficients[index] = (short)(m_Coefficients[index] < 0 ? -magnitude : magnitude);
                    position = (position + 1) % m_Carriers.Count;
                }
            }

            // ImageData goes into the new file without loss.
            using (MemoryStream output = new MemoryStream())
            {
                yield return RunJpeg(jpeg.SafeSnapCompressAsync(output, LoadingAnim));
                if (m_JpegFailed || output.Length == 0)
                {
                    ErrorCode = 23;
                    yield break;
                }
                returnImageData = output.ToArray();
            }
        }
        finally
        {
            jpeg.Dispose();
            System.GC.Collect();
            onCompleteCallback(returnImageData, extension);
        }
    }

    /// <summary>
    /// Reverses Embed when given the same password. Every exit runs the finally, which calls back
    /// with null on failure. ErrorCode 24 to 27 names the failed step; too few carriers or a wrong
    /// version byte quits with ErrorCode 0.
    /// </summary>
    public override IEnumerator Extract(byte[] fileData, string password, UnityAction<byte[], string> onCompleteCallback)
    {
        ErrorCode = 0;

        yield return null;

        byte[] extractedBytes = null;
        string extension = string.Empty;
        MelvotroJpeg jpeg = new MelvotroJpeg();
        try
        {
            yield return Load(jpeg, jpeg.SafeSnapDecompressAsync(new MemoryStream(fileData ?? new byte[0]), LoadingAnim));
            if (m_Coefficients == null)
            {
                ErrorCode = 24;
                yield break;
            }

            // The payload length isn't stored, so every carrier is read; Decrypt stops at the
            // lengths it stored. Even the version byte needs eight carriers.
            int position = FirstCarrier(password);
            byte[] data = new byte[m_Carriers.Count / 8];
            for (int i = 0; i < data.Length; i++)
            {
                if (LoadingAnim.IS_NEXT_FRAME_READY)
                {
                    yield return null;
                }

                for (int bit = 0; bit < 8; bit++)
                {
                    data[i] = (byte)((data[i] << 1) | (Math.Abs((int)m_Coefficients[m_Carriers[position]]) & 1));
                    position = (position + 1) % m_Carriers.Count;
                }
            }

            // Another password starts elsewhere and usually stops here, else Decrypt throws.
            if (data.Length == 0 || data[0] != DataVersion)
            {
                yield break;
            }

            yield return null;
            byte[] extractedBytesRaw = null, payload = null;
            byte extensionLength = 0;
            long payloadLength = 0;
            try
            {
                // The first extensionLength raw bytes are the extension.
                ErrorCode = 25;
                this.Crypto.Decrypt(new MemoryStream(data, 1, data.Length - 1), password, ref extractedBytesRaw, ref extensionLength, ref payload, ref payloadLength);
                ErrorCode = 26;
                extractedBytes = MelvotroCompress.Decompress(payload);
                ErrorCode = 27;
                extension = Encoding.ASCII.GetString(extractedBytesRaw, 0, extensionLength);
                ErrorCode = 0;
            }
            catch
            {
                // ErrorCode names the step that threw; a wrong password fails Decrypt.
            }
        }
        finally
        {
            jpeg.Dispose();
            System.GC.Collect();
            onCompleteCallback(extractedBytes, extension);
        }
    }

    // The same password gives the same start in Embed and Extract.
    int FirstCarrier(string password)
    {
        ReplayRandom.seed = Utils.GetHash(password);
        return ReplayRandom.Range(0, m_Carriers.Count);
    }

    /// <summary>
    /// Decodes, then lists every AC coefficient (index % 64 != 0; slot 0 is DC) with |c| >= 2.
    /// m_Coefficients stays null when decoding failed.
    /// </summary>
    IEnumerator Load(MelvotroJpeg jpeg, IEnumerator decompress)
    {
        yield return RunJpeg(decompress);
        if (m_JpegFailed || jpeg.ImageData == null)
        {
            yield break;
        }

        short[] coefficients = jpeg.ImageData;
        for (int i = 0; i < coefficients.Length; i++)
        {
            if (i % 64 == 0 && LoadingAnim.IS_NEXT_FRAME_READY)
            {
                yield return null;
            }
            else if (i % 64 != 0 && Math.Abs((int)coefficients[i]) >= 2)
            {
                m_Carriers.Add(i);
            }
        }
        m_Coefficients = coefficients;
    }

    /// <summary>
    /// Runs a MelvotroJpeg coroutine and the ones it nests, yielding its frames. The JPEG library
    /// throws on a file that is no JPEG, which would end the engine's coroutine without the
    /// caller's finally, so it is caught here and sets m_JpegFailed.
    /// </summary>
    IEnumerator RunJpeg(IEnumerator routine)
    {
        Stack<IEnumerator> running = new Stack<IEnumerator>();
        running.Push(routine);
        while (running.Count > 0)
        {
            IEnumerator top = running.Peek();
            bool more;
            try
            {
                more = top.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogWarning("EmbedderJPG: " + e.Message);
                m_JpegFailed = true;
                yield break;
            }

            if (!more)
            {
                running.Pop();
            }
            else if (top.Current is IEnumerator nested)
            {
                running.Push(nested);
            }
            else
            {
                yield return top.Current;
            }
        }
    }
}
