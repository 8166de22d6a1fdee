// The game's audio toolkit: the clip loader the installers are given in the inspector; it loads
// clips by name from the Resources folders.
using System;
using UniRx;
using UnityEngine;

public class DefaultAudioLoader : ScriptableObject, AudioLoader
{
    public IObservable<AudioClip> Load(string name)
    {
        return Observable.Return(Resources.Load<AudioClip>(name));
    }
}
