using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;
using Zenject;

public class TutorialSetActive : MonoBehaviour
{
	[Inject] private PlayerData m_playerData;
	[Inject] private TutorialService tutorialService;

	[SerializeField] private string Step;
	[SerializeField] private TutorialSetActiveOp Op;
	[SerializeField] private float m_delay;

	private int StepIndex;

	[Inject]
	protected void Init()
	{

		// FindIndex returns -1 when Step is not in TutorialData, and the assert below flags that.
		StepIndex = tutorialService.TutorialData.FindIndex(data => data == Step);

		Debug.Assert(StepIndex >= 0, "Tutorial step " + Step + " not found in " + gameObject.name + ", data is broken");
			

		/*
		 * This code makes sure that the tutorial is at the same step as the one specified by this monobehavior
		 *
		 * Then awaits m_delay seconds and returns true
		 *
		 * The actual CombineLatest performs an AND on both events being true
		 */

		var turnOn = m_playerData.TutorialStep.Select(step => IsVisible(step))
			.Select(isOn => isOn ? Observable.Return(true).Delay(TimeSpan.FromSeconds(m_delay)) : Observable.Return(false)).Switch();
		// Plain visibility without the delay; ANDing it with turnOn hides the object immediately
		// when the step leaves the range, while showing it still waits m_delay seconds.
		var visible = m_playerData.TutorialStep.Select(step => IsVisible(step));

		visible.CombineLatest(turnOn, (a, b) => a && b).DistinctUntilChanged().TakeUntilDestroy(gameObject).SubscribeToActive(gameObject)
			.AddTo(this);

	}

	/// <summary>
	/// Unknown ops always hide the object.
	/// </summary>
	private bool IsVisible(int step)
	{
		switch (Op)
		{
				case TutorialSetActiveOp.Equals:
					return step == StepIndex;
				case TutorialSetActiveOp.GreaterOrEq:
					return step >= StepIndex;
				case TutorialSetActiveOp.Greater:
					return step > StepIndex;
				case TutorialSetActiveOp.Smaller:
					return step < StepIndex;
				default:
					return false;
		}
	}

}
