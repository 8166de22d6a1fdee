/*
 * Turns pointer input on this object into tap and drag signals for the tapping service and plays
 * tap feedback. Start adds UniRx pointer triggers: pointer-enter events count as taps, drag events
 * feed gesture tracking, and pointer-exit events end a gesture. Each tap starts a slerp effect at
 * its world position, and each UncappedTapLikes value shows a pooled floating label. Drags become
 * distance-and-time deltas between consecutive pointer positions.
 */
using System;
using System.Collections.Generic;
using Big;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class TappingProfitManager : MonoBehaviour {
	[Inject] private TappingService tappingService;
	
	public SlerpManager slerpManager;

	[SerializeField] private PoolManager tapLikeParticlePool;
	[SerializeField] private Transform tapLikeParticleNode;

	private IObservable<PointerEventData> Taps;
	private IObservable<PointerEventData> Drags;
	private IObservable<PointerEventData> Ends;

	private Vector3 m_pos = new Vector3();
	private HashSet<int> DraggingPointerIds = new HashSet<int>();
	private Vector3 ParticleOffsetScale = Vector3.zero;

	private void Start()
	{
		Taps = gameObject.AddComponent<ObservablePointerEnterTrigger>().OnPointerEnterAsObservable();
		Taps
			.Subscribe(_ =>
			{
				tappingService.Taps.OnNext(true);
			})
			.AddTo(this);
		Drags = gameObject.AddComponent<ObservableDragTrigger>().OnDragAsObservable();
		Ends = gameObject.AddComponent<ObservablePointerExitTrigger>().OnPointerExitAsObservable();

		bindTapParticles();
		
		SetupDragHandlers(Taps, Drags, Ends)
			.Subscribe(dd =>
			{
				tappingService.DragDeltas.OnNext(dd);
			})
			.AddTo(this);
	}

	private void bindTapParticles()
	{
		Taps
			.Select(ped => Camera.main.ScreenToWorldPoint(ped.position))
			.Subscribe(pos => {
				m_pos.x = pos.x;
				m_pos.y = pos.y;
				// The screen point is converted before the depth is fixed 2 units past the near
				// clip plane, and the same point is given as both slerp arguments.
				m_pos.z = Camera.main.nearClipPlane + 2f;
				slerpManager.SlerpFromWorld(m_pos, m_pos);
			})
			.AddTo(this);

		tappingService.UncappedTapLikes
			.Subscribe(TriggerTapLikeParticle)
			.AddTo(this);
	}

	/// <summary>
	/// Offsets the label by a random factor in [-1, 1] per axis, scaled by the maximum offset; z
	/// stays zero, so depth is unchanged. The label hides after half a second.
	/// </summary>
	private void TriggerTapLikeParticle(BigDouble amount) {
		ParticleOffsetScale.x = UnityEngine.Random.Range(-1.0f, 1.0f);
		ParticleOffsetScale.y = UnityEngine.Random.Range(-1.0f, 1.0f);
        
		var particle = tapLikeParticlePool.GetPooledComponent<TapLikeParticle>();
		particle.tapLikeAmount.text = TappingService.FormatLikesPerTap(amount);
		particle.transform.position = tapLikeParticleNode.position + Vector3.Scale(GameSettings.MAX_TAP_LIKE_PARTICLE_OFFSET, ParticleOffsetScale);
		particle.gameObject.SetActive(true);

		Observable.Timer(TimeSpan.FromSeconds(0.5))
			.Subscribe(_ =>
			{
				particle.gameObject.SetActive(false);
			}).AddTo(this);
	}
	
	/// <summary>
	/// A gesture starts on a tap, or on a drag while no pointer is tracked, and the tracked set is
	/// reset to that pointer. Its own drags are followed until that pointer exits, which removes
	/// its id. Switch drops the old gesture when a new one starts. Pairwise needs two frames, so
	/// the first delta comes on the first drag after the start.
	/// </summary>
	private IObservable<DragDelta> SetupDragHandlers(
		IObservable<PointerEventData> starts,
		IObservable<PointerEventData> drags,
		IObservable<PointerEventData> ends)
	{
		return Observable.Merge(
				starts,
				drags.Where(ped => DraggingPointerIds.Count == 0)
			)
			.Do(ped =>
			{
				DraggingPointerIds.Clear();
				DraggingPointerIds.Add(ped.pointerId);
			})
			.Select(startPed =>
			{
				return drags.StartWith(startPed)
					.Where(dragPed => startPed.pointerId == dragPed.pointerId)
					.TakeUntil(ends.Where(endPed => endPed.pointerId == startPed.pointerId)
						.Do(ped => DraggingPointerIds.Remove(ped.pointerId))
					)
					.Select(PointerEventToDragFrame)
					.Pairwise();
			})
			.Switch()
			.Select(p =>
			{
				return new DragDelta(Vector3.Distance(p.Current.worldPosition, p.Previous.worldPosition), p.Current.time - p.Previous.time);
			});
	}

	private DragFrame PointerEventToDragFrame(PointerEventData ped)
	{
		return new DragFrame(Camera.main.ScreenToWorldPoint(ped.position), Time.time);
	}
}
