/*
 * Loads each clip named in clips into a dictionary keyed by name, so duplicate names share one
 * entry. Play picks uniformly among the clips loaded so far, since Range's upper bound is
 * exclusive, and does nothing until one has loaded.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;


public class RandomClip : MonoBehaviour, Playable
{
    [Inject] private AudioService service;

    public string[] clips = new string[] { };
    private Dictionary<string, AudioClip> loadedClips = new Dictionary<string, AudioClip>();

    public void Play()
    {
        int size = loadedClips.Count();

        if (size > 0) {
            int r = UnityEngine.Random.Range(0, size);
            var clip = loadedClips.ElementAt(r);

            service.Play(clip.Value);
        }
    }

    [Inject]
    private void Init()
    {
        clips.ToList().ForEach(name =>
        {
            service.Clip(name)
                .Subscribe(c => loadedClips[name] = c)
                .AddTo(this);
        });
    }
}
