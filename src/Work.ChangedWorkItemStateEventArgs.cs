/*
 * Event data for a work item's state change: it carries the item through WorkItemEventArgs, plus
 * the state passed in as previousState.
 */
namespace LotusNotesAgent
{
    public class ChangedWorkItemStateEventArgs : WorkItemEventArgs
    {
        private WorkItemState previousState;
        public ChangedWorkItemStateEventArgs(IWorkItem workItem, WorkItemState previousState) : base(workItem)
        {
            this.previousState = previousState;
        }

        public WorkItemState PreviousState { get { return previousState; } }
    }
}
