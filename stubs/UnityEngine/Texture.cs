// Stand-in for UnityEngine.Texture/Texture2D: size, settings and pixels kept in memory; no GPU, no real image codecs.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int _width, _height;
        public virtual int width { get { return _width; } set { _width = value; } }
        public virtual int height { get { return _height; } set { _height = value; } }
        public TextureWrapMode wrapMode;
        public FilterMode filterMode = FilterMode.Bilinear;
    }

    public class Texture2D : Texture
    {
        Color[] _pixels;
        TextureFormat _format;
        bool _mipmap;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            _width = width; _height = height; _format = format; _mipmap = mipmap;
        }

        public TextureFormat format { get { return _format; } }

        Color[] Pixels
        {
            get
            {
                int n = Math.Max(0, _width * _height);
                if (_pixels == null || _pixels.Length != n) _pixels = new Color[n];
                return _pixels;
            }
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= _width || y >= _height) return;
            Pixels[y * _width + x] = color;
        }
        public Color GetPixel(int x, int y)
        {
            if (_width <= 0 || _height <= 0) return Color.clear;
            x = Mathf.Clamp(x, 0, _width - 1); y = Mathf.Clamp(y, 0, _height - 1);
            return Pixels[y * _width + x];
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[Math.Max(0, blockWidth * blockHeight)];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        /// <summary>
        /// Apply does nothing in this stub, whereas Unity uploads the pixels to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { Apply(); }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { Apply(); }
        public bool Resize(int width, int height) { _width = width; _height = height; _pixels = null; return true; }

        /// <summary>
        /// Only the width and height are read from a PNG header, and the pixels stay blank; Unity
        /// decodes the whole image.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            if (data != null && data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
            {
                Resize(ReadInt(data, 16), ReadInt(data, 20));
            }
            else if (_width <= 0 || _height <= 0) Resize(8, 8);
            return true;
        }

        /// <summary>
        /// The result is only a header carrying the size, with no pixel data, unlike Unity, which
        /// encodes the pixels.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            byte[] png = new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 0, 0, 0, 0, 0, 8, 6, 0, 0, 0 };
            WriteInt(png, 16, _width);
            WriteInt(png, 20, _height);
            return png;
        }
        public byte[] EncodeToJPG() { return EncodeToJPG(75); }
        /// <summary>
        /// The quality is ignored, and the same fixed bytes come back whatever the texture holds.
        /// </summary>
        public byte[] EncodeToJPG(int quality) { return new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 0xFF, 0xD9 }; }

        static int ReadInt(byte[] b, int o) { return (b[o] << 24) | (b[o + 1] << 16) | (b[o + 2] << 8) | b[o + 3]; }
        static void WriteInt(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, PVRTC_RGB4 = 32, PVRTC_RGBA4 = 33, ETC_RGB4 = 34 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
}
