/*
 * Registers the plugin's settings with the RiskOfOptions in-game menu. The plugin declares it as a
 * soft dependency, checks Enabled, and only then calls Register once from Awake. Register sets the
 * mod's description and icon, then adds one control per config entry. The sliders' limits come
 * from PluginConfig's constants, so they match the entries' accepted ranges.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RiskOfOptions;
using RiskOfOptions.OptionConfigs;
using RiskOfOptions.Options;
using UnityEngine;

namespace HelldiversStratagemForSeeker
{
    internal static class RiskOfOptionsCompat
    {
        public const string GUID = "com.rune580.riskofoptions";

        private const string IconResource = "HelldiversStratagemForSeeker.icon.png";

        public static bool Enabled
        {
            // Chainloader.PluginInfos is keyed by plugin GUID, so this is true only when
            // RiskOfOptions is among BepInEx's plugins.
            get { return Chainloader.PluginInfos.ContainsKey(GUID); }
        }

        // Kept out of line, so RiskOfOptions' types are only needed once this runs, which the
        // caller only does when that plugin is installed.
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining |
            System.Runtime.CompilerServices.MethodImplOptions.NoOptimization)]
        public static void Register(PluginConfig settings)
        {
            ModSettingsManager.SetModDescription(
                "Shows Seeker's Meditate input as a Helldivers 2 style stratagem panel in the top left of the HUD.");

            // A missing or unreadable icon only skips SetModIcon; the rest of the registration
            // still runs.
            Sprite icon = EmbeddedSprites.Load(IconResource, false);
            if (icon)
            {
                ModSettingsManager.SetModIcon(icon);
            }

            ModSettingsManager.AddOption(new CheckBoxOption(settings.Enabled));
            ModSettingsManager.AddOption(new StringInputFieldOption(settings.HeaderText));
            // Offsets step by 2 and show as whole pixels, for example 24px; Scale steps by 0.05
            // and shows two decimals, for example 1.25x.
            ModSettingsManager.AddOption(new StepSliderOption(settings.OffsetX,
                new StepSliderConfig { min = -PluginConfig.MaxOffset, max = PluginConfig.MaxOffset, increment = 2f, FormatString = "{0:0}px" }));
            ModSettingsManager.AddOption(new StepSliderOption(settings.OffsetY,
                new StepSliderConfig { min = -PluginConfig.MaxOffset, max = PluginConfig.MaxOffset, increment = 2f, FormatString = "{0:0}px" }));
            ModSettingsManager.AddOption(new StepSliderOption(settings.Scale,
                new StepSliderConfig { min = PluginConfig.MinScale, max = PluginConfig.MaxScale, increment = 0.05f, FormatString = "{0:0.00}x" }));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.ShowTimerBar));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.HideVanillaOverlay));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.DebugLogging));
            ModSettingsManager.AddOption(new CheckBoxOption(settings.DebugAlwaysShow));
            ModSettingsManager.AddOption(new KeyBindOption(settings.DumpKey));
        }
    }
}
