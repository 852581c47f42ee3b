using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using MimeKit;
using Newtonsoft.Json.Linq;
using Platform;
using Xunit;
using static LotusNotesAgent.Tests.TestWorld;

namespace LotusNotesAgent.Tests
{
    /// <summary>
    /// One mailbox migration at a time, through WorkItemMigration.Perform as the agent runs it,
    /// against the platform stand-in; the uploaded files show what was exported.
    /// </summary>
    public class MigrationTests
    {
        [Fact]
        public void MailboxExportsEachMailOnceInItsFolderThenSchedules()
        {
            using (TestWorld world = new TestWorld(Job(1, mails: true)))
            {
                world.Migrate(1);

                // Each folder gets its own .emls chunk, plus one count file and one folders file.
                // The chunk list below shows which chunk belongs to which folder.
                Assert.Equal(new[]
                {
                    "john.doe@example.com.chunkList", "john.doe@example.com_0.emls", "john.doe@example.com_1.emls",
                    "john.doe@example.com_2.emls", "john.doe@example.com_count.emls", "john.doe@example.com_folders.folders"
                }, world.Uploaded(1));
                List<KeyValuePair<string, MimeMessage>> mails = world.Mails(1);
                // Each mail is keyed by its folder path. Inbox holds three mails, Projects one and
                // Sent one, which matches the Count of 5 below.
                Assert.Equal(new[]
                {
                    "Inbox inbox-mixed-20260112@example.com", "Inbox inbox-plain-20260105@example.com", "Inbox stub1@example.com",
                    "Projects projects-logo-20260203@example.com", "Sent sent-20260114@example.com"
                }, mails.Select(m => m.Key + " " + m.Value.MessageId).OrderBy(m => m));
                Assert.StartsWith("{archived} ", mails.Single(m => m.Value.MessageId == "stub1@example.com").Value.Subject);
                Assert.Equal(5, (int)world.Read(1, "john.doe@example.com_count.emls")["Count"]);
                // Lists each folder path with its chunk names, in the order Inbox, Sent, Projects,
                // matching the chunk numbers 0, 1 and 2.
                Assert.Equal("[{\"FolderPath\":\"Inbox\",\"Chunks\":[\"john.doe@example.com_0.emls\"]},{\"FolderPath\":\"Sent\",\"Chunks\":[\"john.doe@example.com_1.emls\"]},{\"FolderPath\":\"Projects\",\"Chunks\":[\"john.doe@example.com_2.emls\"]}]",
                    world.Read(1, "john.doe@example.com.chunkList").ToString(Newtonsoft.Json.Formatting.None));
                // The folders file maps the Notes internal name ($Inbox) to the path Inbox.
                Assert.Contains(world.Read(1, "john.doe@example.com_folders.folders")["Folders"], f => (string)f["InternalFolderName"] == "($Inbox)" && (string)f["FolderPath"] == "Inbox");

                // The MIME walk keeps nested parts: the attachment of the mixed mail, the image
                // inside the related part of the alternative one.
                MimeMessage mixed = mails.Single(m => m.Value.MessageId == "inbox-mixed-20260112@example.com").Value;
                Assert.Equal("plan.txt", mixed.Attachments.Single().ContentDisposition.FileName);
                // The mixed mail's first part is itself a multipart of two parts.
                Assert.Equal(2, ((Multipart)((Multipart)mixed.Body)[0]).Count);
                Multipart logo = (Multipart)mails.Single(m => m.Value.MessageId == "projects-logo-20260203@example.com").Value.Body;
                Assert.Equal("multipart/related", logo[1].ContentType.MimeType);
                Assert.Equal("image/png", ((Multipart)logo[1])[1].ContentType.MimeType);

                Assert.Equal("Scheduled", world.JobState(1).Status);
                Assert.Equal("NotStarted", world.JobState(1).FailureFlag);
            }
        }

        [Fact]
        public void CalendarExportsTheRepeatingMeetingOnceWithItsRule()
        {
            using (TestWorld world = new TestWorld(Job(1, appointments: true)))
            {
                world.Migrate(1);

                List<JToken> events = world.Items(1, ".appointments");
                // Three events come out, and the weekly meeting appears only once.
                Assert.Equal(new[] { "Budget review", "Company offsite", "Team sync" }, events.Select(e => (string)e["Title"]).OrderBy(t => t));
                JToken series = events.Single(e => (string)e["Title"] == "Team sync");
                Assert.Equal("9A4E2C1B7D3F5A6085258D1A00400103", (string)series["ID"]);
                // The series keeps its rule, a weekly rule counting 3, instead of turning into
                // separate occurrences.
                Assert.Contains("RRULE:FREQ=WEEKLY;COUNT=3\r\n", (string)series["ICSEvent"]);
                string allDay = (string)events.Single(e => (string)e["Title"] == "Company offsite")["ICSEvent"];
                // The all-day event is written with a date-only DTSTART.
                Assert.Contains("DTSTART;VALUE=DATE:20260220\r\n", allDay);
                Assert.Contains("john.doe@example.com_count.appointments", world.Uploaded(1));
            }
        }

