/*
 * Runs the console migration agent. Main reads configuration.json and takes the Notes ID password
 * from a -p argument, the configuration, or a masked prompt, in that order of precedence. Action
 * then builds the API client and work queue, loads the optional archive and shared-mailbox CSV
 * files, clears invalid server states, tests the Notes connection, and prepares the chunk folder.
 * After that it starts DoWork on a second thread and blocks on console input until "exit" is
 * typed. DoWork polls for jobs while memory allows and stops any job the server no longer lists as
 * running. The _startedByTheAgent list is shared by that thread, the console thread and the job
 * callbacks, and every access locks the list itself; _shouldExit reaches the jobs through the
 * ShouldExit delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LotusNotesAgent;
using System.Threading;
using System.Diagnostics;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json;

namespace LotusNotesAgent
{
    public class Program
    {
        /// <summary>
        /// Work items this agent has queued, keyed by ObjectId. Entries are removed by
        /// MigrationCompleted when a job reports back, or by StopUser.
        /// </summary>
        private List<WorkItemMigration> _startedByTheAgent = new List<WorkItemMigration>();

        /// <summary>
        /// Values used only when _debug is true: DoWorkLotus builds its single job from these and
        /// sets DebugDatabase.
        /// </summary>
        private int _objectId = 5;
        private string _emailAddress = "first.last@customer.example";
        private string _databaseName = @"c:\temp\lotus\mailbox.nsf";

        /// <summary>
        /// Static because Main fills it before any Program instance exists; instance methods read
        /// it afterwards.
        /// </summary>
        private static Configuration _appSettings;

        /// <summary>
        /// Default concurrency, used when the configured Threads value is 0 or negative.
        /// </summary>
        private const int _concurrentThreads = 5;
        private ApiCall _apiCall;
        /// <summary>
        /// Written by the console thread in Action and read by DoWork at the top of each pass and
        /// by jobs through ShouldExit.
        /// </summary>
        private bool _shouldExit;
        private WorkQueue _workStart;
        private List<LotusMailbox> _archiveList;
        private List<LotusMailbox> _sharedMailboxes;

        private const string _archiveFileName = "LotusArchives.csv";
        private const string _sharedMailboxFileName = "LotusSharedMailboxes.csv";
        /// <summary>
        /// When true, TryConnect is skipped and one local job is created; _debugStarted makes sure
        /// that happens only once.
        /// </summary>
        private bool _debug;
        private bool _debugStarted;

        static void Main(string[] args)
        {
            string password = string.Empty;
            // Example: "-p secret" gives args[0] == "-p" and password "secret". Without the flag,
            // the configured password is kept unless a prompt is needed.
            if ((args.Count() > 1) && (args[0] == "-p"))
            {
                password = args[1];
            }

            bool error = false;
            try
            {
                // Resolved against the current working directory, not the executable's folder.
                using (StreamReader r = new StreamReader(Directory.GetCurrentDirectory() + "/configuration.json"))
                {
                    string json = r.ReadToEnd();
                    _appSettings = JsonConvert.DeserializeObject<Configuration>(json);
                }
            }
            catch (Exception e)
            {
                // The extra line is chosen by matching the exception message text; the full
                // exception is printed in every case.
                if (e.Message.ToLower().Contains("could not find") && e.Message.ToLower().Contains("configuration.json"))
                {
                    Console.WriteLine("Configuration file is missing.");
                }
                Console.WriteLine(e.ToString());
                error = true;
            }
            if (error)
            {
                // Waits for a key so the error stays visible, then exits with code 1.
                Console.ReadKey();
                Environment.Exit(1);
            }

            Console.WriteLine("Starting Lotus Notes Agent Version " + typeof(Program).Assembly.GetName().Version, "Initialization");
            Console.WriteLine("");
            // Prompts only when neither the argument nor the configuration supplies a password.
            if (string.IsNullOrEmpty(password) && string.IsNullOrEmpty(_appSettings.LotusAgentConfiguration.Password))
            {
                Console.WriteLine("Please enter the password of the notes.id");
                password = ReadLineMasked();
            }
            // An empty prompt result leaves the configured password untouched.
            if (!string.IsNullOrEmpty(password))
            {
                _appSettings.LotusAgentConfiguration.Password = password;
            }

            Program p = new Program();
            p.Action();
        }

        /// <summary>
        /// Order matters: TraceMessage and TraceError go through _apiCall, so the client must be
        /// created before anything can be logged. Each failing setup step logs and returns, which
        /// ends Main.
        /// </summary>
        public void Action()
        {
            _apiCall = new ApiCall(_appSettings);
            _startedByTheAgent = new List<WorkItemMigration>();
            _shouldExit = false;

            // Sets TLS 1.2 for the whole process before any HTTP call is made.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            try
            {
                // Example: Threads = 8 allows eight concurrent items; Threads = 0 falls back to 5.
                int concurrentThreads = _concurrentThreads;
                if (_appSettings.LotusAgentConfiguration.Threads > 0)
                {
                    concurrentThreads = _appSettings.LotusAgentConfiguration.Threads;
                }

                _workStart = new WorkQueue();
                _workStart.ConcurrentLimit = concurrentThreads;

                // LoadArchiveList rethrows, so a bad archive file aborts startup.
                // LoadSharedMailboxesList only logs, keeping any entries it read before the error.
                LoadArchiveList();
                LoadSharedMailboxesList();
            }
            catch (Exception exConfiguration)
            {
                TraceError("Main Error Configuration", exConfiguration, "Action");
                Thread.Sleep(5000);
                return;
            }

            try
            {
                //Cleanup compromised migration
                _apiCall.CleanupInvalidStates().Wait();
            }
            catch (Exception ex2)
            {
                TraceError("Error connecting to platform. Please check your token.", ex2, "Action");
                return;
            }

            // In debug mode the Notes connection test is skipped.
            if (_debug == false)
            {
                try
                {
                    TryConnect();
                }
                catch (Exception exLotus)
                {
                    TraceError("Main Error Connect", exLotus, "Action");
                    return;
                }
            }

            //Check chunkfolder
            if (!string.IsNullOrEmpty(_appSettings.LotusAgentConfiguration.TempDirectory))
            {
                // Trailing backslashes are trimmed, e.g. "D:\tmp\\" becomes "D:\tmp". When no
                // TempDirectory is configured, the existing AbstractMigration.ChunkFolder value is
                // used.
                AbstractMigration.ChunkFolder = _appSettings.LotusAgentConfiguration.TempDirectory.TrimEnd('\\');
            }
            try
            {
                if (!Directory.Exists(AbstractMigration.ChunkFolder))
                {
                    Directory.CreateDirectory(AbstractMigration.ChunkFolder);
                }
            }
            catch (Exception exChunkFolder)
            {
                TraceError("Main Error, ChunkFolder error", exChunkFolder, "Action");
                return;
            }

            // A new Thread is a foreground thread by default, so the process keeps running after
            // Action returns until DoWork sees _shouldExit and returns.
            Thread workThread = new Thread(DoWork);
            workThread.Start();

            TraceMessage("Local agent started", "Action");

            while (true)
            {
                TraceMessage("Agent is now in running state.", "ActionLoop");
                TraceMessage("Type 'Exit' to quit the program", "ActionLoop");
                TraceMessage(string.Empty, "ActionLoop");
                TraceMessage("Listening for migration requests ...", "ActionLoop");

                string message = Console.ReadLine();
                // The match is case-insensitive; any other input just reprints the banner. Setting
                // the flag and waiting 60 s gives DoWork and the running jobs time to notice it
                // before Action returns.
                if (!string.IsNullOrEmpty(message) && message.ToLower() == "exit")
                {
                    TraceMessage("Stopping agent (60 seconds)", "ActionStrop");
                    _shouldExit = true;
                    Thread.Sleep(60000);
                    break;
                }
            }
        }

        /// <summary>
        /// Turns a false result into an exception so that Action's catch logs it and stops the
        /// agent.
        /// </summary>
        private void TryConnect()
        {
            LotusLayer layer = new LotusLayer(_apiCall);
            if (layer.TryConnect() == false)
            {
                throw new Exception("Try connect failed.");
            }
        }

        /// <summary>
        /// A missing file yields an empty list. Each line is email;networkFile;server;nsfPath, e.g.
        /// "user;true;srv;arch.nsf". Lines with fewer than four fields are skipped, and extra
        /// fields are ignored.
        /// </summary>
        private void LoadArchiveList()
        {
            _archiveList = new List<LotusMailbox>();

            try
            {
                if (!File.Exists(_archiveFileName)) return;
                TraceMessage("Loading Archive file", "LoadArchiveList", string.Empty);
                string[] lines = File.ReadAllLines(_archiveFileName);

                foreach (string line in lines)
                {
                    string[] elements = line.Split(';');
                    if (elements.Length >= 4)
                    {
                        LotusMailbox lotusMailbox = new LotusMailbox();
                        lotusMailbox.Email = elements[0];

                        bool networkFile = false;
                        // An unparsable value makes TryParse output false, so the entry counts as
                        // not a network file.
                        bool.TryParse(elements[1], out networkFile);
                        lotusMailbox.NetworkFile = networkFile;

                        lotusMailbox.DominoServer = elements[2];
                        lotusMailbox.NSFFilePath = elements[3];

                        _archiveList.Add(lotusMailbox);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceError("Error loading archive file", ex, nameof(LoadArchiveList));
                throw;
            }
        }

        private void LoadSharedMailboxesList()
        {
            _sharedMailboxes = new List<LotusMailbox>();

            try
            {
                if (!File.Exists(_sharedMailboxFileName)) return;
                TraceMessage("Loading Shared Mailboxes file", nameof(LoadSharedMailboxesList), string.Empty);
                string[] lines = File.ReadAllLines(_sharedMailboxFileName);

                foreach (string line in lines)
                {
                    string[] elements = line.Split(';');
                    // Needs at least three fields: email;server;nsfPath. There is no network-file
                    // column, unlike the archive file.
                    if (elements.Length > 2)
                    {
                        LotusMailbox lotusMailbox = new LotusMailbox();
                        lotusMailbox.Email = elements[0];

                        lotusMailbox.DominoServer = elements[1];
                        lotusMailbox.NSFFilePath = elements[2];

                        _sharedMailboxes.Add(lotusMailbox);
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged but not rethrown, so startup continues.
                TraceError("Error loading shared mailboxes file", ex, nameof(LoadSharedMailboxesList));
            }
        }

        /// <summary>
        /// Given to each work item so it can read the agent-wide exit flag.
        /// </summary>
        public delegate bool ShouldExitDelegate();

        /// <summary>
        /// Given to each work item so it can remove itself from _startedByTheAgent when it
        /// finishes.
        /// </summary>
        public delegate void DumpCompletedDelegate(int objectId);

        /// <summary>
        /// Loops until _shouldExit, which is checked only at the top of a pass. Each pass waits at
        /// least 35 s, 40 s when the queue has items, and over 5 minutes when free RAM is below 100
        /// MB.
        /// </summary>
        private void DoWork()
        {
            PerformanceCounter performancecounter = new PerformanceCounter("Memory", "Available MBytes");
            while (true)
            {
                if (_shouldExit)
                {
                    TraceMessage("DoWork() : _shouldExit == true", "DoWork");
                    return;
                }

                float availableMBytes = performancecounter.NextValue();
                // Below 50 MB, and only when more than one item is tracked, the first item in the
                // list is stopped; one item per pass. Example: 40 MB with three jobs stops the
                // first one, then the loop sleeps 5 minutes.
                if (availableMBytes < 50)
                {
                    TraceMessage("Available RAM : " + availableMBytes.ToString(), "DoWorkLotus");

                    if (_startedByTheAgent.Count > 1)
                    {
                        List<WorkItemMigration> usersToStop = new List<WorkItemMigration>();
                        lock (_startedByTheAgent)
                        {
                            foreach (WorkItemMigration w in _startedByTheAgent)
                            {
                                usersToStop.Add(w);
                                break;
                            }
                        }
                        TraceMessage("Stopping Migration", "Agent");
                        // Called outside the lock; StopUser takes the lock itself around each
                        // removal.
                        StopUser(usersToStop);
                    }
                    TraceMessage("Sleeping 5 minutes", "Agent");
                    Thread.Sleep(5 * 60 * 1000);
                }
                else if (availableMBytes < 100)
                {
                    TraceMessage("Available RAM : " + availableMBytes.ToString(), "DoWorkLotus");
                    TraceMessage("Sleeping 5 minutes", "Agent");
                    Thread.Sleep(5 * 60 * 1000);
                }
                else
                {
                    // A new job is requested only while the queue holds fewer items than the
                    // concurrency limit, and at most one job is requested per pass.
                    if (_workStart.Count < _workStart.ConcurrentLimit)
                    {
                        try
                        {
                            DoWorkLotus();
                        }
                        catch (Exception ex)
                        {
                            TraceError("An error occured while getting user to migrate", ex, "DoWork");
                        }
                    }
                }
                Thread.Sleep(5000);

                // Reconciliation: any tracked item whose ObjectId is missing from the server's
                // running list is stopped.
                if (_workStart.Count > 0)
                {
                    List<int> usersRunningOnServer = null;

                    try
                    {
                        // If this call fails the list stays null and no job is stopped below.
                        usersRunningOnServer = _apiCall.GetRunningUsers().Result;
                    }
                    catch (Exception ex)
                    {
                        TraceError("An error occured while calling GetUploadingUsers", ex, "DoWork");
                    }
                    Thread.Sleep(5000);

                    List<WorkItemMigration> usersToStop = new List<WorkItemMigration>();

                    lock (_startedByTheAgent)
                    {
                        foreach (WorkItemMigration u in _startedByTheAgent)
                        {
                            if (usersRunningOnServer != null && !usersRunningOnServer.Contains(u.ObjectId))
                            {
                                TraceMessage("User to stop found : " + u.EmailAddress, "DoWork");
                                usersToStop.Add(u);
                            }
                        }
                    }

                    StopUser(usersToStop);
                }

                Thread.Sleep(30000);
            }
        }

        /// <summary>
        /// Fetches at most one job. A failed fetch is logged and leaves job null, so nothing is
        /// queued; a job with an empty SourceEmailAddress is ignored.
        /// </summary>
        private void DoWorkLotus()
        {
            LotusJob job = null;
            try
            {
                if (_debug)
                {
                    if (!_debugStarted)
                    {
                        job = new LotusJob
                        {
                            ObjectId = this._objectId,
                            SourceEmailAddress = this._emailAddress
                        };
                        _debugStarted = true;
                    }
                }
                else
                { 
                   job = _apiCall.GetNextJob().Result;
                }
            }
            catch (Exception ex)
            {
                TraceError("An error occured while calling GetNextUpload", ex, "DoWorkLotus");
            }

            if (job != null && !string.IsNullOrEmpty(job.SourceEmailAddress))
            {
                try
                {
                    TraceMessage("Start migration of " + job.SourceEmailAddress, "DoWorkLotus");
                }
                catch (Exception ex)
                {
                    TraceError("Error during LogInformation", ex, "DoWorkLotus");
                }

                // Not wrapped in a try, so a failure here propagates to DoWork's catch and the
                // item is never queued.
                _apiCall.UpdateMigrationStatus(job.ObjectId, JobStatus.Working).Wait();

                // Email matching is case-insensitive. Every archive entry for the address is kept,
                // but only the first shared-mailbox match is used. ToList never returns null, so
                // the check below depends only on Count.
                List<LotusMailbox> archiveList = _archiveList.Where(a => a.Email.ToLower() == job.SourceEmailAddress.ToLower()).ToList();

                LotusMailbox sharedMailbox = _sharedMailboxes.Where(a => a.Email.ToLower() == job.SourceEmailAddress.ToLower()).FirstOrDefault();
                if (archiveList != null && archiveList.Count > 0)
                {
                    TraceMessage("User found in archive", "DoWorkLotus");
                }
                if (sharedMailbox != null)
                {
                    TraceMessage("SharedMailbox found", "DoWorkLotus");
                }

                WorkItemMigration w = new WorkItemMigration
                {
                    MigratedItems = LoadMigratedItems(job.ObjectId),
                    EmailAddress = job.SourceEmailAddress,
                    ObjectId = job.ObjectId,
                    ArchiveList = archiveList,
                    SharedMailbox = sharedMailbox,
                    CallApi = _apiCall,
                    ShouldExit = new Program.ShouldExitDelegate(this.ShouldExit),
                    DumpCompleted = new Program.DumpCompletedDelegate(this.MigrationCompleted)
                };
                if (_debug)
                {
                    w.DebugDatabase = _databaseName;
                }

                // Tracked before it is queued, so MigrationCompleted and the stop logic can find
                // it once it runs.
                lock (_startedByTheAgent)
                {
                    _startedByTheAgent.Add(w);
                }
                _workStart.Add(w);
            }
        }

        /// <summary>
        /// The three loads are independent: a failed call is logged and leaves that list at
        /// whatever MigratedItemsList initializes it to, while the others still load.
        /// </summary>
        private MigratedItemsList LoadMigratedItems(int objectId)
        {
            MigratedItemsList migratedItemsList = new MigratedItemsList();
            try
            { 
                migratedItemsList.MailIds = _apiCall.LoadMailItems(objectId).Result;
            }
            catch (Exception ex)
            {
                TraceError("Error during GetMigratedMails", ex, "LoadMigratedItems");
            }
            try
            {
                migratedItemsList.AppointementIds = _apiCall.LoadCalendarItems(objectId).Result;
            }
            catch (Exception ex)
            {
                TraceError("Error during GetMigratedAppointements", ex, "LoadMigratedItems");
            }
            try
            {
                migratedItemsList.ContactIds = _apiCall.LoadContactItems(objectId).Result;
            }
            catch (Exception ex)
            {
                TraceError("Error during GetMigratedContacts", ex, "LoadMigratedItems");
            }

            return migratedItemsList;
        }
        private bool ShouldExit()
        {
            return _shouldExit;
        }

        private void MigrationCompleted(int objectId)
        {
            // Runs on the job's thread, so the list is shared with DoWork under its lock.
            lock (_startedByTheAgent)
            {
                // Only the first item with a matching ObjectId is removed; an unknown id does
                // nothing.
                WorkItemMigration workUpload = _startedByTheAgent.Where(w => w.ObjectId == objectId).FirstOrDefault();
                if (workUpload != null)
                {
                    _startedByTheAgent.Remove(workUpload);
                }
            }
        }

        /// <summary>
        /// For each item, sets its ShouldExitUser flag, asks the server to stop it, and logs any
        /// failure. The item is removed from tracking whether or not the calls succeed. Removing an
        /// item that MigrationCompleted already removed does nothing. The caller's list is cleared
        /// at the end.
        /// </summary>
        private void StopUser(List<WorkItemMigration> usersToStop)
        {
            if (usersToStop.Count() > 0)
            {
                foreach (WorkItemMigration workItem in usersToStop)
                {
                    try
                    {
                        workItem.ShouldExitUser = true;

                        try
                        {
                            _apiCall.StopMigration(workItem.ObjectId).Wait();
                        }
                        catch (Exception ex)
                        {
                            TraceError("Error during UpdateMigrationStatus", ex, "StopUser");
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceError("StopMigration Error", ex, "StopUser");
                    }

                    lock (_startedByTheAgent)
                    {
                        _startedByTheAgent.Remove(workItem);
                    }
                }
                usersToStop.Clear();
            }
        }

        /// <summary>
        /// Reads keys without echo until Enter. Printable characters are stored and shown as the
        /// mask; other control keys are ignored, and so is Backspace when nothing has been typed.
        /// </summary>
        static string ReadLineMasked(char mask = '*')
        {
            var sb = new StringBuilder();
            ConsoleKeyInfo keyInfo;
            while ((keyInfo = Console.ReadKey(true)).Key != ConsoleKey.Enter)
            {
                if (!char.IsControl(keyInfo.KeyChar))
                {
                    sb.Append(keyInfo.KeyChar);
                    Console.Write(mask);
                }
                else if (keyInfo.Key == ConsoleKey.Backspace && sb.Length > 0)
                {
                    sb.Remove(sb.Length - 1, 1);

                    // At column 0 the last mask sits at the end of the previous row, so the cursor
                    // moves there, blanks the cell with a space, and moves back.
                    if (Console.CursorLeft == 0)
                    {
                        Console.SetCursorPosition(Console.BufferWidth - 1, Console.CursorTop - 1);
                        Console.Write(' ');
                        Console.SetCursorPosition(Console.BufferWidth - 1, Console.CursorTop - 1);
                    }
                    else
                    {
                        Console.Write("\b \b");
                    }
                }
            }
            Console.WriteLine();
            return sb.ToString();
        }

        /// <summary>
        /// Blocks until the platform API accepts the entry; all agent logging goes there with
        /// object id 0, not to the console.
        /// </summary>
        private void TraceMessage(string message, string step, string data = "")
        {
            _apiCall.TraceMessage(0, Level.Information, "AgentMail", step, message, data).Wait();
        }

        private void TraceError(string message, Exception ex, string step)
        {
            // Only one level of inner exception is included, e.g. "Timeout; InnerMessage: Socket
            // closed".
            string data = ex.Message;
            if (ex.InnerException != null)
            {
                data += "; InnerMessage: " + ex.InnerException.Message;
            }

            _apiCall.TraceMessage(0, Level.Error, "AgentMail", step, message, data).Wait();
        }
    }
}
