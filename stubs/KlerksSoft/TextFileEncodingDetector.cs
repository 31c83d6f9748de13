// Replacement for KlerksSoft's TextFileEncodingDetector, written from its caller: tells the text
// encoding of a byte array, or null when it looks like no text.
using System.Text;

namespace KlerksSoft
{
    public static class TextFileEncodingDetector
    {
        public static Encoding DetectTextByteArrayEncoding(byte[] bytes)
        {
            int n = bytes.Length;
            if (n >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF)
                return Encoding.UTF8;
            if (n >= 2 && bytes[0] == 0xFF && bytes[1] == 0xFE)
                return Encoding.Unicode;
            if (n >= 2 && bytes[0] == 0xFE && bytes[1] == 0xFF)
                return Encoding.BigEndianUnicode;

            // UTF-16 without a mark: zero high bytes (ASCII, spaces, digits) fall on one side of each
            // pair. The app's own messages are UTF-16 LE, its chars copied out as raw bytes.
            if (n >= 2 && n % 2 == 0)
            {
                int evenZeros = 0, oddZeros = 0;
                for (int i = 0; i < n; i++)
                {
                    if (bytes[i] == 0)
                    {
                        if (i % 2 == 0) evenZeros++;
                        else oddZeros++;
                    }
                }
                float pairs = n / 2f;
                if (oddZeros / pairs > 0.05f && evenZeros / pairs < 0.02f)
                    return Encoding.Unicode;
                if (evenZeros / pairs > 0.05f && oddZeros / pairs < 0.02f)
                    return Encoding.BigEndianUnicode;
            }

            try
            {
                new UTF8Encoding(false, true).GetString(bytes);
                return Encoding.UTF8;
            }
            catch (DecoderFallbackException)
            {
                return null;
            }
        }
    }
}
