/*
 * Runs one mailbox migration as a work item. Perform builds a LotusLayer from the fields and
 * properties set beforehand, initializes it, hands over the archive list and shared mailbox, and
 * then migrates. The event args class wraps a work item for event handlers.
 */
using System;
using System.Collections.Generic;

namespace LotusNotesAgent
{
    public class WorkItemEventArgs : EventArgs
    {
        private IWorkItem workItem;

        /// <summary>
        /// Being private, this constructor leaves the public one, which takes a work item, as the
        /// only way to create these args.
        /// </summary>
        private WorkItemEventArgs() { }
        public WorkItemEventArgs(IWorkItem workItem)
        {
            this.workItem = workItem;
        }

        public IWorkItem WorkItem
        {
            get { return this.workItem; }
        }
    }

    public class WorkItemMigration : WorkItem
    {
        public List<LotusMailbox> ArchiveList;
        public LotusMailbox SharedMailbox;
        public Program.ShouldExitDelegate ShouldExit;
        public Program.DumpCompletedDelegate DumpCompleted;
        private LotusLayer _lotusLayer;
        public ApiCall CallApi;
        public string DebugDatabase;

        public string EmailAddress { get; set; }

        public int ObjectId { get; set; }

        public MigratedItemsList MigratedItems { get; set; }

        /// <summary>
        /// Perform creates _lotusLayer, so this setter works only after Perform has started.
        /// </summary>
        public bool ShouldExitUser { set { _lotusLayer.ShouldExitMigration = value; } }

        public override void Perform()
        {
            _lotusLayer = new LotusLayer(CallApi, EmailAddress, ObjectId, ShouldExit, DumpCompleted, MigratedItems);

            if (!String.IsNullOrEmpty(DebugDatabase))
            {
                _lotusLayer.SetDebugDatabase(DebugDatabase);
            }

            // Initialize runs before the archive list and shared mailbox are assigned and before
            // MigrateMailbox is called.
            _lotusLayer.Initialize();

            _lotusLayer.ArchiveList = this.ArchiveList;
            _lotusLayer.SharedMailbox = this.SharedMailbox;
            _lotusLayer.MigrateMailbox();
        }
    }
}
