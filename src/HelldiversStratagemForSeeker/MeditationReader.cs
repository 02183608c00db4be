/*
 * Samples a body's Meditate skill and state into plain properties. Read caches the body, the
 * SeekerController and the Weapon state machine for each target object, then checks that the
 * special slot holds the Seeker's Meditate skill; if it doesn't, Clear resets everything.
 * Otherwise Read fills the icon, name, gate count and cooldown fields. While the Weapon machine is
 * in the Meditate state, it also copies the step, the directions, the success flag and the time
 * left.
 */
using EntityStates;
using EntityStates.Seeker;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace HelldiversStratagemForSeeker
{
    // One read of the Seeker's Meditate state, taken once per frame so the panel and the dump agree.
    //
    // The step and sequence come from the SeekerController's meditationStepAndSequence: [0] is the
    // step, [1..5] the five directions.
    internal sealed class MeditationReader
    {
        public const int SequenceLength = 5;

        public const int Up = 0;
        public const int Down = 1;
        public const int Right = 2;
        public const int Left = 3;

        private const string WeaponMachineName = "Weapon";

        /// <summary>
        /// Filled in place, so anything holding the array sees each read. It is only rewritten
        /// while meditating, so outside Meditate it keeps the last sequence read.
        /// </summary>
        public readonly int[] Directions = new int[SequenceLength];

        private GameObject cachedObject;
        private CharacterBody body;
        private SeekerController seeker;
        private EntityStateMachine weapon;

        public bool HasMeditate { get; private set; }

        public bool Meditating { get; private set; }
        public int Step { get; private set; }
        public float TimeLeft { get; private set; }
        public bool Succeeded { get; private set; }
        public bool TakingInput { get; private set; }

        public bool Ready { get; private set; }
        public float CooldownSeconds { get; private set; }
        public float Recharged { get; private set; }
        public int Gates { get; private set; }

        public Sprite Icon { get; private set; }
        public string NameToken { get; private set; }

        public CharacterBody Body { get { return body; } }

        public Meditate State { get; private set; }

        public void Read(GameObject target)
        {
            // Components are looked up only when the target object changes; a null target leaves
            // all three null, which makes HasMeditate false.
            if (target != cachedObject)
            {
                cachedObject = target;
                body = target ? target.GetComponent<CharacterBody>() : null;
                seeker = target ? target.GetComponent<SeekerController>() : null;
                weapon = seeker ? EntityStateMachine.FindByCustomName(target, WeaponMachineName) : null;
            }

            // The skill in the special slot right now; the panel only applies while that is the
            // Seeker's Meditate.
            GenericSkill special = body && body.skillLocator ? body.skillLocator.special : null;
            SkillDef skill = special ? special.skillDef : null;
            // The special slot is read again on every call, so a skill change on the same body is
            // noticed without clearing the component cache.
            HasMeditate = seeker && weapon && skill && skill == seeker.meditateSkillDef;

            // Meditating while the weapon machine is in the Meditate state.
            State = HasMeditate ? weapon.state as Meditate : null;
            Meditating = State != null;

            if (!HasMeditate)
            {
                Clear();
                return;
            }

            Icon = skill.icon;
            NameToken = skill.skillNameToken;
            // Gates is the stack count of the body's ChakraBuff.
            Gates = body.GetBuffCount(DLC2Content.Buffs.ChakraBuff);

            float rechargeRate = special.rechargeRate;
            Ready = special.stock > 0;
            // The remaining cooldown is divided by rechargeRate; for example, 6 remaining at rate
            // 2 gives 3 seconds. A stock in hand or a non-positive rate gives 0.
            CooldownSeconds = Ready || rechargeRate <= 0f ? 0f : special.cooldownRemaining / rechargeRate;

            float rechargeInterval = special.finalRechargeInterval;
            // Recharged runs from 0 to 1 through the current recharge; for example, a stopwatch of
            // 2 in an interval of 8 gives 0.25. A stock in hand gives 1, and so does a
            // non-positive interval, which avoids dividing by zero.
            Recharged = Ready || rechargeInterval <= 0f ? 1f : Mathf.Clamp01(special.rechargeStopwatch / rechargeInterval);

            if (Meditating)
            {
                sbyte[] packed = seeker.meditationStepAndSequence;
                // The step is clamped to 0..5, so it can index the five directions or mark them
                // all done; the directions themselves are copied unchecked from slots 1 to 5.
                Step = Mathf.Clamp(packed[0], 0, SequenceLength);
                for (int i = 0; i < SequenceLength; i++)
                {
                    Directions[i] = packed[i + 1];
                }

                Succeeded = State.meditationSuccess;
                // Input counts as open until the state enters its wrap-up.
                TakingInput = !State.meditationWrapUp;

                // The fraction of the state's duration still left.
                TimeLeft = State.duration > 0f ? Mathf.Clamp01(1f - State.fixedAge / State.duration) : 0f;
            }
            else
            {
                Step = 0;
                Succeeded = false;
                TakingInput = false;
                TimeLeft = 0f;
            }
        }

        private void Clear()
        {
            Meditating = false;
            Step = 0;
            Succeeded = false;
            TakingInput = false;
            TimeLeft = 0f;

            Ready = false;
            CooldownSeconds = 0f;
            Recharged = 0f;
            Gates = 0;

            Icon = null;
            NameToken = null;
        }

        /// <summary>
        /// Formats the same snapshot the panel uses, for the dump key's log.
        /// </summary>
        public string Describe()
        {
            if (!HasMeditate)
            {
                return "no Meditate on the target body";
            }

            return "meditating=" + Meditating + " step=" + Step
                   + " sequence=[" + string.Join(",", Directions) + "]"
                   + " timeLeft=" + TimeLeft.ToString("0.00")
                   + " takingInput=" + TakingInput + " succeeded=" + Succeeded
                   + " ready=" + Ready + " cooldown=" + CooldownSeconds.ToString("0.0") + "s"
                   + " recharged=" + Recharged.ToString("0.00") + " gates=" + Gates;
        }
    }
}