        [Fact]
        public void ContactsExportNamesAddressesAndPostalAddresses()
        {
            using (TestWorld world = new TestWorld(Job(1, contacts: true)))
            {
                world.Migrate(1);

                JToken alice = world.Items(1, ".contacts").Single(c => (string)c["LastName"] == "Martin");
                Assert.Equal("Alice", (string)alice["FirstName"]);
                Assert.Equal("92C", (string)alice["SourceRefId"]);
                Assert.Equal(new[] { "alice.martin@example.org" }, alice["EmailAddresses"].Values<string>());
                JToken address = alice["ListPhysicalAddress"].Single();
                Assert.Equal("work", (string)address["TypeAddress"]);
                Assert.Equal("Paris", (string)address["City"]);
                // Besides Alice with her one address and her work postal address, the export holds
                // exactly one more contact.
                Assert.Equal(2, world.Items(1, ".contacts").Count);
                Assert.Contains("john.doe@example.com_count.contacts", world.Uploaded(1));
            }
        }

        [Fact]
        public void ArchiveRowExportsUnderTheArchiveChunkList()
        {
            using (TestWorld world = new TestWorld(Job(1, mails: true)))
            {
                // With mailbox migration off, only the archive row is exported. Its chunks are
                // named after the NSF file, a_jdoe.nsf, while its chunk list is named Archive_
                // plus the address.
                world.Configuration.LotusAgentConfiguration.MigrateMailboxes = false;
                world.Migrate(1, new List<LotusMailbox> { new LotusMailbox { Email = Email, DominoServer = "CN=mail01/O=Example", NSFFilePath = @"archive\a_jdoe.nsf" } });

                Assert.Equal(new[] { "Archive_john.doe@example.com.chunkList", "a_jdoe.nsf_0.emls", "a_jdoe.nsf_count.emls", "a_jdoe.nsf_folders.folders" }, world.Uploaded(1));
                Assert.Equal("a_jdoe.nsf_0.emls", (string)world.Read(1, "Archive_john.doe@example.com.chunkList")[0]["Chunks"][0]);
                Assert.Equal(new[] { "archive-1-20190314@example.com", "archive-2-20191002@example.com" }, world.Mails(1).Select(m => m.Value.MessageId));
                Assert.Equal("Scheduled", world.JobState(1).Status);
            }
        }

        [Fact]
        public void SharedMailboxRowIsReadInsteadOfTheOwnMailFile()
        {
            using (TestWorld world = new TestWorld(Job(1, mails: true)))
            {
                // The shared row's NSF file is read in place of the user's own mail file, so only
                // that file's single mail is exported.
                world.Migrate(1, sharedMailbox: new LotusMailbox { Email = Email, DominoServer = "CN=mail01/O=Example", NSFFilePath = @"shared\support.nsf" });

                Assert.Equal(new[] { "support-20260210@example.com" }, world.Mails(1).Select(m => m.Value.MessageId));
                Assert.Equal("Scheduled", world.JobState(1).Status);
            }
        }

        [Fact]
        public void MissingArchiveEndsTheJobInError()
        {
            using (TestWorld world = new TestWorld(Job(1, mails: true)))
            {
                world.Migrate(1, new List<LotusMailbox> { new LotusMailbox { Email = Email, DominoServer = "CN=mail01/O=Example", NSFFilePath = @"archive\missing.nsf" } });

                // The run fails before any upload, and the trace names the archive path it could
                // not open.
                Assert.Equal("Error", world.JobState(1).Status);
                Assert.Contains(world.Platform.Traces, t => t.Contains(@"Invalid Archive : archive\missing.nsf"));
                Assert.Empty(world.Uploaded(1));
            }
        }

