/*
 * Unordered set of distinct items, kept as the keys of a Dictionary whose byte values are never
 * read. Equality comes from the default comparer or from the comparer given to the constructor.
 */
namespace System.Collections.Generic
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class Set<T> : IEnumerable<T>
    {
        private Dictionary<T, byte> items;

        public Set()
        {
            items = new Dictionary<T, byte>();
        }

        public Set(IEqualityComparer<T> comparer)
        {
            items = new Dictionary<T, byte>(comparer);
        }

        public Set(int capacity)
        {
            items = new Dictionary<T, byte>(capacity);
        }

        public Set(int capacity, IEqualityComparer<T> comparer)
        {
            items = new Dictionary<T, byte>(capacity, comparer);
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// Adding an item that is already present does nothing, so duplicates are ignored instead
        /// of throwing as Dictionary.Add would. A null element throws ArgumentNullException from
        /// the dictionary.
        /// </summary>
        public void Add(T element)
        {
            if (!items.ContainsKey(element))
                items.Add(element, 0);
        }

        public bool Remove(T element)
        {
            return items.Remove(element);
        }

        public bool Contains(T element)
        {
            return items.ContainsKey(element);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>
        /// Copies the keys into a new array sized to the current count, so later changes to the set
        /// do not affect it.
        /// </summary>
        public T[] ToArray()
        {
            T[] array = new T[items.Keys.Count];
            items.Keys.CopyTo(array, 0);
            return array;
        }

        #region IEnumerable<T> Members

        /// <summary>
        /// Enumerates the dictionary's keys, so the order is not defined, and changing the set
        /// during enumeration throws InvalidOperationException.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return items.Keys.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.Keys.GetEnumerator();
        }
        #endregion

    }
}
