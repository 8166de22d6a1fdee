// The game's audio toolkit: loads clips by name and plays them as one-shot sounds.
using System;
using UniRx;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

public class AudioService
{
    [Inject] AudioLoader loader;
    [Inject(Id = "Root")] GameObject root;

    public IObservable<AudioClip> Clip(string name)
    {
        return loader.Load(name);
    }

    /// <summary>
    /// Each sound gets its own source, removed once the clip has played, so sounds can overlap.
    /// A clip not loaded yet (null) plays nothing.
    /// </summary>
    public void Play(AudioClip clip)
    {
        if (clip == null)
        {
            return;
        }

        GameObject sound = new GameObject(clip.name);
        sound.transform.SetParent(root.transform, false);
        AudioSource source = sound.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.clip = clip;
        source.Play();
        Object.Destroy(sound, clip.length);
    }
}
