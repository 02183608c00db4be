/*
 * Loads PNG images embedded in the plugin assembly as sprites, and makes a greyed copy of the
 * Meditate tile. MeditateTile loads on first access and caches both the colour sprite and its grey
 * version, building the grey one only from a successful load. MeditateTileGrey reads MeditateTile
 * first, so the pair is always built together. Load is also called directly for the options icon,
 * with no caching.
 */
using System.IO;
using UnityEngine;

namespace HelldiversStratagemForSeeker
{
    // Sprites shipped in the plugin's own assembly.
    internal static class EmbeddedSprites
    {
        private const string MeditateTileResource = "HelldiversStratagemForSeeker.textures.MeditateStratagem.png";

        // The darkest a pixel of the grey tile gets, as a fraction of full brightness.
        private const float GreyFloor = 0.45f;

        // Tints the grey tile slightly warm.
        private static readonly Color GreyTint = new Color(1f, 0.988f, 0.933f, 1f);

        /// <summary>
        /// Set before the load, so a failed load is tried and logged only once, and later reads
        /// return the cached null.
        /// </summary>
        private static bool meditateTileLoaded;
        private static Sprite meditateTile;
        private static Sprite meditateTileGrey;

        public static Sprite MeditateTile
        {
            get
            {
                if (!meditateTileLoaded)
                {
                    meditateTileLoaded = true;
                    meditateTile = Load(MeditateTileResource, true);
                    meditateTileGrey = meditateTile ? Greyed(meditateTile) : null;
                    if (!meditateTile)
                    {
                        HelldiversStratagemForSeekerPlugin.Log.LogError(
                            "Couldn't load " + MeditateTileResource + ", so the panel shows the game's Meditate icon");
                    }
                }
                return meditateTile;
            }
        }

        public static Sprite MeditateTileGrey
        {
            get
            {
                // Touches MeditateTile to force the one-time load before reading the grey sprite,
                // which is null when the colour tile failed to load.
                _ = MeditateTile;
                return meditateTileGrey;
            }
        }

        // Map a colour to greyscale while keeping it mostly bright:
        //   new = GreyTint * (GreyFloor + greyscale * (1 - GreyFloor))
        // so even black comes out at GreyFloor of full brightness.
        private static Sprite Greyed(Sprite source)
        {
            Texture2D original = source.texture;
            Color32[] pixels = original.GetPixels32();
            const float span = 1f - GreyFloor;
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 pixel = pixels[i];
                // Weighted luma of the channels, in 0..1. For example, white gives grey 1 and
                // brightness 1, while black gives grey 0 and brightness 0.45.
                float grey = (0.299f * pixel.r + 0.587f * pixel.g + 0.114f * pixel.b) / 255f;
                float brightness = GreyFloor + span * grey;
                // The Color is converted back to Color32 on assignment; alpha is kept from the
                // source, so transparent edges stay transparent.
                pixels[i] = new Color(
                    brightness * GreyTint.r,
                    brightness * GreyTint.g,
                    brightness * GreyTint.b,
                    pixel.a / 255f);
            }

            var greyTexture = new Texture2D(original.width, original.height, TextureFormat.RGBA32, true);
            greyTexture.name = original.name + " (grey)";
            greyTexture.wrapMode = TextureWrapMode.Clamp;
            greyTexture.filterMode = FilterMode.Trilinear;
            greyTexture.SetPixels32(pixels);
            // Uploads the pixels with mipmaps recalculated and marks the texture no longer
            // readable, which frees its CPU copy.
            greyTexture.Apply(true, true);

            var sprite = Sprite.Create(
                greyTexture, new Rect(0, 0, greyTexture.width, greyTexture.height), new Vector2(0.5f, 0.5f));
            sprite.name = greyTexture.name;
            return sprite;
        }

        public static Sprite Load(string resource, bool mipmaps)
        {
            using (Stream stream = typeof(EmbeddedSprites).Assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);

                    // LoadImage replaces the 2x2 placeholder size with the image's own size and
                    // pixels.
                    var texture = new Texture2D(2, 2, TextureFormat.RGBA32, mipmaps);
                    texture.name = resource;
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.filterMode = mipmaps ? FilterMode.Trilinear : FilterMode.Bilinear;

                    // A missing resource and data that can't be decoded both give null, so callers
                    // only need to test the sprite.
                    if (!texture.LoadImage(buffer.ToArray()))
                    {
                        return null;
                    }

                    var sprite = Sprite.Create(
                        texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    sprite.name = resource;
                    return sprite;
                }
            }
        }
    }
}
