// Stand-in for CocosSharp 1.6's CCRawList<T>: a list over a public backing array (Elements), with a struct enumerator.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CocosSharp
{
    public class CCRawList<T> : IList<T>
    {
        public T[] Elements { get; private set; }

        int count;

        public CCRawList(bool useArrayPool = false) : this(4, useArrayPool)
        {
        }

        public CCRawList(int initialCapacity, bool useArrayPool = false)
        {
            Elements = new T[Math.Max(initialCapacity, 1)];
        }

        /// <summary>A copy of the given elements.</summary>
        public CCRawList(IList<T> elements, bool useArrayPool = false) : this(elements.Count, useArrayPool)
        {
            elements.CopyTo(Elements, 0);
            count = elements.Count;
        }

        public int Count
        {
            get { return count; }
        }

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                return Elements[index];
            }
            set
            {
                if ((uint)index >= (uint)count)
                    throw new ArgumentOutOfRangeException(nameof(index));
                Elements[index] = value;
            }
        }

        void EnsureCapacity(int capacity)
        {
            if (capacity <= Elements.Length)
                return;
            T[] grown = new T[Math.Max(capacity, Elements.Length * 2)];
            Array.Copy(Elements, grown, count);
            Elements = grown;
        }

        public void Add(T item)
        {
            EnsureCapacity(count + 1);
            Elements[count++] = item;
        }

        public void AddRange(CCRawList<T> items)
        {
            EnsureCapacity(count + items.count);
            Array.Copy(items.Elements, 0, Elements, count, items.count);
            count += items.count;
        }

        public void Insert(int index, T item)
        {
            if ((uint)index > (uint)count)
                throw new ArgumentOutOfRangeException(nameof(index));
            EnsureCapacity(count + 1);
            Array.Copy(Elements, index, Elements, index + 1, count - index);
            Elements[index] = item;
            count++;
        }

        public int IndexOf(T item)
        {
            return Array.IndexOf(Elements, item, 0, count);
        }

        public int FastIndexOf(T item)
        {
            return IndexOf(item);
        }

        public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

        public void RemoveAt(int index)
        {
            if ((uint)index >= (uint)count)
                throw new ArgumentOutOfRangeException(nameof(index));
            count--;
            Array.Copy(Elements, index + 1, Elements, index, count - index);
            Elements[count] = default(T);
        }

        public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        /// <summary>Removes the item by moving the last element into its place (order is not kept).</summary>
        public bool FastRemove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
                return false;
            count--;
            Elements[index] = Elements[count];
            Elements[count] = default(T);
            return true;
        }

        public void Reverse()
        {
            Array.Reverse(Elements, 0, count);
        }

        public void Clear()
        {
            Array.Clear(Elements, 0, count);
            count = 0;
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Array.Copy(Elements, 0, array, arrayIndex, count);
        }

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        public Enumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Walks the live list: items added or removed while walking are seen as they are.</summary>
        public struct Enumerator : IEnumerator<T>
        {
            readonly CCRawList<T> list;
            int index;

            internal Enumerator(CCRawList<T> list)
            {
                this.list = list;
                index = -1;
            }

            public T Current
            {
                get { return list.Elements[index]; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return ++index < list.count;
            }

            public void Reset()
            {
                index = -1;
            }

            public void Dispose()
            {
            }
        }
    }
}
