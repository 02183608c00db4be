/*
 * Stand-in for TextMeshPro, which can't be had here. Texts hold what is set on them and measure
 * their width from the font asset's glyph advances, scaled to the font size, or a fixed share of
 * the font size for a character the asset lacks. Nothing is drawn.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions { Left = 513, Center = 514 }

    public enum TextOverflowModes { Overflow = 0 }

    public enum AtlasPopulationMode { Static = 0, Dynamic = 1 }

    public enum FontStyles { Normal = 0 }

    public class TMP_Character
    {
        public uint unicode;
        public Glyph glyph;

        public TMP_Character(uint unicode, TMP_FontAsset fontAsset, Glyph glyph)
        {
            this.unicode = unicode;
            this.glyph = glyph;
        }
    }

    public class TMP_FontAsset : ScriptableObject
    {
        public string m_Version;
        public FaceInfo faceInfo;
        public AtlasPopulationMode atlasPopulationMode;
        public int atlasWidth;
        public int atlasHeight;
        public int atlasPadding;
        public GlyphRenderMode atlasRenderMode;
        public Texture2D[] atlasTextures;
        public Texture2D atlas;
        public List<GlyphRect> freeGlyphRects;
        public List<GlyphRect> usedGlyphRects;
        public List<Glyph> glyphTable = new List<Glyph>();
        public List<TMP_Character> characterTable = new List<TMP_Character>();
        public Material material;
        public List<TMP_FontAsset> fallbackFontAssetTable;

        public Texture2D atlasTexture => atlasTextures[0];

        /// <summary>
        /// The lookup starts empty and only ReadFontAssetDefinition fills it, while TextMeshPro
        /// builds it on first read when it is absent.
        /// </summary>
        public Dictionary<uint, TMP_Character> characterLookupTable { get; private set; } = new Dictionary<uint, TMP_Character>();

        public void ReadFontAssetDefinition()
        {
            characterLookupTable = new Dictionary<uint, TMP_Character>();
            foreach (TMP_Character character in characterTable)
            {
                characterLookupTable[character.unicode] = character;
            }
        }
    }

    public abstract class TMP_Text : Graphic
    {
        // The width of a character the font asset lacks, as a share of the font size.
        private const float FallbackAdvance = 0.55f;

        private TMP_FontAsset fontAsset;

        public string text { get; set; } = "";
        public Material fontSharedMaterial { get; set; }
        public float fontSize { get; set; } = 36f;
        public bool enableWordWrapping { get; set; } = true;
        public TextOverflowModes overflowMode { get; set; }
        public TextAlignmentOptions alignment { get; set; }
        public float characterSpacing { get; set; }

        // Setting the font also takes its material, as the text does.
        public TMP_FontAsset font
        {
            get => fontAsset;
            set
            {
                fontAsset = value;
                fontSharedMaterial = value ? value.material : null;
            }
        }

        public float preferredWidth => GetPreferredValues(text).x;

        /// <summary>
        /// Spacing, wrapping, kerning and fallback fonts play no part here and the height is just
        /// the font size, whereas TextMeshPro lays the text out to find both.
        /// </summary>
        public Vector2 GetPreferredValues(string value)
        {
            float width = 0f;
            foreach (char c in value ?? "")
            {
                width += font && font.faceInfo.pointSize > 0f && font.characterLookupTable.TryGetValue(c, out TMP_Character character)
                    ? character.glyph.metrics.horizontalAdvance * fontSize / font.faceInfo.pointSize
                    : fontSize * FallbackAdvance;
            }
            return new Vector2(width, fontSize);
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public static class ShaderUtilities
    {
        public static readonly string Keyword_Outline = "OUTLINE_ON";
        public static readonly string Keyword_Glow = "GLOW_ON";
        public static readonly string Keyword_Underlay = "UNDERLAY_ON";

        public static int ID_MainTex;
        public static int ID_TextureWidth;
        public static int ID_TextureHeight;
        public static int ID_GradientScale;
        public static int ID_OutlineWidth;
        public static int ID_OutlineSoftness;
        public static int ID_FaceDilate;
        public static int ID_UnderlayColor;
        public static int ID_UnderlayOffsetX;
        public static int ID_UnderlayOffsetY;
        public static int ID_UnderlayDilate;
        public static int ID_UnderlaySoftness;

        static ShaderUtilities() => GetShaderPropertyIDs();

        public static void GetShaderPropertyIDs()
        {
            ID_MainTex = Shader.PropertyToID("_MainTex");
            ID_TextureWidth = Shader.PropertyToID("_TextureWidth");
            ID_TextureHeight = Shader.PropertyToID("_TextureHeight");
            ID_GradientScale = Shader.PropertyToID("_GradientScale");
            ID_OutlineWidth = Shader.PropertyToID("_OutlineWidth");
            ID_OutlineSoftness = Shader.PropertyToID("_OutlineSoftness");
            ID_FaceDilate = Shader.PropertyToID("_FaceDilate");
            ID_UnderlayColor = Shader.PropertyToID("_UnderlayColor");
            ID_UnderlayOffsetX = Shader.PropertyToID("_UnderlayOffsetX");
            ID_UnderlayOffsetY = Shader.PropertyToID("_UnderlayOffsetY");
            ID_UnderlayDilate = Shader.PropertyToID("_UnderlayDilate");
            ID_UnderlaySoftness = Shader.PropertyToID("_UnderlaySoftness");
        }
    }
}
