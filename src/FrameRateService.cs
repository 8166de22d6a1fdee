using System;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
///     This class measures the mean frame rate and provides the FPS status
///     to the performance manager
/// </summary>
public class FrameRateService : IInitializable
{
	public const float NORMAL_FRAMERATE_THRESHOLD = 45f;
	public const float LOW_FRAMERATE_THRESHOLD = 18f;
	public const int PERFORMANCE_CHANGE_THROTTLE = 20;

	//seconds to keep the framerate constant

	[Inject(Id = "Root")] private readonly GameObject root;
	[Inject] private readonly UIState uiState;

	public ReactiveProperty<float> FramesPerSecond = Observable.Never<float>().ToReactiveProperty();
	public ReactiveProperty<FrameRateStatus> FrameRatePerformance; //provides the framerate status to the performance manager

	private float[] deltaTimes = new float[16]; //16 is an arbitrary value choosen to alleviate small fps notches from profile changes 
	private int deltaTimeIndex;

	public void Initialize()
	{
		// Frames are sampled only while no menu is open, so menu frames never enter the average.
		Observable.EveryUpdate() //every update calculate fps value and assing it to reactive property
		          .CombineLatest(uiState.MenuOrParentMenuOpen, (_, m) => m)
		          .Where(m => !m)
		          .Subscribe(_ => { AddFrameDeltaTime(Time.deltaTime); })
		          .AddTo(root);
		// Values between 18 and 45 are dropped, so the status keeps its last value in that range
		// instead of flipping back and forth.
		FrameRatePerformance = FramesPerSecond.Where(fps => fps < LOW_FRAMERATE_THRESHOLD || fps >= NORMAL_FRAMERATE_THRESHOLD) //lets not spam with every change
		                                      .Select(fps => fps < LOW_FRAMERATE_THRESHOLD ? FrameRateStatus.LOW : FrameRateStatus.NORMAL)
		                                      .DistinctUntilChanged() //a new mean of the same status does not restart the throttle
		                                      .Throttle(TimeSpan.FromSeconds(PERFORMANCE_CHANGE_THROTTLE)) //every x seconds
		                                      .StartWith(FrameRateStatus.NORMAL) //treat initial status as a normal one
		                                      .DistinctUntilChanged().ToReactiveProperty();
		//UI Manager Open - so we will hold the Framerate to not trigger performance manager
		uiState.MenuOrParentMenuOpen.Where(m => m).Subscribe(_ =>
		                                                     {
			                                                     FramesPerSecond.Value =
				                                                     NORMAL_FRAMERATE_THRESHOLD; //hold framerate to normal level
		                                                     });
	}

	// Mean FPS
	private void AddFrameDeltaTime(float deltaTime)
	{
		// Every 16 frames the buffer fills, the index wraps to 0 and a new mean is published.
		deltaTimes[deltaTimeIndex++] = deltaTime;
		if (deltaTimeIndex >= deltaTimes.Length)
		{
			deltaTimeIndex = 0;
			PublishFrameRateValue();
		}
	}

	private void PublishFrameRateValue()
	{
		float sum = 0f;
		for (int i = 0; i < deltaTimes.Length; i++)
		{
			sum += deltaTimes[i];
		}

		// Frames divided by total time; for example 16 frames over 0.32 s gives 50 fps.
		FramesPerSecond.Value = deltaTimes.Length / sum;
	}
}
