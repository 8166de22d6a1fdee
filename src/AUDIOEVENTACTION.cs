// The game's audio toolkit: what an audio event asks of the sounds registered under its name.

/// <summary>
/// Serialized by value in the triggers' inspector fields, so new values belong at the end.
/// </summary>
public enum AUDIOEVENTACTION
{
    Play, Stop
}
