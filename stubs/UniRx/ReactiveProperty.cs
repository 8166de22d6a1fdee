// Stand-in for UniRx's ReactiveProperty<T> (and its typed variants), ReadOnlyReactiveProperty<T>, their
// interfaces and ReactivePropertyExtensions: a value that tells its subscribers its current value and
// each change.
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Disposables;

namespace UniRx
{
    public interface IReadOnlyReactiveProperty<T> : IObservable<T>
    {
        T Value { get; }
        bool HasValue { get; }
    }

    /// <summary>Subscribers get the current value (when there is one), then every change. Setting an equal
    /// value says nothing; SetValueAndForceNotify always tells. Made from a stream, it has no value until
    /// the stream gives one, follows the stream, and stays settable after the stream completes.</summary>
    public class ReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        readonly System.Reactive.Subjects.Subject<T> changes = new System.Reactive.Subjects.Subject<T>();
        T value;
        bool hasValue;
        Exception error;

        public ReactiveProperty() : this(default(T)) { }

        public ReactiveProperty(T initialValue)
        {
            value = initialValue;
            hasValue = true;
        }

        internal ReactiveProperty(IObservable<T> source)
        {
            // The source subscription is kept nowhere and this stub has no Dispose, so the
            // property follows the source for as long as the source runs; UniRx's ReactiveProperty
            // is IDisposable and stops following it when disposed.
            source.Subscribe(Observer.Create<T>(x => Value = x, OnSourceError, () => { }));
        }

        public T Value
        {
            get => value;
            set
            {
                if (hasValue && EqualityComparer<T>.Default.Equals(this.value, value)) return;
                SetValueAndForceNotify(value);
            }
        }

        public bool HasValue => hasValue;

        public void SetValueAndForceNotify(T value)
        {
            this.value = value;
            hasValue = true;
            changes.OnNext(value);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (error != null) { observer.OnError(error); return Disposable.Empty; }
            var subscription = changes.Subscribe(observer);
            if (hasValue) observer.OnNext(value);
            return subscription;
        }

        void OnSourceError(Exception e)
        {
            error = e;
            changes.OnError(e);
        }

        /// <summary>
        /// A null value prints as null here, where UniRx prints (null).
        /// </summary>
        public override string ToString() => value == null ? "null" : value.ToString();
    }

    public class IntReactiveProperty : ReactiveProperty<int>
    {
        public IntReactiveProperty(int initialValue) : base(initialValue) { }
    }

    public class LongReactiveProperty : ReactiveProperty<long>
    {
        public LongReactiveProperty(long initialValue) : base(initialValue) { }
    }

    public class FloatReactiveProperty : ReactiveProperty<float>
    {
        public FloatReactiveProperty() { }
        public FloatReactiveProperty(float initialValue) : base(initialValue) { }
    }

    public class StringReactiveProperty : ReactiveProperty<string>
    {
        public StringReactiveProperty() { }
    }

    public class BoolReactiveProperty : ReactiveProperty<bool>
    {
        public BoolReactiveProperty(bool initialValue) : base(initialValue) { }
    }

    /// <summary>The latest value of a stream: subscribers get it (when there is one), then each new one
    /// (only changes, unless sequential). When the stream ends, so do the subscriptions.</summary>
    public class ReadOnlyReactiveProperty<T> : IReadOnlyReactiveProperty<T>
    {
        readonly System.Reactive.Subjects.Subject<T> changes = new System.Reactive.Subjects.Subject<T>();
        readonly bool distinct;
        T value;
        bool hasValue, completed;
        Exception error;

        internal ReadOnlyReactiveProperty(IObservable<T> source, bool distinctUntilChanged)
        {
            distinct = distinctUntilChanged;
            source.Subscribe(Observer.Create<T>(OnSourceNext, OnSourceError, OnSourceCompleted));
        }

        public T Value => value;

        public bool HasValue => hasValue;

        public IDisposable Subscribe(IObserver<T> observer)
        {
            if (error != null) { observer.OnError(error); return Disposable.Empty; }
            if (completed)
            {
                if (hasValue) observer.OnNext(value);
                observer.OnCompleted();
                return Disposable.Empty;
            }
            var subscription = changes.Subscribe(observer);
            if (hasValue) observer.OnNext(value);
            return subscription;
        }

        void OnSourceNext(T x)
        {
            if (distinct && hasValue && EqualityComparer<T>.Default.Equals(value, x)) return;
            value = x;
            hasValue = true;
            changes.OnNext(x);
        }

        void OnSourceError(Exception e)
        {
            error = e;
            changes.OnError(e);
        }

        void OnSourceCompleted()
        {
            completed = true;
            changes.OnCompleted();
        }

        public override string ToString() => value == null ? "null" : value.ToString();
    }

    public static class ReactivePropertyExtensions
    {
        public static ReactiveProperty<T> ToReactiveProperty<T>(this IObservable<T> source) => new ReactiveProperty<T>(source);

        public static ReadOnlyReactiveProperty<T> ToReadOnlyReactiveProperty<T>(this IObservable<T> source) =>
            new ReadOnlyReactiveProperty<T>(source, true);

        public static ReadOnlyReactiveProperty<T> ToSequentialReadOnlyReactiveProperty<T>(this IObservable<T> source) =>
            new ReadOnlyReactiveProperty<T>(source, false);
    }
}
