/*
 * Swaps TMP text onto a face baked from TTF data embedded in the assembly, in one of two weights.
 * It gives that text a matching material with outline and glow removed and an optional soft
 * shadow. Apply leaves the text untouched and returns false when the text has no font, when the
 * game's default font is not one of its stock assets, or when baking failed. Baked faces are
 * cached per resource, failures included, and materials per source material, face and shadow flag.
 * Repeated calls therefore rebuild nothing while the cached objects live.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace HelldiversStratagemForSeeker;

// An open-source face swapped into the panel's text. Two weights, baked once from
// TTFs embedded in the DLL and cached.
internal static class StratagemFont
{
	private const string SemiBoldResource =
		"HelldiversStratagemForSeeker.fonts.ChakraPetch-SemiBold.ttf";
	private const string MediumResource =
		"HelldiversStratagemForSeeker.fonts.ChakraPetch-Medium.ttf";

	// Prefix of the game's own font asset names.
	private const string GameFontPrefix = "tmpBomb";

	private const float ShadowOffset = 0.35f;
	private const float ShadowSoftness = 0.45f;
	private static readonly Color ShadowColor = new(0f, 0f, 0f, 0.45f);

	private static readonly Dictionary<string, TMP_FontAsset?> Baked = new();

	// Cached per source material, font and shadow so each combination is built once.
	private static readonly Dictionary<(Material, TMP_FontAsset, bool), Material>
		RetargetedMaterials = new();

	// The material and face a text had before its first swap, by the material it was given, so a
	// text given Apply again starts from those and not from its baked face.
	private static readonly Dictionary<Material, (Material, TMP_FontAsset)> SwappedFrom = new();

	public static bool Apply(TMP_Text text, bool semiBold, bool shadow)
	{
		var original = text.font!;
		if (!original)
		{
			return false;
		}
		// Leave the text alone when the game's default font is not the stock one.
		var gameFont = HGTextMeshProUGUI.defaultLanguageFont;
		if (gameFont && !gameFont!.name.StartsWith(GameFontPrefix))
		{
			return false;
		}

		// The text's own material is preferred, so any style it carries serves as the template.
		var source = text.fontSharedMaterial ? text.fontSharedMaterial : original.material;
		if (source && SwappedFrom.TryGetValue(source, out var before))
		{
			(source, original) = before;
		}
		var target = Get(semiBold ? SemiBoldResource : MediumResource, source);
		if (!target)
		{
			return false;
		}
		// The original face becomes a fallback, so glyphs the baked face lacks still render from
		// the game font; the check keeps it from being added twice.
		target!.fallbackFontAssetTable ??= new List<TMP_FontAsset>();
		if (!target.fallbackFontAssetTable!.Contains(original))
		{
			target.fallbackFontAssetTable.Add(original);
		}
		if (text is HGTextMeshProUGUI hg)
		{
			hg.useLanguageDefaultFont = false;
		}
		text.font = target;
		text.fontSharedMaterial = Retarget(source, target!, shadow);
		SwappedFrom[text.fontSharedMaterial] = (source, original);
		return true;
	}

	// True when this text renders with one of the baked faces.
	public static bool IsStratagemFont(TMP_Text text)
	{
		if (!text || !text.font)
		{
			return false;
		}
		foreach (var font in Baked.Values)
		{
			if (font && text.font == font)
			{
				return true;
			}
		}
		return false;
	}

	private static TMP_FontAsset? Get(string resource, Material template)
	{
		// A cached null is returned as well, so a missing resource is logged and tried only once;
		// the first caller's template is the one baked in.
		if (Baked.TryGetValue(resource, out var cached))
		{
			return cached;
		}
		var data = ReadResource(resource);
		if (data == null)
		{
			HelldiversStratagemForSeekerPlugin.Log.LogError(
				$"The font resource {resource} is missing from the DLL");
		}
		// Takes the part after ".fonts." and drops ".ttf", so a resource ending in
		// ".fonts.Face-Medium.ttf" yields "Face-Medium".
		var name = resource[(resource.LastIndexOf(".fonts.") + ".fonts.".Length)..]
			.Replace(".ttf", "");
		var font = data == null ? null : FontBaker.Bake(data, name, template);
		Baked[resource] = font;
		return font;
	}

	private static Material Retarget(Material source, TMP_FontAsset font, bool shadow)
	{
		// A cached material that has since been destroyed fails the Unity truth test and is
		// rebuilt.
		if (RetargetedMaterials.TryGetValue((source, font, shadow), out var cached) && cached)
		{
			return cached;
		}
		var material = FontBaker.RetargetMaterial(source, font);
		// Strip any outline/glow a game text style built in, then add a subtle
		// down-right shadow for contrast instead.
		material.DisableKeyword(ShaderUtilities.Keyword_Outline);
		material.DisableKeyword(ShaderUtilities.Keyword_Glow);
		SetIfPresent(material, ShaderUtilities.ID_OutlineWidth, 0f);
		SetIfPresent(material, ShaderUtilities.ID_OutlineSoftness, 0f);
		SetIfPresent(material, ShaderUtilities.ID_FaceDilate, 0f);
		if (shadow)
		{
			material.EnableKeyword(ShaderUtilities.Keyword_Underlay);
			if (material.HasProperty(ShaderUtilities.ID_UnderlayColor))
			{
				material.SetColor(ShaderUtilities.ID_UnderlayColor, ShadowColor);
			}
			SetIfPresent(material, ShaderUtilities.ID_UnderlayOffsetX, ShadowOffset);
			// A positive X offset and a negative Y offset put the shadow down and to the right.
			SetIfPresent(material, ShaderUtilities.ID_UnderlayOffsetY, -ShadowOffset);
			SetIfPresent(material, ShaderUtilities.ID_UnderlayDilate, 0f);
			SetIfPresent(material, ShaderUtilities.ID_UnderlaySoftness, ShadowSoftness);
		}
		else
		{
			material.DisableKeyword(ShaderUtilities.Keyword_Underlay);
			if (material.HasProperty(ShaderUtilities.ID_UnderlayColor))
			{
				material.SetColor(ShaderUtilities.ID_UnderlayColor, Color.clear);
			}
		}
		RetargetedMaterials[(source, font, shadow)] = material;
		return material;
	}

	private static void SetIfPresent(Material material, int property, float value)
	{
		// Skips shaders that lack the property instead of setting it.
		if (material.HasProperty(property))
		{
			material.SetFloat(property, value);
		}
	}

	private static byte[]? ReadResource(string resource)
	{
		using var stream = typeof(StratagemFont).Assembly.GetManifestResourceStream(resource);
		// Returns null when the resource is not embedded; Get logs that case.
		if (stream == null)
		{
			return null;
		}
		using var buffer = new MemoryStream();
		stream.CopyTo(buffer);
		return buffer.ToArray();
	}
}
