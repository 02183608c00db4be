/*
 * Builds a TextMeshPro font asset at runtime from the raw bytes of a font file. Bake loads the
 * face into FontEngine and collects a glyph for each listed character the font has. It then calls
 * TryBake with a 1024 atlas, and with a 2048 one if that fails. TryBake renders the glyphs as SDF
 * into an Alpha8 texture, fills the asset's glyph and character tables, and gives it a material
 * copied from a template. FontEngine is static and holds the loaded face, so Bake's steps must run
 * in order without other FontEngine use in between. RetargetMaterial reuses the same material
 * setup for other materials.
 */
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.TextCore;
using UnityEngine.TextCore.LowLevel;
using FontStyles = TMPro.FontStyles;

namespace HelldiversStratagemForSeeker
{
    // Bakes a TTF into a static TMP_FontAsset entirely in memory, so no AssetBundle has to be built
    // and shipped.
    internal static class FontBaker
    {
        /// <summary>
        /// Glyphs are rendered and measured at this point size; AtlasPadding is the pixel space
        /// left around each glyph in the atlas, and it is also stored on the asset.
        /// </summary>
        private const int SamplingPointSize = 64;
        private const int AtlasPadding = 6;

        // Try the smaller atlas first, and fall back to the larger one if the glyphs don't all fit.
        private const int SmallAtlasSize = 1024;
        private const int LargeAtlasSize = 2048;

        // Basic Latin, Latin-1 and Latin Extended-A, and a few punctuation marks and symbols.
        private static readonly (uint First, uint Last)[] CharacterRanges =
        {
            (0x0020, 0x007E), // Basic Latin
            (0x00A0, 0x017F), // Latin-1 Supplement, Latin Extended-A
            (0x2010, 0x2027), // dashes, quotes, bullets and ellipsis
            (0x2030, 0x2030), // per mille sign
            (0x2032, 0x2033), // prime and double prime
            (0x20AC, 0x20AC), // euro sign
            (0x2122, 0x2122), // trade mark sign
            (0x2190, 0x2193), // four arrows
            (0x2212, 0x2212), // minus sign
        };

        /// <summary>Bakes the font, or returns null if neither atlas size fits.</summary>
        public static TMP_FontAsset Bake(byte[] fontFile, string name, Material template)
        {
            Stopwatch watch = Stopwatch.StartNew();

            FontEngine.InitializeFontEngine();
            // The loaded face is FontEngine state that GetFaceInfo, the glyph lookups and TryBake
            // below all read.
            FontEngineError error = FontEngine.LoadFontFace(fontFile, SamplingPointSize);
            if (error != FontEngineError.Success)
            {
                HelldiversStratagemForSeekerPlugin.Log.LogError("Couldn't load the font " + name + ": " + error);
                return null;
            }

            FaceInfo faceInfo = CenterOnCapitals(FontEngine.GetFaceInfo());

            var glyphIndexes = new List<uint>();
            var charCodes = new List<(uint Unicode, uint Index)>();
            var seen = new HashSet<uint>();
            foreach ((uint first, uint last) in CharacterRanges)
            {
                for (uint code = first; code <= last; code++)
                {
                    // Characters the font lacks resolve to glyph index 0, the missing-glyph, and
                    // are skipped rather than drawn as boxes.
                    if (!FontEngine.TryGetGlyphIndex(code, out uint index) || index == 0)
                    {
                        continue;
                    }

                    charCodes.Add((code, index));
                    // Several characters can share one glyph; if U+0020 and U+00A0 map to the same
                    // index, both get a character entry, but the glyph is rendered only once.
                    if (seen.Add(index))
                    {
                        glyphIndexes.Add(index);
                    }
                }
            }

            // A failed attempt destroys its own atlas, so only the texture of the returned asset
            // survives.
            foreach (int atlasSize in new[] { SmallAtlasSize, LargeAtlasSize })
            {
                TMP_FontAsset asset = TryBake(name, faceInfo, glyphIndexes, charCodes, atlasSize, template);
                if (asset)
                {
                    if (HelldiversStratagemForSeekerPlugin.Settings.DebugLogging.Value)
                    {
                        HelldiversStratagemForSeekerPlugin.Log.LogInfo(
                            $"Baked {name}: {charCodes.Count} characters, {glyphIndexes.Count} glyphs, {atlasSize}x{atlasSize} atlas, {watch.ElapsedMilliseconds} ms");
                    }
                    return asset;
                }
            }

            HelldiversStratagemForSeekerPlugin.Log.LogError(
                $"The glyphs of {name} don't fit a {LargeAtlasSize}x{LargeAtlasSize} atlas");
            return null;
        }

