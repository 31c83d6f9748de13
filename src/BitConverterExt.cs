using System;

/// <summary>
/// The 16 bytes of a decimal, the four ints of decimal.GetBits in little-endian order.
/// </summary>
public static class BitConverterExt
{
    public static byte[] GetBytes(decimal value)
    {
        byte[] bytes = new byte[16];
        int[] bits = decimal.GetBits(value);
        for (int i = 0; i < 4; i++)
            BitConverter.GetBytes(bits[i]).CopyTo(bytes, i * 4);
        return bytes;
    }

    /// <summary>
    /// Throws ArgumentException when the bytes hold no valid decimal (bad sign bits or scale).
    /// </summary>
    public static decimal ToDecimal(byte[] bytes)
    {
        if (bytes == null || bytes.Length != 16) throw new ArgumentException("A decimal takes 16 bytes.");
        int[] bits = new int[4];
        for (int i = 0; i < 4; i++)
            bits[i] = BitConverter.ToInt32(bytes, i * 4);
        return new decimal(bits);
    }
}
