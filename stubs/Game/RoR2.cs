/*
 * Stand-in for the game (RoR2 and its EntityStates), which can't be had here: the HUD with its
 * instance list and target-change event, the body, its skills, buffs and state machines, the
 * Seeker's Meditate state with its overlay and outcome event, and the language table. GameStandIn
 * at the end is the game's own part that a host plays: it builds a HUD with the paths and
 * counters the game has, and a Seeker body, and starts Meditate.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EntityStates;
using EntityStates.Seeker;
using RoR2.HudOverlay;
using RoR2.Skills;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace RoR2
{
    public static class Language
    {
        private static readonly Dictionary<string, string> Strings = new Dictionary<string, string>();

        public static void SetString(string token, string value) => Strings[token] = value;

        public static string GetString(string token) => token != null && Strings.TryGetValue(token, out string value) ? value : token;
    }

    public class BuffDef : ScriptableObject
    {
    }

    public static class DLC2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef ChakraBuff = new BuffDef { name = "bdChakraBuff" };
        }
    }

    public class CharacterBody : MonoBehaviour
    {
        private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();

        public SkillLocator skillLocator;

        public int GetBuffCount(BuffDef buffDef) => buffs.TryGetValue(buffDef, out int count) ? count : 0;

        public void SetBuffCount(BuffDef buffDef, int count) => buffs[buffDef] = count;
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill special;
    }

    // Recharges one stock at a time: the stopwatch runs at rechargeRate until it reaches the
    // interval.
    public class GenericSkill : MonoBehaviour
    {
        public SkillDef skillDef;
        public int stock = 1;
        public int maxStock = 1;
        public float rechargeRate = 1f;
        public float finalRechargeInterval = 8f;
        public float rechargeStopwatch;

        public float cooldownRemaining => stock >= maxStock ? 0f : finalRechargeInterval - rechargeStopwatch;

        private void Update()
        {
            if (stock >= maxStock)
            {
                return;
            }
            rechargeStopwatch += Time.deltaTime * rechargeRate;
            if (rechargeStopwatch >= finalRechargeInterval)
            {
                rechargeStopwatch = 0f;
                stock++;
            }
        }
    }

    public class SeekerController : MonoBehaviour
    {
        public SkillDef meditateSkillDef;

        // [0] the step, [1..5] the five directions.
        public sbyte[] meditationStepAndSequence = new sbyte[6];
    }

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public EntityState state = new Idle();

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            return Array.Find(gameObject.GetComponents<EntityStateMachine>(), machine => machine.customName == customName);
        }

        public void SetNextState(EntityState next)
        {
            state.OnExit();
            state = next;
            next.outer = this;
            next.OnEnter();
        }

        public void SetNextStateToMain() => SetNextState(new Idle());

        private void Update() => state.FixedUpdate();
    }
}

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public Sprite icon;
        public string skillNameToken;
    }
}

namespace RoR2.HudOverlay
{
    public class OverlayController
    {
        internal readonly List<GameObject> instances = new List<GameObject>();

        public float alpha = 1f;

        public IReadOnlyList<GameObject> instancesList => instances;
    }
}

namespace RoR2.UI
{
    public class HUD : MonoBehaviour
    {
        private static readonly List<HUD> InstancesList = new List<HUD>();
        public static readonly ReadOnlyCollection<HUD> readOnlyInstanceList = InstancesList.AsReadOnly();

        public static event Action<HUD> onHudTargetChangedGlobal;

        private GameObject target;

        public GameObject mainContainer;
        public MoneyText moneyText;
        public MoneyText lunarCoinText;

        public GameObject targetBodyObject
        {
            get => target;
            set
            {
                if (target != value)
                {
                    target = value;
                    onHudTargetChangedGlobal?.Invoke(this);
                }
            }
        }

        private void Awake() => InstancesList.Add(this);

        private void OnDestroy() => InstancesList.Remove(this);
    }

    public class MoneyText : MonoBehaviour
    {
        public TextMeshProUGUI targetText;
    }

    // Takes the language's default font when it wakes, unless told not to.
    public class HGTextMeshProUGUI : TextMeshProUGUI
    {
        public static TMP_FontAsset defaultLanguageFont;

        public bool useLanguageDefaultFont = true;

        private void Awake()
        {
            if (useLanguageDefaultFont && defaultLanguageFont)
            {
                font = defaultLanguageFont;
            }
        }
    }
}

namespace EntityStates
{
    public class EntityState
    {
        public RoR2.EntityStateMachine outer;
        public float fixedAge;

        public GameObject gameObject => outer.gameObject;

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate() => fixedAge += Time.deltaTime;
    }

    public class Idle : EntityState
    {
    }
}

namespace EntityStates.Seeker
{
    // The player enters the five directions of the SeekerController's sequence; a wrong one is
    // reported as a failed outcome, the fifth right one as a success that ends input.
    public class Meditate : EntityState
    {
        public static event Action<GameObject, bool> meditateOutcome;

        public float duration = 5f;
        public bool meditationSuccess;
        public bool meditationWrapUp;
        public OverlayController overlayController;

        // The overlay goes under each HUD that follows this body, as the game's HUD overlays do.
        public override void OnEnter()
        {
            overlayController = new OverlayController();
            foreach (HUD hud in HUD.readOnlyInstanceList)
            {
                if (hud.targetBodyObject == gameObject)
                {
                    var instance = new GameObject("SeekerMeditateOverlay", typeof(RectTransform));
                    instance.transform.SetParent(hud.mainContainer.transform, false);
                    overlayController.instances.Add(instance);
                }
            }
        }

        public override void OnExit()
        {
            overlayController.instances.ForEach(UnityEngine.Object.Destroy);
            overlayController.instances.Clear();
        }

        public void Press(int direction)
        {
            sbyte[] packed = gameObject.GetComponent<RoR2.SeekerController>().meditationStepAndSequence;
            if (meditationWrapUp)
            {
                return;
            }
            if (packed[packed[0] + 1] != direction)
            {
                meditateOutcome?.Invoke(gameObject, false);
                return;
            }
            packed[0]++;
            if (packed[0] == 5)
            {
                meditationSuccess = meditationWrapUp = true;
                meditateOutcome?.Invoke(gameObject, true);
            }
        }
    }
}

namespace RoR2
{
    // The game's own part that a host plays, built once here for the example and the tests.
    public static class GameStandIn
    {
        public const string MeditateToken = "SEEKER_SPECIAL_MEDITATE_NAME";

        // The game's stock font, with the text shader's properties and its outline on.
        public static readonly TMP_FontAsset StockFont = new TMP_FontAsset
        {
            name = "tmpBombDropshadow",
            material = new Material(new[] { "_MainTex", "_OutlineWidth", "_OutlineSoftness", "_FaceDilate", "_UnderlayColor", "_UnderlayOffsetX", "_UnderlayOffsetY", "_UnderlayDilate", "_UnderlaySoftness" }, "OUTLINE_ON") { name = "tmpBombDropshadow Material" },
        };

        // A 1920x1080 HUD: MainContainer/MainUIArea/SpringCanvas holding the money and lunar-coin
        // counters at the top left, and LeftCluster/AllyCardContainer below them.
        public static HUD BuildHud(string name = "HUDSimple(Clone)")
        {
            if (!HGTextMeshProUGUI.defaultLanguageFont)
            {
                HGTextMeshProUGUI.defaultLanguageFont = StockFont;
            }
            var root = new GameObject(name, typeof(RectTransform));
            ((RectTransform)root.transform).sizeDelta = new Vector2(1920f, 1080f);
            RectTransform main = Stretched("MainContainer", root.transform);
            RectTransform spring = Stretched("SpringCanvas", Stretched("MainUIArea", main));
            HUD hud = root.AddComponent<HUD>();
            hud.mainContainer = main.gameObject;
            hud.moneyText = Counter("MoneyRoot", spring, -20f);
            hud.lunarCoinText = Counter("LunarCoinRoot", spring, -64f);
            RectTransform cluster = TopLeft("LeftCluster", spring, -160f, new Vector2(400f, 600f));
            Stretched("AllyCardContainer", cluster);
            return hud;
        }

        // A body with the Seeker's Meditate in its special slot (or another skill there), ready to
        // use, and the "Weapon" state machine.
        public static GameObject BuildSeekerBody(bool withMeditate = true)
        {
            Language.SetString(MeditateToken, "Meditate");
            var body = new GameObject("SeekerBody(Clone)");
            var meditate = new SkillDef { name = "SeekerBodyMeditate", skillNameToken = MeditateToken };
            body.AddComponent<SeekerController>().meditateSkillDef = meditate;
            GenericSkill special = body.AddComponent<GenericSkill>();
            special.skillDef = withMeditate ? meditate : new SkillDef { name = "SeekerBodySojourn", skillNameToken = "SEEKER_SPECIAL_SOJOURN_NAME" };
            body.AddComponent<SkillLocator>().special = special;
            body.AddComponent<CharacterBody>().skillLocator = body.GetComponent<SkillLocator>();
            body.AddComponent<EntityStateMachine>().customName = "Body";
            body.AddComponent<EntityStateMachine>().customName = "Weapon";
            return body;
        }

        // Puts the body's Weapon machine into Meditate with the given five directions.
        public static Meditate BeginMeditate(GameObject body, int[] directions)
        {
            sbyte[] packed = body.GetComponent<SeekerController>().meditationStepAndSequence;
            packed[0] = 0;
            for (int i = 0; i < 5; i++)
            {
                packed[i + 1] = (sbyte)directions[i];
            }
            var state = new Meditate();
            EntityStateMachine.FindByCustomName(body, "Weapon").SetNextState(state);
            return state;
        }

        private static RectTransform Stretched(string name, Transform parent)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            return rect;
        }

        private static RectTransform TopLeft(string name, Transform parent, float top, Vector2 size)
        {
            RectTransform rect = Stretched(name, parent);
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
            rect.anchoredPosition = new Vector2(20f, top);
            rect.sizeDelta = size;
            return rect;
        }

        private static MoneyText Counter(string name, Transform parent, float top)
        {
            RectTransform rect = TopLeft(name, parent, top, new Vector2(180f, 40f));
            MoneyText counter = rect.gameObject.AddComponent<MoneyText>();
            counter.targetText = Stretched("ValueText", rect).gameObject.AddComponent<HGTextMeshProUGUI>();
            return counter;
        }
    }
}
