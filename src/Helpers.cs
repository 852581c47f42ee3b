using System;
using Newtonsoft.Json.Linq;
using Ical.Net.DataTypes;
using Ical.Net.Serialization.DataTypes;
using Ical.Net.CalendarComponents;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace LotusNotesAgent
{
    /// <summary>
    /// Values count from 0 in declaration order, so default(JobStatus) is Unknown. Inserting a
    /// member shifts every later value, so add new ones at the end.
    /// </summary>
    public enum JobStatus
    {
        Unknown, //Default
        NotStarted, // Created but not executed
        Working, // Started 
        Error, // Failed
        Success, // Completed
        Stop, // Forced Stop
        Pending,
        Scheduled,
        Stopping,
        LicenseExceeded
    }

    public enum Level
    {
        Information,

        Warning,

        Error
    }

    public interface IWorkItem : IWork
    {
        IWorkQueue WorkQueue { get; set; }
        WorkItemState State { get; set; }
        Exception FailedException { get; set; }
        System.Threading.ThreadPriority Priority { get; set; }

        void Perform();
    }

    public interface IWorkQueue
    {
        void WorkItemStateChanged(IWorkItem workItem, WorkItemState previousState);

        void HandleResourceException(ResourceExceptionEventArgs e);
    }

    public interface IResourcePool
    {
        void BeginWork(IWorkItem workItem);
    }

    public delegate void ResourceExceptionEventHandler(object sender, ResourceExceptionEventArgs e);
    public delegate void WorkItemEventHandler(object sender, WorkItemEventArgs e);
    public delegate void ChangedWorkItemStateEventHandler(object sender, ChangedWorkItemStateEventArgs e);

    public enum WorkItemState
    {
        /// <summary>
        /// Created is 0, so an unassigned state reads as Created.
        /// </summary>
        Created,
        Scheduled,
        Queued,
        Running,
        Failing,
        Completed
    }

    //This constant defines the types of event entries
    enum EventEntryType { Single, Recurrence }

    //This constant defines the different stages up to which a batch processed has succeeded.
    public enum FailureFlag
    {
        /// <summary>
        /// Declared in the order a batch progresses, from nothing done through the dump to the
        /// upload. Keep this order so later members mean further progress.
        /// </summary>
        NotStarted,
        Dumpcompleted,
        UploadCompleted
    }

    //Defines the interface for the priority queue class
    interface IPriorityQueue : IList, ICloneable
    {
        int Push(object O);
        object Pop();
        object Peek();
        void Update(int i);
    }

    //This enum defines the enum types as per Office365
    public enum CalendarEventStatus
    {
        Unknown,
        Confirmed,
        Cancelled,
        ConfirmedUpdatedException
    }

    //This enum defines the different telephone types as per Office 365
    public enum TelephonType
    {
        Assistant,
        Business,
        Business2,
        BusinessFax,
        Callback,
        Car,
        Company,
        Home,
        Home2,
        HomeFax,
        ISDN,
        Mobile,
        Other,
        OtherFax,
        Pager,
        Primary,
        Radio,
        Telex,
        TTY
    }
    //This enum defines the permissions that any user will have to perform various operations on a mailbox
    public enum AccessRights
    {
        /// <summary>
        /// Implicit values run from 0 to 9 and FullAccess is the default. Add new rights at the end
        /// so existing values stay put.
        /// </summary>
        FullAccess,
        SendAs,
        CalendarFullAccess,
        CalendarEditor,
        CalendarAvailabilityOnly,
        CalendarReadOnly,
        CalendarPublishingAuthor,
        CalendarPublishingEditor,
        CalendarOwner,
        GrantSendOnBehalfTo
    }
}
