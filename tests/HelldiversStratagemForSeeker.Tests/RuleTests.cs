// The rules, branches and error paths that the jobs rest on, grouped by the part they belong to.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace HelldiversStratagemForSeeker.Tests;

/// <summary>
/// These tests read the body through MeditationReader, either directly or through the panel's
/// status and fill.
/// </summary>
public class MeditationReaderRules
{
    [Fact]
    public void CooldownIsTheRemainderOverTheRateRoundedUpToWholeSeconds()
    {
        using var host = new Host().Play();
        host.Special.stock = 0;
        host.Special.finalRechargeInterval = 200f;
        host.Special.rechargeRate = 2f;
        host.Special.rechargeStopwatch = 49.6f;
        // The step is tiny, so a frame runs without the stopwatch moving enough to change the
        // figures.
        EngineLoop.Step(0.0001f);
        // 150.4 left at rate 2 is 75.2 s.
        Assert.Equal("Cooldown T-01:16", host.Panel.Status);
        Assert.Equal(0.248f, host.Panel.TileFill, 3);
    }

    [Fact]
    public void NonPositiveRateAndIntervalGiveNoCooldownAndAFullRecharge()
    {
        using var host = new Host().Play();
        host.Special.stock = 0;
        host.Special.rechargeRate = 0f;
        host.Special.finalRechargeInterval = 0f;
        var reader = new MeditationReader();
        reader.Read(host.Body);
        // With stock at 0 the skill isn't ready, yet a zero rate and a zero interval must still
        // read as a cooldown of 0 and a full recharge.
        Assert.Equal((false, 0f, 1f), (reader.Ready, reader.CooldownSeconds, reader.Recharged));
    }

    [Fact]
    public void ChangingTheSpecialSkillClearsTheReadAndHidesThePanel()
    {
        using var host = new Host().Play();
        host.Body.GetComponent<CharacterBody>().SetBuffCount(DLC2Content.Buffs.ChakraBuff, 2);
        var reader = new MeditationReader();
        reader.Read(host.Body);
        Assert.Equal((true, 2, GameStandIn.MeditateToken), (reader.HasMeditate, reader.Gates, reader.NameToken));

        // A fresh SkillDef means the special slot is no longer Meditate. Everything then clears,
        // Gates included, even though the buff count is still 2, and the panel is hidden on the
        // next frame.
        host.Special.skillDef = ScriptableObject.CreateInstance<SkillDef>();
        reader.Read(host.Body);
        Assert.Equal((false, 0, null, false), (reader.HasMeditate, reader.Gates, reader.NameToken, reader.Ready));
        Host.Frame();
        Assert.False(host.Controller.Visible);
    }

    [Fact]
    public void StepIsClampedToTheFiveArrows()
    {
        using var host = new Host().Play();
        GameStandIn.BeginMeditate(host.Body, new[] { 3, 2, 1, 0, 3 });
        // Element 0 of this packed array holds the step and the sequence follows it. Changing only
        // element 0 leaves Directions as it was.
        sbyte[] packed = host.Body.GetComponent<SeekerController>().meditationStepAndSequence;
        var reader = new MeditationReader();
        packed[0] = 9;
        reader.Read(host.Body);
        // A step of 9 reads as 5 and a step of -3 reads as 0.
        Assert.Equal(5, reader.Step);
        packed[0] = -3;
        reader.Read(host.Body);
        Assert.Equal(0, reader.Step);
        Assert.Equal(new[] { 3, 2, 1, 0, 3 }, reader.Directions);
    }
}

public class StratagemControllerRules
{
    [Fact]
    public void MissFlashesOnlyForThisHudsBodyWhileInputIsOpen()
    {
        using var host = new Host().Play();
        var meditate = GameStandIn.BeginMeditate(host.Body, new[] { 0, 0, 0, 0, 0 });
        Host.Frame();
        GameObject stranger = GameStandIn.BuildSeekerBody();
        // A miss reported for some other body doesn't flash this panel.
        host.Controller.OnMeditateOutcome(stranger, false);
        Host.Frame();
        Assert.NotEqual(StratagemPanel.Red, host.Panel.ArrowColor(0));

        // Once the wrap-up starts, input is closed, so a miss on this HUD's own body is ignored
        // too.
        meditate.meditationWrapUp = true;
        Host.Frame();
        host.Controller.OnMeditateOutcome(host.Body, false);
        Host.Frame();
        Assert.NotEqual(StratagemPanel.Red, host.Panel.ArrowColor(0));
        UnityEngine.Object.Destroy(stranger);
    }

    [Fact]
    public void SuccessLatchesAgainWhileTheStateStillHoldsIt()
    {
        using var host = new Host().Play();
        var meditate = GameStandIn.BeginMeditate(host.Body, new[] { 1, 1, 1, 1, 1 });
        for (int i = 0; i < 5; i++)
        {
            meditate.Press(1);
        }
        // All five presses are correct. One second later the arrows are still shown and the bar is
        // hidden, because the state still holds the success.
        EngineLoop.Run(1f);
        Assert.True(host.Panel.ArrowsShown);
        Assert.False(host.Panel.BarShown);
    }

    [Fact]
    public void ScaleAndOffsetsAreClampedToTheirRanges()
    {
        using var host = new Host().Play();
        host.Settings.Scale.Value = 5f;
        host.Settings.OffsetY.Value = -900f;
        Host.Frame();
        var root = (RectTransform)host.Panel.transform;
        // A scale of 5 is clamped to 2, giving 2 × 0.79 = 1.58. An OffsetY of -900 is clamped to
        // -600, and since a positive OffsetY moves the panel down, y becomes -114 + 600.
        Assert.Equal(2f * 0.79f, root.localScale.x, 4);
        Assert.Equal(-114f + 600f, root.anchoredPosition.y);
    }

