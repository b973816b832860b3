// Stand-in for Unity's colours, lights, materials, textures and render settings: plain values that
// the plugin reads and writes, with nothing drawn.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);

        public static Color black => new Color(0f, 0f, 0f);

        public static Color operator +(Color x, Color y) => new Color(x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a);

        public static Color operator *(Color c, float f) => new Color(c.r * f, c.g * f, c.b * f, c.a * f);

        /// <summary>
        /// Compares exactly in this stub; Unity's Color equality is approximate and treats colours
        /// within a tiny distance as equal.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;

        public static bool operator !=(Color x, Color y) => !(x == y);

        /// <summary>Moves from a to b by t, which is clamped to 0..1.</summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            t = Math.Clamp(t, 0f, 1f);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override bool Equals(object other) => other is Color c && c == this;

        public override int GetHashCode() => (r, g, b, a).GetHashCode();

        /// <summary>
        /// Prints #RRGGBBAA in this stub, whereas Unity's Color.ToString gives RGBA(r, g, b, a)
        /// with decimal channels.
        /// </summary>
        public override string ToString() => "#" + ColorUtility.ToHtmlStringRGBA(this);
    }

    public static class ColorUtility
    {
        /// <summary>Reads '#RRGGBB' or '#RRGGBBAA'; a missing alpha is opaque.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            // Only the hex forms are read in this stub; Unity also accepts named colours such as
            // red and the short #RGB and #RGBA forms.
            color = default;
            string hex = htmlString != null && htmlString.StartsWith("#") ? htmlString.Substring(1) : "";
            if ((hex.Length != 6 && hex.Length != 8) || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
            {
                return false;
            }
            if (hex.Length == 6) value = value << 8 | 0xFF;
            color = new Color((value >> 24) / 255f, (value >> 16 & 0xFF) / 255f, (value >> 8 & 0xFF) / 255f, (value & 0xFF) / 255f);
            return true;
        }

        /// <summary>Eight hex digits, each channel clamped to 0..1 and rounded to a byte.</summary>
        public static string ToHtmlStringRGBA(Color color) =>
            string.Concat(new[] { color.r, color.g, color.b, color.a }.Select(c => ((int)Math.Round(Math.Clamp(c, 0f, 1f) * 255f)).ToString("X2")));
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public class Light : Component
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        private Material instance;

        public Material sharedMaterial;

        /// <summary>The first read gives this renderer its own copy of the shared material.</summary>
        public Material material => instance ??= sharedMaterial == null ? null : new Material(sharedMaterial);
    }

    public class LineRenderer : Renderer
    {
        public Color startColor = Color.white, endColor = Color.white;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> properties;
        private readonly HashSet<string> keywords;

        /// <summary>A material whose shader has these properties, none of them set yet.</summary>
        public Material(params string[] propertyNames)
        {
            properties = propertyNames.ToDictionary(p => p, p => (object)null);
            keywords = new HashSet<string>();
        }

        public Material(Material source)
        {
            name = source.name;
            properties = new Dictionary<string, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public bool HasProperty(string name) => properties.ContainsKey(name);

        public Color GetColor(string name) => properties.TryGetValue(name, out object value) && value is Color color ? color : default;

        /// <summary>A property the shader lacks is not set, as on the engine.</summary>
        public void SetColor(string name, Color value)
        {
            if (HasProperty(name)) properties[name] = value;
        }

        public Texture GetTexture(string name) => properties.TryGetValue(name, out object value) ? value as Texture : null;

        public void SetTexture(string name, Texture value)
        {
            if (HasProperty(name)) properties[name] = value;
        }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);

        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }

        public int height { get; protected set; }

        public TextureWrapMode wrapMode;

        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        private static readonly byte[] PngSignature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Takes the size of a PNG from its header chunk, which follows the signature with the
        /// width and height as big-endian integers; anything else is refused.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            // Only the PNG size is taken here and JPG is refused, whereas Unity's LoadImage
            // decodes PNG or JPG pixels into the texture.
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature)) return false;
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Sprite : Object
    {
        /// <summary>
        /// Returns an empty sprite in this stub, ignoring all arguments; Unity's sprite shows the
        /// given rectangle of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new Sprite();
    }

    public enum FogMode { Linear = 1, Exponential, ExponentialSquared }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }

        public static bool fog { get; set; }

        public static Color fogColor { get; set; }

        public static FogMode fogMode { get; set; }

        public static float fogDensity { get; set; }
    }
}
