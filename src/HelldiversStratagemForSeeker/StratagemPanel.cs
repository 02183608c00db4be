/*
 * Builds and drives a two-chip HUD panel from plain Unity UI objects. Create pins a root to its
 * parent's top-left and calls Build once, which makes every child and leaves the panel fully
 * transparent. After that the caller pushes state through SetHeader, SetSkill and SetGates, then
 * either ShowStatus or ShowArrows, which swap the lower line between the cooldown text and the
 * five arrow steps. Place and FadeTowards set position, scale and alpha. The setters remember the
 * last value shown, so a repeat call with the same input skips the text and layout work.
 */
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace HelldiversStratagemForSeeker
{
    /// <summary>The Seeker display: two stacked dark chips - the stratagem name header, then the row with
    /// the skill tile, its gate count, and either the cooldown status or the live arrow steps. Everything
    /// hangs off a root <see cref="RectTransform"/>, so the panel answers to the normal HUD position,
    /// size and animation settings. The whole thing is <see cref="BaseScale"/> (79%) of its design
    /// size.</summary>
    internal sealed class StratagemPanel : MonoBehaviour
    {
        /// <summary>
        /// Also the root's width; both chips are built this wide, then SetHeader and FitRow narrow
        /// them.
        /// </summary>
        const float MaxWidth = 416f;  // the chips grow to fit, up to here
        const float RowPadRight = 14f; // the gap kept after the widest line

        // The chips, at the design scale. The skill name and the arrows each sit centred on their own
        // middle line; the bar, when drawn, sits on the chip's bottom edge.
        const float HeaderHeight = 44f;
        const float HeaderPadLeft = 14f;
        const float HeaderPadRight = 14f;
        const float HeaderIconSize = 22f;
        const float HeaderGap = 14f;
        const float HeaderFontSize = 21f;
        const float HeaderToRow = 12f;

        const float RowHeight = 82f;
        const float RowPad = 12.5f;
        const float IconSize = 57.5f;
        const float BadgeWidth = 25f;
        const float BadgeHeight = 23f;
        const float BadgeOverhangRight = 12.5f;
        const float BadgeFontSize = 20f;
        /// <summary>
        /// Past the tile (RowPad + IconSize = 70) and past the badge overhanging it, whose right
        /// edge reaches 82.5.
        /// </summary>
        const float TextLeft = 101f;
        /// <summary>
        /// Distances down from the row chip's top edge.
        /// </summary>
        const float NameMiddle = 26.5f;
        const float LineMiddle = 57f;
        const float NameFontSize = 21f;
        const float StatusFontSize = 21f;

        // The widest line the cooldown status prints, for sizing.
        const string WidestStatus = "Cooldown T-00:00";

        // No letter-spacing: the characters sit as close as the font was designed to set them.
        const float StatusSpacing = 0f;
        /// <summary>
        /// With a 21-point font the box is 25 high, so the name line spans 14 to 39.
        /// </summary>
        const float TextBoxExtra = 4f;   // room above/below the line for descenders at the line height
        const float ArrowSize = 26.5f;
        /// <summary>
        /// Distance between arrow left edges; five arrows span 33 × 4 + 26.5 = 158.5.
        /// </summary>
        const float ArrowPitch = 33f;
        const float BarHeight = 3f;
        const float BaseScale = 0.79f;

        /// <summary>
        /// Fixed at five; ShowArrows reads five entries from its directions array.
        /// </summary>
        readonly Image[] arrows = new Image[MeditationReader.SequenceLength];
        readonly Shadow[] arrowShadows = new Shadow[MeditationReader.SequenceLength];

        // The shadow cast down and to the right (screen space has y pointing up, so the offset's y is
        // negated).
        static readonly Vector2 ShadowOffset = new Vector2(1f, -1f);
        static readonly Color ShadowColor = new Color(0f, 0f, 0f, 0.35f);

        /// <summary>
        /// Public so arrows, the bar fill and callers share the same yellow and red.
        /// </summary>
        public static readonly Color Yellow = new Color32(255, 233, 124, 255);
        public static readonly Color Red = new Color32(255, 90, 74, 255);
        static readonly Color TextColor = new Color32(236, 233, 220, 255);
        static readonly Color IdleArrowColor = new Color32(214, 211, 198, 255); // steps not reached yet
        static readonly Color DimColor = new Color32(141, 146, 152, 255); // skill name while cooling down
        static readonly Color HeaderColor = new Color(0.18039216f, 0.20392157f, 0.22745098f, 0.92f);
        static readonly Color RowColor = new Color(0.05490196f, 0.07058824f, 0.08627451f, 0.74f);
        static readonly Color SuccessRowColor = new Color(1f, 0.9137255f, 0.4862745f, 0.22f);
        static readonly Color BarTrackColor = new Color(0.9254902f, 0.9137255f, 0.8627451f, 0.16f);
        static readonly Color BadgeTextColor = new Color32(17, 20, 24, 255);

        // Arrow glyph rotations by direction index: Up, Down, Right, Left (MeditationReader's order).
        static readonly float[] ArrowAngles = { 0f, 180f, -90f, 90f };

        RectTransform root;
        CanvasGroup canvasGroup;
        Image headerBackground;
        TextMeshProUGUI headerText;
        Image rowBackground;
        Image tileGrey;
        Image tile;
        GameObject badge;
        TextMeshProUGUI badgeText;
        TextMeshProUGUI nameText;
        GameObject arrowLine;
        TextMeshProUGUI statusText;
        GameObject bar;
        RectTransform barFill;
        Image barFillImage;
        /// <summary>
        /// Starting at -1 means the first SetGates call always applies, even for zero.
        /// </summary>
        int shownGates = -1;
        /// <summary>
        /// -1 marks a width not yet applied or measured, so the first comparison never matches.
        /// </summary>
        float shownHeaderWidth = -1f;
        float shownRowWidth = -1f;
        float widestStatusWidth = -1f;
        /// <summary>
        /// Compared against the incoming status instead of reading statusText.text back.
        /// </summary>
        string shownStatus;

        public string Header => headerText.text;
        public string Name => nameText.text;

        /// <summary>The cooldown / "Ready" line, or null while the arrow steps are showing.</summary>
        public string Status => statusText.gameObject.activeSelf ? statusText.text : null;
        public bool ArrowsShown => arrowLine.activeSelf;
        public bool BarShown => bar.activeSelf;

        /// <summary>The count in the badge, or 0 while the badge is hidden.</summary>
        public int BadgeCount => badge.activeSelf ? shownGates : 0;
        public float Alpha => canvasGroup.alpha;
        /// <summary>
        /// The first check stops two null sprites from counting as a match.
        /// </summary>
        public bool ShowsMeditateTile => tile.sprite && tile.sprite == EmbeddedSprites.MeditateTile;
        public float TileFill => tile.fillAmount;
        public bool TileGreyShown => tileGrey.enabled;
        /// <summary>
        /// True only when all four text fields pass the font check.
        /// </summary>
        public bool InStratagemFont => StratagemFont.IsStratagemFont(headerText)
            && StratagemFont.IsStratagemFont(badgeText)
            && StratagemFont.IsStratagemFont(nameText)
            && StratagemFont.IsStratagemFont(statusText);
        public Color ArrowColor(int index) => arrows[index].color;
        /// <summary>
        /// Unity reports this in 0 to 360, so Right (-90) reads back as 270.
        /// </summary>
        public float ArrowAngle(int index) => arrows[index].rectTransform.localEulerAngles.z;
        /// <summary>
        /// 33 × 4 + 26.5 = 158.5.
        /// </summary>
        static float ArrowsWidth => ArrowPitch * 4 + ArrowSize;

        public static StratagemPanel Create(HUD hud, Transform parent)
        {
            // The pivot sits at the top-left anchor, so Place(Vector2, float) moves that corner.
            // The height is 44 + 12 + 82 = 138.
            RectTransform root = NewObject("HelldiversStratagemPanel", parent);
            root.anchorMin = root.anchorMax = root.pivot = new Vector2(0f, 1f);
            root.sizeDelta = new Vector2(MaxWidth, HeaderHeight + HeaderToRow + RowHeight);

            StratagemPanel panel = root.gameObject.AddComponent<StratagemPanel>();
            // Must be set before Build, which parents every child under root.
            panel.root = root;
            panel.Build(hud);
            return panel;
        }

        // Builds the header chip and the row chip beneath it, starting hidden and ignoring raycasts.
        void Build(HUD hud)
        {
            // Alpha 0 keeps the panel hidden until FadeTowards raises it; with raycasts off,
            // clicks pass through.
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
            canvasGroup.alpha = 0f;
            canvasGroup.interactable = false;
            canvasGroup.blocksRaycasts = false;

            headerBackground = NewImage("Header", root, HeaderColor);
            Place(headerBackground.rectTransform, 0f, 0f, MaxWidth, HeaderHeight);
            Image icon = NewImage("Icon", headerBackground.rectTransform, TextColor, ShapeSprites.Target);
            // Vertically centred: (44 - 22) / 2 = 11 from the chip's top.
            Place(icon.rectTransform, HeaderPadLeft, (HeaderHeight - HeaderIconSize) / 2, HeaderIconSize, HeaderIconSize);
            AddShadow(icon);
            headerText = NewText("Label", headerBackground.rectTransform, HeaderFontSize, TextColor,
                TextAlignmentOptions.Left);
            // Starts at 14 + 22 + 14 = 50. The box is oversized, but the chip's width comes from
            // the text's preferred width.
            Place(headerText.rectTransform, HeaderPadLeft + HeaderIconSize + HeaderGap, 0f, MaxWidth, HeaderHeight);

            // The row below it, left-aligned with the chip above.
            rowBackground = NewImage("Row", root, RowColor);
            // Row top at 44 + 12 = 56.
            Place(rowBackground.rectTransform, 0f, HeaderHeight + HeaderToRow, MaxWidth, RowHeight);
            RectTransform chip = rowBackground.rectTransform;

            // The skill's tile, its gate count at the corner, and beside it either its cooldown status
            // or the live arrow steps (showing the missed direction in red).
            tileGrey = NewImage("TileGrey", chip, Color.white, EmbeddedSprites.MeditateTileGrey);
            tileGrey.preserveAspect = true;
            Place(tileGrey.rectTransform, RowPad, RowPad, IconSize, IconSize);
            tileGrey.enabled = false;

            tile = NewImage("Tile", chip, Color.white);
            tile.preserveAspect = true;
            // Filled from the top: at fillAmount 0.3 the top 30% is coloured and the grey copy
            // shows below.
            tile.type = Image.Type.Filled;
            tile.fillMethod = Image.FillMethod.Vertical;
            tile.fillOrigin = (int) Image.OriginVertical.Top;
            Place(tile.rectTransform, RowPad, RowPad, IconSize, IconSize);
            // Off until SetSkill gives it a sprite, so it never draws as a plain white square.
            tile.enabled = false;

            Image badgeImage = NewImage("Badge", tile.rectTransform, TextColor);
            badge = badgeImage.gameObject;
            // Child of the tile, at x 45 and y 34 inside it. That puts its bottom on the tile's
            // bottom (34 + 23 = 57) and its right edge 12.5 beyond the tile.
            Place(badgeImage.rectTransform, IconSize - BadgeOverhangRight, IconSize - BadgeHeight,
                BadgeWidth, BadgeHeight);
            badgeText = NewText("Count", badgeImage.rectTransform, BadgeFontSize, BadgeTextColor,
                TextAlignmentOptions.Center);
            Inset(badgeText.rectTransform, 0f);

            // Skill name on the upper line, cooldown / arrows on the lower one, each centred on its
            // middle.
            nameText = NewText("Name", chip, NameFontSize, TextColor, TextAlignmentOptions.Left);
            PlaceText(nameText, NameMiddle);

            RectTransform arrowsRect = NewObject("Arrows", chip);
            arrowLine = arrowsRect.gameObject;
            // Top at 57 - 13.25 = 43.75, so the row is centred on LineMiddle.
            Place(arrowsRect, TextLeft, LineMiddle - ArrowSize / 2, ArrowsWidth, ArrowSize);
            for (int i = 0; i < arrows.Length; i++)
            {
                arrows[i] = NewImage($"Arrow{i + 1}", arrowsRect, IdleArrowColor, ShapeSprites.Arrow);
                // Place sets a top-left pivot. Switching to a centre pivot would shift the box, so
                // the position is rewritten to the arrow's centre. Rotation then spins each arrow
                // in place; the second arrow's centre is at x 46.25.
                Place(arrows[i].rectTransform, i * ArrowPitch, 0f, ArrowSize, ArrowSize);
                arrows[i].rectTransform.pivot = new Vector2(0.5f, 0.5f);
                arrows[i].rectTransform.anchoredPosition = new Vector2(i * ArrowPitch + ArrowSize / 2, -ArrowSize / 2);
                // Kept per arrow so ShowArrows can counter-rotate each shadow's offset.
                arrowShadows[i] = AddShadow(arrows[i]);
            }

            statusText = NewText("Status", chip, StatusFontSize, TextColor, TextAlignmentOptions.Left);
            PlaceText(statusText, LineMiddle);
            statusText.characterSpacing = StatusSpacing;

            // The progress bar: a thin track along the chip's bottom edge, filled left-to-right.
            Image trackImage = NewImage("TimerBar", chip, BarTrackColor);
            bar = trackImage.gameObject;
            RectTransform track = trackImage.rectTransform;
            // Anchored across the chip's bottom edge at the full chip width and 3 high, so it
            // follows FitRow's resizing.
            track.anchorMin = Vector2.zero;                 // no padding
            track.anchorMax = new Vector2(1f, 0f);          // stretch horizontally
            track.pivot = new Vector2(0.5f, 0f);            // sit on the bottom edge, growing upwards
            track.anchoredPosition = Vector2.zero;
            track.sizeDelta = new Vector2(0f, BarHeight);

            barFillImage = NewImage("Fill", track, Yellow);
            barFill = barFillImage.rectTransform;
            // Stretched over the track; ShowArrows then moves anchorMax.x so the fill covers that
            // fraction from the left.
            barFill.anchorMin = Vector2.zero;
            barFill.anchorMax = Vector2.one;
            barFill.offsetMin = barFill.offsetMax = Vector2.zero;

            // The badge is the only text given different Apply flags. When Apply returns false on
            // a HUD that RiskUICompat recognises, that HUD's font is used instead.
            foreach (TextMeshProUGUI text in new[] { headerText, badgeText, nameText, statusText })
                if (!StratagemFont.Apply(text, text == badgeText, text != badgeText) && RiskUICompat.IsRiskUIHud(hud))
                    RiskUICompat.ApplyFont(hud, text);
        }

        /// <summary>The header's text, and the chip behind it sized to fit the icon and the text, kept no
        /// wider than <see cref="MaxWidth"/>.</summary>
        public void SetHeader(string text)
        {
            // Skips reassigning an unchanged string.
            if (headerText.text != text)
                headerText.text = text;
            // Measured on every call, but the chip is only resized when the width differs from
            // last time.
            float width = headerText.preferredWidth;
            if (width == shownHeaderWidth)
                return;
            shownHeaderWidth = width;
            // A 120-wide label gives 14 + 22 + 14 + 120 + 14 = 184. A 400-wide one gives 464,
            // clamped to 416.
            float fitted = HeaderPadLeft + HeaderIconSize + HeaderGap + width + HeaderPadRight;
            headerBackground.rectTransform.sizeDelta = new Vector2(Mathf.Min(fitted, MaxWidth), HeaderHeight);
        }

        /// <summary>The skill's tile and name; a name change re-fits the row. With the Meditate tile
        /// embedded, that image shows regardless of <paramref name="sprite"/>; otherwise the skill's own
        /// icon does.</summary>
        public void SetSkill(Sprite sprite, string name)
        {
            // When the embedded Meditate sprite loaded it always wins, and the sprite argument is
            // ignored.
            Sprite shown = EmbeddedSprites.MeditateTile ? EmbeddedSprites.MeditateTile : sprite;
            if (tile.sprite != shown)
            {
                tile.sprite = shown;
                // A null sprite disables the tile instead of drawing a plain white square.
                tile.enabled = shown;
            }
            if (nameText.text != name)
            {
                nameText.text = name;
                // Only the name changes the row's width, so only a name change re-fits it.
                FitRow();
            }
        }

        /// <summary>The gate count, hidden at zero.</summary>
        public void SetGates(int gates)
        {
            // Both the badge's visibility and its text update only on a new count.
            if (gates == shownGates)
                return;
            shownGates = gates;
            // Hidden for zero or negative counts, though the text is still updated.
            badge.SetActive(gates > 0);
            badgeText.text = gates.ToString();
        }

        /// <summary>The cooldown / "Ready" line in place of the arrow steps, with the bar hidden. While
        /// <paramref name="cooling"/>, <paramref name="recharged"/> sets how much of the skill's tile is
        /// filled (1 = ready).</summary>
        public void ShowStatus(string status, bool cooling, float recharged)
        {
            // Status mode always hides the arrows and the bar.
            arrowLine.SetActive(false);
            bar.SetActive(false);
            statusText.gameObject.SetActive(true);
            if (status != shownStatus)
            {
                shownStatus = status;
                statusText.text = status;
            }
            // The status is lighter text while cooling down and the idle grey otherwise; the name
            // is dimmed only while cooling.
            statusText.color = cooling ? TextColor : IdleArrowColor;
            nameText.color = cooling ? DimColor : TextColor;
            // When not cooling the tile shows full, whatever recharged says.
            ShowRecharge(cooling ? recharged : 1f);
            // Clears any success tint left by ShowArrows.
            rowBackground.color = RowColor;
        }

        /// <summary>The directional arrows, filled yellow up to <paramref name="step"/> (every arrow on
        /// success) and shown in red on <paramref name="step"/> while a missed key is flashing;
        /// <paramref name="timeLeft"/> sets the bar's fill when <paramref name="showBar"/> is on, tinted
        /// red during a miss flash, and the bar hides on success. The chip tints yellow while
        /// <paramref name="succeeded"/>.</summary>
        public void ShowArrows(int[] directions, int step, bool succeeded, bool missFlash, float timeLeft,
            bool showBar)
        {
            statusText.gameObject.SetActive(false);
            arrowLine.SetActive(true);
            for (int i = 0; i < arrows.Length; i++)
            {
                // An index outside 0 to 3 falls back to angle 0, pointing up.
                int direction = directions[i];
                float angle = direction >= 0 && direction < ArrowAngles.Length ? ArrowAngles[direction] : 0f;
                arrows[i].rectTransform.localEulerAngles = new Vector3(0f, 0f, angle);

                // Counter-rotated so the shadow stays cast down and to the right while the arrow turns.
                arrowShadows[i].effectDistance = Quaternion.Euler(0f, 0f, -angle) * ShadowOffset;

                Color color = IdleArrowColor;
                // Success outranks everything, then reached steps, then the flashing miss. With
                // step 2 during a miss flash, arrows 0 and 1 are yellow, arrow 2 red, and arrows 3
                // and 4 idle.
                if (succeeded || i < step)
                    color = Yellow;
                else if (missFlash && i == step)
                    color = Red;
                arrows[i].color = color;
            }
            // Hidden on success even when showBar is true.
            bar.SetActive(showBar && !succeeded);
            // Applied even while the bar is hidden; at 0.4 the fill covers the left 40% of the
            // track.
            barFill.anchorMax = new Vector2(timeLeft, 1f);
            barFillImage.color = missFlash ? Red : Yellow;
            nameText.color = TextColor;
            // In arrow mode the tile always shows full, which also hides the grey copy.
            ShowRecharge(1f);
            rowBackground.color = succeeded ? SuccessRowColor : RowColor;
        }

        /// <summary>Moves the panel's top-left to HUD space <paramref name="position"/> and scales it to
        /// <paramref name="scale"/> times <see cref="BaseScale"/> (79%).</summary>
        public void Place(Vector2 position, float scale)
        {
            // Relative to the parent's top-left, since the root is anchored there.
            root.anchoredPosition = position;
            // A setting of 1.5 gives 1.5 × 0.79 = 1.185.
            float scaled = scale * BaseScale;
            root.localScale = new Vector3(scaled, scaled, 1f);
        }

        public void FadeTowards(bool visible, float step)
        {
            // Alpha changes by at most step per call, so repeated calls fade instead of jumping;
            // with a step of 0.1, ten calls go from 0 to 1.
            canvasGroup.alpha = Mathf.MoveTowards(canvasGroup.alpha, visible ? 1f : 0f, step);
        }

        static RectTransform NewObject(string name, Transform parent)
        {
            // Takes the parent's layer so the new object renders on the same layer as the HUD it
            // joins.
            GameObject gameObject = new GameObject(name, typeof(RectTransform))
            {
                layer = parent.gameObject.layer
            };
            // Passing false keeps the local position and scale as given instead of offsetting them
            // for the parent's transform.
            gameObject.transform.SetParent(parent, false);
            return (RectTransform) gameObject.transform;
        }

        static Image NewImage(string name, Transform parent, Color color, Sprite sprite = null)
        {
            Image image = NewObject(name, parent).gameObject.AddComponent<Image>();
            image.sprite = sprite;
            image.color = color;
            // Every image ignores raycasts, matching the CanvasGroup setting.
            image.raycastTarget = false;
            return image;
        }

        static TextMeshProUGUI NewText(string name, Transform parent, float fontSize, Color color,
            TextAlignmentOptions alignment)
        {
            HGTextMeshProUGUI text = NewObject(name, parent).gameObject.AddComponent<HGTextMeshProUGUI>();
            // Text stays on one line and runs past its box, so preferredWidth gives the
            // single-line width that the chips are fitted to.
            text.enableWordWrapping = false;
            text.overflowMode = TextOverflowModes.Overflow;
            text.alignment = alignment;
            text.fontSize = fontSize;
            text.color = color;
            text.raycastTarget = false;
            return text;
        }

        /// <summary>Puts a skill/cooldown line's box at <see cref="TextLeft"/>, as wide as the chip
        /// allows, with its box centred on <paramref name="middle"/>. FitRow resizes the width at run
        /// time.</summary>
        static void PlaceText(TMP_Text text, float middle)
        {
            // For the name: 25 high, top at 26.5 - 12.5 = 14, and 416 - 101 - 14 = 301 wide until
            // FitRow narrows it.
            float boxHeight = text.fontSize + TextBoxExtra;
            Place(text.rectTransform, TextLeft, middle - boxHeight / 2, MaxWidth - TextLeft - RowPadRight,
                boxHeight);
        }

        /// <summary>Shows the skill's recharge fill on its tile, with the grey tile underneath covering
        /// the not-ready part when there is one.</summary>
        void ShowRecharge(float recharged)
        {
            // Values outside 0 to 1 are clamped, so an overshoot still reads as ready.
            float fill = Mathf.Clamp01(recharged);
            if (tile.fillAmount != fill)
                tile.fillAmount = fill;
            // The grey copy appears only when the tile is partly filled and the grey sprite
            // exists.
            bool grey = fill < 1f && tileGrey.sprite;
            if (tileGrey.enabled != grey)
                tileGrey.enabled = grey;
        }

        /// <summary>Sizes the row to the longest line, never wider than the chip.</summary>
        void FitRow()
        {
            // The status slot holds either the arrows or the cooldown line, so it fits the wider of the
            // two; the widest cooldown line is measured once.
            if (widestStatusWidth < 0f)
                widestStatusWidth = statusText.GetPreferredValues(WidestStatus).x;
            // With a 120-wide name and a 180-wide widest status, wanted is 180 (the arrows need
            // only 158.5). The width is then 101 + 180 + 14 = 295.
            float wanted = Mathf.Max(nameText.preferredWidth, Mathf.Max(ArrowsWidth, widestStatusWidth));
            float width = Mathf.Min(TextLeft + wanted + RowPadRight, MaxWidth);
            if (width == shownRowWidth)
                return;
            shownRowWidth = width;
            rowBackground.rectTransform.sizeDelta = new Vector2(width, RowHeight);
            // Only the name and status boxes follow; 295 - 101 - 14 = 180. The arrows keep their
            // fixed width.
            float lineWidth = width - TextLeft - RowPadRight;
            foreach (RectTransform rect in new[] { nameText.rectTransform, statusText.rectTransform })
                rect.sizeDelta = new Vector2(lineWidth, rect.sizeDelta.y);
        }

        // A dark copy of the glyph, cast down and to the right.
        static Shadow AddShadow(Graphic graphic)
        {
            // The Shadow effect draws a tinted, offset copy of the graphic's mesh.
            Shadow shadow = graphic.gameObject.AddComponent<Shadow>();
            shadow.effectColor = ShadowColor;
            shadow.effectDistance = ShadowOffset;
            return shadow;
        }

        /// <summary>Puts <paramref name="rect"/> at <paramref name="x"/> from the parent's left and
        /// <paramref name="y"/> (positive, downwards) from its top.</summary>
        static void Place(RectTransform rect, float x, float y, float width, float height)
        {
            // Anchor and pivot both sit at the parent's top-left, so the offsets count from that
            // corner.
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            // y is negated because anchored y points up; Place(rect, 12.5, 12.5, …) gives (12.5,
            // -12.5).
            rect.anchoredPosition = new Vector2(x, -y);
            rect.sizeDelta = new Vector2(width, height);
        }

        /// <summary>Stretches <paramref name="rect"/> over its parent, shrunk in by <paramref name="inset"/>.</summary>
        static void Inset(RectTransform rect, float inset)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = new Vector2(inset, inset);
            // The top-right offset is negative so the inset moves inward.
            rect.offsetMax = new Vector2(-inset, -inset);
        }
    }
}
