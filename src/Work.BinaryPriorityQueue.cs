using System;
using System.Collections;

namespace LotusNotesAgent
{
    /// <summary>
    /// Binary heap over an ArrayList. Pop returns the smallest element for the comparer, so a
    /// reversed comparer gives the greatest first.
    /// </summary>
    class BinaryPriorityQueue : IPriorityQueue
    {
        protected ArrayList InnerList = new ArrayList();
        protected IComparer Comparer;

        public BinaryPriorityQueue() : this(System.Collections.Comparer.Default) { }
        public BinaryPriorityQueue(IComparer c) { Comparer = c; }
        public BinaryPriorityQueue(int capacity) : this(System.Collections.Comparer.Default, capacity) { }
        public BinaryPriorityQueue(IComparer c, int capacity)
        {
            Comparer = c;
            InnerList.Capacity = capacity;
        }

        /// <summary>
        /// Wraps Core as the heap itself, or a copy of it when Copy is set; Core must already be
        /// in heap order.
        /// </summary>
        protected BinaryPriorityQueue(ArrayList Core, IComparer Comp, bool Copy)
        {
            InnerList = Copy ? (ArrayList)Core.Clone() : Core;
            Comparer = Comp;
        }

        private void Swap(int i, int j)
        {
            object h = InnerList[i];
            InnerList[i] = InnerList[j];
            InnerList[j] = h;
        }

        private int Compare(int i, int j)
        {
            return Comparer.Compare(InnerList[i], InnerList[j]);
        }

        /// <summary>
        /// Adds an element and returns the index where it settled.
        /// </summary>
        public int Push(object O)
        {
            InnerList.Add(O);
            return SiftUp(InnerList.Count - 1);
        }

        private int SiftUp(int p)
        {
            while (p > 0 && Compare(p, (p - 1) / 2) < 0)
            {
                Swap(p, (p - 1) / 2);
                p = (p - 1) / 2;
            }
            return p;
        }

        public object Pop()
        {
            object result = InnerList[0];
            RemoveAt(0);
            return result;
        }

        public object Peek()
        {
            return InnerList.Count > 0 ? InnerList[0] : null;
        }

        /// <summary>
        /// Moves the element at i up or down until the heap is in order again after it changed.
        /// </summary>
        public void Update(int i)
        {
            int p = SiftUp(i);
            while (true)
            {
                int n = p, l = 2 * p + 1, r = 2 * p + 2;
                if (l < InnerList.Count && Compare(l, n) < 0) n = l;
                if (r < InnerList.Count && Compare(r, n) < 0) n = r;
                if (n == p) break;
                Swap(p, n);
                p = n;
            }
        }

        public object this[int index]
        {
            get { return InnerList[index]; }
            set
            {
                InnerList[index] = value;
                Update(index);
            }
        }

        public int Count { get { return InnerList.Count; } }
        public bool IsReadOnly { get { return false; } }
        public bool IsFixedSize { get { return false; } }
        public bool IsSynchronized { get { return InnerList.IsSynchronized; } }
        public object SyncRoot { get { return InnerList.SyncRoot; } }

        public int Add(object value) { return Push(value); }
        public void Clear() { InnerList.Clear(); }
        public bool Contains(object value) { return InnerList.Contains(value); }
        public int IndexOf(object value) { return InnerList.IndexOf(value); }

        /// <summary>
        /// A position is set by the heap order, so inserting at an index is not supported.
        /// </summary>
        public void Insert(int index, object value) { throw new NotSupportedException(); }

        public void Remove(object value)
        {
            int i = InnerList.IndexOf(value);
            if (i >= 0) RemoveAt(i);
        }

        public void RemoveAt(int index)
        {
            InnerList[index] = InnerList[InnerList.Count - 1];
            InnerList.RemoveAt(InnerList.Count - 1);
            if (index < InnerList.Count) Update(index);
        }

        public void CopyTo(Array array, int index) { InnerList.CopyTo(array, index); }
        public IEnumerator GetEnumerator() { return InnerList.GetEnumerator(); }
        public object Clone() { return new BinaryPriorityQueue(InnerList, Comparer, true); }
    }
}
