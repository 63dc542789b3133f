/*
 * Keeps the most recent Capacity items in an array, where _head is the slot of the oldest item and
 * Count is how many are held. Logical index i maps to slot (_head + i) mod length. Adding to a
 * full buffer overwrites the oldest slot and moves _head on by one.
 */
using System;

namespace Keystone.Protocol.Phl
{
    /// <summary>
    /// Fixed size ring buffer. Index 0 is the oldest item; once full, a new item overwrites the oldest.
    /// </summary>
    internal class CircularBuffer<T> : ICircularBuffer<T>
    {
        private T[] _items;
        private int _head;

        public CircularBuffer(int capacity)
        {
            // The capacity must be positive, since Add and the indexer take a remainder by the
            // array length.
            _items = new T[capacity];
        }

        public int Count { get; private set; }

        public int Capacity
        {
            get { return _items.Length; }
            set
            {
                // Setting the capacity discards all held items.
                _items = new T[value];
                Clear();
            }
        }

        public void Add(T item)
        {
            // With capacity 4, head 0 and count 4, Add writes slot 0 and head becomes 1, so index
            // 0 then reads slot 1.
            _items[(_head + Count) % _items.Length] = item;
            if (Count < _items.Length)
                Count++;
            else
                _head = (_head + 1) % _items.Length;
        }

        public T GetTail()
        {
            if (Count == 0)
                throw new InvalidOperationException("The buffer is empty");
            return this[Count - 1];
        }

        public T this[int index]
        {
            get
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("index");
                return _items[(_head + index) % _items.Length];
            }
            set
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException("index");
                _items[(_head + index) % _items.Length] = value;
            }
        }

        public void Clear()
        {
            // Old values stay in their slots but can no longer be reached through the indexer.
            _head = 0;
            Count = 0;
        }
    }
}
