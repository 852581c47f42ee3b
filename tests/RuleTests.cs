/*
 * Checks two export rules end to end: which Notes views become mail folders and how binary MIME
 * parts are written, and which calendar documents become events and how a repeating series is
 * written. Each test writes its own databases as JSON through the TestWorld helpers. It then
 * migrates them as the job's shared mailbox and reads back the uploaded chunks.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using Newtonsoft.Json.Linq;
using Platform;
using Xunit;
using static LotusNotesAgent.Tests.TestWorld;

namespace LotusNotesAgent.Tests
{
    /// <summary>
    /// The rules the dump rests on, on databases written by the test and read as a shared mailbox.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void MailsComeFromFoldersAndTheFourSystemViewsOnlyAndBinaryPartsTurnBase64()
        {
            // The attachment is declared binary, and under MIME the CRLF before the closing
            // boundary belongs to that boundary, so the decoded content must be exactly RAW DATA.
            string binaryMime = "From: jane.roe@example.com\r\nSubject: Data\r\nDate: Mon, 5 Jan 2026 09:15:00 +0100\r\nMessage-ID: <10C@example.com>\r\n"
                + "Content-Type: multipart/mixed; boundary=\"b1\"\r\n\r\n--b1\r\nContent-Type: text/plain\r\n\r\nSee attached\r\n"
                + "--b1\r\nContent-Type: application/octet-stream; name=\"data.bin\"\r\nContent-Transfer-Encoding: binary\r\n\r\nRAW DATA\r\n--b1--\r\n";
            using (TestWorld world = new TestWorld(Job(1, mails: true)))
            {
                // Note 108 sits in ($All), ($Alarms), (Hidden) and a user folder, and 10C in
                // ($All) and that folder. The expected list holds each only under Clients\Big, so
                // the other views must yield no copies.
                world.UseNotesData(Database("rules",
                    new[] { View("($Inbox)", "100"), View("($Trash)", "104"), View("($All)", "100", "104", "108", "10C"), View("($Alarms)", "108"), View("(Hidden)", "108"), View(@"Clients\Big", "108", "10C") },
                    Mail("100", "In"), Mail("104", "Trashed"), Mail("108", "Filed"), Document("10C", "", Item("Body", binaryMime, "MIME_PART"))));

                world.Migrate(1, sharedMailbox: Shared("rules"));

                // Keys come from each chunk's FolderPath, and system views appear without brackets
                // or dollar sign. The list is sorted so that chunk upload order does not matter.
                Assert.Equal(new[] { @"Clients\Big 108@example.com", @"Clients\Big 10C@example.com", "Inbox 100@example.com", "Trash 104@example.com" },
                    world.Mails(1).Select(m => m.Key + " " + m.Value.MessageId).OrderBy(m => m));
                MimePart data = world.Mails(1).Single(m => m.Value.MessageId == "10C@example.com").Value.BodyParts.OfType<MimePart>().Single(p => p.ContentType.MimeType == "application/octet-stream");
                // The binary part must be re-encoded as base64 and still decode to the original
                // bytes.
                Assert.Equal(ContentEncoding.Base64, data.ContentTransferEncoding);
                MemoryStream decoded = new MemoryStream();
                data.Content.DecodeTo(decoded);
                Assert.Equal("RAW DATA", Encoding.ASCII.GetString(decoded.ToArray()));
            }
        }

        [Fact]
        public void CalendarSkipsDuplicatesAndMigratedIdsAndBuildsASeriesFromItsParent()
        {
            PlatformJob job = Job(1, appointments: true);
            // Puts UNID208 in the job's appointment IDs, which Work loads into MigratedItems, so
            // the expected titles leave out Already there.
            job.AppointementIds.Add("UNID208");
            using (TestWorld world = new TestWorld(job))
            {
                // Notes 200 and 204 are identical Standup entries, so only one Standup is
                // expected. Notes 20C and 210 name UNID214 as their parent and must not appear as
                // separate Gym events.
                world.UseNotesData(Database("calendar",
                    new[] { View("($Calendar)", "200", "204", "208", "20C", "210", "214", "218") },
                    Appointment("200", "", "Standup", "2026-04-01T09:00:00"),
                    Appointment("204", "", "Standup", "2026-04-01T09:00:00"),
                    Appointment("208", "", "Already there", "2026-04-01T11:00:00"),
                    Appointment("20C", "UNID214", "Gym", "2026-04-02T10:00:00", Item("OrgRepeat", "1"), Item("RepeatUnit", "D")),
                    Appointment("210", "UNID214", "Gym", "2026-04-04T10:00:00", Item("OrgRepeat", "1"), Item("RepeatUnit", "D")),
                    Appointment("214", "", "Gym", "2026-04-02T10:00:00", Item("OrgRepeat", "1"), Item("RepeatUnit", "D"), Item("RepeatInterval", "2"),
                        Item("RepeatUntil", "2026-04-10T00:00:00", "DATETIMES"), Item("ApptUNID", "UNID214")),
                    Appointment("218", "", "Review", "2026-05-01T10:00:00", Item("OrgRepeat", "1"), Item("RepeatUnit", "C"), Item("RepeatInterval", "1"),
                        Item("RepeatUntil", "2026-05-08T00:00:00", "DATETIMES"), Item("RepeatInstanceDates", new[] { "2026-05-01T10:00:00", "2026-05-08T10:00:00" }, "DATETIMES"), Item("ApptUNID", "UNID218"))));

                world.Migrate(1, sharedMailbox: Shared("calendar"));

                // Flattens the Items arrays of every uploaded chunk with this extension, skipping
                // the _count files.
                List<JToken> events = world.Items(1, ".appointments");
                Assert.Equal(new[] { "Gym", "Review", "Standup" }, events.Select(e => (string)e["Title"]).OrderBy(t => t));
                JToken series = events.Single(e => (string)e["Title"] == "Gym");
                Assert.Equal("UNID214", (string)series["ID"]);
                // With unit D, interval 2 and RepeatUntil 2026-04-10T00:00:00, the single Gym
                // event carries the parent's ApptUNID and this daily rule.
                Assert.Contains("RRULE:FREQ=DAILY;INTERVAL=2;UNTIL=20260410T000000\r\n", (string)series["ICSEvent"]);
                // A custom repeat has its own dates and no rule.
                string custom = (string)events.Single(e => (string)e["Title"] == "Review")["ICSEvent"];
                Assert.Contains("RDATE:20260501T100000,20260508T100000\r\n", custom);
                Assert.DoesNotContain("RRULE", custom);
            }
        }

        /// <summary>
        /// Every appointment gets type 0 and an end equal to its start, and any repeat items are
        /// appended after these base items.
        /// </summary>
        private static object Appointment(string noteId, string parentUnid, string subject, string start, params object[] items)
        {
            return Document(noteId, parentUnid, new[]
            {
                Item("Subject", subject), Item("AppointmentType", "0"),
                Item("StartDateTime", start, "DATETIMES"), Item("EndDateTime", start, "DATETIMES")
            }.Concat(items).ToArray());
        }
    }
}
