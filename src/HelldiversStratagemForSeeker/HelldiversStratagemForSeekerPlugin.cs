/*
 * Wires the mod into the game: on load it reads the settings and registers them with the in-game
 * options menu when that plugin is present. It then subscribes to HUD target changes and to
 * Meditate outcomes. Each HUD gets one StratagemController the first time its target changes, and
 * every Meditate outcome is passed to all of them. Update polls the dump key, which only acts
 * while DebugLogging is on. The static Log and Settings are set first in Awake, and OnDestroy
 * removes the same two handlers Awake added.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using EntityStates.Seeker;
using RoR2;
using RoR2.UI;
using UnityEngine;

namespace HelldiversStratagemForSeeker
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(RiskOfOptionsCompat.GUID, BepInDependency.DependencyFlags.SoftDependency)]
    public class HelldiversStratagemForSeekerPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "lanrizo.HelldiversStratagemForSeeker";
        public const string PluginName = "HelldiversStratagemForSeeker";
        public const string PluginVersion = "1.0.0";

        /// <summary>
        /// Shared by every other class; set in Awake, so both are null until the plugin has loaded.
        /// </summary>
        internal static ManualLogSource Log;
        internal static PluginConfig Settings;

        private void Awake()
        {
            Log = Logger;
            Settings = new PluginConfig(Config);

            // Enabled only checks the loaded plugin list, so Register, and with it any
            // RiskOfOptions type, is reached only when that plugin is installed.
            if (RiskOfOptionsCompat.Enabled)
            {
                RiskOfOptionsCompat.Register(Settings);
            }

            HUD.onHudTargetChangedGlobal += OnHudTargetChanged;
            Meditate.meditateOutcome += OnMeditateOutcome;
        }

        private void OnDestroy()
        {
            HUD.onHudTargetChangedGlobal -= OnHudTargetChanged;
            Meditate.meditateOutcome -= OnMeditateOutcome;
        }

        // Attach the panel to each HUD as it takes its target, so a HUD only built after the game
        // started still gets one.
        private static void OnHudTargetChanged(HUD hud)
        {
            // The component check keeps a HUD from getting a second controller when its target
            // changes again.
            if (hud && !hud.GetComponent<StratagemController>())
            {
                hud.gameObject.AddComponent<StratagemController>();
            }
        }

        // Meditate reports its outcome with the body it happened on; pass it on to every panel.
        private static void OnMeditateOutcome(GameObject body, bool success)
        {
            foreach (HUD hud in HUD.readOnlyInstanceList)
            {
                StratagemController controller = hud ? hud.GetComponent<StratagemController>() : null;
                if (controller)
                {
                    controller.OnMeditateOutcome(body, success);
                }
            }
        }

        private void Update()
        {
            if (Settings.DebugLogging.Value && Settings.DumpKey.Value.IsDown())
            {
                Dump();
            }
        }

        private static void Dump()
        {
            // Writes one line per HUD in the static instance list, and names any HUD that has been
            // destroyed or has no controller.
            Log.LogInfo(string.Format("{0} dump: {1} HUD(s)", PluginName, HUD.readOnlyInstanceList.Count));
            foreach (HUD hud in HUD.readOnlyInstanceList)
            {
                StratagemController controller = hud ? hud.GetComponent<StratagemController>() : null;
                Log.LogInfo(controller
                    ? controller.Describe()
                    : "HUD " + (hud ? hud.name : "(destroyed)") + ": no controller");
            }
        }
    }
}
