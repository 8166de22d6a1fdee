/*
 * Runs the timed skills of each SkillSlot: it turns the per-slot timers and charge counts kept in
 * playerData.SkillStates into reactive flags (unlocked, active, available, disabled) and combined
 * multipliers, and keeps StackedSkills in step with which skills are running. Init builds all
 * these streams at injection. Initialize, which Zenject calls afterwards, starts a 0.2-second tick
 * that counts active time down and recharges spent charges. It also catches up recharges for time
 * spent away and clears active timers when the location changes. TriggerSkill1 to TriggerSkill4
 * each spend a charge to start a skill, and no path here raises a charge count past 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class SkillRunner : IInitializable
{
    /// <summary>
    /// This is both the period of the tick started in Initialize and the seconds added or removed
    /// per tick, so timers move by this fixed step rather than by measured time.
    /// </summary>
    public const float SKILL_UPDATE_INTERVAL = 0.2f;

    [Inject] private PlayerData playerData;
    [Inject] private GameSettings settings;
    [Inject] private ApplicationStateService applicationStateService;
    [Inject] private TimeService timeService;
    [Inject] private LevelRunner levelRunner;
    [Inject] private UIState uiState;

    [Inject(Id = "Root")]
    private GameObject root;
    
    /// <summary>
    /// These three are built in Init and stay null until then; see Init for how each is combined.
    /// </summary>
    public ReactiveProperty<float> SkillLPSMultiplier;
    public ReactiveProperty<float> SkillTapMultiplier;
    public ReactiveProperty<float> SkillLevelIntervalMultiplier;

    public ReactiveProperty<bool> AnySkillActive;
    public ReactiveProperty<bool> AnySkillOutOfCharges;
    /// <summary>
    /// These lists are indexed by (int)SkillSlot and built in Init.
    /// </summary>
    public List<ReactiveProperty<bool>> SkillsActive;
    public List<ReactiveProperty<bool>> SkillsAvailable;
    public List<ReactiveProperty<bool>> SkillsDisabled;
    public ReactiveProperty<bool> CriticalSkillActive;

    public Subject<bool> PlaySkillsIntro = new Subject<bool>();
    public Subject<bool> TutorialSkillUnlock = new Subject<bool>();
    public Subject<bool> SkillRecharges = new Subject<bool>();
    /// <summary>
    /// Holds the same ChargedRounds objects as playerData.SkillStates, so changing a count here
    /// changes player data too.
    /// </summary>
    public List<ReactiveProperty<int>> SkillCharges = new List<ReactiveProperty<int>>();
    public List<ReactiveProperty<bool>> SkillsUnlocked = new List<ReactiveProperty<bool>>();
    /// <summary>
    /// Holds the active slots with the most recently activated first; slots restored at load are
    /// ordered by remaining time, shortest first.
    /// </summary>
    public ReactiveCollection<SkillSlot> StackedSkills = new ReactiveCollection<SkillSlot>();
    
    /// <summary>
    /// Both lists share their timer objects with playerData.SkillStates.
    /// </summary>
    private List<ReactiveProperty<float>> ActiveTimers = new List<ReactiveProperty<float>>();
    private List<ReactiveProperty<float>> RechargeTimers = new List<ReactiveProperty<float>>();

    private ReactiveProperty<bool> SkillsBlocked;
    /// <summary>
    /// Active timers stop counting down while one of these menus is open; this is read through
    /// SkillsBlocked.
    /// </summary>
    private List<Menu> SkillsBLockedMenuStates = new List<Menu> {Menu.BossInit, Menu.BossComplete, Menu.BossLevelFail};

    /// <summary>
    /// Emits the triggered slot with the charges left after one is spent.
    /// </summary>
    public Subject<Tuple<SkillSlot, int>> SkillActivated = new Subject<Tuple<SkillSlot, int>>();

    /// <summary>
    /// Runs once field injection is done, before Initialize; everything Initialize and the triggers
    /// read is built here.
    /// </summary>
    [Inject]
    private void Init()
    {
        for (int i = 0; i < Enum.GetNames(typeof(SkillSlot)).Length; i++)
        {
            // The loop variable is copied so each lambda keeps its own slot index rather than the
            // final value of i.
            int index = i;
            // A slot unlocks once the level number reaches its entry in SkillUnlockLevels, so that
            // array needs an entry for every slot.
            SkillsUnlocked.Add(playerData.Level.LevelNumber.Select(ln => ln >= settings.SkillUnlockLevels[index]).ToReactiveProperty());
            
            SkillState state = playerData.SkillStates[(SkillSlot)i];
            ActiveTimers.Add(state.ActiveTimer);
            RechargeTimers.Add(state.RechargeTimer);
            SkillCharges.Add(state.ChargedRounds);
        }

        // Rebuilds the stack from saved state with the shortest remaining time first; timers of 0,
        // 8 and 3 give the two slots with 3 then 8.
        IEnumerable<SkillSlot> list = playerData.SkillStates.Where(e => e.Value.ActiveTimer.Value > Mathf.Epsilon).ToList().OrderBy(s => s.Value.ActiveTimer.Value).Select(e => e.Key);
        foreach (SkillSlot slot in list)
        {
            StackedSkills.Add(slot);
        }

        // A slot counts as active only while its timer is above zero.
        SkillsActive = ActiveTimers.Select(timer => timer.Select(t => t > 0f).DistinctUntilChanged().ToReactiveProperty()).ToList();
        
        // True while the second or fourth slot is active.
        CriticalSkillActive = SkillsActive[1].CombineLatest(SkillsActive[3], (s2, s4) => s2 || s4).ToReactiveProperty();
        
        AnySkillActive = SkillsActive.Select(r => r.AsObservable()).CombineLatest().Select(actives => actives.Any(a => a)).ToReactiveProperty();
        // Disabled means no charges left and not running, so a running skill on its last charge
        // only becomes disabled when its timer ends.
        SkillsDisabled = SkillsActive.Zip(SkillCharges, (active, charges) => active.CombineLatest(charges, (a, c) => c == 0 && !a).ToReactiveProperty()).ToList();
        // Available needs a timer under Mathf.Epsilon, an unlocked slot and at least one charge.
        // Triggering sets the timer, so the same skill cannot start again until it finishes.
        SkillsAvailable = ActiveTimers.Zip(SkillsUnlocked, (timer, unlocked) => timer.CombineLatest(unlocked, (t, u) => t < Mathf.Epsilon && u)).Zip(SkillCharges, (unlockedAndAvailable, charged) => unlockedAndAvailable.CombineLatest(charged, (u, c) => u && c > 0).ToReactiveProperty()).ToList();

        // Locked slots are left out here, so a never-unlocked slot with zero charges does not
        // count as out of charges.
        List<ReactiveProperty<bool>> outOfCharges = SkillsDisabled.Zip(SkillsUnlocked, (d, u) => d.CombineLatest(u, (disabled, unlocked) => disabled && unlocked).ToReactiveProperty()).ToList();
        AnySkillOutOfCharges = outOfCharges.Select(r => r.AsObservable()).CombineLatest().Select(socs => socs.Any(s => s)).ToReactiveProperty();
        
        // Gives one flat multiplier whenever any skill is active; with two skills active it is
        // still settings.SkillIntervalMultiplier.
        SkillLevelIntervalMultiplier = SkillsActive.Aggregate((l, r) => l.CombineLatest(r, (a1, a2) => a1 || a2).ToReactiveProperty()).Select(a => !a ? 1f : settings.SkillIntervalMultiplier).ToReactiveProperty();
        // Inactive slots contribute 1, so the multipliers of active slots multiply together:
        // values 2 and 3 on two active slots give 6. Zip stops at the shorter sequence, so slots
        // beyond the settings array never contribute.
        SkillLPSMultiplier = SkillsActive.Zip(settings.SkillLPSMultipliers, (a, m) => a.Select(active => !active ? 1f : m)).Aggregate((l, r) => l.CombineLatest(r, (m1, m2) => m1 * m2)).ToReactiveProperty();
        SkillTapMultiplier = SkillsActive.Zip(settings.SkillTapMultipliers, (a, m) => a.Select(active => !active ? 1f : m)).Aggregate((l, r) => l.CombineLatest(r, (m1, m2) => m1 * m2)).ToReactiveProperty();

        for (int i = 0; i < Enum.GetNames(typeof(SkillSlot)).Length; i++)
        {
            int s = i;
            // ReactiveProperty replays its current value on subscribe, so a slot already restored
            // into StackedSkills hits the Contains check and is not added twice.
            SkillsActive[i]
                .Where(a => a)
                .Select(_ => (SkillSlot)s)
                .Subscribe(slot =>
                {
                    if (!StackedSkills.Contains(slot))
                    {
                        StackedSkills.Insert(0, slot);
                    }
                }).AddTo(root);
            SkillsActive[i]
                .Where(a => !a)
                .Select(_ => (SkillSlot)s)
                .Subscribe(slot =>
                {
                    // Removing a slot that is not in the stack does nothing, so the initial false
                    // replay has no effect.
                    StackedSkills.Remove(slot);
                }).AddTo(root);
        }

        SkillsBlocked =  uiState.MenuOpen.Select(m => SkillsBLockedMenuStates.Contains(m)).ToReactiveProperty();
    }

    public void Initialize()
    {
        // A LastSaved of zero or less means there is no saved time to catch up from.
        if (playerData.LastSaved > 0L)
        {
            AdjustForTimeAway();
        }

        Observable.Interval(TimeSpan.FromSeconds(SKILL_UPDATE_INTERVAL)).Subscribe(_ =>
        {
            UpdateSkillBoostTimers(SKILL_UPDATE_INTERVAL);
        }).AddTo(root);

        applicationStateService.StateTransition
            .Where(t => t.IsResuming())
            .Where(_ => playerData.LastSaved > 0L)
            .Subscribe(_ => 
            {
                AdjustForTimeAway();
            }).AddTo(root);

        // Pairwise skips the first location because it needs two values, and DelayFrame defers the
        // timer reset by one frame.
        playerData.Location
            .Pairwise()
            .Where(p => p.Previous != p.Current)
            .DelayFrame(1)
            .Subscribe(_ =>
            {
                ResetSkillTimers();
            }).AddTo(root);
    }

    /// <summary>
    /// Only emits on SkillRecharges; charge counts change in RechargeSkills, not here.
    /// </summary>
    public void TriggerSkillRecharge()
    {
        SkillRecharges.OnNext(true);
    }

    public ReactiveProperty<bool> SkillUnlocked(SkillSlot slot)
    {
        // These getters index the lists built in Init by the slot's enum value.
        return SkillsUnlocked[(int) slot];
    }
    
    public ReactiveProperty<bool> SkillActive(SkillSlot slot)
    {
        return SkillsActive[(int) slot];
    }
    
    public ReactiveProperty<bool> SkillAvailable(SkillSlot slot)
    {
        return SkillsAvailable[(int) slot];
    }
    
    public ReactiveProperty<bool> SkillDisabled(SkillSlot slot)
    {
        return SkillsDisabled[(int) slot];
    }

    public void TriggerSkill1()
    {
        // Setting the timer to the slot's duration flips SkillsActive to true and pushes the slot
        // onto StackedSkills. The availability check guarantees a charge is left, so the count
        // cannot go below zero here.
        if (SkillAvailable(SkillSlot.SKILL_SLOT_ONE).Value)
        {
            playerData.SkillStates[SkillSlot.SKILL_SLOT_ONE].ActiveTimer.Value = settings.SkillDurations[0];
            playerData.SkillStates[SkillSlot.SKILL_SLOT_ONE].Discovered = true;
            SkillCharges[0].Value -= 1;
            SkillActivated.OnNext(new Tuple<SkillSlot, int>(SkillSlot.SKILL_SLOT_ONE, SkillCharges[0].Value));
        }
    }

    public void TriggerSkill2()
    {
        // Works like TriggerSkill1, using index 1 of each array.
        if (SkillAvailable(SkillSlot.SKILL_SLOT_TWO).Value)
        {
            playerData.SkillStates[SkillSlot.SKILL_SLOT_TWO].ActiveTimer.Value = settings.SkillDurations[1];
            playerData.SkillStates[SkillSlot.SKILL_SLOT_TWO].Discovered = true;
            SkillCharges[1].Value -= 1;
            SkillActivated.OnNext(new Tuple<SkillSlot, int>(SkillSlot.SKILL_SLOT_TWO, SkillCharges[1].Value));
        }
    }

    public void TriggerSkill3()
    {
        if (SkillAvailable(SkillSlot.SKILL_SLOT_THREE).Value)
        {
            playerData.SkillStates[SkillSlot.SKILL_SLOT_THREE].ActiveTimer.Value = settings.SkillDurations[2];
            playerData.SkillStates[SkillSlot.SKILL_SLOT_THREE].Discovered = true;
            SkillCharges[2].Value -= 1;
            SkillActivated.OnNext(new Tuple<SkillSlot, int>(SkillSlot.SKILL_SLOT_THREE, SkillCharges[2].Value));
        }
    }

    public void TriggerSkill4()
    {
        if (SkillAvailable(SkillSlot.SKILL_SLOT_FOUR).Value)
        {
            playerData.SkillStates[SkillSlot.SKILL_SLOT_FOUR].ActiveTimer.Value = settings.SkillDurations[3];
            playerData.SkillStates[SkillSlot.SKILL_SLOT_FOUR].Discovered = true;
            SkillCharges[3].Value -= 1;
            SkillActivated.OnNext(new Tuple<SkillSlot, int>(SkillSlot.SKILL_SLOT_FOUR, SkillCharges[3].Value));
        }
    }

    public void ResetSkillTimers()
    {
        for (int i = 0; i < Enum.GetNames(typeof(SkillSlot)).Length; i++)
        {
            // Zeroing a timer ends the running skill, drops it from StackedSkills and lets
            // recharging resume on the next tick.
            ActiveTimers[i].Value = 0f;
        }
    }

    public void RechargeSkills(bool fullRecharge = false)
    {
        for (int i = 0; i < Enum.GetNames(typeof(SkillSlot)).Length; i++)
        {
            // Locked slots are skipped.
            if (SkillsUnlocked[i].Value == false)
                continue;
            
            RechargeTimers[i].Value = 0f;
            // A partial recharge adds one charge up to 3, so 2 becomes 3 and 3 stays 3; a full
            // recharge sets 3. The recharge timer restarts either way.
            int newCharges = !fullRecharge ? Math.Min(SkillCharges[i].Value + 1, 3) : 3;
            SkillCharges[i].Value = newCharges;
        }
    }

    public void AdjustForTimeAway()
    {
        // The gap between now and the last save is read as TimeSpan ticks of 100 nanoseconds.
        float secsAway = (float)TimeSpan.FromTicks(timeService.NowTicks() - playerData.LastSaved).TotalSeconds;
        AdjustForTimeAway(secsAway);
    }

    public void AdjustForTimeAway(float secsAway)
    {
        foreach (SkillSlot slot in (SkillSlot[]) Enum.GetValues(typeof(SkillSlot)))
        {
            // Each slot gets the full time away; only recharge timers and charges change, and
            // active timers stay as saved.
            float remainingSecsAway = secsAway;
            SkillState state = playerData.SkillStates[slot];
            int cooldown = settings.SkillCooldowns[(int) slot];
            // With a cooldown of 60, a timer of 20, 1 charge and 130 seconds away, the first round
            // uses 40 (charges 2, 90 left). The second uses 60 (charges 3) and the loop ends, so
            // the last 30 seconds are dropped. Away only 30 seconds, the timer would become 50.
            while (remainingSecsAway > Mathf.Epsilon && state.ChargedRounds.Value < 3)
            {
                float rechargeTimer = state.RechargeTimer.Value;
                float remainingCooldown = cooldown - rechargeTimer;
                if (remainingSecsAway >= remainingCooldown)
                {
                    remainingSecsAway -= remainingCooldown;
                    state.RechargeTimer.Value = 0f;
                    state.ChargedRounds.Value += 1;
                }
                else
                {
                    state.RechargeTimer.Value += remainingSecsAway;
                    remainingSecsAway = 0f;
                }
            }
        }
    }

    private void UpdateSkillBoostTimers(float delta)
    {
        // Each slot either spends active time or recharges on a tick, never both.
        for (int i = 0; i < ActiveTimers.Count; i++)
        {
            var active = ActiveTimers[i];
            var charges = SkillCharges[i];

            // Time in an active skill counts only when no boss menu is open. A skill that is
            // active but blocked does not recharge either: only an inactive skill recharges.
            if (active.Value > Mathf.Epsilon && !SkillsBlocked.Value)
            {
                // The timer can drop below zero, as 0.1 minus 0.2 gives -0.1, which SkillsActive
                // still reads as inactive.
                ActiveTimers[i].Value -= delta;
            }
            else if (active.Value <= Mathf.Epsilon && charges.Value < 3)
            {
                var recharged = RechargeTimers[i];
                if (recharged.Value < settings.SkillCooldowns[i])
                {
                    recharged.Value += delta;
                    // Any overshoot is dropped when the charge is granted: with a cooldown of 5
                    // and 4.9 accumulated, the next tick reaches 5.1 and resets to 0. That makes
                    // about 25 ticks of 0.2 seconds per charge.
                    if (recharged.Value >= settings.SkillCooldowns[i])
                    {
                        charges.Value += 1;
                        recharged.Value = 0f;
                    }
                }
            }
        }
    }
}
