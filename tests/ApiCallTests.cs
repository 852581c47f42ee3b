using System;
using System.IO;
using Platform;
using Xunit;
using static LotusNotesAgent.Tests.TestWorld;

namespace LotusNotesAgent.Tests
{
    public class ApiCallTests
    {
        [Fact]
        public void OneJobsCallsReachThePlatform()
        {
            PlatformJob job = Job(4, mails: true, status: "Pending");
            // Stored in the job's settings JObject; GetMigrationSettings must give the same value
            // back as StartTime.
            job.Settings["StartTime"] = new DateTime(2026, 1, 10);
            using (TestWorld world = new TestWorld(job))
            {
                LotusJob next = world.Api.GetNextJob().Result;
                Assert.Equal(4, next.ObjectId);
                Assert.Equal(Email, next.SourceEmailAddress);

                world.Api.UpdateMigrationStatus(4, JobStatus.Working).Wait();
                Assert.Equal(new[] { 4 }, world.Api.GetRunningUsers().Result);
                Assert.Null(world.Api.GetNextJob().Result);

                world.Api.UpdateFailureFlag(4, FailureFlag.Dumpcompleted).Wait();
                Assert.Equal(FailureFlag.Dumpcompleted, world.Api.GetFailureFlag(4).Result);

                LotusMigrationSettings settings = world.Api.GetMigrationSettings(4).Result;
                Assert.True(settings.MigrateMails);
                Assert.False(settings.MigrateContacts);
                Assert.Equal(new DateTime(2026, 1, 10), settings.StartTime);

                string file = Path.Combine(world.Folder, "a@b.com_0.emls");
                File.WriteAllText(file, "chunk");
                Assert.True(world.Api.UploadChunk(4, file, out string message));
                Assert.Equal("chunk", File.ReadAllText(Path.Combine(world.Folder, "uploads", "4", "a@b.com_0.emls")));

                world.Api.StopMigration(4).Wait();
                Assert.Equal("Stop", world.JobState(4).Status);
            }
        }

        [Fact]
        public void WrongTokenFailsTheCallsButNotTheTraces()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Configuration.Security = new Security { Name = TokenHeader, Token = "wrong" };
                ApiCall api = new ApiCall(world.Configuration);

                // Every call is refused with 401 before routing. CleanupInvalidStates surfaces
                // this as an exception, TraceMessage completes without throwing, and no trace is
                // recorded.
                Assert.ThrowsAny<Exception>(() => api.CleanupInvalidStates().Wait());
                api.TraceMessage(0, Level.Error, "AgentMail", "Action", "Error connecting to platform. Please check your token.", "").Wait();
                Assert.Empty(world.Platform.Traces);
            }
        }
    }
}
