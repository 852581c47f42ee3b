/*
 * Models a calendar event and turns it into iCalendar text with Ical.Net. ConvertToICS takes any
 * recurrence rule from the text already stored in ICSEvent and builds a CalendarEvent from the
 * title, organizer, location, status, attendees and dates. It then serializes that event and
 * overwrites ICSEvent with the result wrapped in a VCALENDAR block. ICSEvent is both input and
 * output, so a second call reparses the text the first call produced.
 */
using Ical.Net;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using System;
using System.Collections.ObjectModel;
using System.Net.Mail;
using System.Xml.Serialization;

namespace LotusNotesAgent
{
    [Serializable]
    public class SydedexCalendarEvent
    {
        #region Properties

        public string ID { get; set; }

        public string Title;

        public string Description;

        public string Location;

        public DateTime? EventDate;

        public DateTime? EventDateTo;

        public CalendarEventStatus Status { get; set; }

        public string Organizer;

        public bool IsOwner;

        /// <summary>
        /// These collections start empty rather than null; ConvertToICS turns each recipient into
        /// an attendee.
        /// </summary>
        public Collection<CalendarUser> Recipients = new Collection<CalendarUser>();

        public Collection<string> Resources = new Collection<string>();

        public Collection<SYDEDEXMailAddress> OptionalRecipients = new Collection<SYDEDEXMailAddress>();

        /// <summary>
        /// Left out of XML serialization, so it reads false after an XML round trip.
        /// </summary>
        [XmlIgnore]
        public bool IsRecurrence;

        public bool IsAllDayEvent;

        public string TimeZone;

        public bool IsPrivate;
        #endregion



        //Internal method use for parsing ICS Event to get RRULE
        public string ICSEvent;
        /// <summary>
        /// The recurrence rule is the only part taken from the old ICSEvent text; everything else
        /// comes from the fields.
        /// </summary>
        public void ConvertToICS()
        {

            RecurrencePattern rule = null;

            if (!string.IsNullOrEmpty(ICSEvent))
            {
                // Splitting on both CR and LF and dropping empty entries gives one entry per line,
                // whether lines end in CRLF or LF.
                var lines = ICSEvent.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                // Once set, this flag is never cleared, so lines before the first BEGIN:VEVENT are
                // skipped and every later line is checked.
                bool inEvent = false;
                foreach (var line in lines)
                {
                    if (line.StartsWith("BEGIN:VEVENT"))
                    {
                        inEvent = true;
                    }
                    if (inEvent)
                    {
                        // Any line starting with RR is parsed as a rule; if several match, the
                        // last one wins.
                        if (line.StartsWith("RR"))
                        {
                            rule = new RecurrencePattern(line);
                        }
                    }
                }
            }

            // Stays null in this method, so each date below is built with the CalDateTime overload
            // that takes no time zone id.
            TimeZoneInfo calendarTimeZone = null;

            var evt = new CalendarEvent();
            evt.Uid = ID;

            evt.Summary = Title;
            evt.Description = Description;
            evt.Organizer = new Organizer("mailto:" + Organizer);
            evt.Location = Location;
            // Only Cancelled maps to CANCELLED; every other status is written as CONFIRMED.
            evt.Status = Status == CalendarEventStatus.Cancelled ? "CANCELLED" : "CONFIRMED";
            if (rule != null)
            {
                evt.RecurrenceRules.Add(rule);
            }
            foreach (CalendarUser attendee in Recipients)
            {
                // For example, Accepted becomes ACCEPTED and NeedsAction becomes NEEDSACTION,
                // which the next step turns into NEEDS-ACTION.
                string status = attendee.InvitationStatus.ToString().ToUpper();
                //fix needsaction
                if (status.ToUpper().Contains("NEEDS"))
                {
                    status = "NEEDS-ACTION";
                }
                // MailAddress throws on a null, empty or malformed Mail value; that attendee is
                // then left out and the loop goes on.
                try
                {
                    MailAddress m = new MailAddress(attendee.Mail);
                    // Only the bare address is used, so any display name inside Mail is dropped
                    // and Name supplies CommonName.
                    Attendee mailAttendee = new Attendee("mailto:" + m.Address);
                    mailAttendee.CommonName = attendee.Name;
                    // Every attendee is written as a required participant.
                    mailAttendee.Role = "REQ-PARTICIPANT";
                    mailAttendee.ParticipationStatus = status;
                    evt.Attendees.Add(mailAttendee);

                }
                catch (Exception)
                {

                }

            }



            // An error here is swallowed, leaving any date not yet set empty while serialization
            // still runs.
            try
            {
                if (IsAllDayEvent)
                {
                    evt.IsAllDay = true;

                    if (EventDate.HasValue)
                    {
                        if (calendarTimeZone != null)
                        {
                            // .Date drops the time of day, so all-day events start at midnight.
                            evt.DtStart = new CalDateTime(EventDate.Value.Date, calendarTimeZone.Id);
                        }
                        else
                        {
                            evt.DtStart = new CalDateTime(EventDate.Value.Date);
                        }
                    }
                    if (EventDateTo.HasValue)
                    {
                        if (calendarTimeZone != null)
                        {
                            evt.DtEnd = new CalDateTime(EventDateTo.Value.Date, calendarTimeZone.Id);
                        }
                        else
                        {
                            evt.DtEnd = new CalDateTime(EventDateTo.Value.Date);

                        }
                        // The end is made exclusive by adding one day: an event on day 5 to day 6
                        // ends at the start of day 7.
                        evt.DtEnd = evt.DtEnd.AddDays(1);
                    }
                }
                else
                {
                    if (EventDate.HasValue)
                    {
                        if (calendarTimeZone != null)
                        {
                            evt.DtStart = new CalDateTime(EventDate.Value, calendarTimeZone.Id);
                        }
                        else
                        {
                            evt.DtStart = new CalDateTime(EventDate.Value);
                        }
                    }
                    if (EventDateTo.HasValue)
                    {
                        if (calendarTimeZone != null)
                        {
                            evt.DtEnd = new CalDateTime(EventDateTo.Value, calendarTimeZone.Id);
                        }
                        else
                        {
                            evt.DtEnd = new CalDateTime(EventDateTo.Value);

                        }
                    }
                }

                // DTSTAMP takes the start value, so it stays unset when EventDate has none.
                evt.DtStamp = evt.DtStart;
            }
            catch
            {
                // ignored
            }



            SerializationContext ctx = new SerializationContext();
            // Builds an Ical.Net serializer for the CalendarEvent type, so the event is written
            // alone, without a calendar around it.
            object factory = new SerializerFactory().Build(evt.GetType(), ctx);

            IStringSerializer serializer = factory as IStringSerializer;
            ICSEvent = serializer.SerializeToString(evt);
            // Adding VCALENDAR for compatibility
            ICSEvent = ICSEvent.Replace("STATUS:Confirmed", "STATUS:CONFIRMED");
            // Wraps the event in BEGIN:VCALENDAR and END:VCALENDAR lines joined by CRLF, making
            // the result a complete calendar object.
            ICSEvent = "BEGIN:VCALENDAR" + "\r\n" + ICSEvent + "\r\n" +
                           "END:VCALENDAR" + "\r\n";
        }
    }
}
