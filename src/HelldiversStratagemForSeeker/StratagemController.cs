/*
 * Each frame it reads the HUD's target body, decides whether the panel should show, and then
 * lazily builds, fades, places and fills it. Placement is recomputed live from the money and lunar
 * coin counters so the panel stays just below them at any scale. Content is picked in priority
 * order: a fixed sample sequence when debugging without the skill, a held success sequence, the
 * live input sequence, a ready status, then a cooldown countdown. While shown it can also hide the
 * stock overlay by zeroing its alpha, and it restores that alpha and the ally card clearance when
 * hidden or destroyed.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace HelldiversStratagemForSeeker;

// Lives on the local player's HUD and drives the panel from the target body's Meditate state.
internal sealed class StratagemController : MonoBehaviour
{
	private const string SpringCanvasPath = "MainContainer/MainUIArea/SpringCanvas";

	// Fixed clearance below the counters, in SpringCanvas px.
	private const float GapBelowCounters = 10f;

	private const float FadeDuration = 0.15f;

	private const string MeditateTokenFallback = "MEDITATE";

	// How many arrows of the sample sequence show as already entered.
	private const int SampleStep = 2;

	private const float SampleTimeLeft = 0.6f;

	private static readonly Vector2 FallbackPosition = new(24f, -96f);
	private static readonly int[] SampleDirections =
	{
		MeditationReader.Up, MeditationReader.Right, MeditationReader.Down, MeditationReader.Down,
		MeditationReader.Left,
	};

	private const float MissFlashDuration = 0.25f;
	private const float SuccessHoldDuration = 0.6f;

	private readonly MeditationReader reader = new();
	private readonly Vector3[] corners = new Vector3[4];

	private RoR2.UI.HUD hud = null!;
	private StratagemPanel? panel;
	private RectTransform? panelParent;
	private Vector2 loggedPosition = new(float.NaN, float.NaN);
	private float missFlashUntil = -1f;
	private float successUntil = -1f;
	private readonly int[] successDirections = new int[MeditationReader.SequenceLength];
	private bool visible;
	private AllyCardsClearance? allyCards;

	private readonly List<CanvasGroup> hiddenOverlays = new();

	public StratagemPanel Panel => panel!;
	public MeditationReader Reader => reader;
	public bool Visible => visible;
	public int HiddenOverlayCount => hiddenOverlays.Count;
	public AllyCardsClearance AllyCards => allyCards!;

	private void Awake()
	{
		hud = GetComponent<RoR2.UI.HUD>();
		allyCards = new AllyCardsClearance(hud);
	}

	public void OnMeditateOutcome(GameObject bodyObject, bool success)
	{
		// Only failures on the body this HUD follows matter here; successes are picked up from the
		// reader in Update.
		if (success || !bodyObject || bodyObject != hud.targetBodyObject)
		{
			return;
		}
		if (reader.Meditating && reader.TakingInput)
		{
			// A miss flashes only while input is being taken, and its 0.25 s runs on unscaled time
			// so pausing or slow motion does not stretch it.
			missFlashUntil = Time.unscaledTime + MissFlashDuration;
		}
	}

	private void Update()
	{
		var settings = HelldiversStratagemForSeekerPlugin.Settings;
		var body = hud.targetBodyObject;
		reader.Read(body);
		var showSample = !reader.HasMeditate && settings.DebugAlwaysShow.Value;
		var shouldShow = settings.Enabled.Value
		                 && body
		                 && (reader.HasMeditate || showSample);

		if (shouldShow != visible)
		{
			visible = shouldShow;
			if (settings.DebugLogging.Value)
			{
				HelldiversStratagemForSeekerPlugin.Log.LogInfo(
					$"Panel {(shouldShow ? "shown" : "hidden")}: {reader.Describe()}");
			}
		}

		// Not hiding releases every hidden overlay, so turning the option off or hiding the
		// panel brings the stock overlay back.
		UpdateVanillaOverlay(reader.State, settings.HideVanillaOverlay.Value && visible);

		if (!visible)
		{
			// Drops the ally card clearance while hidden; an existing panel fades out over 0.15 s
			// rather than vanishing.
			allyCards!.Update(null);
			if (panel)
			{
				panel!.FadeTowards(visible: false, Time.unscaledDeltaTime / FadeDuration);
			}
			return;
		}
		if (!panel)
		{
			CreatePanel();
		}

		panel!.FadeTowards(visible: true, Time.unscaledDeltaTime / FadeDuration);
		panel.SetHeader(settings.HeaderText.Value);
		// OffsetY is subtracted, so positive values move the panel down; the scale is clamped to
		// the range 0.5 to 2.
		panel.Place(CountersCorner() + new Vector2(settings.OffsetX.Value, -settings.OffsetY.Value),
			Mathf.Clamp(settings.Scale.Value, PluginConfig.MinScale, PluginConfig.MaxScale));
		allyCards!.Update((RectTransform)panel.transform);

		if (showSample)
		{
			panel.SetSkill(null, MeditateTokenFallback);
			panel.SetGates(3);
			panel.ShowArrows(SampleDirections, SampleStep, succeeded: false,
				missFlash: false, timeLeft: SampleTimeLeft, showBar: settings.ShowTimerBar.Value);
			return;
		}
		panel.SetSkill(reader.Icon, Language.GetString(reader.NameToken).ToUpperInvariant());
		panel.SetGates(reader.Gates);
		var now = Time.unscaledTime;
		// Latches again only once the previous hold has run out, so a success stays up 0.6 s from
		// its first frame.
		if (reader.Meditating && reader.Succeeded && successUntil < now)
		{
			// Latch a success so the sequence can stay up for a beat after the state ends.
			successUntil = now + SuccessHoldDuration;
			// Copies exactly five entries, so reader.Directions must hold at least five.
			Array.Copy(reader.Directions, successDirections, successDirections.Length);
		}
		if (now < successUntil)
		{
			panel.ShowArrows(successDirections, successDirections.Length,
				succeeded: true, missFlash: false, timeLeft: 0f, showBar: false);
		}
		else if (reader.Meditating)
		{
			panel.ShowArrows(reader.Directions, reader.Step, succeeded: false,
				missFlash: now < missFlashUntil, reader.TimeLeft,
				settings.ShowTimerBar.Value);
		}
		else if (reader.Ready)
		{
			panel.ShowStatus("Ready", cooling: false, 1f);
		}
		else
		{
			panel.ShowStatus("Cooldown " + FormatSeconds(reader.CooldownSeconds),
				cooling: true, reader.Recharged);
		}
	}

	private static string FormatSeconds(float seconds)
	{
		var ceil = Mathf.CeilToInt(seconds);
		// Rounds up, so 75.2 s shows as T-01:16 and 0.4 s shows as T-00:01.
		return $"T-{ceil / 60:00}:{ceil % 60:00}";
	}

	private void CreatePanel()
	{
		// Parent it to the SpringCanvas so it scales and resolution-fits like every
		// other piece of HUD UI, falling back to mainContainer if the path changed.
		var spring = hud.transform.Find(SpringCanvasPath);
		panelParent = spring
			? (RectTransform)spring
			: (RectTransform)hud.mainContainer.transform;
		panel = StratagemPanel.Create(hud, panelParent);
	}

	// Bottom edge of the vanilla counters in panel-parent px, so the panel sits flush
	// below them at any scale. The game resizes these every frame, so this is read live.
	private Vector2 CountersCorner()
	{
		var bottom = float.MaxValue;
		var left = float.MaxValue;
		AddCounter(hud.moneyText, ref left, ref bottom);
		AddCounter(hud.lunarCoinText, ref left, ref bottom);
		// Neither counter is active, so there is nothing to anchor to.
		if (left == float.MaxValue)
		{
			return FallbackPosition;
		}
		var rect = panelParent!.rect;
		// Measured from the parent's top-left corner: with left -900, xMin -960, bottom 500 and
		// yMax 540 this gives (60, -50).
		var corner = new Vector2(left - rect.xMin,
			bottom - rect.yMax - GapBelowCounters);
		// Logs only when the position changes, so the per-frame call does not flood the log.
		if (corner != loggedPosition
		    && HelldiversStratagemForSeekerPlugin.Settings.DebugLogging.Value)
		{
			loggedPosition = corner;
			HelldiversStratagemForSeekerPlugin.Log.LogInfo(
				$"Panel placed at {corner} under the counters " +
				$"(parent {panelParent!.name} {rect})");
		}
		return corner;
	}

	private void AddCounter(Component counter, ref float left, ref float bottom)
	{
		if (!counter || !counter.gameObject.activeInHierarchy)
		{
			return;
		}
		((RectTransform)counter.transform).GetWorldCorners(corners);
		// The minimum over all four corners in the parent's space gives the counter's left and
		// bottom edges, even when it is scaled or rotated.
		foreach (var corner in corners)
		{
			var local = panelParent!.InverseTransformPoint(corner);
			left = Mathf.Min(left, local.x);
			bottom = Mathf.Min(bottom, local.y);
		}
	}

	// The stock overlay instances, tracked each frame since they come and go. Hidden by
	// alpha rather than disabling, and restored to the controller's alpha when released.
	private void UpdateVanillaOverlay(EntityStates.Seeker.Meditate? state, bool hide)
	{
		OverlayControllerInstances(state, out var instances, out var alpha);
		instances = hide ? instances : null;
		// Walks backwards so RemoveAt skips nothing. A group is released when it is destroyed,
		// when there is no overlay or nothing is to be hidden, or when its instance has left the
		// list, and it gets the controller's alpha back (1 when there is no controller).
		for (var i = hiddenOverlays.Count - 1; i >= 0; i--)
		{
			var group = hiddenOverlays[i];
			if (!group || instances == null || !Contains(instances, group!.gameObject))
			{
				if (group)
				{
					group!.alpha = alpha;
				}
				hiddenOverlays.RemoveAt(i);
			}
		}
		if (instances == null)
		{
			return;
		}
		foreach (var instance in instances)
		{
			// Skips instances outside this HUD, so overlays under other HUDs are left alone.
			if (!instance || !instance.transform.IsChildOf(hud.transform))
			{
				continue;
			}
			var group = instance.GetComponent<CanvasGroup>();
			if (!group)
			{
				// Adds a CanvasGroup when one is missing, so the whole overlay can be hidden
				// through a single alpha.
				group = instance.AddComponent<CanvasGroup>();
			}
			group.alpha = 0f;
			if (!hiddenOverlays.Contains(group))
			{
				hiddenOverlays.Add(group);
			}
		}
	}

	private static void OverlayControllerInstances(EntityStates.Seeker.Meditate? state,
		out IReadOnlyList<GameObject>? instances, out float alpha)
	{
		var controller = state?.overlayController;
		instances = controller?.instancesList;
		alpha = controller == null ? 1f : controller.alpha;
	}

	private static bool Contains(IReadOnlyList<GameObject> instances, GameObject instance)
	{
		for (var i = 0; i < instances.Count; i++)
		{
			if (instances[i] == instance)
			{
				return true;
			}
		}
		return false;
	}

	public string Describe() =>
		$"HUD {hud.name}: visible={visible} hiddenOverlays={hiddenOverlays.Count} " +
		$"allyCardsPushed={allyCards!.Pushed:0.0} {reader.Describe()}";

	private void OnDestroy()
	{
		// Releases every hidden overlay and the ally card clearance, so nothing stays hidden once
		// the controller is gone.
		UpdateVanillaOverlay(reader.State, hide: false);
		allyCards?.Update(null);
	}
}
