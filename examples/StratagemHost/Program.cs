/*
 * Plays the host's part for the plug-in, as the mod loader and the game do: loads the options menu
 * (unless --no-options) and the plug-in, builds a HUD and a Seeker body (without Meditate when
 * --no-meditate), steps frames at 60 a second through a cooldown, ready, a Meditate with the
 * directions of the first argument (U, D, R, L) and one wrong key on the third, its success and
 * its end, then presses F8. After each phase it prints what the panel shows.
 * Usage: dotnet run --project examples/StratagemHost -- URDLU [--no-options] [--no-meditate]
 */
using System;
using System.Linq;
using BepInEx.Bootstrap;
using HelldiversStratagemForSeeker;
using RiskOfOptions;
using RiskOfOptions.Options;
using RoR2;
using RoR2.UI;
using UnityEngine;

string letters = args.FirstOrDefault(arg => !arg.StartsWith("--")) ?? "URDLU";
int[] directions = letters.ToUpperInvariant().Select(letter => "UDRL".IndexOf(letter)).ToArray();
if (directions.Length != 5 || directions.Contains(-1))
{
    Console.Error.WriteLine("The first argument is five directions of U, D, R and L, for example URDLU.");
    return 1;
}

bool options = !args.Contains("--no-options");
Chainloader.Load(options
    ? new[] { typeof(RiskOfOptionsPlugin), typeof(HelldiversStratagemForSeekerPlugin) }
    : new[] { typeof(HelldiversStratagemForSeekerPlugin) });
if (options)
{
    Console.WriteLine($"Options menu: \"{ModSettingsManager.Description}\", icon {(ModSettingsManager.Icon ? "given" : "none")}");
    foreach (BaseOption option in ModSettingsManager.Options)
    {
        string limits = option is StepSliderOption slider
            ? $" from {slider.Config.min} to {slider.Config.max} by {slider.Config.increment} as {slider.Config.FormatString}"
            : "";
        Console.WriteLine($"  {option.GetType().Name} [{option.Entry.Section}] {option.Entry.Key} = {option.Entry.BoxedValue}{limits}");
    }
}

HUD hud = GameStandIn.BuildHud();
GameObject body = GameStandIn.BuildSeekerBody(!args.Contains("--no-meditate"));
hud.targetBodyObject = body;
body.GetComponent<CharacterBody>().SetBuffCount(DLC2Content.Buffs.ChakraBuff, 2);
GenericSkill special = body.GetComponent<SkillLocator>().special;
EngineLoop.Run(0.5f);

special.stock = 0;
special.rechargeStopwatch = 2f;
EngineLoop.Run(3f);
Show("Cooldown, 3 s in");

EngineLoop.Run(3.1f);
Show("Recharged");

EntityStates.Seeker.Meditate meditate = GameStandIn.BeginMeditate(body, directions);
EngineLoop.Run(0.5f);
Show("Meditate begins");
for (int i = 0; i < 5; i++)
{
    if (i == 2)
    {
        meditate.Press((directions[i] + 1) % 4);
        EngineLoop.Run(0.1f);
        Show("A wrong key on the third");
    }
    meditate.Press(directions[i]);
    EngineLoop.Run(0.3f);
}
Show("All five entered");
special.stock = 0;
EntityStateMachine.FindByCustomName(body, "Weapon").SetNextStateToMain();
EngineLoop.Run(0.2f);
Show("Meditate ended, success held");
EngineLoop.Run(0.5f);
Show("After the hold");

Console.WriteLine("Pressing F8");
EngineLoop.Step(1f / 60f, KeyCode.F8);
return 0;

void Show(string phase)
{
    var controller = hud.GetComponent<StratagemController>();
    StratagemPanel panel = controller ? controller.Panel : null;
    Console.WriteLine($"== {phase}");
    if (!panel)
    {
        Console.WriteLine("  no panel");
        return;
    }
    var rect = (RectTransform)panel.transform;
    Console.WriteLine($"  alpha {panel.Alpha:0.00} at {rect.anchoredPosition} scale {rect.localScale.x:0.000}");
    Console.WriteLine($"  header \"{panel.Header}\", skill \"{panel.Name}\", badge {panel.BadgeCount}, tile fill {panel.TileFill:0.00}{(panel.TileGreyShown ? " over grey" : "")}");
    string line = panel.ArrowsShown
        ? string.Join(" ", Enumerable.Range(0, 5).Select(i => Arrow(panel.ArrowAngle(i)) + ":" + Colour(panel.ArrowColor(i))))
        : $"\"{panel.Status}\"";
    Console.WriteLine($"  lower line {line}, bar {(panel.BarShown ? "shown" : "hidden")}");
    Console.WriteLine($"  ally cards pushed {controller.AllyCards.Pushed:0.0}, hidden overlays {controller.HiddenOverlayCount}");
}

static string Arrow(float angle) => angle switch { 0f => "up", 180f => "down", 270f => "right", 90f => "left", _ => angle.ToString() };

static string Colour(Color color) => color == StratagemPanel.Yellow ? "yellow" : color == StratagemPanel.Red ? "red" : "idle";
