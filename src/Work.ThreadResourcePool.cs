using System;
using System.Threading;

namespace LotusNotesAgent
{
    /// <summary>
    /// Runs each work item on a thread of its own: Running, then Completed, or Failing with the
    /// exception that Perform threw.
    /// </summary>
    public class ThreadResourcePool : IResourcePool
    {
        public void BeginWork(IWorkItem workItem)
        {
            try
            {
                new Thread(() => Run(workItem)).Start();
            }
            catch (Exception ex)
            {
                workItem.WorkQueue.HandleResourceException(new ResourceExceptionEventArgs(this, workItem, ex));
            }
        }

        private static void Run(IWorkItem workItem)
        {
            workItem.State = WorkItemState.Running;
            try
            {
                workItem.Perform();
            }
            catch (Exception ex)
            {
                workItem.FailedException = ex;
                workItem.State = WorkItemState.Failing;
                return;
            }
            workItem.State = WorkItemState.Completed;
        }
    }
}
