// The game's audio toolkit: where AudioService gets its clips from.
using System;
using UnityEngine;

public interface AudioLoader
{
    /// <summary>The clip of that name, once it is loaded.</summary>
    IObservable<AudioClip> Load(string name);
}
