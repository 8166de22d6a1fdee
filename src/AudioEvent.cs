// The game's audio toolkit: one audio event, queued on AudioController and handed to the listeners
// registered for its name.
using UnityEngine;

public class AudioEvent : IEvent
{
    /// <summary>GetAudioEventAction of an event that carries no action (a name or a value only).</summary>
    public const int NO_ACTION = -1;

    readonly string name;
    readonly int action;
    readonly GameObject parentGameObject;
    readonly float floatParameter;

    /// <summary>A name only: music listeners react to the name itself.</summary>
    public AudioEvent(string name) : this(name, NO_ACTION, null, 0f)
    {
    }

    public AudioEvent(string name, AUDIOEVENTACTION action) : this(name, (int)action, null, 0f)
    {
    }

    /// <summary>The parent is the object the sound belongs to; null for none.</summary>
    public AudioEvent(string name, AUDIOEVENTACTION action, GameObject parent) : this(name, (int)action, parent, 0f)
    {
    }

    /// <summary>A value for the listeners of that name, such as a volume or a pitch.</summary>
    public AudioEvent(string name, float value) : this(name, NO_ACTION, null, value)
    {
    }

    public AudioEvent(string name, float value, GameObject parent) : this(name, NO_ACTION, parent, value)
    {
    }

    AudioEvent(string name, int action, GameObject parent, float value)
    {
        this.name = name;
        this.action = action;
        this.parentGameObject = parent;
        this.floatParameter = value;
    }

    public string GetName()
    {
        return name;
    }

    public GameObject GetParentGameObject()
    {
        return parentGameObject;
    }

    public int GetAudioEventAction()
    {
        return action;
    }

    public string GetAudioEventActionString()
    {
        return action == NO_ACTION ? string.Empty : ((AUDIOEVENTACTION)action).ToString();
    }

    public float GetAudioFloatParameter()
    {
        return floatParameter;
    }
}
