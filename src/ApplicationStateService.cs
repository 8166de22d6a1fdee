/*
 * Follows application pause and resume. Pausing freezes game time; each change of state is
 * published as a transition. On resume it invalidates local time and asks PlayFab for cloud time.
 * Once that time is applied, it republishes PLAYING. Loading shows whether any loading operation
 * is pending, this request included. Initialize must run before Loading is read.
 */
using Zenject;
using UnityEngine;
using System;
using UniRx;

public class ApplicationStateService : IInitializable {
	[Inject(Id = "Root")] GameObject root;
	[Inject] ExternalTimeService timeService;
	[Inject] PlayFabClient playFabClient;
	[Inject] PlayFabSaveLoad playFabSaveLoad;
	[Inject] GameSettings gameSettings;
	[Inject] BaseData baseData;
	[Inject] UIState uiState;

	public ReactiveProperty<ApplicationStateTransition> StateTransition = Observable.Never<ApplicationStateTransition>().ToReactiveProperty();
	public ReadOnlyReactiveProperty<bool> Loading;
	public ReactiveCollection<LoadingOperation> LoadingOperations = new ReactiveCollection<LoadingOperation>();

	ApplicationStateTransition.State currentState;
	IDisposable syncClock;

	public void Initialize(){
		// Passing true emits the current count at once, so Loading has a value right away, false
		// while the collection is empty.
		Loading = LoadingOperations.ObserveCountChanged(true)
			.Select(c => c > 0)
			.ToReadOnlyReactiveProperty();
		
		Observable.EveryApplicationPause()
			.Where(p => p == true)
			.Subscribe(_ => HandlePause())
			.AddTo(root);

		Observable.EveryApplicationPause()
			.Where(p => p == false)
			.Subscribe(_ => HandleResume())
			.AddTo(root);
	}

	public void HandleStart(){
		PublishState (ApplicationStateTransition.State.PLAYING);
		Time.timeScale = 1f;
	}

	void HandlePause(){
		// Disposing a pending time request runs its Finally, which sets timeScale to 1. The freeze
		// below must therefore come after this step.
		if (syncClock != null) {
			syncClock.Dispose();
			syncClock = null;
		}

		Time.timeScale = 0f;
		PublishState (ApplicationStateTransition.State.PAUSED);
	}

	void HandleResume(){
		var loadingOp = new LoadingOperation(LoadingOperation.Operation.PLAYFAB, "Focus_Gain_GetTime");
		// Loading stays true until Finally, or the catch below, removes this same instance;
		// removal matches by reference.
		LoadingOperations.Add (loadingOp);
		try {
			timeService.Invalidate ();
			syncClock = playFabClient.GetTime ()
				.CatchIgnore((Exception e) => { 
					playFabSaveLoad.LastOperationSuccessful.Value = false; 
				})
				.Finally(() => { 
					LoadingOperations.Remove(loadingOp);
					syncClock = null;
					Time.timeScale = 1f; 
				})
				.Subscribe(t => {
					// Passes the later of the last save and the cloud time, so the value is never
					// earlier than the save; for example, save 500 and cloud 400 give 500.
					timeService.ValidateWithCloudTime (Math.Max (baseData.LastSaved, t.Ticks));
					PublishState (ApplicationStateTransition.State.PLAYING);
				})
				.AddTo(root);
		} catch (System.Exception) { 
			LoadingOperations.Remove(loadingOp);
			syncClock = null;
			Time.timeScale = 1f;
			playFabSaveLoad.LastOperationSuccessful.Value = false; 
		}
	}
		
	void PublishState(ApplicationStateTransition.State newState){
		StateTransition.Value = new ApplicationStateTransition (newState, currentState, timeService.NowTicks());
		currentState = newState;
	}
}
