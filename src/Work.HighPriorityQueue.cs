/*
 * A BinaryPriorityQueue whose comparer negates Comparer.Default, so items are ordered the opposite
 * way from the default comparison. Syncronized builds a new queue over an ArrayList.Synchronized
 * wrapper of the given queue's InnerList and keeps the same comparer.
 */
using System.Collections;

namespace LotusNotesAgent
{
    class HighPriorityQueue : BinaryPriorityQueue
    {
        public HighPriorityQueue() : base(new ReverseComparer()) { }
        public HighPriorityQueue(int capacity) : base(new ReverseComparer(), capacity) { }

        protected HighPriorityQueue(ArrayList Core, IComparer Comp, bool Copy) : base(Core, Comp, Copy) { }

        public static HighPriorityQueue Syncronized(HighPriorityQueue P)
        {
            return new HighPriorityQueue(ArrayList.Synchronized(P.InnerList), P.Comparer, false);
        }

        public class ReverseComparer : IComparer
        {
            public int Compare(object x, object y)
            {
                // Flips the sign of the default result, e.g. Compare(1, 2) returns 1 instead of
                // -1.
                return -System.Collections.Comparer.Default.Compare(x, y);
            }
        }
    }
}
