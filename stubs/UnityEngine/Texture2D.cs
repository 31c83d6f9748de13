// Stand-in for the Unity engine's Texture, Texture2D, TextureFormat and Sprite. Pixels live in
// memory as Color32, rows bottom-up as in the engine; StbImageSharp decodes PNG/JPG and
// StbImageWriteSharp encodes them, with rows flipped so the files are upright.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;
using ReadComponents = StbImageSharp.ColorComponents;
using WriteComponents = StbImageWriteSharp.ColorComponents;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        public virtual int width => m_Width;
        public virtual int height => m_Height;
    }

    public class Texture2D : Texture
    {
        Color32[] m_Pixels;
        bool m_MipChain;

        public TextureFormat format { get; private set; }
        public int mipmapCount => m_MipChain ? (int)Math.Log2(Math.Max(m_Width, m_Height)) + 1 : 1;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Reinitialize(width, height, textureFormat, mipChain);

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, format, m_MipChain);

        /// <summary>New size and format; the contents start out clear.</summary>
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException($"Texture size {width}x{height} is out of range");
            m_Width = width;
            m_Height = height;
            this.format = format;
            m_MipChain = hasMipMap;
            m_Pixels = new Color32[width * height];
            return true;
        }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public Color[] GetPixels() => Array.ConvertAll(m_Pixels, p => (Color)p);
        public Color GetPixel(int x, int y) => m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)];

        public void SetPixels32(Color32[] colors) => Store(colors);
        public void SetPixels(Color[] colors) => Store(Array.ConvertAll(colors, c => (Color32)c));

        void Store(Color32[] colors)
        {
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
            if (format == TextureFormat.RGB24)
                for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i].a = 255;
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>There is no renderer: the screen reads as opaque black.</summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            for (int y = Math.Max(destY, 0); y < Math.Min(destY + (int)source.height, m_Height); y++)
                for (int x = Math.Max(destX, 0); x < Math.Min(destX + (int)source.width, m_Width); x++)
                    m_Pixels[y * m_Width + x] = new Color32(0, 0, 0, 255);
        }

        // Byte order of each pixel in the raw data.
        string Layout => format switch
        {
            TextureFormat.RGBA32 => "rgba",
            TextureFormat.ARGB32 => "argb",
            TextureFormat.RGB24 => "rgb",
            _ => throw new NotSupportedException("Raw data of " + format),
        };

        public byte[] GetRawTextureData()
        {
            string layout = Layout;
            var data = new byte[m_Pixels.Length * layout.Length];
            int k = 0;
            foreach (Color32 p in m_Pixels)
                foreach (char ch in layout)
                    data[k++] = ch == 'r' ? p.r : ch == 'g' ? p.g : ch == 'b' ? p.b : p.a;
            return data;
        }

        public void LoadRawTextureData(byte[] data)
        {
            string layout = Layout;
            if (data.Length < m_Pixels.Length * layout.Length)
                throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
            int k = 0;
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                var p = new Color32(0, 0, 0, 255);
                foreach (char ch in layout)
                {
                    byte v = data[k++];
                    if (ch == 'r') p.r = v; else if (ch == 'g') p.g = v; else if (ch == 'b') p.b = v; else p.a = v;
                }
                m_Pixels[i] = p;
            }
        }

        /// <summary>Decodes PNG or JPG into RGBA32 at the image's size. Other data gives false and
        /// the engine's 8x8 error texture (plain magenta here).</summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            ImageResult img = null;
            bool png = data.Length > 8 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpg = data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8;
            if (png || jpg)
                try { img = ImageResult.FromMemory(data, ReadComponents.RedGreenBlueAlpha); } catch (Exception) { }
            if (img == null)
            {
                Reinitialize(8, 8, TextureFormat.RGBA32, m_MipChain);
                Array.Fill(m_Pixels, new Color32(255, 0, 255, 255));
                return false;
            }
            Reinitialize(img.Width, img.Height, TextureFormat.RGBA32, m_MipChain);
            byte[] d = img.Data;
            for (int y = 0; y < m_Height; y++)
                for (int x = 0, k = (m_Height - 1 - y) * m_Width * 4; x < m_Width; x++, k += 4)
                    m_Pixels[y * m_Width + x] = new Color32(d[k], d[k + 1], d[k + 2], d[k + 3]);
            return true;
        }

        public byte[] EncodeToPNG()
        {
            var ms = new MemoryStream();
            new ImageWriter().WritePng(Upright(4), m_Width, m_Height, WriteComponents.RedGreenBlueAlpha, ms);
            return ms.ToArray();
        }

        public byte[] EncodeToJPG(int quality = 75)
        {
            var ms = new MemoryStream();
            new ImageWriter().WriteJpg(Upright(3), m_Width, m_Height, WriteComponents.RedGreenBlue, ms, quality);
            return ms.ToArray();
        }

        // RGB(A) bytes with the rows top-down, as image files hold them.
        byte[] Upright(int channels)
        {
            var data = new byte[m_Pixels.Length * channels];
            int k = 0;
            for (int y = m_Height - 1; y >= 0; y--)
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 p = m_Pixels[y * m_Width + x];
                    data[k++] = p.r; data[k++] = p.g; data[k++] = p.b;
                    if (channels == 4) data[k++] = p.a;
                }
            return data;
        }

        internal override void DestroyNow()
        {
            m_Pixels = null;
            base.DestroyNow();
        }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; private set; }

        /// <summary>Null, with an error logged, when the rect does not lie inside the texture.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (rect.x < 0 || rect.y < 0 || rect.width <= 0 || rect.height <= 0 || rect.x + rect.width > texture.width || rect.y + rect.height > texture.height)
            {
                Debug.LogError("Could not create sprite: the rect lies outside the texture");
                return null;
            }
            return new Sprite { rect = rect };
        }
    }
}