    [Fact]
    public void OverlaysUnderOtherHudsAreLeftAlone()
    {
        using var host = new Host().Play();
        HUD other = GameStandIn.BuildHud("Other");
        other.targetBodyObject = host.Body;
        var meditate = GameStandIn.BeginMeditate(host.Body, new[] { 0, 0, 0, 0, 0 });
        GameObject elsewhere = GameStandIn.BuildSeekerBody(withMeditate: false);
        // The other HUD is pointed at a body without Meditate, so its overlay instance gets no
        // CanvasGroup and only this HUD's instance is counted.
        other.targetBodyObject = elsewhere;
        Host.Frame();
        GameObject theirs = meditate.overlayController.instancesList.Single(instance => instance.transform.IsChildOf(other.transform));
        Assert.False(theirs.GetComponent<CanvasGroup>());
        Assert.Equal(1, host.Controller.HiddenOverlayCount);
        UnityEngine.Object.Destroy(other.gameObject);
        UnityEngine.Object.Destroy(elsewhere);
    }

    [Fact]
    public void AllyCardsMovedByAnotherHandAreNotFought()
    {
        using var host = new Host().Play();
        var cards = (RectTransform)host.Hud.transform.Find("MainContainer/MainUIArea/SpringCanvas/LeftCluster/AllyCardContainer");
        // Once something else moves the top edge, the controller leaves the -400 alone and resets
        // Pushed to 0.
        Assert.True(host.Controller.AllyCards.Pushed > 0f);
        cards.offsetMax = new Vector2(cards.offsetMax.x, -400f);
        EngineLoop.Run(0.1f);
        Assert.Equal(-400f, cards.offsetMax.y);
        Assert.Equal(0f, host.Controller.AllyCards.Pushed);
    }
}

public class StratagemPanelRules
{
    [Fact]
    public void ChipsFitTheirTextButNeverPast416()
    {
        using var host = new Host().Play();
        RectTransform header = JobTests.Part(host.Panel, "Header"), row = JobTests.Part(host.Panel, "Row");
        var label = JobTests.Part(host.Panel, "Header/Label").GetComponent<TMP_Text>();
        // The header chip is 14 + 22 + 14 + the label's preferred width + 14 wide.
        Assert.Equal(14f + 22f + 14f + label.preferredWidth + 14f, header.sizeDelta.x, 3);
        Assert.True(row.sizeDelta.x < 416f);

        host.Settings.HeaderText.Value = new string('W', 60);
        // Language strings are static, so the token is set back to "Meditate" after the asserts.
        Language.SetString(GameStandIn.MeditateToken, new string('W', 60));
        Host.Frame();
        // With 60 W's, both chips stop at 416.
        Assert.Equal((416f, 416f), (header.sizeDelta.x, row.sizeDelta.x));
        Language.SetString(GameStandIn.MeditateToken, "Meditate");
    }
}

public class FontRules
{
    /// <summary>
    /// The stock font's material serves as the template for every bake here.
    /// </summary>
    private static readonly Material Template = GameStandIn.StockFont.material;

    [Fact]
    public void AMissingFontResourceIsLoggedOnceAndStaysMissing()
    {
        using var host = new Host();
        // Get is private and static, so the test reaches it by reflection.
        MethodInfo get = typeof(StratagemFont).GetMethod("Get", BindingFlags.NonPublic | BindingFlags.Static)!;
        object?[] args = { "HelldiversStratagemForSeeker.fonts.Missing.ttf", Template };
        Assert.Null(get.Invoke(null, args));
        // The second call also returns null, yet only one log line appears, so the missing result
        // is remembered.
        Assert.Null(get.Invoke(null, args));
        Assert.Single(host.Log.Split('\n'), line => line.Contains("Missing.ttf is missing"));
    }

    [Fact]
    public void BakingFallsBackToThe2048AtlasAndFailsOnDataThatIsNoFont()
    {
        using var host = new Host();
        // The italic file is copied next to the test assembly. It bakes into a 2048 atlas rather
        // than the 1024 one used by the panel's fonts, and the material's width and main texture
        // follow that atlas.
        byte[] italic = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "ChakraPetch-SemiBoldItalic.ttf"));
        TMP_FontAsset font = FontBaker.Bake(italic, "Italic", Template);
        Assert.Equal((2048, 2048), (font.atlasWidth, font.atlasTexture.width));
        Assert.Equal(2048f, font.material.GetFloat(ShaderUtilities.ID_TextureWidth));
        Assert.Equal(font.atlasTexture, font.material.GetTexture(ShaderUtilities.ID_MainTex));
        Assert.Equal('A', (char)font.characterLookupTable['A'].unicode);

        // 64 bytes that make no font give a null result and a logged message.
        Assert.Null(FontBaker.Bake(new byte[64], "Noise", Template));
        Assert.Contains("Couldn't load the font Noise", host.Log);
    }
}

public class EmbeddedSpritesRules
{
    [Fact]
    public void GreyTileKeepsAlphaAndLiftsBlackToTheTintedFloor()
    {
        using var host = new Host();
        Color32 pixel = EmbeddedSprites.MeditateTileGrey.texture.GetPixels32()[0];
        // The first pixel is clear, and its colour channels read 115, 113 and 107 instead of
        // black.
        Assert.Equal(new byte[] { 115, 113, 107, 0 }, new[] { pixel.r, pixel.g, pixel.b, pixel.a });
    }
}
