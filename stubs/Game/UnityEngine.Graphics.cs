/*
 * Stand-in for the Unity engine's textures, sprites, materials and UI graphics, which can't be had
 * here. Nothing is drawn: a texture holds its pixels (PNG decoded through StbImageSharp), a
 * material holds its properties and keywords, and the UI components hold what is set on them.
 */
using System;
using System.Collections.Generic;
using StbImageSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGBA32 = 4 }

    public enum TextureWrapMode { Repeat, Clamp }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color32[] pixels;

        /// <summary>
        /// Format and mip chain are ignored, and no pixel array exists until the first read or
        /// write; Unity allocates the texture in the given format.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        // Pixels are kept bottom row first, as the engine keeps them.
        private Color32[] Pixels => pixels ?? (pixels = new Color32[width * height]);

        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            pixels = new Color32[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int at = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color32(image.Data[at], image.Data[at + 1], image.Data[at + 2], image.Data[at + 3]);
                }
            }
            return true;
        }

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();

        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();

        public void SetPixel(int x, int y, Color color) => Pixels[y * width + x] = color;

        /// <summary>
        /// An empty body here, whereas Unity uploads the changed pixels to the GPU.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// Pivot and pixelsPerUnit are dropped, unlike Unity, whose sprite keeps both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) =>
            new Sprite { texture = texture, rect = rect };
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id))
            {
                Ids[name] = id = Ids.Count + 1;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> properties;
        private readonly HashSet<string> keywords;

        // The host's way to make a shader's material: the properties that shader has, and the
        // keywords it starts with.
        public Material(string[] propertyNames, params string[] enabledKeywords)
        {
            properties = new Dictionary<int, object>();
            foreach (string property in propertyNames)
            {
                properties[Shader.PropertyToID(property)] = 0f;
            }
            keywords = new HashSet<string>(enabledKeywords);
        }

        public Material(Material source)
        {
            properties = new Dictionary<int, object>(source.properties);
            keywords = new HashSet<string>(source.keywords);
        }

        public bool HasProperty(int id) => properties.ContainsKey(id);
        public void SetFloat(int id, float value) => properties[id] = value;
        public void SetColor(int id, Color value) => properties[id] = value;
        public void SetTexture(int id, Texture value) => properties[id] = value;
        public float GetFloat(int id) => properties.TryGetValue(id, out object value) && value is float f ? f : 0f;
        public Texture GetTexture(int id) => properties.TryGetValue(id, out object value) ? value as Texture : null;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }

        public enum OriginVertical { Bottom, Top }

        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; }
        public int fillOrigin { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class Shadow : MonoBehaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }
}
