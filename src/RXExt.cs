// The game's UniRx and collection helpers.
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class RXExt
{
    /// <summary>Seconds a button must be held before the first Hold event.</summary>
    const float HoldDelay = 0.5f;
    /// <summary>Seconds between Hold events while the button stays down.</summary>
    const float HoldInterval = 0.1f;

    // ---- bool streams ----

    /// <summary>True while both are true (once both have a value).</summary>
    public static IObservable<bool> And(this IObservable<bool> a, IObservable<bool> b) =>
        a.CombineLatest(b, (x, y) => x && y);

    /// <summary>True while either is true (once both have a value).</summary>
    public static IObservable<bool> Or(this IObservable<bool> a, IObservable<bool> b) =>
        a.CombineLatest(b, (x, y) => x || y);

    /// <summary>Shows or hides the object with each value; a destroyed object is left alone.</summary>
    public static IDisposable SubscribeToActive(this IObservable<bool> source, GameObject target) =>
        source.Subscribe(active =>
        {
            if (target != null) target.SetActive(active);
        });

    // ---- objects ----

    /// <summary>
    /// Destroys the object, first telling the subscriptions bound to its lifetime (AddTo, TakeUntilDestroy)
    /// in its whole tree that it is gone: an object that was never active gets no OnDestroy, so
    /// they would otherwise live on.
    /// </summary>
    public static void DestroyAndNotify(this GameObject gameObject)
    {
        if (gameObject == null) return;
        foreach (var trigger in gameObject.GetComponentsInChildren<UniRx.Triggers.ObservableDestroyTrigger>(true))
            trigger.ForceRaiseOnDestroy();
        Object.Destroy(gameObject);
    }

    /// <summary>The object's direct children, in order.</summary>
    public static IEnumerable<GameObject> Children(this GameObject gameObject)
    {
        foreach (Transform child in gameObject.transform)
            yield return child.gameObject;
    }

    /// <summary>The app's pauses (true) and resumes (false) while the component lives.</summary>
    public static IObservable<bool> EveryApplicationPause(this Component component) =>
        Observable.EveryApplicationPause().TakeUntilDestroy(component);

    // ---- timed streams ----

    /// <summary>times values each frame: 0, 1, 2, … (paces work over frames).</summary>
    public static IObservable<long> TimesPerUpdate(int times) =>
        Observable.EveryUpdate()
            .SelectMany(frame => Enumerable.Range(0, times).Select(i => frame * times + i).ToObservable());

    /// <summary>
    /// The first value at once, then each change counted up (or down) to over duration seconds,
    /// a new value every frame, starting after delay seconds; a change during the count
    /// continues from the value shown.
    /// </summary>
    public static IObservable<BigDouble> ToRollingObservable(this IObservable<BigDouble> source, float duration, float delay = 0) =>
        new RollingObservable(source, duration, delay);

    /// <summary>The curve's value at time, as a whole amount of at least 1.</summary>
    public static IObservable<long> AnimationCurveObservable(this float time, AnimationCurve curve) =>
        Observable.Return(Math.Max(1L, (long)Math.Round(curve.Evaluate(time), MidpointRounding.AwayFromZero)));

    /// <summary>
    /// A press on the button: Down (amount 1) when the finger goes down on it while it is
    /// interactable, then, after half a second, a Hold event every tenth of a second with each amount
    /// holdAmounts gives for the seconds held so far (only while the button is interactable),
    /// and Up (amount 0) when the finger leaves or the button is disabled.
    /// </summary>
    public static IObservable<ButtonHeldEvent> OnButtonHeldEventsAsObservable(this Button button, Func<float, IObservable<long>> holdAmounts)
    {
        var trigger = button.GetComponent<ButtonHoldTrigger>() ?? button.gameObject.AddComponent<ButtonHoldTrigger>();
        return trigger.Phases.SelectMany(phase => phase.Key == ButtonHoldType.Hold
            ? holdAmounts(phase.Value).Select(amount => new ButtonHeldEvent(ButtonHoldType.Hold, amount))
            : Observable.Return(new ButtonHeldEvent(phase.Key, phase.Key == ButtonHoldType.Down ? 1L : 0L)));
    }

    // ---- combining ----

    /// <summary>All the streams' latest values folded into one by reduce, whenever any of them changes.</summary>
    public static IObservable<T> CombineLatest<T>(this IEnumerable<IObservable<T>> sources, Func<T, T, T> reduce) =>
        sources.CombineLatest().Select(values => values.Count == 0 ? default(T) : values.Aggregate(reduce));

    // ---- collections ----

    public static T FirstOr<T>(this IEnumerable<T> source, Func<T> fallback)
    {
        foreach (var item in source) return item;
        return fallback();
    }

    public static T FirstOr<T>(this IEnumerable<T> source, Func<T, bool> predicate, Func<T> fallback)
    {
        foreach (var item in source)
            if (predicate(item)) return item;
        return fallback();
    }

    public static T LastOr<T>(this IEnumerable<T> source, Func<T> fallback)
    {
        bool any = false;
        T last = default(T);
        foreach (var item in source)
        {
            any = true;
            last = item;
        }
        return any ? last : fallback();
    }

    /// <summary>The items over and over without end (nothing if there are none).</summary>
    public static IEnumerable<T> InfiniteCycle<T>(this IEnumerable<T> source)
    {
        var items = source.ToList();
        if (items.Count == 0) yield break;
        while (true)
            foreach (var item in items)
                yield return item;
    }

    public static HashSet<T> ToSet<T>(this IEnumerable<T> source) => new HashSet<T>(source);

    // ---- helpers ----

    /// <summary>Counts each new value up from the value shown; each subscription counts on its own.</summary>
    sealed class RollingObservable : IObservable<BigDouble>
    {
        readonly IObservable<BigDouble> source;
        readonly float duration, delay;

        public RollingObservable(IObservable<BigDouble> source, float duration, float delay)
        {
            this.source = source;
            this.duration = duration;
            this.delay = delay;
        }

        public IDisposable Subscribe(IObserver<BigDouble> observer)
        {
            bool started = false;
            BigDouble shown = BigDouble.ZERO;
            return source
                .Select(target =>
                {
                    if (!started || duration <= 0)
                    {
                        started = true;
                        shown = target;
                        return Observable.Return(target);
                    }
                    var from = shown;
                    var start = Time.unscaledTime + delay;
                    return Observable.EveryUpdate()
                        .Select(_ => Mathf.Clamp01((Time.unscaledTime - start) / duration))
                        .TakeWhile(progress => progress < 1)
                        .Select(progress => from + (target - from) * progress)
                        .Concat(Observable.Return(target))
                        .Do(value => shown = value);
                })
                .Switch()
                .Subscribe(observer);
        }
    }

    /// <summary>Reports the phases of a press on its button (Hold with the seconds held).</summary>
    sealed class ButtonHoldTrigger : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public readonly Subject<KeyValuePair<ButtonHoldType, float>> Phases = new Subject<KeyValuePair<ButtonHoldType, float>>();

        Button button;
        bool pressed;
        float pressedAt, nextHold;

        public void OnPointerDown(PointerEventData eventData)
        {
            button = GetComponent<Button>();
            if (pressed || button == null || !button.IsInteractable()) return;
            pressed = true;
            pressedAt = Time.unscaledTime;
            nextHold = pressedAt + HoldDelay;
            Phases.OnNext(new KeyValuePair<ButtonHoldType, float>(ButtonHoldType.Down, 0));
        }

        public void OnPointerUp(PointerEventData eventData) => Release();

        void Update()
        {
            if (!pressed || Time.unscaledTime < nextHold) return;
            nextHold += HoldInterval;
            if (button != null && button.IsInteractable())
                Phases.OnNext(new KeyValuePair<ButtonHoldType, float>(ButtonHoldType.Hold, Time.unscaledTime - pressedAt));
        }

        // Phases never completes: the game Repeat()s streams over it, which would resubscribe forever
        // to a completed subject once the button is destroyed; subscribers end with their owners.
        void OnDisable() => Release();

        void Release()
        {
            if (!pressed) return;
            pressed = false;
            Phases.OnNext(new KeyValuePair<ButtonHoldType, float>(ButtonHoldType.Up, Time.unscaledTime - pressedAt));
        }
    }
}
