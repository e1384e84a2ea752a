/*
 * Wraps a Dictionary and raises CollectionChanged after each change made through it, so a list
 * bound to it can redraw. Reads and enumeration go straight to the inner dictionary. Every change
 * is reported as a Reset with no item or index, so a listener must read the whole collection
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace SELTAVO
{
    //-----------\\
    // a Dictionary that tells its ListView when it changes, so the My Parts List follows the Tool Box
    public class ObservableDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>, INotifyCollectionChanged
    {
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public void Add(TKey Key, TValue Value)
        {
            // Dictionary.Add throws on a duplicate key before the event line, so a failed add
            // raises nothing.
            _dictionary.Add(Key, Value);
            OnCollectionChanged();
        }

        public bool Remove(TKey Key)
        {
            bool Removed = _dictionary.Remove(Key);
            // Removing a key that is not there changes nothing, so no event fires.
            if (Removed)
            {
                OnCollectionChanged();
            }
            return Removed;
        }

        public bool ContainsKey(TKey Key)
        {
            return _dictionary.ContainsKey(Key);
        }

        public bool TryGetValue(TKey Key, out TValue Value)
        {
            return _dictionary.TryGetValue(Key, out Value);
        }

        public void Clear()
        {
            _dictionary.Clear();
            // The event fires even when the dictionary was already empty.
            OnCollectionChanged();
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void OnCollectionChanged()
        {
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
