/// <summary>
/// Records a change of state together with the state before it and a tick timestamp. Resuming means
/// PLAYING directly after PAUSED, while pausing and playing look only at the new state.
/// </summary>
public class ApplicationStateTransition {
	public enum State { 
		INITIALIZING = 0,
		PLAYING = 1, 
		PAUSED = 2 
	}; 

	public State newState;
	public State previousState;
	public long timestampTicks;

	public ApplicationStateTransition (State newState, State previousState, long timestampTicks) {
		this.newState = newState;
		this.previousState = previousState;
		this.timestampTicks = timestampTicks;
	}

	public bool IsResuming(){
		return newState == State.PLAYING && previousState == State.PAUSED;
	}

	public bool IsPausing(){
		return newState == State.PAUSED;
	}

	public bool IsPlaying(){
		return newState == State.PLAYING;
	}
}
