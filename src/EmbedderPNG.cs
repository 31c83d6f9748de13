using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Hides a payload in the low four bits of image bytes. A 32-byte header at a password-derived
/// position holds the stride. Data bytes follow at that stride from the start of the buffer, each
/// split over two adjacent bytes.
/// </summary>
public class EmbedderPNG : Embedder
{
    enum DataVersion
    {
        /// <summary>
        /// Written as the first data byte; Extract rejects any value above 0.
        /// </summary>
        Number = 0
    }

    /// <summary>
    /// Buffer bytes taken by the 16-byte decimal stride, at two per byte.
    /// </summary>
    enum DistributionLength { Size = 32 }

    public EmbedderPNG(Crypto crypto, LoadingAnim loadingAnim) : base(crypto, loadingAnim)
    {
    }

    /// <summary>
    /// Every exit after the input check runs the finally, which hands onCompleteCallback the PNG
    /// bytes or null. ErrorCode 1 to 5 names the step that failed. It stays 0 on the empty-input
    /// exit and the image-too-small exit.
    /// </summary>
    public override IEnumerator Embed(Texture2D sourceTexture, byte[] secretBytes, string password, string extension,
        Vector2Int? destTexSize, UnityAction<byte[], string> onCompleteCallback)
    {
        ErrorCode = 0;

        //Get Source pixels
        Color32[] sourcePixels = sourceTexture.GetPixels32();

        //Convert to bytes
        byte[] imageBuffer = Color32ArrayToByteArray(sourcePixels);

        // This exit is outside the try, so the callback has to be called here. ErrorCode stays 0.
        if (secretBytes == null || secretBytes.Length == 0 || imageBuffer == null || imageBuffer.Length == 0)
        {
            onCompleteCallback(null, extension);
            yield break;
        }

        // Each yield gives a frame back to Unity so the loading animation keeps running through
        // the long steps.
        yield return null;

        Debug.Log("EmbedBytesIntoImageData: Starting");
        byte[] returnImageData = null;
        CryptoStream cryptoStreamToClose = null;
        try
        {
            using (MemoryStream encryptedDataStream = new MemoryStream())
            {
                yield return null;
                try
                {
                    // Compression comes before encryption and must stay there, because encrypted
                    // bytes don't compress; Extract undoes them in reverse order.
                    secretBytes = MelvotroCompress.Compress(secretBytes);
                }
                catch
                {
                    ErrorCode = 1;
                    yield break;
                }

                System.GC.Collect();

                yield return null;
                CryptoStream cryptoStream;

                try
                {
                    // The extension is encrypted with the payload so Extract can return it.
                    // Encoding.ASCII turns non-ASCII characters into '?'.
                    var encryptExtensionBytes = Encoding.ASCII.GetBytes(extension);
                    cryptoStream = this.Crypto.Encrypt(encryptExtensionBytes, encryptExtensionBytes.Length, secretBytes, password, encryptedDataStream);
                    cryptoStreamToClose = cryptoStream;
                }
                catch
                {
                    ErrorCode = 2;
                    yield break;
                }
                System.GC.Collect();

                yield return null;

                //Insertion Index
                ReplayRandom.seed = Utils.GetHash(password);
                // The seed comes from the password hash, so Extract finds the same header position
                // only when given the same password.
                int initialInsertionIndex = ReplayRandom.Range(0, imageBuffer.Length - (int)DistributionLength.Size);


                Decimal insertionIndex = initialInsertionIndex;
                // Bytes kept out of the spread: the 32 header bytes plus two.
                const int versionInsertionIndex = (int)DistributionLength.Size + 2;

                // Stride between data bytes. It is a decimal so the fraction spreads the data
                // evenly over the image. E.g. 4,000,000 bytes (1000×1000 RGBA) and 100,000
                // encrypted bytes give (4,000,000 − 34) / 100,000 = 39.99966.
                var distributionLength = (Decimal)(imageBuffer.Length - versionInsertionIndex) / encryptedDataStream.Length;
                // Each byte needs two adjacent buffer bytes, so a stride of 2 or less can't fit.
                // The growth needed is reported instead: stride 1.6 gives 2 / 1.6 = 1.25.
                // ErrorCode stays 0 and the finally returns null.
                if (distributionLength <= 2.0m)
                {
                    TryPercentageResizeAttempt = (float)(2.0m / distributionLength);
                    yield break;
                }

                try
                {
                    // Sixteen stride bytes over two buffer bytes each fill exactly the 32 header
                    // bytes that Extract reads back.
                    byte[] distributionlengthBytes = BitConverterExt.GetBytes(distributionLength);
                    Decimal index = insertionIndex;
                    for (int i = 0; i < distributionlengthBytes.Length; i++)
                    {
                        int dataIndex = (int)index;
                        WriteBytesForColourShift(ref imageBuffer[dataIndex], ref imageBuffer[dataIndex + 1], distributionlengthBytes[i]);
                        index += 2;
                    }
                }
                catch
                {
                    ErrorCode = 3;
                    yield break;
                }
                yield return null;

                // Data starts at index 0. IterateInsertionPoint moves the position past the header
                // once it gets there.
                Decimal imageBufferIndexDecimal = 0.0m;
                int imageBufferIndex = (int)imageBufferIndexDecimal;

                bool jumpedInsertionPoint = false;
                int colorIndex1 = imageBufferIndex;
                int colorIndex2 = imageBufferIndex + 1;

                IterateInsertionPoint(initialInsertionIndex, ref imageBufferIndexDecimal, ref imageBufferIndex, ref jumpedInsertionPoint, ref colorIndex1, ref colorIndex2);

                //Write Version
                int version = (int)EmbedderPNG.DataVersion.Number;
                // The version byte takes the first slot. After each write the position moves one
                // stride and is truncated to an int.
                WriteBytesForColourShift(ref imageBuffer[colorIndex1], ref imageBuffer[colorIndex2], Convert.ToByte(version));
                imageBufferIndexDecimal += distributionLength;
                imageBufferIndex = (int)imageBufferIndexDecimal;

                int allDataIndex = 0;
                // GetBuffer returns the backing array without a copy. That array can be longer
                // than the stream, so the loop stops at Length.
                byte[] encryptedDataStreamBuffer = encryptedDataStream.GetBuffer();
                while (allDataIndex < encryptedDataStream.Length)
                {
                    // Yields only when the loading animation wants a frame, not once per byte.
                    if (LoadingAnim.IS_NEXT_FRAME_READY)
                    {
                        yield return null;
                    }

                    colorIndex1 = imageBufferIndex;
                    colorIndex2 = imageBufferIndex + 1;

                    IterateInsertionPoint(initialInsertionIndex, ref imageBufferIndexDecimal, ref imageBufferIndex,
                        ref jumpedInsertionPoint, ref colorIndex1, ref colorIndex2);
                    WriteBytesForColourShift(ref imageBuffer[colorIndex1], ref imageBuffer[colorIndex2], encryptedDataStreamBuffer[allDataIndex] );
                    imageBufferIndexDecimal += distributionLength;
                    imageBufferIndex = (int)imageBufferIndexDecimal;
                    allDataIndex++;
                }
                cryptoStream.Close();
                if (cryptoStreamToClose != null)
                {
                    cryptoStreamToClose.Dispose();
                }
                encryptedDataStream.Close();
            }

            System.GC.Collect();
            yield return null;

            Texture2D destinationTexture = null;
            try
            {
                // imageBuffer must match destTexSize in RGBA32 layout; a null destTexSize also
                // lands in the catch as ErrorCode 4.
                destinationTexture = new Texture2D(destTexSize.Value.x, destTexSize.Value.y, TextureFormat.RGBA32, false);
                destinationTexture.LoadRawTextureData(imageBuffer);
                destinationTexture.Apply();
            }
            catch
            {
                UnityEngine.Object.Destroy(destinationTexture);
                ErrorCode = 4;
                yield break;
            }

            yield return null;

            try
            {
                // PNG is lossless, so the low bits carrying the data survive; a lossy format would
                // wipe them out.
                returnImageData = destinationTexture.EncodeToPNG();
                UnityEngine.Object.Destroy(destinationTexture);
            }
            catch
            {
                ErrorCode = 5;
            }
        }
        finally
        {
            if (cryptoStreamToClose != null)
            {
                cryptoStreamToClose.Dispose();
            }
            System.GC.Collect();
            Debug.Log("EmbedBytesIntoImageData: Complete");
            onCompleteCallback(returnImageData, extension);
        }
    }