        [Fact]
        public void JobsStartedTogetherBothFindTheMailFileInTheDirectory()
        {
            using (TestWorld world = new TestWorld(Job(1, mails: true), Job(2, mails: true)))
            {
                // A directory long enough to be read while the second job starts, its user last.
                string[] noteIds = Enumerable.Range(0x1000, 10000).Select(i => i.ToString("X")).Concat(new[] { "900" }).ToArray();
                List<object> people = noteIds.Take(10000).Select(id => Document(id, "",
                    Item("InternetAddress", $"user{id}@example.com"), Item("FullName", "User " + id), Item("MailFile", "none"), Item("MailServer", ""))).ToList();
                people.Add(Document("900", "", Item("InternetAddress", Email), Item("FullName", "John Doe"), Item("MailFile", "one"), Item("MailServer", "")));
                world.UseNotesData(Database("names.nsf", new[] { View("($VIMPeople)", noteIds) }, people.ToArray()),
                    Database("one", new[] { View("($Inbox)", "100") }, Mail("100", "In")));
                // The directory is cached for the process: read it anew for this test only.
                FieldInfo directory = typeof(LotusLayer).GetField("_contactDictionnary", BindingFlags.NonPublic | BindingFlags.Static);
                object sampleDirectory = directory.GetValue(null);
                directory.SetValue(null, null);
                try
                {
                    Task first = Task.Run(() => world.Migrate(1));
                    // Spins until job 1 has stored a new directory in the static field, or has
                    // ended. Job 2 then starts while job 1 may still be reading the 10,001
                    // entries, and both jobs must reach Scheduled.
                    while (directory.GetValue(null) == null && !first.IsCompleted)
                    {
                        Thread.Yield();
                    }
                    world.Migrate(2);
                    first.Wait();
                }
                finally
                {
                    // Puts back the cached directory of the sample data for the other tests.
                    directory.SetValue(null, sampleDirectory);
                }

                Assert.Equal("Scheduled", world.JobState(1).Status);
                Assert.Equal("Scheduled", world.JobState(2).Status);
            }
        }

        [Fact]
        public void ChunksThePlatformRefusesStayOnDiskForTheNextRunAndTheJobEndsInError()
        {
            using (TestWorld world = new TestWorld(Job(1, mails: true)))
            {
                world.UseNotesData(Database("one", new[] { View("($Inbox)", "100") }, Mail("100", "In")));
                // Every request for a path ending in .chunkList is refused, so only the chunk list
                // fails to upload.
                world.Refuse(r => r.RequestUri.AbsolutePath.EndsWith(".chunkList"));
                LotusMailbox shared = Shared("one");

                world.Migrate(1, sharedMailbox: shared);

                Assert.Equal(new[] { "john.doe@example.com_0.emls", "john.doe@example.com_count.emls", "john.doe@example.com_folders.folders" }, world.Uploaded(1));
                Assert.Equal("Error", world.JobState(1).Status);
                // The export had finished, so the flag says Dumpcompleted. The next run can then
                // pick up from the files on disk.
                Assert.Equal("Dumpcompleted", world.JobState(1).FailureFlag);

                // The next run uploads the list left on disk; refused all three times, it stays.
                world.Migrate(1, sharedMailbox: shared);

                // The refused chunk list is still in the out folder under the job's chunk folder.
                Assert.True(File.Exists(Path.Combine(world.ChunkFolderOf(1), "out", "john.doe@example.com.chunkList")));
                Assert.Equal("Error", world.JobState(1).Status);
                Assert.Equal("Dumpcompleted", world.JobState(1).FailureFlag);
            }
        }

        [Fact]
        public void AFailedSchedulingEndsInErrorAndLeavesTheFlagToScheduleAgain()
        {
            using (TestWorld world = new TestWorld(Job(1, contacts: true)))
            {
                // Refuses only the status call whose JSON body is the string Scheduled. Earlier
                // status changes, such as Working, still go through.
                world.Refuse(r => r.RequestUri.AbsolutePath.EndsWith("/status") && r.Content.ReadAsStringAsync().Result == "\"Scheduled\"");

                world.Migrate(1);

                Assert.Equal("Error", world.JobState(1).Status);
                // The upload had finished, so the next run only has to schedule.
                Assert.Equal("UploadCompleted", world.JobState(1).FailureFlag);
            }
        }

        [Fact]
        public void ResumeAfterTheDumpUploadsWhatIsLeftWithoutReadingNotes()
        {
            PlatformJob job = Job(1, mails: true);
            // With this flag, the run uploads what is in the job's chunk folder and reads nothing
            // from Notes. Only the planted file is uploaded, the folder is emptied, and the flag
            // goes back to NotStarted.
            job.FailureFlag = "Dumpcompleted";
            using (TestWorld world = new TestWorld(job))
            {
                Directory.CreateDirectory(world.ChunkFolderOf(1));
                File.WriteAllText(Path.Combine(world.ChunkFolderOf(1), "john.doe@example.com_7.emls"), "left from the last run");

                world.Migrate(1);

                Assert.Equal(new[] { "john.doe@example.com_7.emls" }, world.Uploaded(1));
                Assert.Empty(Directory.GetFiles(world.ChunkFolderOf(1)));
                Assert.Equal("Scheduled", world.JobState(1).Status);
                Assert.Equal("NotStarted", world.JobState(1).FailureFlag);
            }
        }

