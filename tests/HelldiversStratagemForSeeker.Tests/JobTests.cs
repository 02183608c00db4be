// One short test for each job in JOBS.md, in its order, each through the plug-in as the loader
// loads it and the game's part of the stand-in.
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace HelldiversStratagemForSeeker.Tests;

/// <summary>
/// Every test owns its own Host and runs against the plug-in as Chainloader loads it.
/// </summary>
public class JobTests
{
    /// <summary>
    /// This is the colour of an arrow that hasn't been entered yet and isn't flashing.
    /// </summary>
    private static readonly Color Idle = new Color32(214, 211, 198, 255);

    /// <summary>
    /// The path is a slash-separated child path under the panel root. Transform.Find returns null
    /// for a missing path, and the cast keeps that null, so the caller fails instead. RuleTests
    /// uses this helper too.
    /// </summary>
    internal static RectTransform Part(StratagemPanel panel, string path) => (RectTransform)panel.transform.Find(path);

    [Fact]
    public void LoadWritesTheConfigReadsEditsBackClampedAndHooksUntilDestroyed()
    {
        // No config is passed in, so loading writes the defaults. The asserts below read that file
        // back.
        using var host = new Host();
        string written = File.ReadAllText(Host.ConfigFile);
        Assert.Contains("[Panel]", written);
        Assert.Contains("OffsetX = 0", written);
        Assert.Contains("DumpKey = F8", written);

        // The plug-in is unloaded before the file is edited, so the next Load reads the edit
        // afresh.
        Chainloader.Unload();
        // 900 lies outside the range, and the value reads back as 600, the top of the -600 to 600
        // range that the options test checks.
        File.WriteAllText(Host.ConfigFile, written.Replace("OffsetX = 0", "OffsetX = 900").Replace("HeaderText = STRATAGEMS", "HeaderText = ORBITAL"));
        host.Load();
        Assert.Equal(600f, host.Settings.OffsetX.Value);
        Assert.Equal("ORBITAL", host.Settings.HeaderText.Value);

        host.Play();
        Assert.True(host.Controller);
        // Once the plug-in is unloaded, its hook is gone, so a new HUD that takes the same body as
        // its target gets no controller.
        Chainloader.Unload();
        HUD other = GameStandIn.BuildHud("Second");
        other.targetBodyObject = host.Body;
        Assert.False(other.GetComponent<StratagemController>());
        Object.Destroy(other.gameObject);
    }

    [Fact]
    public void OptionsMenuGetsEveryEntryOnlyWhenInstalled()
    {
        using (new Host(options: true))
        {
            Assert.StartsWith("Shows Seeker's Meditate input", ModSettingsManager.Description);
            Assert.True(ModSettingsManager.Icon);
            // The order of this list fixes the indices used below: OffsetX is at 2 and Scale is at
            // 4.
            Assert.Equal(new[] { "Enabled", "HeaderText", "OffsetX", "OffsetY", "Scale", "ShowTimerBar", "HideVanillaOverlay", "DebugLogging", "DebugAlwaysShow", "DumpKey" },
                ModSettingsManager.Options.Select(option => option.Entry.Key));
            var scale = (StepSliderOption)ModSettingsManager.Options[4];
            Assert.Equal((0.5f, 2f, "{0:0.00}x"), (scale.Config.min, scale.Config.max, scale.Config.FormatString));
            var offset = (StepSliderOption)ModSettingsManager.Options[2];
            Assert.Equal((-600f, 600f, 2f), (offset.Config.min, offset.Config.max, offset.Config.increment));
        }
        // The constructor clears the list and this host loads without the options plug-in, so an
        // empty list shows that nothing was registered.
        using (new Host())
        {
            Assert.Empty(ModSettingsManager.Options);
        }
    }

    [Fact]
    public void EachHudGetsOneControllerOnItsFirstTargetChange()
    {
        using var host = new Host().Play();
        // Clearing the target and then setting it again is a second change, and it must not add a
        // second controller.
        host.Hud.targetBodyObject = null;
        host.Hud.targetBodyObject = host.Body;
        Assert.Single(host.Hud.gameObject.GetComponents<StratagemController>());
    }

