/*
 * Keeps the elixir effects active on one server-side person and drives them each frame. Enable
 * adds an effect record and switches the component on so Unity starts calling Update. Update asks
 * every record to Recalc, which applies its bonuses on the first pass, ends them after their
 * finish time and heals in one-second ticks from a pool. Records whose bonus and heal have both
 * ended lose their booster and are dropped, and the component switches itself off once none
 * remain. DisableAll strips every effect at once, and Init must run before either path because
 * both use the person it fetches.
 */
namespace Assets.Scripts.InstanceServer
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    internal class ServerElixirBehaviour : uLink.MonoBehaviour
    {
        protected uLink.NetworkView listener;

        /// <summary>
        /// Active effects, walked by Update on every frame while the component is enabled.
        /// </summary>
        private List<ElixirOnPersonInfo> elixires = new List<ElixirOnPersonInfo>();
        /// <summary>
        /// Scratch list that defers removal until after the loop, since removing while indexing
        /// forward would skip the next entry; it is cleared after each use.
        /// </summary>
        private List<ElixirOnPersonInfo> forDelete = new List<ElixirOnPersonInfo>();

        private ILogger logger;

        private ServerPersonBehaviour person;

        public void Init(uLink.NetworkView listener, ILogger logger)
        {
            this.listener = listener;
            this.logger = logger;
            // Read from the same GameObject; Update and DisableAll dereference it without a null
            // check.
            this.person = base.GetComponent<ServerPersonBehaviour>();
        }

        public void Enable(ElixirOnPersonInfo info)
        {
            if (this.logger != null) {
                this.logger.Send("add elixir effect " + info.elixirId);
            }
            this.elixires.Add(info);
            // Enabling the component is what makes Unity start calling Update for the new effect.
            base.enabled = true;
        }

        public void DisableAll()
        {
            for (int num = 0; num < this.elixires.Count; num++)
            {
                // Removes bonuses only if they are still applied; any remaining heal is simply
                // discarded when the list is cleared.
                this.elixires[num].clearBonuses(this.person);
                if (this.elixires[num].boosterId != -1)
                {
                    this.person.RemoveBooster(this.elixires[num].boosterId);
                }
            }
            this.elixires.Clear();
            // The list was just cleared, so this call always switches the component off.
            this.Disable();
        }

        public void Disable()
        {
            // With effects still active this does nothing, which lets Update call it after any
            // removal.
            if (this.elixires.Count == 0)
            {
                if (this.logger != null)
                {
                    this.logger.Send("destroy elixires");
                }
                base.enabled = false;
            }
        }

        private void Update()
        {
            for (int num = 0; num < this.elixires.Count; num++)
            {
                // Recalc can end the bonus or the heal, so needRemove is checked only after it
                // runs.
                this.elixires[num].Recalc(this.person);
                if (this.elixires[num].needRemove)
                {
                    if (this.elixires[num].boosterId != -1)
                    {
                        // The booster was added in the record's constructor, so it is removed here
                        // when the record expires.
                        this.person.RemoveBooster(this.elixires[num].boosterId);
                    }
                    this.forDelete.Add(this.elixires[num]);
                }
            }
            if (this.forDelete.Count > 0)
            {
                for (int i = 0; i < this.forDelete.Count; i++)
                {
                    this.elixires.Remove(this.forDelete[i]);
                }
                this.forDelete.Clear();
                this.Disable();
            }
        }

        /// <summary>
        /// State of one effect: a bonus set with a finish time and indicator, a heal pool with a
        /// per-tick amount, and an optional booster id (-1 for none).
        /// </summary>
        public class ElixirOnPersonInfo
        {
            /// <summary>
            /// Bonuses are applied on the first Recalc, not in the constructor.
            /// </summary>
            private bool bFirstRecalc = true;
            public int boosterId = -1;
            private bool canOver;
            public int elixirId = -1;
            private ILogger logger;
            private Dictionary<int, int> bonuses;
            private float bonusfinishTime;
            private IndicatorType indicator;
            private float lasthealtime;
            private bool haveBonus;
            private bool haveHeal;
            private int oneHealEffect;
            private int totalHealEffect;

            /// <summary>
            /// Builds a bonus-only effect for one stat, with no heal or booster, and elixirId left
            /// at -1.
            /// </summary>
            public ElixirOnPersonInfo(ServerPersonBehaviour person, ILogger logger, Assets.Scripts.CommonServerData.Entries.Stats stat, int value, float duration)
            {
                this.logger = logger;
                this.haveHeal = false;
                this.haveBonus = true;
                this.bonuses = new Dictionary<int, int>();
                this.bonuses[(int) stat] = value;
                this.bonusfinishTime = Time.time + duration;
            }

            public ElixirOnPersonInfo(Assets.Scripts.CommonServerData.Entries.ItemElixir elixir, ServerPersonBehaviour person, ILogger logger)
            {
                this.logger = logger;
                this.elixirId = elixir.ItemId;
                // For boosters, an equipped BoosterDuration bonus adds seconds: a Duration of 60
                // with a bonus of 30 ends 90 seconds from now.
                this.bonusfinishTime = Time.time + elixir.Duration;
                this.indicator = elixir.indicatorType;
                if (elixir.ElixirType == Assets.Scripts.CommonServerData.Entries.ElixirType.Booster)
                {
                    Booster booster = ((object) elixir) as Booster;
                    // Any other type leaves boosterId at -1, so no booster is added or later
                    // removed.
                    if (booster != null)
                    {
                        this.boosterId = booster.BoosterId;
                    }
                    int num = 0;
                    if (person.HaveEquipBonus(Assets.Scripts.CommonServerData.Entries.Stats.BoosterDuration, out num))
                    {
                        this.bonusfinishTime += (float) num;
                    }
                }
                if (this.boosterId != -1)
                {
                    // Applied at creation, unlike bonuses, and removed by the owning behaviour on
                    // expiry or DisableAll.
                    person.AddBooster(this.boosterId);
                }
                this.haveHeal = elixir.restoreHP != null;
                if (this.haveHeal)
                {
                    if (elixir.restoreHP.HealthValue > 0)
                    {
                        this.oneHealEffect = elixir.restoreHP.HealthValue;
                        // Flat heal per tick, with the pool sized for one tick per second: 5 per
                        // tick over 10 seconds gives a pool of 50.
                        this.totalHealEffect = this.oneHealEffect * elixir.Duration;
                    }
                    else
                    {
                        // Percent heal: MaxHealth 200 and TotalPercent 50 give a pool of 100, and
                        // RestoringSpeed 20 gives 20 per tick; integer division truncates both.
                        this.totalHealEffect = (person.MaxHealth * elixir.restoreHP.TotalPercent) / 100;
                        this.oneHealEffect = (this.totalHealEffect * elixir.restoreHP.RestoringSpeed) / 100;
                    }
                    if (logger != null)
                    {
                        logger.Send("set heal effect " + this.totalHealEffect + " " + this.oneHealEffect);
                    }
                }
                this.bonuses = elixir.GetBonusList();
                this.haveBonus = elixir.HaveBonuses;
            }

            public bool needRemove
            {
                get
                {
                    // True once both the bonus and the heal have ended, and the behaviour then
                    // drops the record.
                    return (!this.haveBonus && !this.haveHeal);
                }
            }

            public void clearBonuses(ServerPersonBehaviour person)
            {
                // The haveBonus flag ensures the bonuses and the indicator stack are removed at
                // most once.
                if (this.haveBonus)
                {
                    person.RemoveBonuses(this.bonuses);
                    person.indicators.ColorCircleRemoveStack(this.indicator);
                    this.haveBonus = false;
                }
            }

            internal void Recalc(ServerPersonBehaviour person)
            {
                if (this.bFirstRecalc)
                {
                    if (this.haveBonus)
                    {
                        person.AddBonuses(this.bonuses);
                        person.indicators.ColorCircleAddStack(this.indicator);
                    }
                    this.bFirstRecalc = false;
                }
                if (!this.needRemove)
                {
                    // The bonus ends only once the time is strictly past its finish time.
                    if (this.haveBonus && (Time.time > this.bonusfinishTime))
                    {
                        person.RemoveBonuses(this.bonuses);
                        person.indicators.ColorCircleRemoveStack(this.indicator);
                        this.haveBonus = false;
                    }
                    // Heals at most once a second; lasthealtime starts at 0 so the first tick
                    // comes immediately, and a dead person keeps the pool untouched.
                    if (this.haveHeal && ((Time.time > (this.lasthealtime + 1f)) && !person.bDead))
                    {
                        if (this.totalHealEffect <= 0)
                        {
                            this.haveHeal = false;
                            if (this.logger != null)
                            {
                                this.logger.Send("reset heal effect totalHealEffect = " + this.totalHealEffect);
                            }
                        }
                        else if (this.canOver)
                        {
                            // Takes no more than what is left: a pool of 50 with 20 per tick heals
                            // 20, 20 and then 10.
                            int healValue = Math.Min(this.totalHealEffect, this.oneHealEffect);
                            this.totalHealEffect -= healValue;
                            person.HealPerson(healValue, this.canOver);
                            this.lasthealtime = Time.time;
                        }
                        else if ((person.Health >= person.MaxHealth) || (this.totalHealEffect <= 0))
                        {
                            this.haveHeal = false;
                            if (this.logger != null)
                            {
                                this.logger.Send("reset heal effect totalHealEffect = " + this.totalHealEffect);
                            }
                        }
                        else
                        {
                            int num2 = Math.Min(this.totalHealEffect, this.oneHealEffect);
                            this.totalHealEffect -= num2;
                            person.HealPerson(num2, this.canOver);
                            this.lasthealtime = Time.time;
                        }
                    }
                }
            }
        }
    }
}