        // Shift the ascent and descent lines together so that their middle sits halfway up the
        // capitals, which centres capitals vertically in the line.
        private static FaceInfo CenterOnCapitals(FaceInfo faceInfo)
        {
            // A font with no cap height keeps its metrics unchanged.
            if (faceInfo.capLine <= 0f)
            {
                return faceInfo;
            }

            // Example: ascent 80, descent -20, cap 70 give lead (60 - 70) / 2 = -5, so the lines
            // become 85 and -15, whose middle, 35, is half the cap height.
            float lead = ((faceInfo.ascentLine + faceInfo.descentLine) - faceInfo.capLine) / 2f;
            faceInfo.ascentLine -= lead;
            faceInfo.descentLine -= lead;
            return faceInfo;
        }

        private static TMP_FontAsset TryBake(
            string name, FaceInfo faceInfo, List<uint> glyphIndexes, List<(uint Unicode, uint Index)> characters,
            int atlasSize, Material template)
        {
            // Alpha8 holds the single-channel SDF, without mipmaps.
            var atlas = new Texture2D(atlasSize, atlasSize, TextureFormat.Alpha8, false);
            atlas.name = name + " Atlas";
            FontEngine.ResetAtlasTexture(atlas);

            // The packer starts from one free rectangle covering the atlas and moves space into
            // usedRects as it places glyphs; both lists are handed to the asset afterwards.
            var freeRects = new List<GlyphRect> { new GlyphRect(0, 0, atlasSize - 1, atlasSize - 1) };
            var usedRects = new List<GlyphRect>();

            // False when not every glyph could be placed, which sends Bake on to the larger size.
            bool packed = FontEngine.TryAddGlyphsToTexture(
                glyphIndexes, AtlasPadding, GlyphPackingMode.BestShortSideFit, freeRects, usedRects,
                GlyphRenderMode.SDFAA, atlas, out Glyph[] glyphs);

            if (!packed)
            {
                Object.Destroy(atlas);
                return null;
            }

            // Uploads the rendered glyphs and drops the CPU copy; with Static population, the
            // asset never writes to the atlas again.
            atlas.Apply(false, true);

            TMP_FontAsset font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            font.name = name;
            font.m_Version = "1.1.0";
            font.faceInfo = faceInfo;

            font.atlasPopulationMode = AtlasPopulationMode.Static;
            font.atlasWidth = atlasSize;
            font.atlasHeight = atlasSize;
            font.atlasPadding = AtlasPadding;
            font.atlasRenderMode = GlyphRenderMode.SDFAA;
            font.atlasTextures = new[] { atlas };
            font.atlas = atlas;
            font.freeGlyphRects = freeRects;
            font.usedGlyphRects = usedRects;

            var glyphByIndex = new Dictionary<uint, Glyph>();
            foreach (Glyph glyph in glyphs)
            {
                if (glyph == null)
                {
                    break; // the rest of the array is unused
                }

                // Every glyph lives in the single atlas texture, at index 0.
                glyph.atlasIndex = 0;
                font.glyphTable.Add(glyph);
                glyphByIndex[glyph.index] = glyph;
            }

            // Character entries are made only for glyphs present in the packed result, so no entry
            // points at a glyph that isn't in the atlas.
            foreach ((uint code, uint index) in characters)
            {
                if (glyphByIndex.TryGetValue(index, out Glyph glyph))
                {
                    font.characterTable.Add(new TMP_Character(code, font, glyph));
                }
            }

            font.material = MakeMaterial(template, atlas, name);
            // Rebuilds the asset's lookup tables from the glyph and character tables just filled,
            // so text lookups find the new characters.
            font.ReadFontAssetDefinition();
            return font;
        }

        // A copy of the source material pointed at the font's atlas.
        public static Material RetargetMaterial(Material source, TMP_FontAsset font)
        {
            // The copy is named after both the material and the font, for example "Shadow
            // (Title)".
            return MakeMaterial(source, font.atlasTexture, source.name + " (" + font.name + ")");
        }

        // A copy of the template pointed at the atlas, with the atlas's size and a fixed gradient
        // scale; everything else the template sets carries over.
        private static Material MakeMaterial(Material template, Texture2D atlas, string name)
        {
            // Fills ShaderUtilities' property IDs, which the calls below use.
            ShaderUtilities.GetShaderPropertyIDs();

            // The constructor copies the template's shader and properties, so the template itself
            // is never changed.
            var material = new Material(template);
            material.name = name;
            material.SetTexture(ShaderUtilities.ID_MainTex, atlas);
            material.SetFloat(ShaderUtilities.ID_TextureWidth, atlas.width);
            material.SetFloat(ShaderUtilities.ID_TextureHeight, atlas.height);
            material.SetFloat(ShaderUtilities.ID_GradientScale, 7f);
            return material;
        }
    }
}
