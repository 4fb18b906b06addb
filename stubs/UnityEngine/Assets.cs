// Stand-in for the Unity engine's assets and Resources: text, sprites and textures read from
// Resources/ beside the program (a missing path gives null), prefab templates the host registers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
        public override string ToString() => text;
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public enum TextureFormat { RGBA32 = 4 }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
        /// <summary>
        /// Apply does nothing in this stub; in Unity it uploads the pixel changes to the GPU. Here
        /// the pixels array that SetPixel writes is already what EncodeToPNG reads.
        /// </summary>
        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.Write(new[] { c.r, c.g, c.b, c.a });
                }
            }
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", Be(width).Concat(Be(height)).Concat(new byte[] { 8, 6, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }
        static byte[] Be(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };
        static void Chunk(Stream s, string type, byte[] data)
        {
            var body = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            s.Write(Be(data.Length));
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (var b in body)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            s.Write(Be((int)~crc));
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect => new Rect(0, 0, texture?.width ?? 0, texture?.height ?? 0);
        public Sprite(string name, Texture2D texture = null) { this.name = name; this.texture = texture; }
    }

    public class Material : Object
    {
        /// <summary>
        /// This color is a field of its own, not linked to SetColor or GetColor. In Unity,
        /// Material.color is the shader's main colour property, by default the one named _Color.
        /// </summary>
        public Color color = Color.white;
        public Shader shader;
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Material(string name) { this.name = name; }
        public void SetFloat(string property, float value) => floats[property] = value;
        public void SetInt(string property, int value) => floats[property] = value;
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out var v) ? v : Color.white;
    }

    public class Shader : Object { }

    public class AudioClip : Object
    {
        public float length { get; }
        public AudioClip(string name, float length = 1f) { this.name = name; this.length = length; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> prefabs = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Registers a prefab template under its Resources path (the host's part).</summary>
        public static void Register(string path, Object template) => prefabs[path] = template;

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (prefabs.TryGetValue(path, out var prefab)) return type.IsInstanceOfType(prefab) ? prefab : (prefab as GameObject)?.GetComponent(type);
            if (loaded.TryGetValue((path, type), out var cached)) return cached;
            var dir = Path.GetDirectoryName(Path.Combine(Root, path));
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(path) + ".*").OrderBy(f => f).FirstOrDefault() : null;
            var asset = file == null ? null : FromFile(file, type);
            if (asset != null) loaded[(path, type)] = asset;
            return asset;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var dir = Path.Combine(Root, path);
            if (!Directory.Exists(dir)) return new T[0];
            return Directory.GetFiles(dir).OrderBy(f => f)
                .Select(f => Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), typeof(T)) as T)
                .Where(a => a != null).ToArray();
        }

        static Object FromFile(string file, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".json": case ".txt":
                    return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllText(file)) { name = name } : null;
                case ".png":
                    var bytes = File.ReadAllBytes(file);
                    // Only the size is read from a PNG, as the big-endian width and height at
                    // bytes 16 to 23. The texture's pixels stay default. Unity's imported textures
                    // hold the image's actual pixels.
                    int w = bytes.Length > 24 ? bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19] : 0;
                    int h = bytes.Length > 24 ? bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23] : 0;
                    var tex = new Texture2D(w, h) { name = name };
                    if (type == typeof(Sprite)) return new Sprite(name, tex);
                    return type.IsInstanceOfType(tex) ? tex : null;
            }
            return null;
        }
    }
}
