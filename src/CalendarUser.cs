/*
 * Represents a calendar attendee as a mail address, with name and mail from the base class, plus
 * an invitation status. The status defaults to Unknow when none is given.
 */
using System;

namespace LotusNotesAgent
{
    [Serializable]
    public class CalendarUser : SYDEDEXMailAddress
    {
        public AttendeeStatus InvitationStatus { get; set; }


        public CalendarUser(string name, string mail, AttendeeStatus status = AttendeeStatus.Unknow)
              : base(name, mail)
        {

            this.InvitationStatus = status;
        }

        public CalendarUser() : base()
        {
            this.InvitationStatus = AttendeeStatus.Unknow;
        }


        /// <summary>
        /// ConvertToICS upper-cases these names to build each attendee's PARTSTAT, and it rewrites
        /// NeedsAction to NEEDS-ACTION.
        /// </summary>
        public enum AttendeeStatus
        {
            Unknow,
            Accepted,
            Declined,
            Invited,
            Tentative,
            NeedsAction,
        }

    }
}
