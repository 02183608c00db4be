// The host's part for one test: a working folder of its own, the plug-in loaded through the
// stand-in's loader, and the game's HUD and Seeker body from the stand-in. Disposing unloads it all.
using System;
using System.IO;
using BepInEx.Bootstrap;
using HelldiversStratagemForSeeker;
using RiskOfOptions;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HelldiversStratagemForSeeker.Tests;

/// <summary>
/// Each test builds one Host inside a using block. The constructor changes state the whole process
/// shares (current directory, Console.Out and the static ModSettingsManager.Options), and Dispose
/// puts the directory and Console.Out back, so two hosts must never be alive at once.
/// </summary>
internal sealed class Host : IDisposable
{
    /// <summary>
    /// This path is relative and resolves against the current directory, which the constructor
    /// points at Folder, so each test reads and writes its own copy of the config.
    /// </summary>
    public const string ConfigFile = "BepInEx/config/lanrizo.HelldiversStratagemForSeeker.cfg";

    /// <summary>
    /// The directory and Console.Out are captured when the field is initialised, before the
    /// constructor moves them, so that Dispose can restore them.
    /// </summary>
    private readonly string previousFolder = Directory.GetCurrentDirectory();
    private readonly TextWriter previousOut = Console.Out;
    private readonly StringWriter log = new();

    /// <summary>
    /// Both stay null until Play runs.
    /// </summary>
    public HUD Hud = null!;
    public GameObject Body = null!;

    public Host(bool options = false, string? config = null, bool load = true)
    {
        Folder = Path.Combine(Path.GetTempPath(), "stratagem-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config"));
        Directory.SetCurrentDirectory(Folder);
        // The file is written before any Load, so the plug-in starts from this text rather than
        // from an empty folder.
        if (config != null)
        {
            File.WriteAllText(ConfigFile, config);
        }
        // Console is redirected before loading, so messages written during load also land in Log.
        Console.SetOut(log);
        // Options is static and outlives every host, so entries from an earlier test are dropped
        // here; otherwise Assert.Empty in the options test would see them.
        ModSettingsManager.Options.Clear();
        if (load)
        {
            Load(options);
        }
    }

    public string Folder { get; }
    public string Log => log.ToString();
    public PluginConfig Settings => HelldiversStratagemForSeekerPlugin.Settings;
    public StratagemController Controller => Hud.GetComponent<StratagemController>();
    public StratagemPanel Panel => Controller.Panel;
    public GenericSkill Special => Body.GetComponent<SkillLocator>().special;

    public void Load(bool options = false) =>
        Chainloader.Load(options
            ? new[] { typeof(RiskOfOptionsPlugin), typeof(HelldiversStratagemForSeekerPlugin) }
            : new[] { typeof(HelldiversStratagemForSeekerPlugin) });

    // A HUD following a Seeker body (without Meditate when asked), then frames for the given time.
    public Host Play(bool withMeditate = true, float seconds = 0.5f, string hudName = "HUDSimple(Clone)")
    {
        // The target is assigned only after both the HUD and the body exist, and the plug-in
        // answers that change by adding the controller that the Controller property looks up.
        Hud = GameStandIn.BuildHud(hudName);
        Body = GameStandIn.BuildSeekerBody(withMeditate);
        Hud.targetBodyObject = Body;
        // With seconds set to 0, no frame runs, so a test can watch a fade from its very first
        // frame.
        EngineLoop.Run(seconds);
        return this;
    }

    public static void Frame() => EngineLoop.Step(1f / 60f);

    public void Dispose()
    {
        // Play may never have run, so Hud goes through Unity's object truth test before its
        // gameObject is read.
        UnityEngine.Object.Destroy(Hud ? Hud.gameObject : null);
        UnityEngine.Object.Destroy(Body);
        // The plug-ins are unloaded after the objects are destroyed. The working directory is
        // moved off Folder before Folder is deleted, and the deletion comes last because the
        // config file lives inside it.
        Chainloader.Unload();
        Console.SetOut(previousOut);
        Directory.SetCurrentDirectory(previousFolder);
        Directory.Delete(Folder, true);
    }
}