    [Fact]
    public void PanelFadesInWithMeditateAndOutWithoutIt()
    {
        using var host = new Host().Play(seconds: 0f);
        // A buff count of 2 becomes a badge count of 2.
        host.Body.GetComponent<CharacterBody>().SetBuffCount(DLC2Content.Buffs.ChakraBuff, 2);
        Host.Frame();
        // After one 1/60 s frame, alpha is 1/9. At 1/9 per frame the fade finishes in 9 frames,
        // which is 0.15 s, so the Run(0.15f) below reaches exactly 1.
        Assert.Equal(1f / 9f, host.Panel.Alpha, 3);
        EngineLoop.Run(0.15f);
        Assert.Equal(1f, host.Panel.Alpha);
        Assert.Equal(("STRATAGEMS", "MEDITATE", 2), (host.Panel.Header, host.Panel.Name, host.Panel.BadgeCount));

        // With the buff gone, only the badge drops to 0, because Meditate is still present.
        host.Body.GetComponent<CharacterBody>().SetBuffCount(DLC2Content.Buffs.ChakraBuff, 0);
        Host.Frame();
        Assert.Equal(0, host.Panel.BadgeCount);

        // Disabling fades the panel out at the same rate: 1 - 1/9 after one frame, and 0 after
        // 0.15 s.
        host.Settings.Enabled.Value = false;
        Host.Frame();
        Assert.Equal(1f - 1f / 9f, host.Panel.Alpha, 3);
        EngineLoop.Run(0.15f);
        Assert.Equal(0f, host.Panel.Alpha);
    }

    [Fact]
    public void CooldownCountsDownOverAGreyTileThenShowsReady()
    {
        using var host = new Host().Play();
        host.Special.stock = 0;
        // The expected fill of stopwatch/8 implies an 8 s interval. With 2 s elapsed, 6 s remain,
        // shown as T-00:06, and the fill is 2/8 = 0.25.
        host.Special.rechargeStopwatch = 2f;
        Host.Frame();
        Assert.Equal("Cooldown T-00:06", host.Panel.Status);
        Assert.Equal(host.Special.rechargeStopwatch / 8f, host.Panel.TileFill, 4);
        Assert.True(host.Panel.TileGreyShown);

        // Once a stock comes back, the status reads Ready, the fill is full and the grey layer is
        // hidden, whatever the stopwatch says.
        host.Special.stock = 1;
        Host.Frame();
        Assert.Equal("Ready", host.Panel.Status);
        Assert.Equal(1f, host.Panel.TileFill);
        Assert.False(host.Panel.TileGreyShown);
    }

    [Fact]
    public void MeditateShowsArrowsStepsTheMissFlashAndAHeldSuccess()
    {
        using var host = new Host().Play();
        var meditate = GameStandIn.BeginMeditate(host.Body, new[] { 0, 2, 1, 3, 0 });
        EngineLoop.Run(1f);
        var row = Part(host.Panel, "Row").GetComponent<UnityEngine.UI.Image>();
        Color plainRow = row.color;
        // Directions map to angles as 0 to 0, 1 to 180, 2 to 270 and 3 to 90, so the sequence
        // 0,2,1,3,0 gives 0,270,180,90,0.
        Assert.Equal(new[] { 0f, 270f, 180f, 90f, 0f }, Enumerable.Range(0, 5).Select(host.Panel.ArrowAngle));
        Assert.True(host.Panel.BarShown);
        Assert.Equal(0.8f, Part(host.Panel, "Row/TimerBar/Fill").anchorMax.x, 1);

        // Presses 0 and 2 match the first two arrows. Press 3 is wrong for the third arrow, which
        // wants 1, so arrow 2 flashes red and the last two stay idle.
        meditate.Press(0);
        meditate.Press(2);
        meditate.Press(3);
        Host.Frame();
        Assert.Equal(new[] { StratagemPanel.Yellow, StratagemPanel.Yellow, StratagemPanel.Red, Idle, Idle },
            Enumerable.Range(0, 5).Select(host.Panel.ArrowColor));
        // The flash has ended within 0.25 s.
        EngineLoop.Run(0.25f);
        Assert.Equal(Idle, host.Panel.ArrowColor(2));

        // The wrong press did not move the step, so these three presses, 1, 3 and 0, finish arrows
        // 2 to 4.
        meditate.Press(1);
        meditate.Press(3);
        meditate.Press(0);
        Host.Frame();
        // Ending the Weapon state leaves the success held: every arrow is yellow, the bar is
        // hidden and the row is tinted. 0.15 s later the panel shows Ready again.
        EntityStateMachine.FindByCustomName(host.Body, "Weapon").SetNextStateToMain();
        EngineLoop.Run(0.5f);
        Assert.All(Enumerable.Range(0, 5), i => Assert.Equal(StratagemPanel.Yellow, host.Panel.ArrowColor(i)));
        Assert.False(host.Panel.BarShown);
        Assert.NotEqual(plainRow, row.color);
        EngineLoop.Run(0.15f);
        Assert.Equal("Ready", host.Panel.Status);
    }

