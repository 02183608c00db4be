/*
 * Helpers for fitting the panel to its HUD: recognising a HUD by its name prefix, and copying the
 * money counter's font onto a text.
 */
using RoR2.UI;
using TMPro;

namespace HelldiversStratagemForSeeker
{
    internal static class RiskUICompat
    {
        private const string HudPrefabName = "RiskUI";

        public static bool IsRiskUIHud(HUD hud)
        {
            return hud && hud.name.StartsWith(HudPrefabName);
        }

        // Gives the text the font and material of the HUD's money counter, when it has one.
        public static void ApplyFont(HUD hud, TMP_Text text)
        {
            TextMeshProUGUI moneyText = hud.moneyText ? hud.moneyText.targetText : null;
            // Leaves the text's own font in place when the HUD has no money counter or the counter
            // has no font.
            if (!moneyText || !moneyText.font)
            {
                return;
            }

            text.font = moneyText.font;
            text.fontSharedMaterial = moneyText.fontSharedMaterial;
        }
    }
}
