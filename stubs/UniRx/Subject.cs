// Stand-in for UniRx's Subject<T>: a System.Reactive subject behind UniRx's name.
using System;

namespace UniRx
{
    /// <summary>
    /// Lacks the HasObservers and Dispose members of UniRx's Subject.
    /// </summary>
    public sealed class Subject<T> : IObserver<T>, IObservable<T>
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();

        public void OnNext(T value) => inner.OnNext(value);

        public void OnError(Exception error) => inner.OnError(error);

        public void OnCompleted() => inner.OnCompleted();

        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
    }
}