    [Fact]
    public void PanelSitsUnderTheCountersMovedAndScaledBySettings()
    {
        using var host = new Host().Play();
        var root = (RectTransform)host.Panel.transform;
        // At the default settings the panel sits at (20, -114) with a scale of 0.79.
        Assert.Equal(new Vector2(20f, -114f), root.anchoredPosition);
        Assert.Equal(0.79f, root.localScale.x);

        // OffsetX adds to x, while a positive OffsetY moves the panel down: 20+30 = 50 and -114-40
        // = -154. Scale multiplies the base: 1.5 × 0.79 = 1.185.
        host.Settings.OffsetX.Value = 30f;
        host.Settings.OffsetY.Value = 40f;
        host.Settings.Scale.Value = 1.5f;
        Host.Frame();
        Assert.Equal(new Vector2(50f, -154f), root.anchoredPosition);
        Assert.Equal(1.185f, root.localScale.x, 4);

        // With both counters hidden, the base becomes (24, -96), and the same offsets bring it to
        // (54, -136), so the placement follows whichever counters are visible.
        host.Hud.moneyText.gameObject.SetActive(false);
        host.Hud.lunarCoinText.gameObject.SetActive(false);
        Host.Frame();
        Assert.Equal(new Vector2(54f, -136f), root.anchoredPosition);
    }

    [Fact]
    public void AllyCardsStayTenUnderThePanelAndComeBackAfter()
    {
        using var host = new Host().Play();
        var cards = (RectTransform)host.Hud.transform.Find("MainContainer/MainUIArea/SpringCanvas/LeftCluster/AllyCardContainer");
        var parent = (RectTransform)cards.parent;
        var corners = new Vector3[4];
        ((RectTransform)host.Panel.transform).GetWorldCorners(corners);
        float panelBottom = parent.InverseTransformPoint(corners[0]).y;
        cards.GetWorldCorners(corners);
        Assert.Equal(10f, panelBottom - parent.InverseTransformPoint(corners[1]).y, 0);
        // The cards are pushed down by lowering the top edge, offsetMax.y.
        Assert.True(cards.offsetMax.y < 0f);

        host.Settings.Enabled.Value = false;
        Host.Frame();
        Assert.Equal(0f, cards.offsetMax.y);

        host.Settings.Enabled.Value = true;
        Host.Frame();
        // Destroying the controller after it has been re-enabled must also put the cards' top back
        // to 0.
        Object.Destroy(host.Controller);
        Assert.Equal(0f, cards.offsetMax.y);
    }

    [Fact]
    public void VanillaOverlayIsHiddenWhileMeditatingAndGetsItsAlphaBack()
    {
        using var host = new Host().Play();
        var meditate = GameStandIn.BeginMeditate(host.Body, new[] { 0, 0, 0, 0, 0 });
        Host.Frame();
        // One frame into Meditate, this HUD's overlay instance has its CanvasGroup alpha at 0, and
        // the controller counts one hidden overlay.
        CanvasGroup group = meditate.overlayController.instancesList[0].GetComponent<CanvasGroup>();
        Assert.Equal((0f, 1), (group.alpha, host.Controller.HiddenOverlayCount));

        // The overlay controller's alpha changes while the instance is hidden. Turning the option
        // off then gives the group 0.7, the controller's current alpha rather than the value from
        // before it was hidden.
        meditate.overlayController.alpha = 0.7f;
        host.Settings.HideVanillaOverlay.Value = false;
        Host.Frame();
        Assert.Equal((0.7f, 0), (group.alpha, host.Controller.HiddenOverlayCount));
    }

    [Fact]
    public void DebugAlwaysShowShowsTheSampleOnABodyWithoutMeditate()
    {
        using var host = new Host().Play(withMeditate: false);
        Assert.False(host.Controller.Visible);

        host.Settings.DebugAlwaysShow.Value = true;
        // 0.2 s outlasts the 0.15 s fade. The sample angles 0,270,180,180,90 are directions
        // 0,2,1,1,3, and its first two arrows are yellow.
        EngineLoop.Run(0.2f);
        Assert.Equal((1f, "MEDITATE", 3), (host.Panel.Alpha, host.Panel.Name, host.Panel.BadgeCount));
        Assert.Equal(new[] { 0f, 270f, 180f, 180f, 90f }, Enumerable.Range(0, 5).Select(host.Panel.ArrowAngle));
        Assert.Equal(new[] { StratagemPanel.Yellow, StratagemPanel.Yellow, Idle, Idle, Idle }, Enumerable.Range(0, 5).Select(host.Panel.ArrowColor));
    }

