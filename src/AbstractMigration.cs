/*
 * Runs one user's mail migration as a resumable sequence driven by a stage flag stored through the
 * API. On a full run it opens a session, dumps the mailbox and any archives into chunk files under
 * the working folder, uploads those files and the JSON chunk lists, and then asks the platform to
 * schedule the online migration. Subclasses supply session handling, archive checks and the
 * per-type dump routines, while this class fixes their order: InitMigrationValues, InitSession,
 * DumpMailbox, CloseSession, UploadChunks. Every log, status, flag and upload call goes through
 * _apiCall for ObjectId. ShouldExit is polled between steps so a cancelled job reports Stop.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace LotusNotesAgent
{
    public abstract class AbstractMigration
    {
        /// <summary>
        /// Stage read from the API in InitMigrationValues; it picks which branch of MigrateMailbox
        /// runs, so a run resumes after the last stage recorded as finished.
        /// </summary>
        internal FailureFlag UserStateFlag;
        internal DateTime StartTime;
        /// <summary>
        /// When true, every archive in ArchiveList is checked before any dump, and each one is then
        /// dumped (mails only) after the primary mailbox.
        /// </summary>
        internal bool MigrateArchives;
        /// <summary>
        /// Controls both opening a session on the user's own mailbox and dumping it. When
        /// SharedMailbox is set, the session opens on the shared mailbox, but the dump still needs
        /// this flag.
        /// </summary>
        internal bool MigrateMailboxes;
        /// <summary>
        /// External cancellation callback polled by ShouldExit; it is invoked without a null check,
        /// so it must be assigned before a migration starts.
        /// </summary>
        internal Program.ShouldExitDelegate ShouldExitFn;
        /// <summary>
        /// Called with ObjectId in the finally of MigrateMailbox, so it runs after success, stop
        /// and error alike. Any exception it throws is ignored.
        /// </summary>
        internal Program.DumpCompletedDelegate DumpCompletedFn;

        /// <summary>
        /// Local stop switch, combined with ShouldExitFn in ShouldExit.
        /// </summary>
        public bool ShouldExitMigration;

        /// <summary>
        /// Must be set before MigrateMailbox runs, because the first thing it does is log through
        /// this object.
        /// </summary>
        public ApiCall _apiCall;
        /// <summary>
        /// Identifies the migration job in every API call: logs, status, failure flag and uploads.
        /// </summary>
        internal int ObjectId;
        /// <summary>
        /// Loaded in InitMigrationValues. If the request fails, the field keeps whatever it held
        /// before. DumpMailbox reads its Migrate switches directly, so it must be non-null by the
        /// time a dump runs.
        /// </summary>
        internal LotusMigrationSettings MigrationSettings;
        /// <summary>
        /// Serialized to JSON and uploaded as "&lt;email&gt;.chunkList" at the end of UploadChunks.
        /// Its Count is read without a null check, so it must be initialised.
        /// </summary>
        internal List<FolderChunkList> ChunkList;
        /// <summary>
        /// Same as ChunkList but written as "Archive_&lt;email&gt;.chunkList", so the two lists
        /// never overwrite each other.
        /// </summary>
        internal List<FolderChunkList> ArchiveChunkList;
        /// <summary>
        /// Used in log text, as the chunk prefix for the primary mailbox dump, and in the chunk
        /// list file name.
        /// </summary>
        internal string EmailAddress { get; set; }
        public List<LotusMailbox> ArchiveList { get; set; }
        /// <summary>
        /// When set, its NSF path and server are used for the session in place of the user's
        /// mailbox.
        /// </summary>
        public LotusMailbox SharedMailbox { get; set; }
        /// <summary>
        /// Working folder. It is joined to "out" and "out\" by plain concatenation, so it needs a
        /// trailing separator; for example "c:\work\" gives "c:\work\out".
        /// </summary>
        internal string _folderPrefix;
        /// <summary>
        /// Cleared by MigrateMailbox before archives are dumped, so archive sessions never see the
        /// value set for the primary mailbox.
        /// </summary>
        internal string _debugDatabase;
        public static string ChunkFolder = @"c:\temp\chunks";

        /// <summary>
        /// Chek if we should exit the task list
        /// </summary>
        internal bool ShouldExit()
        {
            // Evaluates the external callback first; either source alone is enough to stop.
            if (ShouldExitFn.Invoke() || ShouldExitMigration)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        

        /// <summary>
        /// Uploads whatever is already under _folderPrefix for a fixed job id. Every exception,
        /// including a failed upload, is swallowed.
        /// </summary>
        public void Test(ApiCall callContext, string emailAddress)
        {
            _apiCall = callContext;
            this.ObjectId = 143;
            try
            {
                UploadChunks(emailAddress);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Init migration
        /// </summary>
        private void InitMigrationValues()
        {
            // Blocks on the result. A failure here is not caught locally, so it reaches
            // MigrateMailbox's outer catch and the job ends in Error.
            UserStateFlag = this._apiCall.GetFailureFlag(ObjectId).Result;

            try
            {
                // A failure is only logged, leaving MigrationSettings as it was before this call.
                this.MigrationSettings = this._apiCall.GetMigrationSettings(ObjectId).Result;
            }
            catch (Exception ex)
            {
                LogError("Error while requesting migration dates, using default values", ex, "InitMigrationValues");
            }
        }

        public void SetDebugDatabase(string debugDatabase)
        {
            _debugDatabase = debugDatabase;
        }
        /// <summary>
        /// Migrate the mailbox and calendar
        /// </summary>
        internal void MigrateMailbox()
        {
            // Any exception below is logged and turns into JobStatus.Error. The finally always
            // closes the session and notifies DumpCompletedFn.
            try
            {
                LogMessage("Loading migration settings from platform for " + EmailAddress, "MigrateMailbox");
                InitMigrationValues();
                // Checked before any work, so a job cancelled during setup reports Stop without
                // touching files.
                if (ShouldExit())
                {
                    this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                    return;
                }

                // NotStarted runs everything, Dumpcompleted only uploads, and UploadCompleted only
                // schedules. Any other flag value does nothing but still reaches the finally.
                switch (UserStateFlag)
                { 
                    case FailureFlag.NotStarted:

                        LogMessage("Start migration of user " + EmailAddress, "MigrateMailbox");

                        //Nettoyage
                        try
                        {
                            LogMessage("Cleaning old data", "MigrateMailbox");
                            // Failures are ignored. On a first run the folder may not exist yet,
                            // and Directory.GetFiles would throw for it; the folder is created
                            // further down.
                            CleanChunks();
                        }
                        catch
                        { }

                        LogMessage("Checking if we should migrate archives", "MigrateMailbox");
                        if (this.MigrateArchives)
                        {
                            LogMessage("Archive migration is ON", "MigrateMailbox");

                            if (ArchiveList != null && ArchiveList.Count > 0 )
                            {
                                LogMessage("Found archives to migrate in the file", "MigrateMailbox");
                                // All archives are validated before anything is dumped. A single
                                // invalid archive throws, which aborts the whole user with status
                                // Error.
                                foreach(var archive in ArchiveList)
                                {
                                    if (!CheckIfArchiveExist(archive))
                                    {
                                        throw new Exception("Invalid Archive : " + archive.NSFFilePath);
                                    }
                                }
                            }
                            else
                                LogMessage("No archive found for user : " + EmailAddress, "MigrateMailbox");
                        }
                        

                        LogMessage("Checking if we should migrate SharedMailboxes", "MigrateMailbox");
                        // The shared mailbox takes precedence. The user's own mailbox is opened
                        // with an empty path and server, which leaves the choice of database to
                        // the subclass.
                        if (this.SharedMailbox != null)
                        {
                            LogMessage("InitSession for shared mailbox : " + SharedMailbox.NSFFilePath + " on " + SharedMailbox.DominoServer, "MigrateMailbox");
                            InitSession(SharedMailbox.NSFFilePath, SharedMailbox.DominoServer);
                        }
                        else if (MigrateMailboxes)
                        {
                            LogMessage("InitSession for mailbox of " + EmailAddress, "MigrateMailbox");
                            InitSession(string.Empty, string.Empty);
                        }
                        else
                        {
                            LogMessage("Mailbox migration not active", "MigrateMailbox");
                        }
                        

                        if (ShouldExit())
                        {
                            this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                            return;
                        }

                        //Dossier de travail

                        try
                        {
                            // CreateDirectory does nothing if the folder already exists. The
                            // rethrow keeps only the original message.
                            Directory.CreateDirectory(_folderPrefix);
                            Directory.CreateDirectory(_folderPrefix + "out");
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Unable to create directory : " + ex.Message);
                        }

                        //Dump de la boite mail
                        if (MigrateMailboxes)
                        {
                            LogMessage("Start dumping mailbox of " + EmailAddress, "MigrateMailbox");
                            // The primary mailbox uses the email address as its chunk prefix and
                            // includes contacts and calendars.
                            DumpMailbox(EmailAddress, false);

                            if (ShouldExit())
                            {
                                this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                                return;
                            }
                        }

                        // Closes the primary session before archives open their own. CloseSession
                        // is called again in the finally, so implementations must tolerate
                        // repeated calls and calls with no open session.
                        CloseSession();

                        //Dump des archives ...
                        if (MigrateArchives)
                        {
                            SetDebugDatabase(string.Empty);
                            LogMessage("Start dumping archive mailbox of " + EmailAddress, "MigrateMailbox");
                            if (ArchiveList != null && ArchiveList.Count > 0)
                            {
                                foreach (LotusMailbox archive in ArchiveList)
                                {
                                    // Cancellation is checked between archives. Breaking out leads
                                    // to the check after the loop, which reports Stop.
                                    if (ShouldExit()) break;
                                    try
                                    {

                                        // An archive stored as a network file is opened with no
                                        // server name.
                                        if (archive.NetworkFile)
                                        {
                                            InitSession(archive.NSFFilePath, "");
                                        }
                                        else
                                        { 
                                            InitSession(archive.NSFFilePath, archive.DominoServer);
                                        }

                                        //On ne veut que le nom du fichier
                                        var indexToCut = 0;
                                        // Keeps only the file name as the chunk prefix. For
                                        // "mail/arc/a.nsf", the last '/' is at index 8, so
                                        // Substring(9, 5) gives "a.nsf". The '/' separator is
                                        // tested first, and a separator at index 0 leaves the path
                                        // unchanged.
                                        if(archive.NSFFilePath.Contains("/"))
                                        {
                                            indexToCut = archive.NSFFilePath.LastIndexOf('/');
                                        }
                                        else if(archive.NSFFilePath.Contains(@"\"))
                                        {
                                            indexToCut = archive.NSFFilePath.LastIndexOf('\\');
                                        }

                                        var computedFileName = archive.NSFFilePath;

                                        if (indexToCut > 0)
                                        {
                                            computedFileName = archive.NSFFilePath.Substring(indexToCut + 1, archive.NSFFilePath.Length - indexToCut - 1);
                                        }

                                        // isArchive true makes DumpMailbox skip contacts and
                                        // calendars.
                                        DumpMailbox(computedFileName, true);
                                        CloseSession();
                                    }
                                    catch (Exception ex)
                                    {
                                        // One failed archive is logged and the loop moves on to
                                        // the next, so an archive failure does not fail the user.
                                        // CloseSession for that archive is skipped here.
                                        LogError("Error migrating archive", ex, "MigrateMailbox");
                                    }
                                }
                            }
                               
                        }

                        if (ShouldExit())
                        {
                            this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                            return;
                        }

                        // Recorded before uploading, so if the upload throws, the next run resumes
                        // at the Dumpcompleted branch. SetFailureFlag ignores its own failures, so
                        // the stored flag can lag behind.
                        SetFailureFlag(FailureFlag.Dumpcompleted);
                        //Upload des données
                        LogMessage("Uploading chunks " + EmailAddress, "MigrateMailbox");

                        // Throws if any chunk file or chunk list failed. That leads to the outer
                        // catch and status Error, with the flag left at Dumpcompleted.
                        UploadChunks(EmailAddress);

                        if (ShouldExit())
                        {
                            this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                            return;
                        }

                        //Mise a jour du flag
                        SetFailureFlag(FailureFlag.UploadCompleted);

                        LogMessage("Upload done, starting online migration", "MigrateMailbox");
                        //Mise a jour du statut (planifié pour démarrer la migration)
                        try
                        {
                            this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Scheduled).Wait();
                        }
                        catch (Exception ex)
                        {
                            // A failure to schedule ends the job in Error with the flag left at
                            // UploadCompleted, so the next run only schedules.
                            Console.WriteLine("Error during UpdateMigrationStatus : " + ex.Message);
                            // Rethrown so the outer catch reports JobStatus.Error.
                            throw;
                        }
                        // After scheduling succeeds the flag is reset to NotStarted, so a later
                        // run of this user starts a full new migration; resumed runs do the same.
                        SetFailureFlag(FailureFlag.NotStarted);
                        break;
                    // Resume after a dump: no session is opened. Chunk files and any leftover
                    // lists from the earlier run are uploaded from disk.
                    case FailureFlag.Dumpcompleted:
                        LogMessage("Uploading chunks " + EmailAddress, "MigrateMailbox");

                        UploadChunks(EmailAddress);

                        if (ShouldExit())
                        {
                            this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                            return;
                        }

                        //Mise a jour du flag
                        SetFailureFlag(FailureFlag.UploadCompleted);

                        LogMessage("Upload done, starting online migration", "MigrateMailbox");
                        //Mise a jour du statut (planifié pour démarrer la migration)
                        try
                        {
                            this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Scheduled).Wait();
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Error during UpdateMigrationStatus : " + ex.Message);
                            throw;
                        }
                        SetFailureFlag(FailureFlag.NotStarted);
                        break;
                   
                    // Unlike the other branches, a scheduling failure here has no local catch and
                    // goes straight to the outer handler.
                    case FailureFlag.UploadCompleted:
                        LogMessage("Upload done (status UploadCompleted, starting job on platform", "MigrateMailbox");
                        //Mise a jour du statut (planifié pour démarrer la migration)
                        this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Scheduled).Wait();
                        SetFailureFlag(FailureFlag.NotStarted);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogError("Fatal error while migrating " + EmailAddress, ex, "MigrateMailbox");
                LogMessage("Stacktrace : " + ex.StackTrace, "MigrateMailbox");
                try
                {
                    // Nested so that a failing status update is only logged and cannot escape the
                    // catch block.
                    this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Error).Wait();
                }
                catch (Exception inner)
                { 
                    LogError("Error during UpdateMigrationStatus" + EmailAddress, inner, "MigrateMailbox");
                }
            }
            finally
            {
                try
                {
                    // Runs even when no session was opened, for example in the Dumpcompleted and
                    // UploadCompleted branches.
                    CloseSession();
                }
                catch (Exception ex)
                {
                    LogError("Error during notes session closing", ex, "MigrateMailbox");
                }
                try
                {
                    DumpCompletedFn.Invoke(ObjectId);
                }
                catch { }

                LogMessage("End of dump for user " + EmailAddress, "MigrateMailbox");
            }
        }

        /// <summary>
        /// Should be implemented in parent class and load NSF FW
        /// Check that an archive database exists
        /// </summary>
        /// <param name="archiveDefinition"></param>
        internal abstract bool CheckIfArchiveExist(LotusMailbox archiveDefinition);

        /// <summary>
        /// Should be implemented in parent class and load NSF FW
        /// Create a new session with database
        /// </summary>
        /// <param name="nsfFile"></param>
        /// <param name="serverName"></param>
        internal abstract void InitSession(string nsfFile, string serverName);

        /// <summary>
        /// Dump a mailbox
        /// </summary>
        /// <param name="chunkPrefixName"></param>
        /// <param name="isArchive"></param>
        private void DumpMailbox(string chunkPrefixName, bool isArchive)
        {
            // Order is contacts, then calendars, then mails, with a memory flush after each step.
            // Archives get mails only.
            if (!isArchive)
            {
                //Dump des contacts
                if (MigrationSettings.MigrateContacts)
                {
                    LogMessage("Reading contacts " + EmailAddress, "DumpMailbox");
                    DumpContacts(chunkPrefixName);
                }
                else
                {
                    LogMessage("Migration of contacts disabled " + EmailAddress, "DumpMailbox");
                }
                
                try
                {
                    // A flush failure is only logged, so the dump continues.
                    FlushMemory();
                }
                catch
                {
                    LogMessage("Erro FlushMemory", "DumpMailbox");
                }
            }
            
            // Reports Stop and skips the calendars and mails.
            if (ShouldExit())
            {
                this._apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                return;
            }

            //Dump des agendas
            if (!isArchive)
            {
                if (MigrationSettings.MigrateAppointments)
                {
                    LogMessage("Reading agendas " + EmailAddress, "DumpMailbox");
                    DumpCalendars(chunkPrefixName);
                }
                else
                {
                    LogMessage("Migration of calendars disabled " + EmailAddress, "DumpMailbox");
                }
                
                try
                {
                    FlushMemory();
                }
                catch
                {
                    LogMessage("Error FlushMemory", "DumpMailbox");
                }
            }
            

            // Returns without a status update; the caller's next ShouldExit check reports Stop.
            if (ShouldExit())
            {
                return;
            }

            //Dump des mails
            if (MigrationSettings.MigrateMails)
            {
                // Runs for both the primary mailbox and archives, using the given prefix for chunk
                // names.
                LogMessage("Reading mails " + EmailAddress, "DumpMailbox");
                DumpMails(chunkPrefixName);
            }
            else
            {
                LogMessage("Migration of mails disabled " + EmailAddress, "DumpMailbox");
            }
                
            
            try
            {
                // A flush failure is only logged.
                FlushMemory();
            }
            catch
            {
                LogMessage("Error FlushMemory", "DumpMailbox");
            }
        }

        /// <summary>
        /// Should be done on each database
        /// </summary>
        internal abstract void DumpMails(string chunkPrefixName);
        /// <summary>
        /// Should be done on each database
        /// </summary>
        internal abstract void DumpCalendars(string chunkPrefixName);
        /// <summary>
        /// Should be done on each database
        /// </summary>
        internal abstract void DumpContacts(string chunkPrefixName);
        /// <summary>
        /// Should be implemented in parent class and load NSF FW
        /// Should close the notes session
        /// </summary>
        internal abstract void CloseSession();

        /// <summary>
        /// Win32 call. Passing -1 for both minimum and maximum asks Windows to trim the process
        /// working set.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern bool SetProcessWorkingSetSize(IntPtr proc, IntPtr min, IntPtr max);
        /// <summary>
        /// Flush memory from process
        /// </summary>
        internal void FlushMemory()
        {
            // A full collection followed by waiting for finalizers lets objects released by the
            // dump be finalized before the working set is trimmed.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            // The boolean result is ignored, so a failed trim goes unnoticed.
            SetProcessWorkingSetSize(Process.GetCurrentProcess().Handle, new IntPtr(-1), new IntPtr(-1));
        }

        internal void SetFailureFlag(FailureFlag failureFlag)
        {
            try
            {
                // Blocking call. Its failure is only printed, so the stored stage can remain at an
                // older value and the next run resumes from there.
                _apiCall.UpdateFailureFlag(ObjectId, failureFlag).Wait();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error during error state update : " + ex.Message);
            }
        }

        /// <summary>
        /// Should be called to cleanup old chunks
        /// </summary>
        internal void CleanChunks()
        {
            // Recursive, so the "out" folder is emptied too. Throws if _folderPrefix does not
            // exist.
            var files = Directory.GetFiles(_folderPrefix, "*.*", SearchOption.AllDirectories);

            foreach(var file in files)
            {
                try
                {
                    // A file that cannot be deleted is logged, and the remaining files are still
                    // processed.
                    File.Delete(file);
                }
                catch (Exception ex)
                { LogError("Failed to delete chunk: "+file, ex, "CleanChunks"); }
            }
        }
        /// <summary>
        /// Should be called at the end of the migration
        /// </summary>
        internal void UploadChunks( string emailAddress)
        {

            // Every file under _folderPrefix is uploaded, including anything in the "out"
            // subfolder. This run's chunk list files are written there only after this listing is
            // taken, so only lists left by an earlier failed upload are part of this loop.
            var files = Directory.GetFiles(_folderPrefix, "*.*", SearchOption.AllDirectories);

            //Upload des fichiers
            var message = string.Empty;
            // Accumulates across all files and both lists, so every upload is attempted before a
            // single failure is reported.
            var uploadFailed = false;
            foreach (var file in files)
            {
                LogMessage(string.Format("Uploading file {0}...", file), "UploadChunks");
                var uploaded = false;
                // Up to three attempts per file, with a 2 s sleep after every attempt, including a
                // successful one. A file that fails all three attempts costs at least 6 s.
                for (var retry = 3; retry > 0; retry--)
                {
                    try
                    {
                        message = string.Empty;
                        // A false result means the platform rejected the file; the out message is
                        // logged and the loop retries.
                        if (this._apiCall.UploadChunk(ObjectId, file, out message))
                        {
                            LogMessage(string.Format("Uploading file {0} done", file), "UploadChunks");
                            //Suppression du fichier
                            retry = 0;
                            uploaded = true;
                            // Deletion happens only after success. If Delete throws, the catch
                            // logs it, but uploaded is already true and no retry follows; the file
                            // stays on disk and is uploaded again on a later run.
                            File.Delete(file);
                        }
                        else
                        {
                            LogMessage(string.Format("Uploading file {0} returned error: {1}", file, message), "UploadChunks");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogError(string.Format("Uploading file {0} error: {1}", file, ex.Message), ex, "UploadChunks");
                    }

                    Thread.Sleep(2000);
                }
                uploadFailed |= !uploaded;
            }

            message = string.Empty;
            //Envoi la liste
            if (ChunkList.Count > 0)
            {
                string content = JsonConvert.SerializeObject(ChunkList);
                string chunkListFile = string.Format(@"{0}out\{1}.chunkList", _folderPrefix, emailAddress);
                File.WriteAllText(chunkListFile, content);
                var listUploaded = false;
                try
                {
                    // A single attempt with no retry; an exception counts as a failed upload.
                    listUploaded = this._apiCall.UploadChunk(ObjectId, chunkListFile, out message);
                }
                catch
                {

                }
                try
                {
                    // A list the platform did not take stays in "out" for the resumed run.
                    if (listUploaded) File.Delete(chunkListFile);
                }
                catch { }
                uploadFailed |= !listUploaded;
            }

            // Same scheme as the mailbox list, with an "Archive_" prefix on the file name.
            if (ArchiveChunkList.Count > 0)
            {
                string content = JsonConvert.SerializeObject(ArchiveChunkList);
                string chunkListFile = string.Format(@"{0}out\{1}.chunkList", _folderPrefix, "Archive_" + emailAddress);
                File.WriteAllText(chunkListFile, content);
                var listUploaded = false;
                try
                {
                    listUploaded = this._apiCall.UploadChunk(ObjectId, chunkListFile, out message);
                }
                catch
                {

                }
                try
                {
                    // A list the platform did not take stays in "out" for the resumed run.
                    if (listUploaded) File.Delete(chunkListFile);
                }
                catch { }
                uploadFailed |= !listUploaded;
            }

            // Reached only after every file and list has been tried.
            if (uploadFailed)
            {
                // The flag stays at Dumpcompleted, so the next run uploads what is left.
                throw new Exception("Some chunks could not be uploaded from " + _folderPrefix);
            }
        }

        /// <summary>
        /// Log a message as information by calling the discovery service.
        /// </summary>
        /// <param name="message">The message to log.</param>
        /// <param name="step">The migration step corresponding to the message to log.</param>
        internal void LogMessage(string message, string step)
        {
            // Every log line is a blocking remote call. Wait rethrows a failed call as
            // AggregateException, so a logging failure propagates to the caller like any other
            // error.
            this._apiCall.TraceMessage(ObjectId, Level.Information, "LotusLayer", step, message, "").Wait();
        }

        /// <summary>
        /// Log an error by calling the discovery service.
        /// </summary>
        /// <param name="message">The message describing the error.</param>
        /// <param name="data">The specific data of the error, if any.</param>
        /// <param name="step">The migration step corresponding to the error to log.</param>
        internal void LogError(string message, string data, string step)
        {
            // data is passed to the trace as it is, with no exception details added.
            this._apiCall.TraceMessage(ObjectId, Level.Error, "LotusLayer", step, message, data).Wait();
        }

        /// <summary>
        /// Log an error by calling the discovery service.
        /// </summary>
        /// <param name="message">The message describing the error.</param>
        /// <param name="exc">The exception that occurred.</param>
        /// <param name="step">The migration step corresponding to the error to log.</param>
        internal void LogError(string message, Exception exc, string step)
        {
            // Only one level of inner exception is included: "X" with inner "Y" becomes "X;
            // InnerMessage: Y". For errors raised through Wait, the inner message carries the
            // actual cause.
            string errorMessage = exc.Message;
            if (exc.InnerException != null)
            {
                errorMessage = errorMessage + "; InnerMessage: " + exc.InnerException.Message;
            }
            this._apiCall.TraceMessage(ObjectId, Level.Error, "LotusLayer", step, message, errorMessage).Wait();
        }
    }
}
