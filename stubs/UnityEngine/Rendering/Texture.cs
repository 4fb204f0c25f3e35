// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture (Unity engine): textures as plain pixel arrays in memory;
// nothing is drawn. LoadImage reads a PNG's or JPEG's size and leaves the pixels blank.
using System;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RHalf = 15,
        RGHalf = 16,
        RGBAHalf = 17,
        RFloat = 18,
        RGFloat = 19,
        RGBAFloat = 20,
        ETC_RGB4 = 34,
        ETC2_RGBA8 = 47
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Shadowmap = 3,
        RGB565 = 4,
        ARGB4444 = 5,
        ARGB1555 = 6,
        Default = 7,
        DefaultHDR = 9
    }

    public class Texture : Object
    {
        [SerializeField] internal int widthValue;
        [SerializeField] internal int heightValue;

        protected Texture()
        {
        }

        public virtual int width
        {
            get { return widthValue; }
            set { widthValue = value; }
        }

        public virtual int height
        {
            get { return heightValue; }
            set { heightValue = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }

        public Vector2 texelSize
        {
            get { return new Vector2(width == 0 ? 0f : 1f / width, height == 0 ? 0f : 1f / height); }
        }
    }

    public class Texture2D : Texture
    {
        static Texture2D white;
        static Texture2D black;

        Color[] pixels;

        // A blank texture (the engine's placeholder for art with no data).
        internal Texture2D() : this(0, 0)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            widthValue = Math.Max(0, width);
            heightValue = Math.Max(0, height);
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(width, height)), 2)) : 1;
            pixels = new Color[widthValue * heightValue];
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }

        /// <summary>
        /// This is always true here, even after Apply with makeNoLongerReadable or LoadImage with
        /// markNonReadable, which in Unity make the pixels unreadable.
        /// </summary>
        public bool isReadable
        {
            get { return true; }
        }

        public static Texture2D whiteTexture
        {
            get { return white ?? (white = Filled("UnityWhite", Color.white)); }
        }

        public static Texture2D blackTexture
        {
            get { return black ?? (black = Filled("UnityBlack", Color.black)); }
        }

        static Texture2D Filled(string name, Color color)
        {
            var t = new Texture2D(4, 4);
            t.name = name;
            for (var i = 0; i < t.pixels.Length; i++) t.pixels[i] = color;
            return t;
        }

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy.pixels = (Color[])pixels.Clone();
            return copy;
        }

        /// <summary>
        /// Out-of-range coordinates are always clamped to the edge here, whereas Unity clamps or
        /// repeats them according to wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            if (widthValue == 0 || heightValue == 0) return Color.clear;
            x = Math.Clamp(x, 0, widthValue - 1);
            y = Math.Clamp(y, 0, heightValue - 1);
            return pixels[y * widthValue + x];
        }

        /// <summary>
        /// No filtering is done here: u and v are truncated to one pixel and read through GetPixel,
        /// whereas Unity blends the nearest pixels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v)
        {
            return GetPixel((int)(u * widthValue), (int)(v * heightValue));
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= widthValue || y >= heightValue) return;
            pixels[y * widthValue + x] = color;
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        /// <summary>
        /// The mip level is ignored and the full-size pixels come back, whereas Unity returns the
        /// smaller array of that level.
        /// </summary>
        public Color[] GetPixels(int miplevel)
        {
            return GetPixels();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var block = new Color[blockWidth * blockHeight];
            for (var row = 0; row < blockHeight; row++)
            {
                Array.Copy(pixels, (y + row) * widthValue + x, block, row * blockWidth, blockWidth);
            }
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, widthValue, heightValue, colors);
        }

        /// <summary>
        /// The level is ignored here, so the whole top level is written.
        /// </summary>
        public void SetPixels(Color[] colors, int miplevel)
        {
            SetPixels(colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (var row = 0; row < blockHeight; row++)
            {
                Array.Copy(colors, row * blockWidth, pixels, (y + row) * widthValue + x, blockWidth);
            }
        }

        void CheckBlock(int x, int y, int blockWidth, int blockHeight)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > widthValue || y + blockHeight > heightValue)
            {
                throw new ArgumentException("Texture rectangle is out of bounds (" + x + " + " + blockWidth + " > " + widthValue + ")");
            }
        }

        /// <summary>
        /// Apply does nothing here: pixels that are set are visible to GetPixel at once, with no
        /// upload step as in Unity.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        public bool Resize(int width, int height)
        {
            widthValue = Math.Max(0, width);
            heightValue = Math.Max(0, height);
            pixels = new Color[widthValue * heightValue];
            return true;
        }

        // Reads the image's size from its PNG or JPEG header; the pixels stay blank (no image decoding here).
        public bool LoadImage(byte[] data)
        {
            return LoadImage(data, false);
        }

        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (!ImageSize(data, out var w, out var h))
            {
                Resize(8, 8);
                return false;
            }
            Resize(w, h);
            return true;
        }

        internal static bool ImageSize(byte[] data, out int w, out int h)
        {
            w = h = 0;
            if (data == null || data.Length < 24) return false;
            // PNG: signature, then the IHDR chunk with big-endian width and height.
            if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                h = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
                return w > 0 && h > 0;
            }
            // JPEG: walk the segments up to a start-of-frame marker.
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF)
                    {
                        i++;
                        continue;
                    }
                    var marker = data[i + 1];
                    var length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        h = (data[i + 5] << 8) | data[i + 6];
                        w = (data[i + 7] << 8) | data[i + 8];
                        return w > 0 && h > 0;
                    }
                    i += 2 + length;
                }
            }
            return false;
        }
    }

    public class RenderTexture : Texture
    {
        bool created;

        internal RenderTexture() : this(0, 0, 0)
        {
        }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            widthValue = width;
            heightValue = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }

        public bool Create()
        {
            created = true;
            return true;
        }

        public bool IsCreated()
        {
            return created;
        }

        public void Release()
        {
            created = false;
        }

        public void DiscardContents()
        {
        }

        public void DiscardContents(bool discardColor, bool discardDepth)
        {
        }

        /// <summary>
        /// Unity hands out pooled textures and may reuse one after ReleaseTemporary. Here each call
        /// makes a new texture, and releasing it only clears its created flag.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null) temp.Release();
        }
    }
}
