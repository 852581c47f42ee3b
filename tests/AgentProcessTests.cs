using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Platform;
using Xunit;
using static LotusNotesAgent.Tests.TestWorld;

namespace LotusNotesAgent.Tests
{
    /// <summary>
    /// The agent as the README starts it: through the Windows host stand-in, in a folder holding
    /// configuration.json and both CSV files, against the platform stand-in.
    /// </summary>
    public class AgentProcessTests
    {
        /// <summary>
        /// Changes world.Configuration before serializing it. Any setting a test wants, such as
        /// Threads, must therefore be set before this call.
        /// </summary>
        private static Process StartAgent(TestWorld world, string password, StringBuilder output)
        {
            string folder = Path.Combine(world.Folder, "agent");
            Directory.CreateDirectory(folder);
            // Blanked so that the only password the agent is handed is the -p argument below;
            // WrongPasswordEndsAtMainErrorConnect passes a bad one there.
            world.Configuration.LotusAgentConfiguration.Password = "";
            world.Configuration.LotusAgentConfiguration.TempDirectory = "chunks";
            File.WriteAllText(Path.Combine(folder, "configuration.json"), JsonConvert.SerializeObject(world.Configuration));
            // One archive row for the test mailbox and one shared-mailbox row for another address.
            // The archive row is why the first test expects an Archive_ chunk list for job 1.
            File.WriteAllText(Path.Combine(folder, "LotusArchives.csv"), "john.doe@example.com;false;CN=mail01/O=Example;archive\\a_jdoe.nsf\n");
            File.WriteAllText(Path.Combine(folder, "LotusSharedMailboxes.csv"), "support@example.com;CN=mail01/O=Example;shared\\support.nsf\n");

            // WindowsHost.exe runs LotusNotesAgent.exe inside its own process with these same
            // arguments. Standard input is redirected so a test can type "exit" to the agent.
            ProcessStartInfo start = new ProcessStartInfo("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WindowsHost.exe")}\" -p {password}")
            {
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["NOTES_DATA"] = SampleData;
            Process process = Process.Start(start);
            // One handler serves both streams, and their events arrive on other threads, hence the
            // lock. At the end of a stream e.Data is null, and AppendLine then adds only a line
            // break.
            DataReceivedEventHandler append = (sender, e) =>
            {
                lock (output)
                {
                    output.AppendLine(e.Data);
                }
            };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;
            // Asynchronous reading begins only after both handlers are attached. Lines written
            // before then wait in the pipe and are not lost.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// What the agent wrote so far; its output is still being appended from other threads.
        /// </summary>
        private static string Text(StringBuilder output)
        {
            lock (output)
            {
                return output.ToString();
            }
        }

        /// <summary>
        /// Checks the condition every 100 ms. After 120 seconds the Assert fails the test, and its
        /// message carries everything the agent wrote.
        /// </summary>
        private static void WaitFor(Func<bool> condition, StringBuilder output)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(120), "Timed out; the agent wrote:\n" + Text(output));
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void AgentCleansUpConnectsAndMigratesThePendingJob()
        {
            // Kept as a reference so that its Status can be read straight from the platform's job
            // list after the run.
            PlatformJob leftWorking = Job(3, mails: true);
            using (TestWorld world = new TestWorld(Job(1, mails: true, status: "Pending"), leftWorking))
            {
                StringBuilder output = new StringBuilder();
                using (Process agent = StartAgent(world, "sample-password", output))
                {
                    try
                    {
                        // Scheduled is the status a finished migration ends in. The test then asks
                        // the agent to stop and only waits for its stop message; it does not wait
                        // for the process to exit, and the finally block kills it.
                        WaitFor(() => world.JobState(1).Status == "Scheduled", output);
                        agent.StandardInput.WriteLine("exit");
                        WaitFor(() => Text(output).Contains("Stopping agent (60 seconds)"), output);
                    }
                    finally
                    {
                        agent.Kill();
                    }
                }

                Assert.Contains("Local agent started", Text(output));
                Assert.Equal("Pending", leftWorking.Status);
                // The mailbox chunk list and the archive chunk list from the CSV row were both
                // uploaded for job 1.
                Assert.Contains("john.doe@example.com.chunkList", world.Uploaded(1));
                Assert.Contains("Archive_john.doe@example.com.chunkList", world.Uploaded(1));
            }
        }

        [Fact]
        public void AgentStopsAJobTheUserSetToStopping()
        {
            using (TestWorld world = new TestWorld(Job(2, mails: true, status: "Pending")))
            {
                StringBuilder output = new StringBuilder();
                using (Process agent = StartAgent(world, "sample-password", output))
                {
                    try
                    {
                        WaitFor(() => world.JobState(2).Status == "Working", output);
                        // Sets Stopping through the platform while the agent works on the job. The
                        // agent answers by setting the status to Stop and naming the user in its
                        // output.
                        world.Api.UpdateMigrationStatus(2, JobStatus.Stopping).Wait();
                        WaitFor(() => world.JobState(2).Status == "Stop", output);
                    }
                    finally
                    {
                        agent.Kill();
                    }
                }
                Assert.Contains("User to stop found : john.doe@example.com", Text(output));
            }
        }

        [Fact]
        public void WithOneThreadTheNextJobWaitsForTheRunningOne()
        {
            using (TestWorld world = new TestWorld(Job(1, mails: true, appointments: true, contacts: true, status: "Pending"), Job(2, mails: true, status: "Pending")))
            {
                // The platform refuses job 1's uploads, which keeps it running past the next cycle.
                Directory.CreateDirectory(Path.Combine(world.Folder, "uploads"));
                File.WriteAllText(Path.Combine(world.Folder, "uploads", "1"), "");
                // Set before StartAgent, which writes the configuration file.
                world.Configuration.LotusAgentConfiguration.Threads = 1;
                StringBuilder output = new StringBuilder();
                using (Process agent = StartAgent(world, "sample-password", output))
                {
                    try
                    {
                        WaitFor(() => world.JobState(1).Status == "Working", output);
                        // The agent polls every 40 seconds.
                        Thread.Sleep(50000);
                        // More than one poll has passed, and job 2 is still Pending: with one
                        // thread the agent took no second job while job 1 was running.
                        Assert.Equal("Working", world.JobState(1).Status);
                        Assert.Equal("Pending", world.JobState(2).Status);
                    }
                    finally
                    {
                        agent.Kill();
                    }
                }
            }
        }

        [Fact]
        public void WrongPasswordEndsAtMainErrorConnect()
        {
            using (TestWorld world = new TestWorld(Job(1, mails: true, status: "Pending")))
            {
                StringBuilder output = new StringBuilder();
                using (Process agent = StartAgent(world, "wrong", output))
                {
                    // The agent has to end on its own within 60 seconds. The job it never fetched
                    // stays Pending.
                    Assert.True(agent.WaitForExit(60000), "The agent did not end; it wrote:\n" + Text(output));
                }

                Assert.Contains("Main Error Connect", Text(output));
                Assert.Equal("Pending", world.JobState(1).Status);
            }
        }
    }
}