    /// <summary>
    /// Reverses Embed when given the same password. Every exit runs the finally, which calls
    /// onCompleteCallback with null on failure. ErrorCode 6 to 11 names the failed step; a bad
    /// header or version quits with ErrorCode 0.
    /// </summary>
    public override IEnumerator Extract(byte[] fileData, string password, UnityAction<byte[], string> onCompleteCallback)
    {
        ErrorCode = 0;

        yield return null;

        Debug.Log("ExtractBytesFromEmbeddedImageData: Starting");

        Texture2D encodedTexture = null;
        byte[] extractedBytes = null;
        string extension = string.Empty;

        try
        {
            //empty Texture is overwritten by LoadImage
            try
            {
                encodedTexture = new Texture2D(2, 2);
                encodedTexture.LoadImage(fileData);
            }
            catch
            {
                UnityEngine.Object.Destroy(encodedTexture);
                ErrorCode = 6;
                yield break;
            }
            yield return null;


            byte extensionLength = 0;
            byte[] extractedBytesRaw = null;
            byte[] imageBuffer = null;

            try
            {
                var imagePixels = encodedTexture.GetPixels32();
                UnityEngine.Object.Destroy(encodedTexture);
                System.GC.Collect();
                imageBuffer = Color32ArrayToByteArray(imagePixels);
            }
            catch
            {
                ErrorCode = 7;
                yield break;
            }

            yield return null;

            if (imageBuffer != null)
            {

                Int64 payloadLength = 0;
                byte[] payload = null;
                using (MemoryStream dataMemoryStream = new MemoryStream())
                using (BinaryWriter writer = new BinaryWriter(dataMemoryStream))
                {
                    //get insertion index
                    ReplayRandom.seed = Utils.GetHash(password);
                    // Same seed and range as Embed. The 16 stride bytes below are read from the 32
                    // header bytes in Embed's order.
                    int firstInsertionPoint = ReplayRandom.Range(0, imageBuffer.Length - (int)DistributionLength.Size);

                    //Extract distribution length
                    byte distByte0 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint], ref imageBuffer[firstInsertionPoint + 1]);
                    byte distByte1 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 2], ref imageBuffer[firstInsertionPoint + 3]);
                    byte distByte2 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 4], ref imageBuffer[firstInsertionPoint + 5]);
                    byte distByte3 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 6], ref imageBuffer[firstInsertionPoint + 7]);
                    byte distByte4 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 8], ref imageBuffer[firstInsertionPoint + 9]);
                    byte distByte5 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 10], ref imageBuffer[firstInsertionPoint + 11]);
                    byte distByte6 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 12], ref imageBuffer[firstInsertionPoint + 13]);
                    byte distByte7 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 14], ref imageBuffer[firstInsertionPoint + 15]);
                    byte distByte8 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 16], ref imageBuffer[firstInsertionPoint + 17]);
                    byte distByte9 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 18], ref imageBuffer[firstInsertionPoint + 19]);
                    byte distByte10 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 20], ref imageBuffer[firstInsertionPoint + 21]);
                    byte distByte11 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 22], ref imageBuffer[firstInsertionPoint + 23]);
                    byte distByte12 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 24], ref imageBuffer[firstInsertionPoint + 25]);
                    byte distByte13 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 26], ref imageBuffer[firstInsertionPoint + 27]);
                    byte distByte14 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 28], ref imageBuffer[firstInsertionPoint + 29]);
                    byte distByte15 = ReadByteFromColourShifts(ref imageBuffer[firstInsertionPoint + 30], ref imageBuffer[firstInsertionPoint + 31]);

                    decimal distributionLength;
                    try
                    {
                        distributionLength = BitConverterExt.ToDecimal(new byte[]
                        {
                            distByte0, distByte1, distByte2, distByte3, distByte4, distByte5, distByte6, distByte7,
                            distByte8, distByte9, distByte10, distByte11, distByte12, distByte13, distByte14, distByte15
                        });
                    }
                    catch
                    {
                        // Header bytes that don't form a valid decimal end here.
                        yield break;
                    }

                    // Another password reads an unrelated spot, so the stride is usually out of
                    // range; this rejects it before the read loop.
                    if (distributionLength < 1.0m || distributionLength > imageBuffer.Length - 1)
                    {
                        yield break;
                    }

                    bool jumpedInsertionPoint = false;
                    Decimal imageBufferIndexDecimal = 0.0m;
                    int imageBufferIndex = (int) imageBufferIndexDecimal;
                    int colourIndex1 = (int)imageBufferIndexDecimal;
                    int colourIndex2 = (int)imageBufferIndexDecimal + 1;
                    // The walk must match Embed's step for step, including the single header jump,
                    // or every later byte comes from the wrong place.
                    IterateInsertionPoint(firstInsertionPoint, ref imageBufferIndexDecimal, ref imageBufferIndex, ref jumpedInsertionPoint, ref colourIndex1, ref colourIndex2);
                    byte version = ReadByteFromColourShifts(ref imageBuffer[colourIndex1], ref imageBuffer[colourIndex2]);
                    imageBufferIndexDecimal += distributionLength;
                    imageBufferIndex = (int)imageBufferIndexDecimal;
                    // Only version 0 is understood.
                    if (version > 0)
                    {
                        yield break;
                    }

                    
                    decimal imageBufferMaxIndexDecimal = imageBuffer.Length - 0.00001m;

                    // The payload length isn't stored in the image, so reading runs to the end of
                    // the buffer. Any bytes past the encrypted data are handed to Decrypt as well.
                    while (imageBufferIndexDecimal < imageBufferMaxIndexDecimal)
                    {
                        //Check if need to yield to loading animation
                        if (LoadingAnim.IS_NEXT_FRAME_READY)
                        {
                            yield return null;
                        }

                        int colorIndex1 = imageBufferIndex;
                        int colorIndex2 = imageBufferIndex + 1;

                        IterateInsertionPoint(firstInsertionPoint, ref imageBufferIndexDecimal, ref imageBufferIndex, ref jumpedInsertionPoint, ref colorIndex1, ref colorIndex2);

                        try
                        {
                            byte dataBytePart = ReadByteFromColourShifts(ref imageBuffer[colorIndex1], ref imageBuffer[colorIndex2]);
                            writer.Write(dataBytePart);
                        }
                        catch
                        {
                            ErrorCode = 8;
                            yield break;
                        }

                        imageBufferIndexDecimal += distributionLength;
                        imageBufferIndex = (int)imageBufferIndexDecimal;
                    }

                    writer.Flush();
                    dataMemoryStream.Position = 0;

                    //Get rid of overhead memory
                    System.GC.Collect();

                    yield return null;

                    //Decrypt
                    try
                    {
                        this.Crypto.Decrypt(dataMemoryStream, password, ref extractedBytesRaw, ref extensionLength, ref payload, ref payloadLength);
                    }
                    catch
                    {
                        ErrorCode = 9;
                        yield break;
                    }
                }

                System.GC.Collect();

                yield return null;
                try
                {

                    extractedBytes = MelvotroCompress.Decompress(payload);
                }
                catch
                {
                    ErrorCode = 10;
                    yield break;
                }

                yield return null;
            }

            System.GC.Collect();

            if (extractedBytes != null && extractedBytes.Length > 0)
            {
                try
                {
                    // The extension is the first extensionLength bytes of extractedBytesRaw.
                    extension = Encoding.Default.GetString(extractedBytesRaw, 0, extensionLength);
                }
                catch
                {
                    ErrorCode = 11;
                }
            }
        }
        finally
        {
            UnityEngine.Object.Destroy(encodedTexture);
            Debug.Log("ExtractBytesFromEmbeddedImageData: Complete");

            System.GC.Collect();

            onCompleteCallback(extractedBytes, extension);
        }
    }

    /// <summary>
    /// Jumps the walk over the 32 header bytes the first time the position comes within one byte of
    /// the header start, and never again. Shifting imageBufferIndexDecimal moves every later
    /// position as well, so Embed and Extract must call this at the same steps. With
    /// initialInsertionIndex 0 or 1 the jump happens on the first call, before the version byte.
    /// </summary>
    void IterateInsertionPoint(int initialInsertionIndex, ref Decimal imageBufferIndexDecimal, ref int imageBufferIndex,
        ref bool jumpedInsertionPoint, ref int colourIndex1, ref int colourIndex2)
    {
        //Once the index reaches the region holding the distribution length, jump over it.
        if (!jumpedInsertionPoint && (imageBufferIndex + 1 >= initialInsertionIndex))
        {
            // The pair would start at the header, so it moves to the first two bytes after it.
            if (imageBufferIndex == initialInsertionIndex)
            {
                imageBufferIndexDecimal += (int)DistributionLength.Size;
                imageBufferIndex = (int)imageBufferIndexDecimal;
                colourIndex1 = imageBufferIndex;
                colourIndex2 = imageBufferIndex + 1;
            }
            else if (imageBufferIndex + 1 == initialInsertionIndex)
            {
                // The pair would straddle the header start. colourIndex1 stays just before the
                // header and colourIndex2 moves to init + 32, the first byte after it.
                imageBufferIndexDecimal += (int)DistributionLength.Size;
                imageBufferIndex = (int)imageBufferIndexDecimal;
                colourIndex2 = imageBufferIndex + 1;
            }
            else
            {
                // The stride already stepped past the header start, so shift by the 32 header
                // bytes.
                imageBufferIndexDecimal += (int)DistributionLength.Size;
                imageBufferIndex = (int)imageBufferIndexDecimal;
                colourIndex1 = imageBufferIndex;
                colourIndex2 = imageBufferIndex + 1;
            }
            jumpedInsertionPoint = true;
        }
    }

    /// <summary>
    /// Each carrier's low four bits hold one nibble: (c1 % 16) * 16 + c2 % 16. E.g. low nibbles 10
    /// and 7 give 167.
    /// </summary>
    byte ReadByteFromColourShifts(ref byte colourShift1, ref byte colourShift2)
    {
        byte dataOffset1 = (byte)(colourShift1 % 16);
        byte dataOffset2 = (byte)(colourShift2 % 16);
        return (byte)(dataOffset1 * 16 + (dataOffset2 % 16));
    }

    /// <summary>
    /// High nibble goes to colour1 and low nibble to colour2: 167 becomes 10 and 7.
    /// </summary>
    void WriteBytesForColourShift(ref byte colour1, ref byte colour2, byte data)
    {
        byte dataOffset1 = (byte)(data / 16);
        byte dataOffset2 = (byte)(data % 16);
        colour1 = CalculateColourShiftForByte(colour1, dataOffset1);
        colour2 = CalculateColourShiftForByte(colour2, dataOffset2);
    }

    /// <summary>
    /// Returns the value nearest to colour whose low nibble is dataOffset. It looks in colour's
    /// block of 16 and in the block below (offset above 8) or above (offset 8 or less). Ties go to
    /// outputShifted2. E.g. 200 with offset 3 gives 195 rather than 211. The change is at most 8,
    /// except in the lowest and highest blocks, where there is only one candidate and the change
    /// can reach 15.
    /// </summary>
    byte CalculateColourShiftForByte(byte colour, byte dataOffset)
    {
        byte outputShifted1, outputShifted2;

        if (dataOffset > 8)
        {
            int colourBase = colour / 16;
            outputShifted2 = (byte)(colourBase * 16 + dataOffset);
            // Block 0 has no block below; (−1 * 16 + offset) would wrap as a byte.
            if (colourBase == 0)
                return outputShifted2;

            outputShifted1 = (byte)((colourBase - 1) * 16 + dataOffset);
        }
        else
        {
            int colourBase = colour / 16;
            outputShifted1 = (byte)(colourBase * 16 + dataOffset);
            // Block 15 has no block above; (16 * 16 + offset) would wrap past 255.
            if (colourBase == 15)
                return outputShifted1;

            outputShifted2 = (byte)((colourBase + 1) * 16 + dataOffset);
        }

        if (Math.Abs(colour - outputShifted1) < Math.Abs(colour - outputShifted2))
        {
            return outputShifted1;
        }

        return outputShifted2;
    }
}
