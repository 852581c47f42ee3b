/*
 * Tests of library helpers that need neither the platform nor Notes: splitting and checking
 * addresses, turning a calendar event into ICS, and RetryEngine.RetryAction.
 */
using System;
using System.Collections.ObjectModel;
using Xunit;

namespace LotusNotesAgent.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void GetMailUserSplitsNameAndAddressAndKeepsOtherTextAsName()
        {
            // Name and address both come back lower-cased. Text holding no address goes whole into
            // Name, and Mail is left empty.
            SYDEDEXMailAddress user = SYDEDEXMailAddress.GetMailUser("Name <A@b.com>");
            Assert.Equal("name", user.Name);
            Assert.Equal("a@b.com", user.Mail);

            SYDEDEXMailAddress text = SYDEDEXMailAddress.GetMailUser("Not an address");
            Assert.Equal("not an address", text.Name);
            Assert.Equal("", text.Mail);
        }

        [Fact]
        public void AddressAndDomainPatterns()
        {
            Assert.True(SYDEDEXMailAddress.EmailIsValid("first.last+tag@mail.example.com"));
            Assert.False(SYDEDEXMailAddress.EmailIsValid("first..last@example.com"));
            // The domain pattern wants a leading '@': "@example.com" passes, while "example.com"
            // fails.
            Assert.True(SYDEDEXMailAddress.DomainNameIsValid("@example.com"));
            Assert.False(SYDEDEXMailAddress.DomainNameIsValid("example.com"));
        }

        [Fact]
        public void ConvertToIcsKeepsTheEarlierRuleAndEachAttendeesStatus()
        {
            SydedexCalendarEvent calendarEvent = new SydedexCalendarEvent
            {
                ID = "E1",
                Title = "Review",
                Organizer = "john.doe@example.com",
                EventDate = new DateTime(2026, 3, 2, 14, 0, 0),
                EventDateTo = new DateTime(2026, 3, 2, 15, 0, 0),
                Status = CalendarEventStatus.Cancelled,
                ICSEvent = "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nRRULE:FREQ=WEEKLY;COUNT=4\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n",
                Recipients = new Collection<CalendarUser>
                {
                    new CalendarUser("Jane", "jane.roe@example.com", CalendarUser.AttendeeStatus.NeedsAction),
                    new CalendarUser("Bob", "bob@example.com", CalendarUser.AttendeeStatus.Accepted)
                }
            };

            calendarEvent.ConvertToICS();
            // Removes ICS line folding (CRLF followed by a space), so a long ATTENDEE line can be
            // matched whole.
            string ics = calendarEvent.ICSEvent.Replace("\r\n ", "");

            Assert.StartsWith("BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\n", ics);
            // The recurrence rule already present in ICSEvent is still there after ConvertToICS.
            Assert.Contains("RRULE:FREQ=WEEKLY;COUNT=4\r\n", ics);
            Assert.Contains("STATUS:CANCELLED\r\n", ics);
            // Each attendee's status is written as PARTSTAT: NeedsAction gives NEEDS-ACTION and
            // Accepted gives ACCEPTED.
            Assert.Contains("ATTENDEE;CN=Jane;ROLE=REQ-PARTICIPANT;PARTSTAT=NEEDS-ACTION:mailto:jane.roe@example.com\r\n", ics);
            Assert.Contains("PARTSTAT=ACCEPTED:mailto:bob@example.com\r\n", ics);
        }

        [Fact]
        public void RetryActionReturnsTheResultAndRethrowsWhenNoRetryIsLeft()
        {
            Assert.Equal(42, RetryEngine.RetryAction(() => 42, 3, "test"));
            int calls = 0;
            // With zero retries left, the action runs exactly once and its own exception type is
            // rethrown.
            Assert.Throws<InvalidOperationException>(() => RetryEngine.RetryAction<int>(() => { calls++; throw new InvalidOperationException(); }, 0, "test"));
            Assert.Equal(1, calls);
        }
    }
}
