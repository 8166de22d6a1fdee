/*
 * Counts a currency label from a reward's Before value up to its After value, one Update step per
 * frame. Starting a new roll or calling ForceEnd first snaps the text to the current reward's
 * final value. The text shows an integer, or a two-decimal big number for multiply rewards.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyRunner : MonoBehaviour
{
	[SerializeField]
	private Text VisualCurrencyText;

	private RewardGiven m_rollingReward;

	private bool m_roll;

	private Big.BigDouble m_rollTarget = 0L;

	private Big.BigDouble m_rollValue = 0L;

	private Big.BigDouble m_rollSpeed = 0L;

	public void SetupVisualCurrency(string s)
	{
		ResetRollSequenceVariables();
		VisualCurrencyText.text = s;
	}

	private void ResetRollSequenceVariables()
	{
		m_roll = false;
		m_rollTarget = 0L;
		m_rollValue = 0L;
		m_rollSpeed = 0L;
		m_rollingReward = null;
	}

	public void SetRollResourceText(RewardGiven r)
	{
		if (m_rollingReward != null)
		{
			m_rollValue = m_rollingReward.After;
			SetResourceText(m_rollValue);
		}
		m_rollingReward = r;
		m_rollTarget = r.After;
		m_rollValue = r.Before;
		// Speed is twice the gain per second, so a roll lasts about half a second: Before 100 and
		// After 300 give 400 per second.
		m_rollSpeed = (r.After - r.Before) * 2L;
		SetResourceText(m_rollValue);
		m_roll = true;
	}

	public void ForceEnd()
	{
		if (m_rollingReward != null)
		{
			m_rollValue = m_rollingReward.After;
			SetResourceText(m_rollValue);
			ResetRollSequenceVariables();
		}
	}

	private void Update()
	{
		if (m_roll && m_rollingReward != null)
		{
			m_rollValue += m_rollSpeed * (double)Time.deltaTime;
			// Clamps overshoot to the target so the equality check below can stop the roll.
			m_rollValue =  (m_rollValue < m_rollTarget) ? m_rollValue : m_rollTarget;
			SetResourceText(m_rollValue);
			if (m_rollValue == m_rollTarget)
			{
				m_roll = false;
			}
		}
	}

	private void SetResourceText(Big.BigDouble b)
	{
		// Depends on m_rollingReward being set; SetupVisualCurrency writes its text directly
		// instead.
		VisualCurrencyText.text = (!RewardExt.isMultiplyReward(m_rollingReward.Reward)) ? b.ToInt().ToString() : Big.BigString.ToString(b.Floor(2), 2);
	}
}
