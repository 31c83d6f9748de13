using System;
using System.IO;
using System.Security.Cryptography;

/// <summary>
/// AES-CBC with a key from the password through PBKDF2-SHA256. Layout: salt, IV, then the
/// ciphertext of check value, extension length, payload length, extension and payload.
/// </summary>
public class Crypto
{
    const int SaltSize = 16, IvSize = 16, Iterations = 100000;
    /// <summary>
    /// Check value (4), extension length (1), payload length (8).
    /// </summary>
    const int HeaderSize = 13;
    static readonly byte[] Check = { (byte)'S', (byte)'N', (byte)'P', 1 };

    static byte[] DeriveKey(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 32);

    /// <summary>
    /// Writes everything to output and flushes the final block, so output.Length is final when this
    /// returns. The stream leaves output open for the caller to read.
    /// </summary>
    public CryptoStream Encrypt(byte[] extBytes, int extLength, byte[] secretBytes, string password, Stream output)
    {
        byte[] salt = RandomNumberGenerator.GetBytes(SaltSize), iv = RandomNumberGenerator.GetBytes(IvSize);
        output.Write(salt, 0, SaltSize);
        output.Write(iv, 0, IvSize);

        using Aes aes = Aes.Create();
        var stream = new CryptoStream(output, aes.CreateEncryptor(DeriveKey(password, salt), iv), CryptoStreamMode.Write, true);
        // The extension length is kept in one byte.
        byte extCount = (byte)Math.Min(extLength, 255);
        byte[] header = new byte[HeaderSize];
        Check.CopyTo(header, 0);
        header[4] = extCount;
        BitConverter.GetBytes((long)secretBytes.Length).CopyTo(header, 5);
        stream.Write(header, 0, HeaderSize);
        stream.Write(extBytes, 0, extCount);
        stream.Write(secretBytes, 0, secretBytes.Length);
        stream.FlushFinalBlock();
        return stream;
    }

    /// <summary>
    /// Reads only as far as the stored lengths, since input may run on past the ciphertext. raw gets
    /// the extension bytes followed by the payload. Throws CryptographicException on a wrong
    /// password and EndOfStreamException when input is too short.
    /// </summary>
    public void Decrypt(Stream input, string password, ref byte[] raw, ref byte extLength, ref byte[] payload, ref long payloadLength)
    {
        byte[] salt = new byte[SaltSize], iv = new byte[IvSize], first = new byte[16];
        input.ReadExactly(salt);
        input.ReadExactly(iv);
        input.ReadExactly(first);

        using Aes aes = Aes.Create();
        aes.Key = DeriveKey(password, salt);
        // The first block holds the whole header.
        byte[] header = aes.DecryptCbc(first, iv, PaddingMode.None);
        if (header[0] != Check[0] || header[1] != Check[1] || header[2] != Check[2] || header[3] != Check[3])
            throw new CryptographicException("Wrong password.");
        byte ext = header[4];
        long length = BitConverter.ToInt64(header, 5);
        if (length < 0) throw new CryptographicException("Bad payload length.");

        // PKCS7 always adds 1 to 16 bytes, so the padded size is the next multiple of 16 above.
        long plainSize = HeaderSize + ext + length;
        byte[] cipher = new byte[checked((int)((plainSize / 16 + 1) * 16))];
        first.CopyTo(cipher, 0);
        input.ReadExactly(cipher, 16, cipher.Length - 16);
        byte[] plain = aes.DecryptCbc(cipher, iv, PaddingMode.PKCS7);

        extLength = ext;
        payloadLength = length;
        raw = plain.AsSpan(HeaderSize).ToArray();
        payload = plain.AsSpan(HeaderSize + ext).ToArray();
    }
}
