/*
 * Turns a list of optional GameObjects off while the frame rate service reports LOW and back on
 * for any other status. This repeats for every status it emits while the component lives.
 */
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class PerformanceManager : MonoBehaviour
{
  [Inject] FrameRateService frameRateService;
  public List<GameObject> optionalObjects;

  void Start()
  {
    frameRateService.FrameRatePerformance.Subscribe(AdjustEnabledRenderersByPerformance).AddTo(this);
  }

  void AdjustEnabledRenderersByPerformance(FrameRateStatus frameRateStatus)
  {
    if (frameRateStatus == FrameRateStatus.LOW)
    {
      DisableOptionalRenderers();
    }
    else
    {
      EnableOptionalRenderers();
    }
  }

  void EnableOptionalRenderers()
  {
    foreach (GameObject go in optionalObjects)
    {
      go.SetActive(true);
    }
  }

  void DisableOptionalRenderers()
  {
    foreach (GameObject go in optionalObjects)
    {
      go.SetActive(false);
    }
  }
}
