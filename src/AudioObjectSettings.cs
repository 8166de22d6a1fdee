/*
 * Serializable set of playback options, editable in the Unity inspector when held by a component;
 * the class only stores these values and applies none of them itself.
 */
using UnityEngine;

[System.Serializable]
public class AudioObjectSettings
{
    public bool playOnAwake = false;
    public bool mute = false;
    public bool ignoreListenerVolume = false;
    public bool ignoreListenerPause = false;
    public bool bypassEffects = false;
    public bool bypassListenerEffects = false;
    public bool bypassReverbZones = false;
    public float maxTriggers = -1;
    public float timesTriggered = 0;
    public bool loop = false;
    public int numberOfLoops = 0;
    public double initialDelayTime = 0.0;
    public bool randomiseStartSeekTime = false;
}
