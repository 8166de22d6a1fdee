// The game's audio toolkit: the lifecycle point at which a trigger queues its audio event. (The file
// is not AUDIOEVENTTRIGGER.cs: that name and AudioEventTrigger.cs are one file where case is ignored.)

/// <summary>
/// Serialized by value in the triggers' inspector fields, so new values belong at the end.
/// </summary>
public enum AUDIOEVENTTRIGGER
{
    OnAwake, OnStart, OnEnable, OnDisable, OnDestroy
}
