/*
 * Collects particles from one particle system in two ways: when they enter its trigger, and every
 * half second for particles with under one second of life left. Each collected particle is killed,
 * a slerp starts from its position, and a particle event goes to the UI state. Trigger collection
 * sends one event and plays the clip per particle, while auto-collection sends one event per pass.
 * Start must size the particle buffer before the interval runs.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;
using Zenject;
using System;

public class ParticleCollector : MonoBehaviour
{


  [SerializeField] ParticleSystem ps;
  [SerializeField] SlerpManager slerp;
  [SerializeField] ToolkitClip audioClip;
  [Inject] UIState uiState;

  ParticleSystem.Particle[] m_particles;
  List<ParticleSystem.Particle> enter = new List<ParticleSystem.Particle>();

  private void Start()
  {
    m_particles = new ParticleSystem.Particle[ps.main.maxParticles];
    bindAutoCollectParticles();
  }

  // From 
  // https://forum.unity.com/threads/using-trigger-with-particle-quot-onparticletrigger-quot.434237/
  void OnParticleTrigger()
  {
    // get
    int numEnter = ps.GetTriggerParticles(ParticleSystemTriggerEventType.Enter, enter);

    for (int i = 0; i < numEnter; i++)
    {
      ParticleSystem.Particle p = enter[i];
      // Particle is a struct, so the changed copy must be written back to the list and then to the
      // system, or the kill is lost.
      p.remainingLifetime = -1;
      enter[i] = p;
      slerp.SlerpFromHud(p.position);
      uiState.ParticleEvent.OnNext(ParticleEventType.COLLECT);
      audioClip.Play();
    }
    // set 
    ps.SetTriggerParticles(ParticleSystemTriggerEventType.Enter, enter);
  }

  void bindAutoCollectParticles()
  {
    Observable.Interval(TimeSpan.FromSeconds(.5f))
      .Subscribe(_ => autoCollectParticles())
      .AddTo(this);
  }

  void autoCollectParticles()
  {
    var numParticlesAlive = ps.GetParticles(m_particles);
    var anyCollected = false;
    for (int i = 0; i < numParticlesAlive; i++)
    {
      ParticleSystem.Particle p = m_particles[i];
      if (p.remainingLifetime > -1 && p.remainingLifetime < 1f)
      {
        p.remainingLifetime = -1f;
        m_particles[i] = p;
        slerp.SlerpFromHud(p.position);
        anyCollected = true;
      }
    }
    if (anyCollected)
    {
      uiState.ParticleEvent.OnNext(ParticleEventType.AUTOCOLLECT);
    }
    // Writes the whole buffer back, not just the collected particles, so every alive particle
    // keeps its state.
    ps.SetParticles(m_particles, numParticlesAlive);
  }

}
