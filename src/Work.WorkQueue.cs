namespace LotusNotesAgent
{
    /// <summary>
    /// Runs work items side by side through a resource pool, at most ConcurrentLimit at once and
    /// the highest Priority first. Count is the number of items queued or running.
    /// </summary>
    public class WorkQueue : IWorkQueue
    {
        private readonly HighPriorityQueue _queue = new HighPriorityQueue();
        private readonly object _sync = new object();
        private int _running;

        public int ConcurrentLimit { get; set; } = 1;
        public IResourcePool ResourcePool { get; set; } = new ThreadResourcePool();

        public event ChangedWorkItemStateEventHandler ChangedWorkItemState;
        public event ResourceExceptionEventHandler WorkerException;

        public int Count
        {
            get
            {
                lock (_sync)
                {
                    return _queue.Count + _running;
                }
            }
        }

        public void Add(IWorkItem workItem)
        {
            workItem.WorkQueue = this;
            workItem.State = WorkItemState.Queued;
            lock (_sync)
            {
                _queue.Push(workItem);
            }
            DoNextWorkItem();
        }

        /// <summary>
        /// An item that ends, Completed or Failing, frees its place for the next queued one.
        /// </summary>
        public void WorkItemStateChanged(IWorkItem workItem, WorkItemState previousState)
        {
            ChangedWorkItemState?.Invoke(this, new ChangedWorkItemStateEventArgs(workItem, previousState));
            if (workItem.State == WorkItemState.Completed || workItem.State == WorkItemState.Failing)
            {
                lock (_sync)
                {
                    _running--;
                }
                DoNextWorkItem();
            }
        }

        /// <summary>
        /// The pool could not start the item: it fails with that exception.
        /// </summary>
        public void HandleResourceException(ResourceExceptionEventArgs e)
        {
            WorkerException?.Invoke(this, e);
            e.WorkItem.FailedException = e.Exception;
            e.WorkItem.State = WorkItemState.Failing;
        }

        private void DoNextWorkItem()
        {
            lock (_sync)
            {
                while (_running < ConcurrentLimit && _queue.Count > 0)
                {
                    IWorkItem workItem = (IWorkItem)_queue.Pop();
                    _running++;
                    workItem.State = WorkItemState.Scheduled;
                    ResourcePool.BeginWork(workItem);
                }
            }
        }
    }
}