        [Fact]
        public void ResumeAfterTheUploadOnlySchedules()
        {
            PlatformJob job = Job(1, mails: true);
            // With this flag, nothing is exported or uploaded; the run only sets Scheduled and
            // resets the flag.
            job.FailureFlag = "UploadCompleted";
            using (TestWorld world = new TestWorld(job))
            {
                world.Migrate(1);

                Assert.Empty(world.Uploaded(1));
                Assert.Equal("Scheduled", world.JobState(1).Status);
                Assert.Equal("NotStarted", world.JobState(1).FailureFlag);
            }
        }

        [Fact]
        public void MigratedMailsAndMailsOutsideTheWindowAreSkipped()
        {
            PlatformJob job = Job(1, mails: true);
            // This mail counts as already migrated, and the settings add a time window. Inbox
            // ignores two mails, this one and inbox-plain, which falls outside the window.
            // Projects ignores its only mail, which also falls outside. Only the Sent mail and
            // stub1 remain.
            job.MailIds.Add("inbox-mixed-20260112@example.com");
            job.Settings["StartTime"] = new DateTime(2026, 1, 10);
            job.Settings["EndTime"] = new DateTime(2026, 1, 31);
            using (TestWorld world = new TestWorld(job))
            {
                world.Migrate(1);

                Assert.Equal(new[] { "sent-20260114@example.com", "stub1@example.com" }, world.Mails(1).Select(m => m.Value.MessageId).OrderBy(m => m));
                JToken folders = world.Read(1, "john.doe@example.com_folders.folders")["Folders"];
                Assert.Equal(2, (int)folders.Single(f => (string)f["FolderPath"] == "Inbox")["IgnoredCount"]);
                Assert.Equal(1, (int)folders.Single(f => (string)f["FolderPath"] == "Projects")["IgnoredCount"]);
            }
        }

        [Fact]
        public void StopWhileRunningEndsTheJobWithStatusStop()
        {
            using (TestWorld world = new TestWorld(Job(1, contacts: true)))
            {
                WorkItemMigration work = world.Work(1);
                bool completed = false;
                // DumpCompleted is called when the export finishes. The test waits for the first
                // upload, then asks the work item to stop this user.
                work.DumpCompleted = id => completed = true;
                Task running = Task.Run(() => work.Perform());
                while (world.Uploaded(1).Length == 0 && !running.IsCompleted)
                {
                    Thread.Sleep(50);
                }
                work.ShouldExitUser = true;
                running.Wait();

                Assert.Equal("Stop", world.JobState(1).Status);
                // The stop came after the export, so the flag is Dumpcompleted and the callback
                // ran.
                Assert.Equal("Dumpcompleted", world.JobState(1).FailureFlag);
                Assert.True(completed);
            }
        }

        [Fact]
        public void ExitCommandStopsTheMigrationBeforeItDumpsAndWhileArchivesDump()
        {
            using (TestWorld world = new TestWorld(Job(1, mails: true)))
            {
                WorkItemMigration work = world.Work(1);
                // Always true, so the run stops before anything is exported, and nothing is
                // uploaded.
                work.ShouldExit = () => true;
                work.Perform();

                Assert.Equal("Stop", world.JobState(1).Status);
                Assert.Empty(world.Uploaded(1));
            }
            using (TestWorld world = new TestWorld(Job(1, mails: true)))
            {
                WorkItemMigration work = world.Work(1, new List<LotusMailbox> { new LotusMailbox { Email = Email, DominoServer = "CN=mail01/O=Example", NSFFilePath = @"archive\a_jdoe.nsf" } });
                work.ShouldExit = () =>
                {
                    lock (world.Platform.State)
                    {
                        return world.Platform.Traces.Any(t => t.Contains("Start dumping archive mailbox"));
                    }
                };
                work.Perform();

                Assert.Equal("Stop", world.JobState(1).Status);
                // Stopping during the archive export leaves the flag at NotStarted and uploads
                // nothing.
                Assert.Equal("NotStarted", world.JobState(1).FailureFlag);
                Assert.Empty(world.Uploaded(1));
            }
        }
    }
}
