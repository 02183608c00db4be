/*
 * Lowers the top edge of the ally card container so the panel never sits over it, and puts the
 * edge back when no panel is given. Update is meant to run each frame with the panel's
 * RectTransform. It finds the container by path on first use, or again after the container is
 * destroyed. It then measures both rects in the container's parent space and moves offsetMax.y
 * only by the change since its last push.
 */
using RoR2.UI;
using UnityEngine;

namespace HelldiversStratagemForSeeker
{
    // Keeps the allies' cards out from under the panel: while the panel's bottom would overlap the
    // top of the card container, the container's top is lowered to leave Gap between them.
    internal sealed class AllyCardsClearance
    {
        private const string ContainerPath = "MainContainer/MainUIArea/SpringCanvas/LeftCluster/AllyCardContainer";

        private const float Gap = 10f;
        private const float Tolerance = 0.5f;

        private readonly HUD hud;

        private RectTransform container;
        /// <summary>
        /// How far this class currently has the container's top lowered, in the parent's units;
        /// zero means untouched.
        /// </summary>
        private float pushed;

        // What offsetMax was left at by this mod, so an outside move is noticed and the old push
        // dropped rather than fought.
        private float pushedTop;
        private readonly Vector3[] corners = new Vector3[4];

        public RectTransform Container { get { return container; } }
        public float Pushed { get { return pushed; } }

        public AllyCardsClearance(HUD hud)
        {
            this.hud = hud;
        }

        public void Update(RectTransform panel)
        {
            if (!container)
            {
                container = hud ? hud.transform.Find(ContainerPath) as RectTransform : null;
                pushed = 0f;
                if (!container)
                {
                    return;
                }
            }

            // Something else moved the container's top since the last push, so that push no
            // longer applies.
            if (pushed != 0f && Mathf.Abs(container.offsetMax.y - pushedTop) > Tolerance)
            {
                pushed = 0f;
            }

            float wanted = 0f;
            if (panel)
            {
                RectTransform parent = container.parent as RectTransform;
                panel.GetWorldCorners(corners);
                float panelBottom = parent.InverseTransformPoint(corners[0]).y;

                container.GetWorldCorners(corners);
                // Adding pushed gives the top as it would be without this class's push, so wanted
                // is an absolute amount rather than stacking frame after frame. Example: cards top
                // 100 and panel bottom 105 with Gap 10 give wanted 100 - 95 = 5.
                float cardsTop = parent.InverseTransformPoint(corners[1]).y + pushed;

                // How far the cards' top must come down to leave Gap below the panel.
                wanted = Mathf.Max(0f, cardsTop - (panelBottom - Gap));
            }

            // Changes under half a unit are skipped, so rounding noise doesn't rewrite the layout
            // every frame.
            if (Mathf.Abs(wanted - pushed) < Tolerance)
            {
                return;
            }

            Vector2 max = container.offsetMax;
            // Applies only the difference: with pushed 5 and wanted 8, offsetMax.y drops by 3
            // more. A null panel gives wanted 0, which undoes the whole push.
            container.offsetMax = new Vector2(max.x, max.y + pushed - wanted);
            pushedTop = container.offsetMax.y;

            if (HelldiversStratagemForSeekerPlugin.Settings.DebugLogging.Value)
            {
                HelldiversStratagemForSeekerPlugin.Log.LogInfo(
                    "Ally cards' top lowered by " + wanted.ToString("0.0")
                    + " (was " + pushed.ToString("0.0") + ")");
            }

            pushed = wanted;
        }
    }
}
