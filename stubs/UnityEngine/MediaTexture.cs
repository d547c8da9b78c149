// Stand-in for the Unity engine API (UnityEngine.Texture, Texture2D, Sprite, Font, Material, WebCamTexture): plain working versions of the members the app calls; PNG goes through Hjg.Pngcs.
using System;
using System.IO;
using Hjg.Pngcs;

namespace UnityEngine
{
    public class Texture : Object
    {
        protected int _width;
        protected int _height;

        public int width { get { return _width; } }
        public int height { get { return _height; } }
        public TextureWrapMode wrapMode { get; set; }
    }

    // Pixels are kept bottom row first, as the engine counts them; PNG rows run top first.
    public class Texture2D : Texture
    {
        private Color[] _pixels;

        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
        {
            this.format = format;
            Resize(width, height);
        }

        public bool Resize(int width, int height)
        {
            _width = width;
            _height = height;
            _pixels = new Color[width * height];
            return true;
        }

        public Color[] GetPixels()
        {
            return (Color[])_pixels.Clone();
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(_pixels, (y + row) * _width + x, block, row * blockWidth, blockWidth);
            }
            return block;
        }

        public void SetPixels(Color[] colors)
        {
            Array.Copy(colors, _pixels, _pixels.Length);
        }

        public void Apply()
        {
        }

        // RGB24 textures give an RGB PNG, every other format an RGBA one, 8 bits a sample.
        public byte[] EncodeToPNG()
        {
            bool alpha = format != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            MemoryStream stream = new MemoryStream();
            PngWriter writer = new PngWriter(stream, new ImageInfo(_width, _height, 8, alpha));
            byte[] line = new byte[_width * channels];
            for (int row = 0; row < _height; row++)
            {
                for (int x = 0; x < _width; x++)
                {
                    Color c = _pixels[(_height - 1 - row) * _width + x];
                    line[x * channels] = ToByte(c.r);
                    line[x * channels + 1] = ToByte(c.g);
                    line[x * channels + 2] = ToByte(c.b);
                    if (alpha)
                        line[x * channels + 3] = ToByte(c.a);
                }
                writer.WriteRowByte(line, row);
            }
            writer.End();
            return stream.ToArray();
        }

        // Reads grey or RGB PNGs, with or without alpha, at any bit depth; no decoder is served for
        // JPEG or palette images, which answer false and leave the texture as it was.
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 8 || data[0] != 0x89 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G')
                return false;

            try
            {
                PngReader reader = new PngReader(new MemoryStream(data));
                ImageInfo info = reader.ImgInfo;
                if (info.Indexed)
                {
                    reader.End();
                    return false;
                }

                reader.SetUnpackedMode(true);
                float max = (1 << info.BitDepth) - 1;
                Color[] pixels = new Color[info.Cols * info.Rows];
                for (int row = 0; row < info.Rows; row++)
                {
                    int[] line = reader.ReadRowInt(row).Scanline;
                    for (int x = 0; x < info.Cols; x++)
                    {
                        int i = x * info.Channels;
                        float a = info.Alpha ? line[i + info.Channels - 1] / max : 1f;
                        pixels[(info.Rows - 1 - row) * info.Cols + x] = info.Greyscale
                            ? new Color(line[i] / max, line[i] / max, line[i] / max, a)
                            : new Color(line[i] / max, line[i + 1] / max, line[i + 2] / max, a);
                    }
                }
                reader.End();

                _width = info.Cols;
                _height = info.Rows;
                _pixels = pixels;
                format = TextureFormat.RGBA32;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }
    }

    public class Sprite : Object
    {
    }

    public class Font : Object
    {
    }

    // No renderer: the shader parameters are not kept.
    public class Material : Object
    {
        public void SetMatrix(string name, Matrix4x4 value)
        {
        }
    }

    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    // A device with a back and a front camera whose frames are blank (the app only shows them).
    // Like the engine it reports 16x16 until it plays, then the requested size.
    public class WebCamTexture : Texture
    {
        public static WebCamDevice[] devices { get; } =
        {
            new WebCamDevice { name = "Back Camera", isFrontFacing = false },
            new WebCamDevice { name = "Front Camera", isFrontFacing = true }
        };

        private readonly int _requestedWidth;
        private readonly int _requestedHeight;

        public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight, int requestedFPS)
        {
            _requestedWidth = requestedWidth;
            _requestedHeight = requestedHeight;
            _width = 16;
            _height = 16;
        }

        public bool isPlaying { get; private set; }
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }

        public void Play()
        {
            _width = _requestedWidth;
            _height = _requestedHeight;
            isPlaying = true;
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }
}
