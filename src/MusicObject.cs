/*
 * Holds one clip's inspector settings; the owning track or stinger creates its GameObject and
 * AudioSource at runtime.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class MusicObject
{
    public string name;
    public AudioClip audioClip;

    [HideInInspector]
    public AudioSource audioSource;

    [HideInInspector]
    public GameObject gameObject;

    public AudioMixerGroup audioMixerGroup;

    public float panStereo;
    public float reverbZoneMix;
}
