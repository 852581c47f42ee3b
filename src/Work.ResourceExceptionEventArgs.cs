/*
 * Immutable event data that pairs the resource involved with the exception raised, and optionally
 * the work item concerned. Values are set only through the public constructors and exposed as
 * read-only properties.
 */
using System;

namespace LotusNotesAgent
{
    public sealed class ResourceExceptionEventArgs : EventArgs
    {
        object resource;
        Exception exception;
        IWorkItem workItem;

        /// <summary>
        /// Private, so an instance cannot be created without a resource and an exception.
        /// </summary>
        private ResourceExceptionEventArgs() { }

        /// <summary>
        /// This overload leaves WorkItem null.
        /// </summary>
        public ResourceExceptionEventArgs(object resource, Exception exception)
        {
            this.resource = resource;
            this.exception = exception;
        }

        public ResourceExceptionEventArgs(object resource, IWorkItem workItem, Exception exception)
        {
            this.resource = resource;
            this.workItem = workItem;
            this.exception = exception;
        }

        public Exception Exception
        {
            get { return exception; }
        }

        public IWorkItem WorkItem
        {
            get { return workItem; }
        }

        public object Resource
        {
            get { return resource; }
        }
    }
}
