/*
 * Turns game state into audio parameters queued on the shared AudioController. Each tap raises a
 * private activity value in steps up to a ceiling, and after a pause it steps back to zero, but
 * only while the player is in a tapping state; every change to that value is queued as an audio
 * event. Ambience volume follows the open parent menu. The sound and music toggles are sent as 0
 * or 1 one frame after each change.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class GameAudioEvents : MonoBehaviour
{
    [Inject] PlayerData playerData;
    [Inject] UIState uiState;
    [Inject] TouchDetector touchDetector;
    [Inject] TappingService tappingService;

    public float ActivityFadeTimeSeconds = 1f;
    public string ActivityEventName = "PlayerActivity";
    public string VisualProgressionEventName = "VisualProgression";

    private ReactiveProperty<float> ActivityValue = new ReactiveProperty<float>(0);
    private ReactiveProperty<bool> InTappingState;

    private void Start()
    {
        // True only when the current menu is None or BossActive and the parent menu is None or
        // Agents; the decay phase pauses while this is false.
        InTappingState = uiState.MenuOpen
            .Select(m => m == Menu.None || m == Menu.BossActive)
            .CombineLatest(uiState.ParentMenuOpen, (mActive, p) => mActive && (p == Menu.None || p == Menu.Agents))
            .ToReactiveProperty();
        
        // Switch drops the running ramp on each new tap, so a tap cancels any pending decay and
        // climbs again from the current value.
        tappingService.Taps
            .Select(_ => ReEntrantIncreaseAndDecrease(ActivityValue, time: ActivityFadeTimeSeconds))
            .Switch()
            .Subscribe()
            .AddTo(this);

        publishFloated(ActivityValue, ActivityEventName);
        
        // DistinctUntilChanged queues an Ambience event only when the computed volume actually
        // changes.
        uiState.ParentMenuOpen.CombineLatest(uiState.MenuOpen, (pm, m) => menuVolume(pm, m))
            .DistinctUntilChanged()
            .Subscribe(v => { AudioController.Instance.QueueEvent(new AudioEvent("Ambience", v)); }).AddTo(this);

        playerData.SoundsOn.Select(isOn => isOn ? 1 : 0).DelayFrame(1)
            .Subscribe(val => { AudioController.Instance.QueueEvent(new AudioEvent("Sounds", val)); }).AddTo(this);

        playerData.MusicOn.Select(isOn => isOn ? 1 : 0).DelayFrame(1)
            .Subscribe(val => { AudioController.Instance.QueueEvent(new AudioEvent("Music", val)); }).AddTo(this);
    }

    /// <summary>
    /// Parent menu None gives 1, Agents gives 0.5, and any other parent gives 0.
    /// </summary>
    private float menuVolume(Menu parentMenu, Menu menu)
    {
        switch (parentMenu)
        {
            case Menu.None:
                return 1;

            case Menu.Agents:
                return 0.5f;

            default:
                return 0f;
        }
    }

    private void publishFloated(IObservable<float> stream, string eventName)
    {
        stream.Select(a => new AudioEvent(eventName, a)).Subscribe(evt => { AudioController.Instance.QueueEvent(evt); })
            .AddTo(this);
    }

    public IObservable<long> ReEntrantIncreaseAndDecrease(ReactiveProperty<float> targetProperty, float maxValue = 1,
        float time = 1f, float steps = 4)
    {
        // With the defaults maxValue 1 and steps 4, each step is 0.25, and ticks come every time /
        // steps seconds.
        float increment = maxValue / steps;
        // StartWith applies the first step at once, so from 0 the value goes 0.25, 0.5, 0.75, 1
        // and then stops at the ceiling; the decay ticks then start about one second later.
        return Observable.Concat(
            Observable.Interval(TimeSpan.FromSeconds(time / steps)).StartWith(1L)
                .Do(i =>
                {
                    targetProperty.Value = Mathf.Min(targetProperty.Value + increment, maxValue);
                })
                .TakeWhile(_ => targetProperty.Value < maxValue),
            Observable.Interval(TimeSpan.FromSeconds(time / steps)).Delay(TimeSpan.FromSeconds(1))
                .Where(_ => InTappingState.Value)
                .Do(_ =>
                {
                    // The value is clamped at zero, and the stream completes once it gets there.
                    targetProperty.Value = Mathf.Max(0, targetProperty.Value - increment);
                })
                .TakeWhile(_ => targetProperty.Value > 0)
        );
    }
}
