using System;
using System.Threading;

namespace LotusNotesAgent
{
    /// <summary>
    /// A unit of work for a WorkQueue. Every state change is reported to the queue, and items
    /// compare by Priority so that the queue hands out the highest first.
    /// </summary>
    public abstract class WorkItem : IWorkItem, IComparable
    {
        private WorkItemState _state;

        public IWorkQueue WorkQueue { get; set; }
        public Exception FailedException { get; set; }
        public ThreadPriority Priority { get; set; } = ThreadPriority.Normal;

        public WorkItemState State
        {
            get { return _state; }
            set
            {
                WorkItemState previousState = _state;
                _state = value;
                if (WorkQueue != null)
                {
                    WorkQueue.WorkItemStateChanged(this, previousState);
                }
            }
        }

        public abstract void Perform();

        public int CompareTo(object obj)
        {
            return Priority.CompareTo(((IWorkItem)obj).Priority);
        }
    }
}
