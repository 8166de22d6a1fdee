/*
 * Each frame writes the average frame rate into the attached Text, followed by the low and high
 * rates in brackets.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;

[RequireComponent(typeof(Text))]
public class UIFps : MonoBehaviour {

	Text m_text;

	protected void Start () {
		m_text = GetComponent<Text>();
		
	}
	
	protected void Update () {

		m_text.text = FrameRateCounter.AvgFps.ToString("00.00 ") + 
			"["+FrameRateCounter.LowFps.ToString("00.00")+"/"+FrameRateCounter.HighFps.ToString("00.00")+"]";

	}

}
