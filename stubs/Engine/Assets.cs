// Stand-in for Unity's engine (UnityEngine): Resources, TextAsset, Texture2D (StbImageSharp decoding), AudioClip, AudioSource, Font, Material.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureWrapMode { Clamp }

    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// <summary>The host's registered object for the path, else the file Resources/path.* (beside the program) of a known kind.</summary>
        public static Object Load(string path)
        {
            // Unlike Unity, which loads assets packed into the build, this stub returns a
            // host-registered object or else reads loose files from a Resources folder beside the
            // program.
            if (EngineHost.resources.TryGetValue(path, out Object registered) && registered != null) return registered;
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full), file = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string f in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(f), file, StringComparison.OrdinalIgnoreCase)) continue;
                if (!cache.TryGetValue(f, out Object asset) || asset == null) asset = LoadFile(f);
                if (asset == null) continue;
                cache[f] = asset;
                return asset;
            }
            return null;
        }

        static Object LoadFile(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".txt": case ".json": case ".bytes": case ".xml": case ".csv": case ".html": case ".htm":
                    return new TextAsset(File.ReadAllBytes(file)) { name = name };
                case ".png": case ".jpg": case ".jpeg":
                    var texture = new Texture2D(2, 2) { name = name };
                    return texture.LoadImage(File.ReadAllBytes(file)) ? texture : null;
                case ".mp3": case ".wav": case ".ogg":
                    // The clip holds no audio data in this stub, unlike Unity, whose clips carry
                    // the decoded sound.
                    return new AudioClip { name = name };
                default:
                    return null;
            }
        }

        public static void UnloadAsset(Object assetToUnload)
        {
            // Here the asset only leaves the cache, while Unity frees its loaded data from memory.
            foreach (string key in cache.Where(e => ReferenceEquals(e.Value, assetToUnload)).Select(e => e.Key).ToList()) cache.Remove(key);
        }
        /// <summary>
        /// This stub frees nothing and the returned operation does no work, unlike Unity, which
        /// unloads assets that are no longer referenced.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset(byte[] bytes) { _bytes = bytes ?? new byte[0]; }
        public byte[] bytes { get { return _bytes; } }
        public string text
        {
            get
            {
                int bom = _bytes.Length >= 3 && _bytes[0] == 0xEF && _bytes[1] == 0xBB && _bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(_bytes, bom, _bytes.Length - bom);
            }
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    /// <summary>Pixels kept as Color[] row by row from the bottom row up, as Unity does.</summary>
    public class Texture2D : Texture
    {
        Color[] _pixels;

        public Texture2D(int width, int height) { Resize(width, height); }

        void Resize(int w, int h)
        {
            width = w;
            height = h;
            _pixels = new Color[w * h];
        }

        /// <summary>Decodes PNG or JPEG data; the size becomes the image's. False when the data is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null) return false;
            Resize(img.Width, img.Height);
            byte[] d = img.Data;
            for (int y = 0; y < height; y++)
            {
                int row = (height - 1 - y) * width * 4; // image files start with the top row
                for (int x = 0; x < width; x++)
                {
                    int i = row + x * 4;
                    _pixels[y * width + x] = new Color(d[i] / 255f, d[i + 1] / 255f, d[i + 2] / 255f, d[i + 3] / 255f);
                }
            }
            return true;
        }

        public Color[] GetPixels() { return (Color[])_pixels.Clone(); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
                throw new ArgumentException("Texture rectangle is out of bounds");
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++) Array.Copy(colors, j * blockWidth, _pixels, (y + j) * width + x, blockWidth);
        }
        /// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
        public void Apply() { }
    }

    public class AudioClip : Object
    {
        internal WWW source;
        /// <summary>True once the data behind the clip is there (a clip from WWW: when the request is done).</summary>
        public bool isReadyToPlay { get { return source == null || source.isDone; } }
    }

    /// <summary>Plays nothing: keeps the clip, volume and play state it is given.</summary>
    public class AudioSource : Behaviour
    {
        float _volume = 1f;
        public AudioClip clip { get; set; }
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
        public void Pause() { isPlaying = false; }
    }

    public class Font : Object { }

    public class Material : Object
    {
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
    }
}
