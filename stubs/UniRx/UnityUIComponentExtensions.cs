// Stand-in for UniRx's UnityUIComponentExtensions: a Button's clicks as a stream, and streams shown in a
// Text or driving a Selectable's interactable.
using System;
using System.Reactive.Disposables;
using UnityEngine.Events;
using UnityEngine.UI;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static class UnityUIComponentExtensions
    {
        public static IObservable<Unit> OnClickAsObservable(this Button button) =>
            Rx.Create<Unit>(observer =>
            {
                UnityAction listener = () => observer.OnNext(default(Unit));
                button.onClick.AddListener(listener);
                return Disposable.Create(() => button.onClick.RemoveListener(listener));
            });

        public static IDisposable SubscribeToText(this IObservable<string> source, Text text) =>
            source.Subscribe(x => text.text = x);

        /// <summary>
        /// A null value shows as an empty string here, where UniRx's version calls ToString on it.
        /// </summary>
        public static IDisposable SubscribeToText<T>(this IObservable<T> source, Text text) =>
            source.Subscribe(x => text.text = Convert.ToString(x));

        public static IDisposable SubscribeToInteractable(this IObservable<bool> source, Selectable selectable) =>
            source.Subscribe(x => selectable.interactable = x);
    }
}
