// Stand-in for UniRx's Observable (factories and operators), ObservableExtensions (Subscribe) and
// DisposableExtensions (AddTo): each operator forwards to System.Reactive. Time, frame and coroutine
// operators are in the files beside this one.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using UniRx.Triggers;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        // ---- factories ----

        public static IObservable<T> Return<T>(T value) => Rx.Return(value, ImmediateScheduler.Instance);

        public static IObservable<T> Never<T>() => Rx.Never<T>();

        public static IObservable<T> Merge<T>(params IObservable<T>[] sources) => Rx.Merge(ImmediateScheduler.Instance, sources);

        public static IObservable<T> ToObservable<T>(this IEnumerable<T> source) => Rx.ToObservable(source, ImmediateScheduler.Instance);

        // ---- combining ----

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] others)
        {
            var all = new List<IObservable<T>> { first };
            all.AddRange(others);
            return Rx.Merge(all, ImmediateScheduler.Instance);
        }

        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources) => Rx.Merge(sources, ImmediateScheduler.Instance);

        public static IObservable<T> Concat<T>(this IObservable<T> first, params IObservable<T>[] others)
        {
            var all = new List<IObservable<T>> { first };
            all.AddRange(others);
            return Rx.Concat(all);
        }

        public static IObservable<TResult> CombineLatest<T1, T2, TResult>(this IObservable<T1> first, IObservable<T2> second,
            Func<T1, T2, TResult> selector) => Rx.CombineLatest(first, second, selector);

        public static IObservable<TResult> CombineLatest<T1, T2, T3, TResult>(this IObservable<T1> first, IObservable<T2> second,
            IObservable<T3> third, Func<T1, T2, T3, TResult> selector) => Rx.CombineLatest(first, second, third, selector);

        /// <summary>The latest value of every source, once each has given one.</summary>
        public static IObservable<IList<T>> CombineLatest<T>(this IEnumerable<IObservable<T>> sources) => Rx.CombineLatest(sources);

        public static IObservable<TResult> Zip<T1, T2, TResult>(this IObservable<T1> first, IObservable<T2> second,
            Func<T1, T2, TResult> selector) => Rx.Zip(first, second, selector);

        public static IObservable<T> Switch<T>(this IObservable<IObservable<T>> sources) => Rx.Switch(sources);

        public static IObservable<TResult> SelectMany<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector) =>
            Rx.SelectMany(source, selector);

        public static IObservable<TResult> SelectMany<T, TResult>(this IObservable<T> source, IObservable<TResult> other) =>
            Rx.SelectMany(source, other);

        // ---- one stream ----

        public static IObservable<T> AsObservable<T>(this IObservable<T> source) => Rx.AsObservable(source);

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) => Rx.Select(source, selector);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);

        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);

        public static IObservable<T> TakeWhile<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.TakeWhile(source, predicate);

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Rx.TakeUntil(source, other);

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);

        public static IObservable<T> DistinctUntilChanged<T, TKey>(this IObservable<T> source, Func<T, TKey> keySelector) =>
            Rx.DistinctUntilChanged(source, keySelector);

        public static IObservable<T> Distinct<T>(this IObservable<T> source) => Rx.Distinct(source);

        public static IObservable<T> StartWith<T>(this IObservable<T> source, T value) => Rx.StartWith(source, ImmediateScheduler.Instance, value);

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);

        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) => Rx.Finally(source, finallyAction);

        public static IObservable<TAccumulate> Scan<T, TAccumulate>(this IObservable<T> source, TAccumulate seed,
            Func<TAccumulate, T, TAccumulate> accumulator) => Rx.Scan(source, seed, accumulator);

        /// <summary>Subscribes again each time the source completes.</summary>
        public static IObservable<T> Repeat<T>(this IObservable<T> source) => Rx.Repeat(source);

        /// <summary>The last value, when the source completes (an error if there was none).</summary>
        public static IObservable<T> Last<T>(this IObservable<T> source) => Rx.LastAsync(source);

        public static IObservable<T> LastOrDefault<T>(this IObservable<T> source) => Rx.LastOrDefaultAsync(source);

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count) => Rx.Buffer(source, count);

        /// <summary>Each value with the one before it, from the second value on.</summary>
        public static IObservable<Pair<T>> Pairwise<T>(this IObservable<T> source) =>
            Rx.Create<Pair<T>>(observer =>
            {
                bool hasPrevious = false;
                T previous = default;
                return source.Subscribe(Observer.Create<T>(x =>
                {
                    if (!hasPrevious)
                    {
                        hasPrevious = true;
                        previous = x;
                        return;
                    }
                    var pair = new Pair<T>(previous, x);
                    previous = x;
                    observer.OnNext(pair);
                }, observer.OnError, observer.OnCompleted));
            });

        // ---- errors ----

        public static IObservable<T> Catch<T, TException>(this IObservable<T> source, Func<TException, IObservable<T>> handler)
            where TException : Exception => Rx.Catch(source, handler);

        /// <summary>On that error: the action, then the stream completes.</summary>
        public static IObservable<T> CatchIgnore<T, TException>(this IObservable<T> source, Action<TException> errorAction)
            where TException : Exception =>
            Rx.Catch(source, (TException e) =>
            {
                errorAction(e);
                return Rx.Empty<T>(ImmediateScheduler.Instance);
            });

        // ---- lifetime of a GameObject ----

        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, Component target) =>
            source.TakeUntil(ObservableDestroyTrigger.Destroyed(target == null ? null : target.gameObject));

        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, GameObject target) =>
            source.TakeUntil(ObservableDestroyTrigger.Destroyed(target));

        /// <summary>Subscribes again at the end of the frame in which the source completed, until the
        /// GameObject is destroyed.</summary>
        public static IObservable<T> RepeatUntilDestroy<T>(this IObservable<T> source, GameObject target) =>
            Rx.Repeat(Rx.Concat(source, Rx.IgnoreElements(NextFrame(FrameCountType.EndOfFrame)).Select(_ => default(T))))
                .TakeUntil(ObservableDestroyTrigger.Destroyed(target));
    }

    public static class ObservableExtensions
    {
        /// <summary>An error that reaches a subscription without an error handler is thrown.</summary>
        public static IDisposable Subscribe<T>(this IObservable<T> source) => System.ObservableExtensions.Subscribe(source);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            System.ObservableExtensions.Subscribe(source, onNext);
    }

    public static class DisposableExtensions
    {
        /// <summary>Disposed when the GameObject is destroyed (at once if it already is).</summary>
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable
        {
            if (gameObject == null)
            {
                disposable.Dispose();
                return disposable;
            }
            ObservableDestroyTrigger.Of(gameObject).Add(disposable);
            return disposable;
        }

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable =>
            AddTo(disposable, component == null ? null : component.gameObject);

        /// <summary>
        /// A null disposable is added to the container as it is, and a null container fails with
        /// NullReferenceException from Add, whereas UniRx checks both first and throws
        /// ArgumentNullException.
        /// </summary>
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }
}
