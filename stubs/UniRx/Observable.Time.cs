// Stand-in for UniRx's time and frame operators and its main-thread scheduling (Scheduler.MainThread,
// MainThreadDispatcher): everything runs on the player loop's thread. Time operators run on one
// System.Reactive virtual-time scheduler whose clock is the scaled Time.time, moved on each
// PlayerLoop.Updated; frame operators count player-loop frames. No thread pool, no wall clock.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        // ---- time (scaled game seconds) ----

        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, MainThread.Scheduler);

        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, MainThread.Scheduler);

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Delay(source, dueTime, MainThread.Scheduler);

        /// <summary>A value once the source has been quiet for that long.</summary>
        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Throttle(source, dueTime, MainThread.Scheduler);

        /// <summary>A value, then nothing more until that much time has passed.</summary>
        public static IObservable<T> ThrottleFirst<T>(this IObservable<T> source, TimeSpan dueTime) =>
            Rx.Create<T>(observer =>
            {
                bool gateClosed = false;
                DateTimeOffset opensAt = default;
                return source.Subscribe(Observer.Create<T>(x =>
                {
                    var now = MainThread.Scheduler.Now;
                    if (gateClosed && now < opensAt) return;
                    gateClosed = true;
                    opensAt = now + dueTime;
                    observer.OnNext(x);
                }, observer.OnError, observer.OnCompleted));
            });

        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Timeout(source, dueTime, MainThread.Scheduler);

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, TimeSpan timeSpan) => Rx.Buffer(source, timeSpan, MainThread.Scheduler);

        // ---- frames ----

        /// <summary>The frame number, from 0, after Update in each frame from the next one on.</summary>
        public static IObservable<long> EveryUpdate() =>
            Rx.Create<long>(observer =>
            {
                int first = MainThread.FirstFrame(FrameCountType.Update);
                long count = 0;
                return MainThread.EachFrame(FrameCountType.Update, () =>
                {
                    if (Time.frameCount >= first) observer.OnNext(count++);
                });
            });

        public static IObservable<Unit> NextFrame(FrameCountType frameCountType = FrameCountType.Update) =>
            Rx.Create<Unit>(observer => MainThread.AfterFrames(1, frameCountType, () =>
            {
                observer.OnNext(default(Unit));
                observer.OnCompleted();
            }));

        public static IObservable<long> TimerFrame(int dueTimeFrameCount, FrameCountType frameCountType = FrameCountType.Update) =>
            Rx.Create<long>(observer => MainThread.AfterFrames(dueTimeFrameCount, frameCountType, () =>
            {
                observer.OnNext(0L);
                observer.OnCompleted();
            }));

        public static IObservable<long> IntervalFrame(int intervalFrameCount, FrameCountType frameCountType = FrameCountType.Update) =>
            Rx.Create<long>(observer =>
            {
                int period = Math.Max(1, intervalFrameCount);
                int due = MainThread.FirstFrame(frameCountType) + period - 1;
                long count = 0;
                return MainThread.EachFrame(frameCountType, () =>
                {
                    if (Time.frameCount < due) return;
                    due += period;
                    observer.OnNext(count++);
                });
            });

        /// <summary>Each value (and the completion) that many frames later.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount, FrameCountType frameCountType = FrameCountType.Update) =>
            Rx.Create<T>(observer =>
            {
                var queue = new Queue<(int due, Action emit)>();
                void Enqueue(Action emit)
                {
                    if (frameCount <= 0) emit();
                    else queue.Enqueue((MainThread.FirstFrame(frameCountType) + frameCount - 1, emit));
                }
                var frames = MainThread.EachFrame(frameCountType, () =>
                {
                    while (queue.Count > 0 && queue.Peek().due <= Time.frameCount) queue.Dequeue().emit();
                });
                var subscription = source.Subscribe(Observer.Create<T>(
                    x => Enqueue(() => observer.OnNext(x)), observer.OnError, () => Enqueue(observer.OnCompleted)));
                return new CompositeDisposable(subscription, frames);
            });

        // ---- application ----

        /// <summary>True when the app is paused, false when it resumes.</summary>
        public static IObservable<bool> EveryApplicationPause() =>
            Rx.Create<bool>(observer =>
            {
                Action<bool> handler = observer.OnNext;
                PlayerLoop.ApplicationPaused += handler;
                return Disposable.Create(() => PlayerLoop.ApplicationPaused -= handler);
            });
    }

    /// <summary>The player loop's clock and frames, as UniRx's operators see them.</summary>
    internal static class MainThread
    {
        static readonly DateTimeOffset Origin = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        /// <summary>The scheduler of the time operators: its clock is Origin + Time.time.</summary>
        public static readonly LoopScheduler Scheduler = new LoopScheduler(Now);

        static readonly List<Listener> updates = new List<Listener>();
        static readonly List<Listener> endsOfFrame = new List<Listener>();
        static int endedFrame = -1;

        static MainThread()
        {
            PlayerLoop.Updated += () =>
            {
                var now = Now;
                if (now > Scheduler.Clock) Scheduler.AdvanceTo(now);
                Tick(updates);
            };
            PlayerLoop.EndOfFrame += () =>
            {
                endedFrame = Time.frameCount;
                Tick(endsOfFrame);
            };
        }

        /// <summary>Time.time to the millisecond, so that sixty frames of 1/60 s make a whole second.</summary>
        static DateTimeOffset Now => Origin + TimeSpan.FromMilliseconds(Math.Round(Time.time * 1000.0));

        /// <summary>The first frame whose moment of that type is still to come: after Update, always the
        /// next frame (as a coroutine's yield null); the end of this frame unless it has begun.</summary>
        public static int FirstFrame(FrameCountType type)
        {
            if (type == FrameCountType.Update || endedFrame == Time.frameCount) return Time.frameCount + 1;
            return Time.frameCount;
        }

        /// <summary>Calls the action at that moment of every frame until disposed. An exception is logged
        /// and ends the calls, as it ends a coroutine.</summary>
        public static IDisposable EachFrame(FrameCountType type, Action action)
        {
            var listener = new Listener { action = action };
            (type == FrameCountType.Update ? updates : endsOfFrame).Add(listener);
            return listener;
        }

        /// <summary>Calls the action once, that many frames later (at once for none).</summary>
        public static IDisposable AfterFrames(int frames, FrameCountType type, Action action)
        {
            if (frames <= 0)
            {
                action();
                return Disposable.Empty;
            }
            int due = FirstFrame(type) + frames - 1;
            IDisposable listener = null;
            listener = EachFrame(type, () =>
            {
                if (Time.frameCount < due) return;
                listener.Dispose();
                action();
            });
            return listener;
        }

        static void Tick(List<Listener> listeners)
        {
            listeners.RemoveAll(l => l.removed);
            foreach (var l in listeners.ToArray())
            {
                if (l.removed) continue;
                try { l.action(); }
                catch (Exception e)
                {
                    l.removed = true;
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        sealed class Listener : IDisposable
        {
            public Action action;
            public bool removed;
            public void Dispose() => removed = true;
        }
    }

    /// <summary>A virtual-time scheduler on the player loop's thread. An exception thrown by a due item is
    /// logged, as Unity logs one thrown in a coroutine, and the clock goes on.</summary>
    internal sealed class LoopScheduler : HistoricalScheduler
    {
        public LoopScheduler(DateTimeOffset initialClock) : base(initialClock) { }

        public override IDisposable ScheduleAbsolute<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) =>
            base.ScheduleAbsolute(state, dueTime, (scheduler, s) =>
            {
                try { return action(scheduler, s); }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                    return Disposable.Empty;
                }
            });
    }
}
