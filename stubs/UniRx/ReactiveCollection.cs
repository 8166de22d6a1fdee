// Stand-in for UniRx's ReactiveCollection<T> and ReactiveDictionary<TKey, TValue> with their change
// events: a list and a dictionary that tell their subscribers what was added or replaced and the count.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public struct CollectionAddEvent<T>
    {
        public CollectionAddEvent(int index, T value)
        {
            Index = index;
            Value = value;
        }

        public int Index { get; }
        public T Value { get; }
    }

    public struct DictionaryAddEvent<TKey, TValue>
    {
        public DictionaryAddEvent(TKey key, TValue value)
        {
            Key = key;
            Value = value;
        }

        public TKey Key { get; }
        public TValue Value { get; }
    }

    public struct DictionaryReplaceEvent<TKey, TValue>
    {
        public DictionaryReplaceEvent(TKey key, TValue oldValue, TValue newValue)
        {
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public TKey Key { get; }
        public TValue OldValue { get; }
        public TValue NewValue { get; }
    }

    public class ReactiveCollection<T> : Collection<T>
    {
        readonly System.Reactive.Subjects.Subject<CollectionAddEvent<T>> added = new System.Reactive.Subjects.Subject<CollectionAddEvent<T>>();
        readonly System.Reactive.Subjects.Subject<int> countChanged = new System.Reactive.Subjects.Subject<int>();

        public ReactiveCollection() { }

        /// <summary>A new collection holding a copy of the list's items.</summary>
        public ReactiveCollection(List<T> list) : base(new List<T>(list)) { }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            added.OnNext(new CollectionAddEvent<T>(index, item));
            countChanged.OnNext(Count);
        }

        /// <summary>
        /// Removal only tells ObserveCountChanged: there is no ObserveRemove here. Replacing an
        /// item through the indexer tells nobody, since SetItem is not overridden. UniRx's
        /// ReactiveCollection reports both.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            countChanged.OnNext(Count);
        }

        protected override void ClearItems()
        {
            int before = Count;
            base.ClearItems();
            if (before > 0) countChanged.OnNext(Count);
        }

        public IObservable<CollectionAddEvent<T>> ObserveAdd() => added.AsObservable();

        /// <summary>Each new count; with notifyCurrentCount, the count at subscription first.</summary>
        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false) =>
            notifyCurrentCount ? Rx.Defer(() => countChanged.StartWith(Count)) : countChanged.AsObservable();
    }

    public class ReactiveDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        readonly Dictionary<TKey, TValue> inner = new Dictionary<TKey, TValue>();
        readonly System.Reactive.Subjects.Subject<DictionaryAddEvent<TKey, TValue>> added = new System.Reactive.Subjects.Subject<DictionaryAddEvent<TKey, TValue>>();
        readonly System.Reactive.Subjects.Subject<DictionaryReplaceEvent<TKey, TValue>> replaced = new System.Reactive.Subjects.Subject<DictionaryReplaceEvent<TKey, TValue>>();
        readonly System.Reactive.Subjects.Subject<int> countChanged = new System.Reactive.Subjects.Subject<int>();

        /// <summary>Setting a key that is there tells ObserveReplace; a new key tells ObserveAdd.</summary>
        public TValue this[TKey key]
        {
            get => inner[key];
            set
            {
                if (inner.TryGetValue(key, out var old))
                {
                    inner[key] = value;
                    replaced.OnNext(new DictionaryReplaceEvent<TKey, TValue>(key, old, value));
                }
                else
                {
                    inner[key] = value;
                    added.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
                    countChanged.OnNext(Count);
                }
            }
        }

        public int Count => inner.Count;
        public Dictionary<TKey, TValue>.ValueCollection Values => inner.Values;

        public void Add(TKey key, TValue value)
        {
            inner.Add(key, value);
            added.OnNext(new DictionaryAddEvent<TKey, TValue>(key, value));
            countChanged.OnNext(Count);
        }

        public bool ContainsKey(TKey key) => inner.ContainsKey(key);

        /// <summary>
        /// Tells only the new count; UniRx's ReactiveDictionary also reports the removed pair
        /// through ObserveRemove, which this stub does not have.
        /// </summary>
        public bool Remove(TKey key)
        {
            if (!inner.Remove(key)) return false;
            countChanged.OnNext(Count);
            return true;
        }

        public void Clear()
        {
            if (Count == 0) return;
            inner.Clear();
            countChanged.OnNext(0);
        }

        public IObservable<DictionaryAddEvent<TKey, TValue>> ObserveAdd() => added.AsObservable();

        public IObservable<DictionaryReplaceEvent<TKey, TValue>> ObserveReplace() => replaced.AsObservable();

        public IObservable<int> ObserveCountChanged(bool notifyCurrentCount = false) =>
            notifyCurrentCount ? Rx.Defer(() => countChanged.StartWith(Count)) : countChanged.AsObservable();

        public Dictionary<TKey, TValue>.Enumerator GetEnumerator() => inner.GetEnumerator();

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator() => inner.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => inner.GetEnumerator();
    }
}
