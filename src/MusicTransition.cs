/*
 * Describes a switch from one MusicTrack to another with an integer fade time.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class MusicTransition
{
    public string name;

    public MusicTrack transitionFrom;
    public MusicTrack transitionTo;

    public int transitionFadeTime;
}
