/*
 * Holds one skill's runtime state (a discovered flag plus reactive active timer, recharge timer
 * and charged-round count) and rebuilds a state for every SkillSlot value from JSON.
 */
using System;
using System.Collections.Generic;
using UniRx;

public class SkillState {
	public bool Discovered;
	public ReactiveProperty<float> ActiveTimer = new ReactiveProperty<float>(0.0f);
	public ReactiveProperty<float> RechargeTimer = new ReactiveProperty<float>(0.0f);
	public ReactiveProperty<int> ChargedRounds = new ReactiveProperty<int>(3);

	public static Dictionary<SkillSlot, SkillState> JSONToSkillStates(JSONObject json) {
		var skillStates = new Dictionary<SkillSlot, SkillState>();

		foreach (SkillSlot slot in Enum.GetValues(typeof(SkillSlot))) {
			// Each slot is read under its enum name; the fallback builds a fresh state with both
			// timers at 0 and three charged rounds.
			var skillState = json.asCustom(slot.ToString(), JSONToSkillState, () => new SkillState());
			skillStates[slot] = skillState;
		}

		return skillStates;
	}

	public static SkillState JSONToSkillState(JSONObject json) {
		var skillState = new SkillState();
		skillState.ActiveTimer = new ReactiveProperty<float>(json.asFloat("ActiveTimer", () => 0.0f));
		skillState.RechargeTimer = new ReactiveProperty<float>(json.asFloat("RechargeTimer", () => 0.0f));
		skillState.ChargedRounds = new ReactiveProperty<int>(json.asInt("ChargedRounds", () => 3));
		// The fallbacks keep the field initializers' defaults.
		skillState.Discovered = json.asBool("Discovered", () => false);

		return skillState;
	}
}
