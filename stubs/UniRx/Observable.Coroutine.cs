// Stand-in for UniRx's coroutine bridges: Observable.FromCoroutine, SelectMany with a coroutine, and
// ToYieldInstruction with ObservableYieldInstruction<T>. The coroutines run on a hidden MonoBehaviour
// kept across scenes, as UniRx runs them on its MainThreadDispatcher.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;
using System.Runtime.ExceptionServices;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        /// <summary>Runs the coroutine when subscribed: one Unit and the end when it finishes, its
        /// exception as the error. Disposing the subscription stops it.</summary>
        public static IObservable<Unit> FromCoroutine(Func<IEnumerator> coroutine) =>
            Rx.Create<Unit>(observer => CoroutineRunner.Run(coroutine(), observer.OnError, () =>
            {
                observer.OnNext(default(Unit));
                observer.OnCompleted();
            }));

        /// <summary>Runs the coroutine when subscribed; the coroutine tells the observer what it has. It stops
        /// when the subscription is disposed (after an error, for one); its exception is the error.</summary>
        public static IObservable<bool> FromCoroutine(Func<IObserver<bool>, IEnumerator> coroutine) =>
            Rx.Create<bool>(observer => CoroutineRunner.Run(coroutine(observer), observer.OnError, null));

        /// <summary>Runs the coroutine for each value; a Unit each time one finishes.</summary>
        public static IObservable<Unit> SelectMany<T>(this IObservable<T> source, Func<T, IEnumerator> coroutine) =>
            Rx.SelectMany(source, x => FromCoroutine(() => coroutine(x)));

        /// <summary>Subscribes now; a coroutine that yields it waits until the source ends.</summary>
        public static ObservableYieldInstruction<T> ToYieldInstruction<T>(this IObservable<T> source, bool throwOnError = true) =>
            new ObservableYieldInstruction<T>(source, throwOnError);
    }

    /// <summary>Keeps a coroutine waiting (yield null) until the source completes or fails; with
    /// throwOnError the failure is thrown from MoveNext, which ends the coroutine.</summary>
    public class ObservableYieldInstruction<T> : IEnumerator
    {
        readonly bool throwOnError;
        bool done;
        Exception error;

        internal ObservableYieldInstruction(IObservable<T> source, bool throwOnError)
        {
            this.throwOnError = throwOnError;
            source.Subscribe(Observer.Create<T>(_ => { }, e =>
            {
                error = e;
                done = true;
            }, () => done = true));
        }

        public object Current => null;

        public bool MoveNext()
        {
            if (!done) return true;
            if (error != null && throwOnError) ExceptionDispatchInfo.Capture(error).Throw();
            return false;
        }

        public void Reset() { }
    }

    /// <summary>The hidden object that runs UniRx's coroutines.</summary>
    internal sealed class CoroutineRunner : MonoBehaviour
    {
        static CoroutineRunner instance;

        static CoroutineRunner Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("UniRx Coroutines");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<CoroutineRunner>();
                }
                return instance;
            }
        }

        /// <summary>Starts the routine; disposing the result stops it at its next step.</summary>
        public static IDisposable Run(IEnumerator routine, Action<Exception> onError, Action onDone)
        {
            var cancel = new BooleanDisposable();
            Instance.StartCoroutine(Guard(routine, cancel, onError, onDone));
            return cancel;
        }

        /// <summary>Steps the routine and the enumerators it yields (nested routines, yield instructions
        /// that are enumerators), so that an exception in any of them becomes the error.</summary>
        static IEnumerator Guard(IEnumerator routine, BooleanDisposable cancel, Action<Exception> onError, Action onDone)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                if (cancel.IsDisposed) yield break;
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    onError(e);
                    yield break;
                }
                if (!moved) stack.Pop();
                else if (top.Current is IEnumerator nested) stack.Push(nested);
                else yield return top.Current;
            }
            if (!cancel.IsDisposed) onDone?.Invoke();
        }
    }
}
