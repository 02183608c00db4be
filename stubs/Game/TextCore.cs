/*
 * Stand-in for Unity's TextCore font engine, which can't be had here. It hands on to StbTrueTypeSharp
 * for the real font work: loading a face, its metrics, the character map and each glyph's box. The
 * atlas packing places each glyph's box plus padding into the free rectangles; no pixels are drawn.
 */
using System.Collections.Generic;
using StbTrueTypeSharp;

namespace UnityEngine.TextCore
{
    public struct FaceInfo
    {
        public float pointSize;
        public float ascentLine;
        public float descentLine;
        public float capLine;
    }

    public struct GlyphRect
    {
        public int x;
        public int y;
        public int width;
        public int height;

        public GlyphRect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct GlyphMetrics
    {
        public float width;
        public float height;
        public float horizontalBearingX;
        public float horizontalBearingY;
        public float horizontalAdvance;
    }

    public class Glyph
    {
        public uint index;
        public GlyphMetrics metrics;
        public GlyphRect glyphRect;
        public int atlasIndex;
    }
}

namespace UnityEngine.TextCore.LowLevel
{
    public enum FontEngineError { Success = 0, Invalid_File = 2 }

    public enum GlyphPackingMode { BestShortSideFit, BestLongSideFit, BestAreaFit }

    public enum GlyphRenderMode { SMOOTH = 4121, SDFAA = 4169 }

    public static unsafe class FontEngine
    {
        private static StbTrueType.stbtt_fontinfo face;
        private static float pointSize;
        private static float scale;

        public static FontEngineError InitializeFontEngine() => FontEngineError.Success;

        public static FontEngineError LoadFontFace(byte[] sourceFontFile, int pointSize)
        {
            fixed (byte* data = sourceFontFile)
            {
                face = sourceFontFile.Length < 12 || StbTrueType.stbtt_GetFontOffsetForIndex(data, 0) < 0 ? null : StbTrueType.CreateFont(sourceFontFile, 0);
            }
            if (face == null)
            {
                return FontEngineError.Invalid_File;
            }
            FontEngine.pointSize = pointSize;
            scale = StbTrueType.stbtt_ScaleForMappingEmToPixels(face, pointSize);
            return FontEngineError.Success;
        }

        // The cap line is the top of the capital H.
        public static FaceInfo GetFaceInfo()
        {
            int ascent, descent, lineGap, x0, y0, x1, y1;
            StbTrueType.stbtt_GetFontVMetrics(face, &ascent, &descent, &lineGap);
            float cap = StbTrueType.stbtt_GetCodepointBox(face, 'H', &x0, &y0, &x1, &y1) != 0 ? y1 * scale : 0f;
            return new FaceInfo { pointSize = pointSize, ascentLine = ascent * scale, descentLine = descent * scale, capLine = cap };
        }

        public static bool TryGetGlyphIndex(uint unicode, out uint glyphIndex)
        {
            glyphIndex = (uint)StbTrueType.stbtt_FindGlyphIndex(face, (int)unicode);
            return glyphIndex != 0;
        }

        /// <summary>
        /// The body is empty, so the texture keeps whatever it held; Unity's ResetAtlasTexture
        /// clears every pixel of the atlas texture to zero.
        /// </summary>
        public static void ResetAtlasTexture(Texture2D texture)
        {
        }

        // Places each glyph's box plus padding on all sides into the free rectangle that leaves the
        // shortest side over, then splits what is left of that rectangle in two. False once one
        // doesn't fit.
        public static bool TryAddGlyphsToTexture(List<uint> glyphIndexes, int padding, GlyphPackingMode packingMode,
            List<GlyphRect> freeGlyphRects, List<GlyphRect> usedGlyphRects, GlyphRenderMode renderMode,
            Texture2D texture, out Glyph[] glyphs)
        {
            glyphs = new Glyph[glyphIndexes.Count];
            for (int i = 0; i < glyphIndexes.Count; i++)
            {
                int index = (int)glyphIndexes[i], advance, bearing, x0, y0, x1, y1;
                StbTrueType.stbtt_GetGlyphHMetrics(face, index, &advance, &bearing);
                StbTrueType.stbtt_GetGlyphBitmapBox(face, index, scale, scale, &x0, &y0, &x1, &y1);
                int width = x1 - x0 + padding * 2, height = y1 - y0 + padding * 2;

                // Packing mode and render mode are ignored: every glyph goes through the
                // short-side search below, whereas Unity packs by the mode it is given.
                int best = -1, bestFit = int.MaxValue;
                for (int r = 0; r < freeGlyphRects.Count; r++)
                {
                    GlyphRect free = freeGlyphRects[r];
                    int fit = System.Math.Min(free.width - width, free.height - height);
                    if (fit >= 0 && fit < bestFit)
                    {
                        best = r;
                        bestFit = fit;
                    }
                }
                if (best < 0)
                {
                    return false;
                }

                GlyphRect chosen = freeGlyphRects[best];
                freeGlyphRects.RemoveAt(best);
                int right = chosen.width - width, above = chosen.height - height;
                bool splitAcross = right < above;
                AddIfArea(freeGlyphRects, new GlyphRect(chosen.x + width, chosen.y, right, splitAcross ? height : chosen.height));
                AddIfArea(freeGlyphRects, new GlyphRect(chosen.x, chosen.y + height, splitAcross ? chosen.width : width, above));
                // The texture is never written, unlike Unity, which renders each placed glyph into
                // the atlas texture.
                usedGlyphRects.Add(new GlyphRect(chosen.x, chosen.y, width, height));

                glyphs[i] = new Glyph
                {
                    index = (uint)index,
                    glyphRect = new GlyphRect(chosen.x + padding, chosen.y + padding, x1 - x0, y1 - y0),
                    metrics = new GlyphMetrics
                    {
                        width = x1 - x0,
                        height = y1 - y0,
                        horizontalBearingX = x0,
                        horizontalBearingY = -y0,
                        horizontalAdvance = advance * scale,
                    },
                };
            }
            return true;
        }

        private static void AddIfArea(List<GlyphRect> rects, GlyphRect rect)
        {
            if (rect.width > 0 && rect.height > 0)
            {
                rects.Add(rect);
            }
        }
    }
}
