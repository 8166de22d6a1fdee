/*
 * Loads the clip named by name through AudioService and plays it on request; clip stays null until
 * the stream emits.
 */
using System;
using UnityEngine;
using UniRx;
using Zenject;


public class DynamicClip : MonoBehaviour, Playable
{
    [Inject] private AudioService service;

    public string name;
    private AudioClip clip;

    [Inject]
    private void Init()
    {
        service.Clip(name)
            .Subscribe(c => clip = c)
            .AddTo(this);
    }

    public void Play()
    {
        service.Play(clip);
    }
}