    [Fact]
    public void DebugLoggingLogsThePanelAndTheDumpKeyDescribesEachHud()
    {
        using var host = new Host();
        // Logging is switched on before Play, so the messages sent when the panel is built and
        // placed are captured too.
        host.Settings.DebugLogging.Value = true;
        host.Play();
        // The bare HUD never gets a target, so it has no controller. The frame below presses F8,
        // the default DumpKey, and the dump lists both HUDs.
        HUD bare = GameStandIn.BuildHud("Bare");
        EngineLoop.Step(1f / 60f, KeyCode.F8);
        host.Settings.Enabled.Value = false;
        Host.Frame();
        Object.Destroy(bare.gameObject);

        Assert.Contains("Panel shown: meditating=False", host.Log);
        Assert.Contains("Panel placed at (20.00, -114.00) under the counters (parent SpringCanvas", host.Log);
        Assert.Contains("Ally cards' top lowered by", host.Log);
        Assert.Contains("dump: 2 HUD(s)", host.Log);
        Assert.Contains("HUD HUDSimple(Clone): visible=True hiddenOverlays=0", host.Log);
        Assert.Contains("HUD Bare: no controller", host.Log);
        Assert.Contains("Panel hidden: ", host.Log);
    }

    [Fact]
    public void PanelTextTakesTheBakedChakraPetchOnlyOverTheStockFont()
    {
        using var host = new Host().Play();
        // The label uses Medium and the badge count uses SemiBold. The baked atlas is 1024 wide
        // and keeps the stock font as a fallback. The label has an underlay but no outline, and
        // the count has no underlay.
        Assert.True(host.Panel.InStratagemFont);
        var label = Part(host.Panel, "Header/Label").GetComponent<TMP_Text>();
        var count = Part(host.Panel, "Row/Tile/Badge/Count").GetComponent<TMP_Text>();
        Assert.Equal(("ChakraPetch-Medium", "ChakraPetch-SemiBold"), (label.font.name, count.font.name));
        Assert.Equal(1024, label.font.atlasWidth);
        Assert.Contains(GameStandIn.StockFont, label.font.fallbackFontAssetTable);
        Assert.Equal((true, false), (label.fontSharedMaterial.IsKeywordEnabled("UNDERLAY_ON"), label.fontSharedMaterial.IsKeywordEnabled("OUTLINE_ON")));
        Assert.False(count.fontSharedMaterial.IsKeywordEnabled("UNDERLAY_ON"));
        Material shared = label.fontSharedMaterial;
        // Applying the font a second time succeeds and keeps the same shared material, so repeat
        // calls don't swap in a new one.
        Assert.True(StratagemFont.Apply(label, semiBold: false, shadow: true));
        Assert.Same(shared, label.fontSharedMaterial);

        var translated = new TMP_FontAsset { name = "NotoSans", material = GameStandIn.StockFont.material };
        var riskFont = new TMP_FontAsset { name = "RiskUIFont" };
        // The default language font is static. The finally block restores it so that later tests
        // keep the stock font.
        HGTextMeshProUGUI.defaultLanguageFont = translated;
        try
        {
            HUD plain = GameStandIn.BuildHud();
            HUD risk = GameStandIn.BuildHud("RiskUI(Clone)");
            risk.moneyText.targetText.font = riskFont;
            plain.targetBodyObject = risk.targetBodyObject = host.Body;
            Host.Frame();
            // A HUD whose default font isn't the stock one keeps that font instead of Chakra
            // Petch. The RiskUI HUD takes the font of its own money text.
            Assert.Equal(translated, Part(plain.GetComponent<StratagemController>().Panel, "Header/Label").GetComponent<TMP_Text>().font);
            Assert.Equal(riskFont, Part(risk.GetComponent<StratagemController>().Panel, "Header/Label").GetComponent<TMP_Text>().font);
            Object.Destroy(plain.gameObject);
            Object.Destroy(risk.gameObject);
        }
        finally
        {
            HGTextMeshProUGUI.defaultLanguageFont = GameStandIn.StockFont;
        }
    }

    [Fact]
    public void TileLoadsFromThePngAndTheGlyphsAreDrawn()
    {
        using var host = new Host().Play();
        Assert.True(host.Panel.ShowsMeditateTile);
        Assert.Equal(EmbeddedSprites.MeditateTile.texture.width, EmbeddedSprites.MeditateTileGrey.texture.width);

        Color32[] arrow = ShapeSprites.Arrow.texture.GetPixels32();
        // The textures are 64 pixels wide and indexed y*64+x. The arrow is opaque at the centre
        // (32,32) and clear at the corner (2,2).
        Assert.Equal(new byte[] { 255, 0 }, new[] { arrow[32 * 64 + 32].a, arrow[2 * 64 + 2].a });
        Color32[] target = ShapeSprites.Target.texture.GetPixels32();
        // The target is opaque at the centre and at (56,32), but clear at (32,56).
        Assert.Equal(new byte[] { 255, 255, 0 }, new[] { target[32 * 64 + 32].a, target[32 * 64 + 56].a, target[56 * 64 + 32].a });
    }
}
