// Stand-in for UniRx.Triggers: components that turn a GameObject's messages (destroy, enable, disable,
// pointer events, state machine updates) into streams, and ObservableTriggerExtensions that add them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx.Triggers
{
    /// <summary>Disposes what was added to it and tells its stream when its GameObject is destroyed. Unity
    /// sends OnDestroy only to components that have woken; for a GameObject destroyed before it was
    /// ever active, the end of each frame checks until the object wakes or is gone.</summary>
    public class ObservableDestroyTrigger : MonoBehaviour
    {
        readonly List<IDisposable> disposables = new List<IDisposable>();
        readonly System.Reactive.Subjects.AsyncSubject<Unit> destruction = new System.Reactive.Subjects.AsyncSubject<Unit>();
        bool awake, gone;
        IDisposable watch;

        /// <summary>The trigger on that GameObject, added on first ask.</summary>
        internal static ObservableDestroyTrigger Of(GameObject gameObject)
        {
            var trigger = gameObject.GetComponent<ObservableDestroyTrigger>() ?? gameObject.AddComponent<ObservableDestroyTrigger>();
            if (!trigger.awake && trigger.watch == null)
                trigger.watch = MainThread.EachFrame(FrameCountType.EndOfFrame, () =>
                {
                    if (trigger.awake) trigger.watch.Dispose();
                    else if (trigger == null) trigger.ForceRaiseOnDestroy();
                });
            return trigger;
        }

        /// <summary>One Unit, then the end, when the GameObject is destroyed (at once if it already is).</summary>
        internal static IObservable<Unit> Destroyed(GameObject gameObject) =>
            gameObject == null ? Observable.Return(default(Unit)) : Of(gameObject).destruction;

        internal void Add(IDisposable disposable)
        {
            if (gone) disposable.Dispose();
            else disposables.Add(disposable);
        }

        void Awake() => awake = true;

        void OnDestroy() => ForceRaiseOnDestroy();

        /// <summary>Does now what the GameObject's destruction does (once).</summary>
        public void ForceRaiseOnDestroy()
        {
            if (gone) return;
            gone = true;
            watch?.Dispose();
            destruction.OnNext(default(Unit));
            destruction.OnCompleted();
            foreach (var d in disposables.ToArray()) d.Dispose();
            disposables.Clear();
        }
    }

    public class ObservableEnableTrigger : MonoBehaviour
    {
        readonly System.Reactive.Subjects.Subject<Unit> onEnabled = new System.Reactive.Subjects.Subject<Unit>();
        readonly System.Reactive.Subjects.Subject<Unit> onDisabled = new System.Reactive.Subjects.Subject<Unit>();

        void OnEnable() => onEnabled.OnNext(default(Unit));

        void OnDisable() => onDisabled.OnNext(default(Unit));

        void OnDestroy()
        {
            onEnabled.OnCompleted();
            onDisabled.OnCompleted();
        }

        public IObservable<Unit> OnEnableAsObservable() => Rx.AsObservable(onEnabled);

        public IObservable<Unit> OnDisableAsObservable() => Rx.AsObservable(onDisabled);
    }

    public class ObservablePointerEnterTrigger : MonoBehaviour, IPointerEnterHandler
    {
        readonly System.Reactive.Subjects.Subject<PointerEventData> entered = new System.Reactive.Subjects.Subject<PointerEventData>();

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData) => entered.OnNext(eventData);

        void OnDestroy() => entered.OnCompleted();

        public IObservable<PointerEventData> OnPointerEnterAsObservable() => Rx.AsObservable(entered);
    }

    public class ObservablePointerExitTrigger : MonoBehaviour, IPointerExitHandler
    {
        readonly System.Reactive.Subjects.Subject<PointerEventData> exited = new System.Reactive.Subjects.Subject<PointerEventData>();

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData) => exited.OnNext(eventData);

        void OnDestroy() => exited.OnCompleted();

        public IObservable<PointerEventData> OnPointerExitAsObservable() => Rx.AsObservable(exited);
    }

    public class ObservableDragTrigger : MonoBehaviour, IDragHandler
    {
        readonly System.Reactive.Subjects.Subject<PointerEventData> dragged = new System.Reactive.Subjects.Subject<PointerEventData>();

        void IDragHandler.OnDrag(PointerEventData eventData) => dragged.OnNext(eventData);

        void OnDestroy() => dragged.OnCompleted();

        public IObservable<PointerEventData> OnDragAsObservable() => Rx.AsObservable(dragged);
    }

    internal sealed class ObservablePointerClickTrigger : MonoBehaviour, IPointerClickHandler
    {
        readonly System.Reactive.Subjects.Subject<PointerEventData> clicked = new System.Reactive.Subjects.Subject<PointerEventData>();

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData) => clicked.OnNext(eventData);

        void OnDestroy() => clicked.OnCompleted();

        public IObservable<PointerEventData> OnPointerClickAsObservable() => Rx.AsObservable(clicked);
    }

    /// <summary>Tells its stream each time the animator updates the state it is on.</summary>
    public class ObservableStateMachineTrigger : StateMachineBehaviour
    {
        public class OnStateInfo
        {
            /// <summary>
            /// Keeps only the state info; UniRx's OnStateInfo also carries the Animator and the
            /// layer index.
            /// </summary>
            public OnStateInfo(AnimatorStateInfo stateInfo) { StateInfo = stateInfo; }

            public AnimatorStateInfo StateInfo { get; }
        }

        readonly System.Reactive.Subjects.Subject<OnStateInfo> updated = new System.Reactive.Subjects.Subject<OnStateInfo>();

        /// <summary>
        /// Only the update callback is relayed here; UniRx's trigger also gives streams for state
        /// enter, exit, move and IK.
        /// </summary>
        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) =>
            updated.OnNext(new OnStateInfo(stateInfo));

        public IObservable<OnStateInfo> OnStateUpdateAsObservable() => Rx.AsObservable(updated);
    }

    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> OnEnableAsObservable(this GameObject gameObject) =>
            GetOrAdd<ObservableEnableTrigger>(gameObject).OnEnableAsObservable();

        public static IObservable<Unit> OnDisableAsObservable(this GameObject gameObject) =>
            GetOrAdd<ObservableEnableTrigger>(gameObject).OnDisableAsObservable();

        public static IObservable<PointerEventData> OnPointerClickAsObservable(this UIBehaviour component) =>
            GetOrAdd<ObservablePointerClickTrigger>(component.gameObject).OnPointerClickAsObservable();

        static T GetOrAdd<T>(GameObject gameObject) where T : Component =>
            gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();
    }
}
