/*
 * Builds two white alpha-mask sprites in code on first use and keeps them for later calls: an
 * upward arrow and a dot inside a broken ring. Each shape is a point-in-shape test over a 24-unit
 * square. Draw samples that test on a 4x4 grid inside each of 64x64 pixels and writes the hit
 * fraction as alpha, which smooths the edges. A property rebuilds its sprite if the cached one has
 * been destroyed.
 */
using System.Linq;
using UnityEngine;

namespace HelldiversStratagemForSeeker;

internal static class ShapeSprites
{
	private const int TextureSize = 64;
	private const float Grid = 24f;
	private const int Supersample = 4;
	private const float PixelsPerUnit = 100f;
	private const float RingRadius = 9.0f;
	private const float RingHalfWidth = 1.5f;
	private const float DotRadius = 4.0f;
	private const float RingGapHalfAngle = 15f;

	private static readonly Vector2 HeadTip = new(12f, 2.5f);
	private static readonly Vector2 HeadLeft = new(3.8f, 14.8f);
	private static readonly Vector2 HeadRight = new(20.2f, 14.8f);
	private static readonly Rect Stem = new(7.4f, 14.8f, 9.2f, 6.7f);
	private static readonly Vector2 Centre = new(12f, 12f);
	private static readonly float[] RingGaps = { 0f, 120f, 240f };

	private static Sprite? arrow;

	private static Sprite? target;

	private delegate bool Shape(Vector2 point);

	public static Sprite Arrow => arrow ? arrow! : (arrow = Draw(
		"HelldiversStratagemArrow",
		InArrow));

	public static Sprite Target =>
		target ? target! : (target = Draw("HelldiversStratagemTarget", InTarget));

	private static Sprite Draw(string name, Shape inside)
	{
		var texture = new Texture2D(TextureSize, TextureSize,
			TextureFormat.RGBA32, mipChain: true)
		{
			name = name,
			filterMode = FilterMode.Trilinear,
			wrapMode = TextureWrapMode.Clamp,
		};
		// Width of one subsample in square units: 24 / (64 * 4) = 0.09375.
		var subGrid = Grid / (TextureSize * Supersample);
		for (var y = 0; y < TextureSize; y++)
		{
			for (var x = 0; x < TextureSize; x++)
			{
				var covered = 0;
				for (var sy = 0; sy < Supersample; sy++)
				{
					for (var sx = 0; sx < Supersample; sx++)
					{
						// Square space: x grows right, y grows down from the top.
						var point = new Vector2(
							(x * Supersample + sx + 0.5f) * subGrid,
							Grid - (y * Supersample + sy + 0.5f) * subGrid);
						if (inside(point))
						{
							covered++;
						}
					}
				}
				// Alpha is the covered fraction, so 12 of 16 subsamples inside gives 0.75, and the
				// colour always stays white.
				texture.SetPixel(x, y,
					new Color(1f, 1f, 1f, covered / (Supersample * Supersample * 1f)));
			}
		}
		// Uploads with mipmaps for the trilinear filter and drops the CPU copy, so the texture
		// cannot be written to again.
		texture.Apply(updateMipmaps: true, makeNoLongerReadable: true);

		var sprite = Sprite.Create(
			texture,
			new Rect(0f, 0f, TextureSize, TextureSize),
			new Vector2(0.5f, 0.5f),
			PixelsPerUnit);
		sprite.name = name;
		return sprite;
	}

	private static bool InArrow(Vector2 point)
	{
		return Stem.Contains(point) || InTriangle(point, HeadTip, HeadRight, HeadLeft);
	}

	private static bool InTarget(Vector2 point)
	{
		var distance = Vector2.Distance(point, Centre);
		if (distance <= DotRadius)
		{
			return true;
		}
		// Square space has y down, so flip it before taking the angle.
		var angle = Mathf.Atan2(point.x - Centre.x, Centre.y - point.y) * Mathf.Rad2Deg;
		// The ring band spans 7.5 to 10.5 units from the centre. Angle 0 points up and grows
		// clockwise, so the three 30-degree gaps sit at the top, lower right and lower left.
		return Mathf.Abs(distance - RingRadius) <= RingHalfWidth
		       && RingGaps.All(gap => Mathf.Abs(Mathf.DeltaAngle(angle, gap)) >= RingGapHalfAngle);
	}

	private static bool InTriangle(Vector2 point, Vector2 a, Vector2 b, Vector2 c)
	{
		var d1 = Cross(b - a, point - a);
		var d2 = Cross(c - b, point - b);
		var d3 = Cross(a - c, point - c);
		var hasNegative = d1 < 0f || d2 < 0f || d3 < 0f;
		var hasPositive = d1 > 0f || d2 > 0f || d3 > 0f;
		// A point is inside when the three edge cross products never take both signs, which works
		// for either winding; a zero counts, so points on an edge are filled.
		return !(hasNegative && hasPositive);
	}

	private static float Cross(Vector2 u, Vector2 v) => u.x * v.y - u.y * v.x;
}
