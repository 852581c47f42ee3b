/*
 * Exports one mailbox's Domino data into zipped chunk files for a migration job: mail as
 * base64-encoded EML text, calendar entries as serialized iCalendar events, and contacts as
 * contact records. Initialize must run before InitSession or any dump, because it fills the static
 * name-to-address list that InitSession uses to find the user's mail file and that mail, calendar
 * and contact conversion use to turn Notes names into SMTP addresses. InitSession opens the same
 * database twice, once as a COM NotesDatabase and once as a C API handle, and CloseSession drops
 * both. DumpMails makes two passes per folder: first it rewrites each note's body as MIME inside
 * the database, then it renders and batches the EML text. DumpCalendars and DumpContacts each read
 * one view, and each of the three dumps skips items whose IDs are already in the migrated-items
 * list.
 */
using Domino;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Serialization;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;
using Ical.Net.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;

namespace LotusNotesAgent
{
    /// <summary>
    /// One instance serves one mailbox object (ObjectId). It holds that mailbox's open session,
    /// database handle, recurrence tracking and chunk numbering, so all Dump methods of an instance
    /// share the C API handle opened by InitSession and the running EML chunk index. The directory
    /// contact list, its lock and load time, and the Notes flag values are static and shared across
    /// instances.
    /// </summary>
    public class LotusLayer : AbstractMigration
    {
        /// <summary>
        /// Sentinel meaning "no handle". _handleDb starts at this value, CloseSession closes the
        /// database only when the handle differs from it, and ConvertToMIME compares note handles
        /// with it before closing them. The setter is static, so a change affects every instance
        /// and every later comparison.
        /// </summary>
        public static ushort NullWord { 
            get
            {
                return _null;
            }
            set
            {
                _null = value;
            }
        }

        /// <summary>
        /// Update flag handed to NSFNoteUpdate when ConvertToMIME writes a converted note back. It
        /// is static and settable, so a change applies to all instances from the next conversion
        /// on.
        /// </summary>
        public static ushort UpdateForce
        {
            get
            {
                return _updateForce;
            }
            set
            {
                _updateForce = value;
            }
        }

        private static ushort _null = NotesEntries.NULL;
        private static ushort _updateForce = NotesEntries.UPDATE_FORCE;

        /// <summary>
        /// C API database handle, filled by NSFDbOpen in InitSession and used by ConvertToMIME to
        /// open notes by ID. It holds NullWord from construction until NSFDbOpen sets it, and
        /// CloseSession uses that value to decide whether there is anything to close.
        /// </summary>
        private uint _handleDb = NullWord;
        /// <summary>
        /// Passed as both boolean flag arguments of MIMEConvertCDParts in ConvertToMIME.
        /// </summary>
        private static readonly ushort _flagFalse = NotesEntries.FALSE;
        /// <summary>
        /// Flag handed to NSFNoteDecrypt in ConvertToMIME; it is the TRUE value, which selects the
        /// in-place decryption described there.
        /// </summary>
        private static readonly ushort _decryptAttachmentInPlace = NotesEntries.TRUE;


        /// <summary>
        /// Static list shared by every instance in the process, with one entry per directory full
        /// name holding its lower-cased SMTP address, mail file and mail server. It is null until
        /// the first Initialize completes, and GetSMTPAddress, InitSession and
        /// GetCalendarFromDocument read it without a null test, so Initialize has to run before any
        /// of them.
        /// </summary>
        private static List<LotusNotesUser> _contactDictionnary;
        private static readonly object _contactDictionnaryLock = new object();
        /// <summary>
        /// Set together with the list, under the lock, in Initialize.
        /// </summary>
        private static DateTime _contactDictionnaryAge;

        private LotusAgentConfiguration _configuration;
        private MigratedItemsList _migratedItems;

        private string _dominoServer;
        private string _stringNsfFileName;
        /// <summary>
        /// COM session opened by InitSession with MIME conversion turned off; CloseSession drops
        /// the reference.
        /// </summary>
        private NotesSession _session = null;
        /// <summary>
        /// COM view of the same file as _handleDb. Every Dump method reads its views and documents
        /// from it, so InitSession must have succeeded first.
        /// </summary>
        private NotesDatabase _notesDB = null;

        private readonly List<string> _subjects = new List<string>();
        /// <summary>
        /// Parent UNIDs of recurring appointments already met in DumpCalendars. It is an instance
        /// field, so its entries survive between DumpCalendars calls on the same instance, and the
        /// later occurrences of a series seen in one call stay skipped in the next.
        /// </summary>
        private List<LotusRecurrence> _calendarRecurrence;
        /// <summary>
        /// Running number for EML chunk files. Mailbox and archive dumps of this instance share it,
        /// and it is only ever incremented, so every file SaveToZIP writes from one instance gets a
        /// distinct index.
        /// </summary>
        private int _dumpMailsFileIdx = 0;
        /// <summary>
        /// Total number of EML items handed to SaveToZIP by this instance.
        /// </summary>
        private int processedMessage;

        public LotusLayer()
        {

        }

        /// <summary>
        /// Sets only the configuration, API access and start time. The folder prefix,
        /// migrated-items list, exit and completion callbacks, recurrence list and chunk lists stay
        /// unset, so the Dump methods, which read those fields, need the full constructor.
        /// </summary>
        public LotusLayer(ApiCall callApi)
        {
            _configuration = callApi.AppSettings.LotusAgentConfiguration;
            _apiCall = callApi;
            StartTime = DateTime.Now;
        }

        /// <summary>
        /// Prepares one mailbox export. The folder prefix is ChunkFolder, a separator, ProjectId
        /// and ObjectId joined by an underscore, and a trailing separator: with ChunkFolder
        /// "chunks", ProjectId 12 and ObjectId 7 on Windows it becomes chunks\12_7\. That prefix is
        /// passed to every SaveToZip and SaveCount call here.
        /// </summary>
        public LotusLayer(ApiCall apiCall, string email, int objectId, Program.ShouldExitDelegate shouldExit, Program.DumpCompletedDelegate dumpCompleted, MigratedItemsList migratedItems)
        {
            ObjectId = objectId;
            _apiCall = apiCall;
            _folderPrefix = $"{ChunkFolder}{Path.DirectorySeparatorChar}{ _apiCall.AppSettings.ProjectId + "_" + ObjectId}{Path.DirectorySeparatorChar}";
            _migratedItems = migratedItems;

            EmailAddress = email;
            _configuration = apiCall.AppSettings.LotusAgentConfiguration;
            StartTime = DateTime.Now;
            ShouldExitFn = shouldExit;
            DumpCompletedFn = dumpCompleted;
            MigrateArchives = _configuration.MigrateArchives;
            MigrateMailboxes = _configuration.MigrateMailboxes;
            _calendarRecurrence = new List<LotusRecurrence>();
            ChunkList = new List<FolderChunkList>();
            ArchiveChunkList = new List<FolderChunkList>();
        }

        /// <summary>
        /// Loads the Domino directory's people view into the static contact list once per process.
        /// The unlocked null test lets every caller after the first load return at once without
        /// taking the lock.
        /// </summary>
        public void Initialize()
        {
            if (_contactDictionnary != null)
                return;

            // One instance loads at a time; the list is published only once it is filled, so the
            // fast path above never sees a partial list.
            lock (_contactDictionnaryLock)
            {
                if (_contactDictionnary != null)
                    return; //getting the monitor one more time after loading to limit the impact

                var session = new NotesSession();
                try
                {
                    var addressBookDatabaseName = _configuration.AddressBookDatabaseName;
                    // An empty server name makes GetDatabase open the address book locally instead
                    // of from the configured server.
                    var server = _configuration.UseLocalAddressBook ? "" : _configuration.ServerName;
                    NotesViewEntryCollection vec;
                    try
                    {
                        // Both branches call Initialize; a null or empty configured password is
                        // passed on as the empty string.
                        if (string.IsNullOrEmpty(_configuration.Password))
                            session.Initialize("");
                        else
                            session.Initialize(_configuration.Password);
                    }
                    catch (Exception e)
                    {
                        throw new Exception("Unable to initialize NotesSession.", e);
                    }
                    var directoryDatabase = session.GetDatabase(server, addressBookDatabaseName);
                    if (directoryDatabase == null)
                        throw new Exception("Unable to locate the Domino Directory!");

                    // A missing lookup view throws before anything is published, so
                    // _contactDictionnary stays null and the next caller tries the whole load
                    // again.
                    var directoryView = directoryDatabase.GetView("($VIMPeople)");
                    if (directoryView == null)
                        throw new Exception("Unable to locate the User Lookup view in the Domino Directory!");

                    vec = directoryView.AllEntries;
                    var contactDictionnary = new List<LotusNotesUser>();
                    // Notes view collections are 1-based, so the loop runs from 1 to Count
                    // inclusive.
                    for (var i = 1; i <= vec.Count; i++)
                    {
                        try
                        {
                            // When the job is asked to stop, the Stop status is sent to the API
                            // and awaited synchronously before the loop ends.
                            if (ShouldExit())
                            {
                                _apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                                break;
                            }

                            var notesViewEntry = vec.GetNthEntry(i);
                            if (notesViewEntry == null)
                            {
                                // A missing entry is thrown here only to reach the per-entry
                                // catch, which logs it and moves on to the next index.
                                throw new Exception($"Failed to get the entry {i}");
                            }

                            var doc = notesViewEntry.Document;

                            var emails = new List<string>();
                            var email = (string)doc.GetItemValue("InternetAddress")[0];
                            var fullname = (string)doc.GetItemValue("fullname")[0];
                            if (email.Length - email.Replace("@", "").Length > 1)
                            {
                                emails = email.Split(new string[] { "\r\n" }, StringSplitOptions.None).ToList();
                            }
                            else
                            {
                                emails.Add(email);
                            }

                            foreach (var em in emails)
                            {
                                if (contactDictionnary.Where(c => c.FullName == fullname).FirstOrDefault() == null)
                                {
                                    var mailFileName = (string)doc.GetItemValue("mailfile")[0];
                                    var mailServerName = (string)doc.GetItemValue("mailserver")[0];
                                    // Addresses are lower-cased here because InitSession matches
                                    // EmailAddress.ToLower() against them.
                                    var lotusNotesUser = new LotusNotesUser { Email = em.ToLower(), FullName = fullname, MailFileName = mailFileName, MailServerName = mailServerName };
                                    contactDictionnary.Add(lotusNotesUser);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failing entry is logged and skipped, and the load goes on with the
                            // next index.
                            LogError("Error while processing the domino directory: " + e.Message, e, "Initialize");
                        }
                    }

                    // The list and its load time are kept even when the loop stopped early on exit
                    // or skipped entries after errors.
                    _contactDictionnary = contactDictionnary;
                    _contactDictionnaryAge = DateTime.Now;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    if (session != null)
                        session = null;
                }
            }
        }

        /// <summary>
        /// Checks that a Notes session can start and that the configured address book opens. It
        /// tries the file name first and, when a label is configured, falls back to the database
        /// title. It returns true only when a database is open and logs the reason otherwise; the
        /// session and database it finds are not kept.
        /// </summary>
        internal bool TryConnect()
        {
            NotesDatabase database = null;
            var addressBookDatabaseName = _configuration.AddressBookDatabaseName;
            var server = _configuration.UseLocalAddressBook ? "" : _configuration.ServerName;
            LogMessage($"Server name: {server} -- Database file name: {addressBookDatabaseName}", "TryConnect");

            var session = new NotesSession();
            try
            {
                try
                {
                    if (string.IsNullOrEmpty(_configuration.Password))
                        session.Initialize("");
                    else
                        session.Initialize(_configuration.Password);
                }
                catch (Exception e)
                {
                    LogError("Unable to initialize NotesSession.", e, "TryConnect");
                    return false;
                }

                database = session.GetDatabase(server, addressBookDatabaseName);
                // A database object that exists but is not open counts as not found, and that is
                // what moves the check on to the title lookup.
                if (database == null || !database.IsOpen)
                {
                    if (!string.IsNullOrEmpty(_configuration.AddressBookDatabaseLabel))
                    {
                        LogMessage("WARNING: Database " + addressBookDatabaseName + " not found", "TryConnect");
                        LogMessage($"Trying to get database by using name: {_configuration.AddressBookDatabaseLabel}", "TryConnect");
                        // GetNotesDatabaseByName starts its own session and scans the server's
                        // database directory, so this fallback costs a full directory walk.
                        database = GetNotesDatabaseByName(_configuration.AddressBookDatabaseLabel);
                        if (database == null || !database.IsOpen)
                        {
                            LogMessage("ERROR: Database " + _configuration.AddressBookDatabaseLabel + " not found", "TryConnect");
                            return false;
                        }
                    }
                    else
                    {
                        LogMessage("ERROR: Database " + addressBookDatabaseName + " not found", "TryConnect");
                        return false;
                    }
                }


                return true;
            }
            catch (Exception e)
            {
                LogError("Unable to Connect to Notes.", e, "TryConnect");
            }
            finally
            {
                if (database != null)
                    database = null;
                if (session != null)
                    session = null;
            }

            return false;
        }

        /// <summary>
        /// Returns the first database on the configured server, or in the local directory when
        /// UseLocalAddressBook is set, whose title matches databaseName regardless of letter case,
        /// and opens it first. Returns null when nothing matches or an exception occurs. For
        /// example, "Team Names" matches a database titled "team names".
        /// </summary>
        internal NotesDatabase GetNotesDatabaseByName(string databaseName)
        {
            var server = _configuration.UseLocalAddressBook ? "" : _configuration.ServerName;

            var session = new NotesSession();
            try
            {
                try
                {
                    if (string.IsNullOrEmpty(_configuration.Password))
                        session.Initialize("");
                    else
                        session.Initialize(_configuration.Password);
                }
                catch (Exception e)
                {
                    LogError("Unable to initialize NotesSession.", e, "GetNotesDatabaseByName");
                }

                var directory = session.GetDbDirectory(server);
                var db = directory.GetFirstDatabase(DB_TYPES.DATABASE);
                while (db != null)
                {
                    // Both sides are lower-cased before comparing, and the scan stops at the first
                    // match, so when two databases share a title only the first one the directory
                    // returns is used.
                    if (db.Title.ToLower() == databaseName.ToLower())
                    {
                        db.Open();
                        return db;
                    }
                    db = directory.GetNextDatabase();
                }

                return null;
            }
            catch (Exception e)
            {
                LogError("Unable to Connect to Notes.", e, "GetNotesDatabaseByName");
                return null;
            }
            finally
            {
                if (session != null)
                    session = null;
            }
        }

        /// <summary>
        /// Reports whether an archive database can be reached. A network-file archive is reported
        /// as present without opening anything. Otherwise the archive is opened through
        /// InitSession, which replaces this instance's session, database and handle; CloseSession
        /// then runs in finally, so the mailbox has to be opened again with InitSession before it
        /// is dumped.
        /// </summary>
        internal override bool CheckIfArchiveExist(LotusMailbox archiveDefinition)
        {
            if (archiveDefinition.NetworkFile)
            {
                return true;
            }

            try
            {
                // A non-empty path makes InitSession open this file on this server directly,
                // instead of looking the user up in the contact list.
                InitSession(archiveDefinition.NSFFilePath, archiveDefinition.DominoServer);
                LogMessage("Check if archive exists for mailbox : " + archiveDefinition.NSFFilePath + " on " + archiveDefinition.DominoServer, "MigrateMailbox");

                NotesDatabase archiveDatabase = _session.GetDatabase(archiveDefinition.DominoServer, archiveDefinition.NSFFilePath);
                return archiveDatabase != null;
            }
            catch (Exception)
            {
                // InitSession throws when the archive database can't be opened.
                return false;
            }
            finally
            {
                CloseSession();
            }

        }
        /// <summary>
        /// Opens the mailbox for dumping. When nsfFile and serverName are given, they name the
        /// database directly. When nsfFile is empty, the mail file and server come from the
        /// contact-list entry whose address equals EmailAddress in lower case. The failures checked
        /// below are logged and thrown as a new Exception with a short message; on success,
        /// _notesDB and _handleDb refer to the same file.
        /// </summary>
        internal override void InitSession(string nsfFile = "", string serverName = "")
        {
            string[] nativecommandline = new string[0];
            // The C API runtime is initialised, with no command-line arguments, before any session
            // or NSF call.
            NotesEntries.NotesInitExtended(NotesEntries.FALSE, nativecommandline);

            try
            {
                _session = new NotesSession();
                if (string.IsNullOrEmpty(_configuration.Password))
                    _session.Initialize("");
                else
                    _session.Initialize(_configuration.Password);
                // With ConvertMime false, MIME items stay MIME when read through the COM classes.
                // WriteMIMEOutput depends on this to get a MIME entity from the Body item.
                _session.ConvertMime = false;
            }
            catch (Exception e)
            {
                LogError("Unable to initialize NotesSession.", e, "InitSession");
                throw new Exception("Unable to initialize NotesSession.");
            }

            // A configured debug database replaces whatever path was passed in, for mailbox and
            // archive calls alike.
            if (!string.IsNullOrEmpty(_debugDatabase))
            {
                nsfFile = _debugDatabase;
            }

            if (string.IsNullOrEmpty(nsfFile))
            {
                // This line needs Initialize to have filled the list. If no entry matches,
                // _stringNsfFileName keeps its earlier value; on a new instance that value is null
                // and the check below throws.
                var user = _contactDictionnary.Where(c => c.Email == EmailAddress.ToLower()).FirstOrDefault();

                if (user != null)
                {
                    _stringNsfFileName = user.MailFileName; //only the filename
                    _dominoServer = user.MailServerName;
                }
            }
            else
            {
                _stringNsfFileName = nsfFile; //full path
                _dominoServer = serverName;

            }

            if (string.IsNullOrEmpty(_stringNsfFileName))
            {
                LogError($"User mailFile Not found", "", "InitSession");
                throw new Exception("User mailFile Not found");
            }

            LogMessage("Notes Database found : " + _stringNsfFileName, "InitSession");


            try
            {
                if (_stringNsfFileName.Contains(@":\") || string.IsNullOrEmpty(_dominoServer))
                {
                    _notesDB = _session.GetDatabase("", _stringNsfFileName);
                }
                else
                {
                    _notesDB = _session.GetDatabase(_dominoServer, _stringNsfFileName);
                }

            }
            catch (Exception ex)
            {
                LogError("Unable to open NotesDatabase", ex, "InitSession");
                throw new Exception("Unable to open NotesDatabase");
            }

            if (_notesDB == null)
            {
                LogError($"Unable to open lotus notes mail database, NotesDataBase is not set", "", "InitSession");
                throw new Exception("Unable to open lotus notes mail database for " + EmailAddress);
            }

            try
            {
                string finalPath = $"{_notesDB.Server}!!{_notesDB.FilePath}";
                if (string.IsNullOrEmpty(_notesDB.Server))
                {
                    finalPath = _notesDB.FilePath;
                }
                Console.WriteLine("Notes Connection string : " + finalPath, "InitSession");

                // ConvertToMIME later opens notes through the handle written into _handleDb. It
                // must refer to the same file as _notesDB, because the note IDs come from _notesDB
                // documents.
                NotesEntries.NSFDbOpen(finalPath, ref _handleDb);
            }

            catch (Exception ex)
            {
                LogError("Error during NFSDbOpen", ex, "InitSession");
                throw new Exception("Error during NFSDbOpen");
            }
            // After both opens, the COM database must report itself open; a closed database at
            // this point is treated like a failed open.
            if (!_notesDB.IsOpen)
            {
                LogError($"Unable to open lotus notes mail database, NotesDataBase is still closed", "", "InitSession");
                throw new Exception("Unable to open lotus notes mail database for " + EmailAddress);
            }

            LogMessage("NotesDatabase has been opened.", "InitSession");



        }

        /// <summary>
        /// Drops the COM session and database references and closes the C API handle when one was
        /// opened. An error while closing is logged and not thrown.
        /// </summary>
        internal override void CloseSession()
        {
            if (_notesDB != null)
            {
                _notesDB = null;
            }

            if (_session != null)
            {
                _session = null;
            }

            if (_handleDb != NullWord)
            {
                try
                {
                    NotesEntries.NSFDbClose(_handleDb);
                }
                catch (Exception ex)
                {
                    LogError("Error while closing Notes session: ", ex, "CloseSession");
                }
            }
        }

        /// <summary>
        /// Rewrites one note's rich-text body as MIME inside the database, using the C API handle
        /// from InitSession. noteid is the note ID as a hexadecimal string, so "8F6" becomes 2294.
        /// Errors while opening or decrypting are logged and the note is left as it is. When
        /// conversion runs and succeeds, NSFNoteUpdate saves the converted note, so the change
        /// persists in the NSF that WriteMIMEOutput reads next.
        /// </summary>
        private void ConvertToMIME(string noteid, NotesDatabase nsf)
        {
            uint hNote = NullWord;
            uint hConvControls = NullWord;
            ushort wStatus = 0;
            uint wNoteID = 0;

            string kpPrivate = "$KeepPrivate";

            // Convert the hex string to a DWORD value.
            wNoteID = Convert.ToUInt32(noteid, 16);
            // Open the note.
            wStatus = NotesEntries.NSFNoteOpenExt(_handleDb, wNoteID, NotesEntries.OPEN_RAW_MIME, ref hNote);
            // Any status above NOERROR is logged and nothing else is done to the note; the closing
            // block at the end still runs if a handle came back.
            if (wStatus > NotesEntries.NOERROR)
            {
                LogMessage($"ERROR opening document note id {noteid}. Status = {wStatus}", "ConvertToMIME");
            }
            else
            {


                // Check whether the note needs to be decrypted before
                // conversion occurs. If possible, decrypt the note
                // in place, so that it will not need to be re-encrypted
                // after the conversion completes.
                ushort wSignOrSealFlags = 0;
                ushort wFlags = 0;

                // A decryption attempt follows only when the second flag returned here is
                // non-zero.
                NotesEntries.NSFNoteIsSignedOrSealed(hNote, ref wFlags, ref wSignOrSealFlags);

                ENCRYPTION_KEY EncryptionKey;
                EncryptionKey.Byte1 = 0;
                EncryptionKey.dw1 = 0;
                EncryptionKey.dw2 = 0;
                EncryptionKey.Word1 = 0;
                if (wSignOrSealFlags != 0)
                {
                    wStatus = NotesEntries.NSFNoteDecrypt(hNote, _decryptAttachmentInPlace, ref EncryptionKey);
                    if (wStatus != NotesEntries.NOERROR)
                    {
                        LogMessage("ERROR: Document note id " + noteid + " is encrypted, cannot be converted.", "ConvertToMIME");
                        // A note that cannot be decrypted is closed here and left unconverted; the
                        // export pass in DumpMails still reads it afterwards.
                        if (hNote != NullWord)
                        {
                            NotesEntries.NSFNoteClose(hNote);
                            hNote = NullWord;
                        }
                        return;
                    }
                }

                // Delete the $KeepPrivate item.
                wStatus = NotesEntries.NSFItemDelete(hNote, kpPrivate, (ushort)kpPrivate.Length);


                // If the message has already had its body parts converted to MIME, there is no need to 
                // reconvert it.
                if (NotesEntries.NSFNoteHasMIMEPart(hNote) == NotesEntries.FALSE || NotesEntries.NSFNoteHasMIME(hNote) == NotesEntries.FALSE)
                {
                    // Create the Conversion Controls handle.
                    NotesEntries.MMCreateConvControls(ref hConvControls);
                    // The conversion controls created just above are used only by the
                    // MIMEConvertCDParts call. They are destroyed after it, whatever that call
                    // returns.
                    NotesEntries.MMSetMessageContentEncoding(hConvControls, 2);

                    // Convert body parts from cd records to MIME. 
                    wStatus = NotesEntries.MIMEConvertCDParts(hNote, _flagFalse, _flagFalse, hConvControls);

                    // Call Update.
                    if (wStatus == NotesEntries.NOERROR)
                    {
                        // The note is written back, with UpdateForce, only when conversion
                        // succeeded; a failed conversion leaves the stored note unchanged.
                        wStatus = NotesEntries.NSFNoteUpdate(hNote, UpdateForce);
                    }

                    // Destroy the Conversion Controls handle.
                    NotesEntries.MMDestroyConvControls(hConvControls);
                }

            }//opened fine
            // Close the original note.
            if (hNote != NullWord)
            {
                // Every path reaches this close except the decryption failure, which closes the
                // note and returns early.
                NotesEntries.NSFNoteClose(hNote);
                hNote = NullWord;
            }
        }

        /// <summary>
        /// Builds the EML text for one document by walking the MIME entity tree of its first Body
        /// item. It writes a MIME-Version line and the top entity's headers and text, then each
        /// part's boundary, headers, content and closing boundary in depth-first order. Archived
        /// mails, marked by a $$ArchivedocLink item, go to BuildEmptyMail instead. A missing
        /// document throws, and the result is empty when no Body item yields a MIME entity, which
        /// DumpMails treats as an error.
        /// </summary>
        private string WriteMIMEOutput(NotesDatabase nsf, string noteid)
        {
            string mimeString = null;
            string boundary = null;
            string m_cboundary = null;
            string contentType = null;
            string htmlTxt = null;

            NotesMIMEEntity mEntity = null;

            NotesMIMEEntity mChild = null;
            NotesMIMEEntity mSibling = null;
            NotesMIMEEntity mParent = null;
          
            var sb = new StringBuilder();
            // noteid is the hexadecimal note ID read from the view entry in DumpMails, the same
            // string ConvertToMIME used.
            NotesDocument document = nsf.GetDocumentByID(noteid);

            if (document is null || document.Items == null)
            {
                throw new Exception("Null document");
            }

            //check if this email is an archived email
            bool isArchivedMail = false;
            // Names are compared case-sensitively, so only an item named exactly $$ArchivedocLink
            // marks the mail as archived.
            foreach (NotesItem item in document.Items)
            {
                if (item.Name.Equals("$$ArchivedocLink"))
                {
                    isArchivedMail = true;
                    break;
                }
            }
            if (isArchivedMail)
            {
                string emailId = BuildEmptyMail(document);
                document = null;
                return emailId;            
               
            }
            // Get item value for each item in the document
            foreach (NotesItem item in document.Items)
            {
                if (item.Name.Equals("Body"))
                {


                    // m_cboundary serves only as a seen-flag. The first Body item fetches its MIME
                    // entity and sets it to "", so any further Body item in the same document is
                    // ignored.
                    if (m_cboundary == null)
                    {
                        mEntity = item.GetMIMEEntity();
                        m_cboundary = "";
                    }
                    else
                    {
                        mEntity = null;
                    }


                }
                else
                {
                    mEntity = null;
                }


                if (mEntity != null)
                {
                    contentType = mEntity.ContentType;
                    // Written once, before the top entity's own headers, so the output opens like
                    // a standalone message.
                    sb.Append("MIME-Version: 1.0\r\n");


                    // Each header becomes one "Name: value" line ending in CRLF.
                    foreach (var header in mEntity.HeaderObjects)
                    {
                        string headerValue = header.GetHeaderValAndParams(false);
                        string headerName = header.HeaderName;
                        sb.Append(headerName + ": " + headerValue + "\r\n");
                    }

                    // When the top entity has no text, nothing is written here; for a multipart
                    // entity, the first part's boundary then follows the header lines directly.
                    htmlTxt = mEntity.ContentAsText;
                    if (htmlTxt != null && htmlTxt.Trim().Length > 0)
                    {
                        sb.Append("\r\n");
                        sb.Append(htmlTxt + "\r\n");
                    }

                    // Only a multipart top entity has parts to walk; for a single-part message,
                    // the headers and text above are the whole output.
                    if (contentType.StartsWith("multipart"))
                    {
                        mChild = mEntity.GetFirstChildEntity();
                        // The counter is decremented before it is tested, so at most 29 parts are
                        // written. On the 30th part the counter reaches 0, an invalid-content
                        // message is logged, and the walk stops without writing that part or any
                        // deferred closing boundary.
                        var maxIterator = 30;
                        while (mChild != null)
                        {
                            maxIterator = maxIterator - 1;
                            if (maxIterator == 0)
                            {
                                LogMessage("Invalid Mime Content " + EmailAddress + " in document note id " + noteid, "WriteMIMEOutput");
                                break;
                            }
                            else
                            {
                                string mCHeaders = null;
                                mCHeaders = mChild.Headers;

                                // Parts stored as raw binary are re-encoded to base64 in the
                                // entity, and the headers are read again so that the written
                                // headers describe the content written below.
                                if (mChild.Encoding == MIME_ENCODING.ENC_IDENTITY_BINARY)
                                {
                                    mChild.EncodeContent(MIME_ENCODING.ENC_BASE64);
                                    mCHeaders = mChild.Headers;

                                }
                                // CRLF is added only when BoundaryStart does not already end in a
                                // newline, so the part headers start on their own line.
                                mimeString = mChild.BoundaryStart;
                                sb.Append(mimeString);
                                if (!mimeString.EndsWith("\n"))
                                    sb.Append("\r\n");
                                // The headers get CRLF, then a blank line separates them from the
                                // content. The content is written only when it has non-space text.
                                sb.Append(mCHeaders + "\r\n");
                                sb.Append("\r\n");
                                mimeString = mChild.ContentAsText;
                                if (mimeString != null && mimeString.Trim().Length > 0)
                                    sb.Append(mimeString);

                                // A part whose headers contain "Content-type: multipart/related;"
                                // (exact case and spacing) does not get its closing boundary at
                                // once. The boundary is kept in boundary and written when the walk
                                // runs out of parts, after the nested parts. Any other part's
                                // closing boundary follows its own content immediately, and only
                                // the last deferred boundary is kept.
                                if (!mCHeaders.Contains("Content-type: multipart/related;"))
                                    sb.Append(mChild.BoundaryEnd);
                                else
                                    boundary = mChild.BoundaryEnd;

                                // Picks the next part in depth-first order: the first child if
                                // there is one, else the next sibling, else the parent's next
                                // sibling. Only one level is climbed, so the walk ends after the
                                // last child of a nested part whose parent is itself a last child.
                                mSibling = mChild.GetFirstChildEntity();
                                if (mSibling == null)
                                {
                                    mSibling = mChild.GetNextSibling();
                                    if (mSibling == null)
                                    {
                                        mParent = mChild.GetParentEntity();
                                        if (mParent != null)
                                        {
                                            mSibling = mParent.GetNextSibling();
                                        }
                                    }
                                }
                                mChild = mSibling;

                                if (mChild == null)
                                {
                                    // Appends the deferred multipart/related boundary, or nothing
                                    // when none was deferred, since appending a null string adds
                                    // no characters.
                                    sb.Append(boundary);
                                }
                            }


                        }
                        // After the multipart walk the item loop ends, so later items of the
                        // document are never examined.
                        break;
                    }
                }//if entity is not null
            }
            document = null;
            return sb.ToString();
        }


        /// <summary>
        /// Builds a minimal message for an archived mail from its plain items: the subject with an
        /// "{archived} " prefix, To from InetSendTo and SendTo, From, Cc from CopyTo, the $Abstract
        /// text as HTML body, the message ID and the posted date. Names are turned into SMTP
        /// addresses by GetSMTPAddress. An error on one item is logged and that item skipped; if
        /// the builder cannot create the message, "Null email" is thrown.
        /// </summary>
        private string BuildEmptyMail(NotesDocument notesDocument)
        {
            Object docItems = notesDocument.Items;            
            if (docItems == null)
            {
                return string.Empty;
            }
            Array arr = (Array)docItems;
            if (arr == null)
            {
                return string.Empty;
            }

            NotesItem myItem = null;
            Limilabs.Mail.MailBuilder myBuilder = new Limilabs.Mail.MailBuilder();
            
            for (int i = 0; i < arr.Length; i++)
            {
                try
                {                  
                    myItem = (NotesItem)arr.GetValue(i);
                    if (myItem == null)
                    { continue; }

                    if (String.IsNullOrEmpty(myItem.Name))
                    { continue; }

                    if (myItem.ValueLength == 0)
                    { continue; }
                   
                    // MIME body parts are skipped because this message carries no real body, only
                    // the abstract text.
                    if (myItem.type == IT_TYPE.MIME_PART && myItem.Name.ToLower().Contains("body"))
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(myItem.Text))
                    {
                        continue;
                    }
                   
                    string strItemName = myItem.Name.ToLower();

                    // Names are lower-cased before matching, so "SendTo" and "sendto" fall into
                    // the same case; items with any other name are ignored.
                    switch (strItemName)
                    {
                        case "subject":
                            myBuilder.Subject = "{archived} " + myItem.Text;
                            break;
                        case "inetsendto":
                            // InetSendTo and SendTo both add to To, one mailbox per item text.
                            myBuilder.To.Add(new Limilabs.Mail.Headers.MailBox(GetSMTPAddress(myItem.Text)));
                            break;
                        case "sendto":
                            myBuilder.To.Add(new Limilabs.Mail.Headers.MailBox(GetSMTPAddress(myItem.Text)));
                            break;
                        case "from":
                            myBuilder.From.Add(new Limilabs.Mail.Headers.MailBox(GetSMTPAddress(myItem.Text)));
                            break;
                        case "copyto":
                            myBuilder.Cc.Add(new Limilabs.Mail.Headers.MailBox(GetSMTPAddress(myItem.Text)));
                            break;
                        case "$abstract":
                            myBuilder.Html = myItem.Text;
                            break;
                        case "$messageid":
                            myBuilder.MessageID = myItem.Text;
                            break;

                        // For a multi-valued date, the loop leaves strDate at the last value. If
                        // parsing fails, dtPosted stays at DateTime.MinValue, and that becomes the
                        // message date.
                        case "posteddate":
                            string strDate = myItem.Text; 
                            foreach (var varValue in myItem.Values)
                            {
                                strDate = varValue.ToString();
                            }

                            DateTime dtPosted;
                            DateTime.TryParse(strDate, out dtPosted);
                            myBuilder.Date = dtPosted;
                            break;
                    }
                }
                catch (Exception e)
                {
                    LogMessage("Error BuildEmptyMail : " + e.Message, "DumpMails");
                }
            }
           
            Limilabs.Mail.IMail myEmail = null;
            try
            {
                // A builder failure is caught here and turned into the "Null email" exception
                // below, which DumpMails logs as a generation error.
                myEmail = myBuilder.Create();
            }
            catch
            {

            }
            
            if (myEmail is null)
            {
                throw new Exception("Null email");
            }
           
            return myEmail.ToString();
        }

        private string GetSMTPAddress(string notesAddress)
        {
            var contactInformation = _contactDictionnary.Where(c => c.FullName == notesAddress).FirstOrDefault();
            if (contactInformation != null)
            {
                return contactInformation.Email;
            }

            return notesAddress;
        }

        #region Dump mails

        /// <summary>
        /// Dumps every view whose name is not in parentheses, plus the Trash, Drafts, Sent and
        /// Inbox system views. For each view it first converts every note to MIME in the database,
        /// then exports each note as EML. Already-migrated IDs, mails outside the configured time
        /// window and mails over the size cap are skipped, and the rest are batched into EML chunks
        /// saved through SaveToZIP. Folder metadata and the mail count are saved at the end only
        /// when at least one mail was exported; an error in one view is logged and the next view is
        /// processed.
        /// </summary>
        internal override void DumpMails(string chunkPrefixName)
        {
            FoldersChunk foldersChunk = new FoldersChunk(_apiCall.AppSettings.ProjectId, ObjectId); //new list for each user
            long wholeMails = 0;
            long ignoredItems = 0;
            DateTime totalTimeOfProcess = DateTime.Now; //performance logging
            object[] views = (object[])_notesDB.Views;
            NotesView notesView = null;
            NotesViewEntryCollection notesEntryCollection = null;
            LogMessage(EmailAddress + " Already migrated mails: " + _migratedItems.MailIds.Count.ToString(), "DumpMails");
            foreach (var view in views)
            {
                try
                {
                    if (view == null)
                    {
                        LogMessage("Unexpected view object found, should not be null", "DumpMails");
                        continue;
                    }
                    notesView = (NotesView)view;
                    notesEntryCollection = notesView.AllEntries;
                    if (string.IsNullOrEmpty(notesView.Name))
                    {
                        LogMessage("Unexpected view name found, should not be null or empty", "DumpMails");
                        continue;
                    }

                    string folderName = notesView.Name;
                    // "($All)" is used only to log the mailbox total; the test below then skips it
                    // like the other "($...)" views.
                    if (folderName == "($All)") 
                    {
                        LogMessage(EmailAddress + " Total mails : " + notesEntryCollection.Count.ToString(), "DumpMails");
                    }
                    // Views named "($...)" are skipped except the four listed, and any other name
                    // in parentheses is skipped too. So "($Inbox)" and "Projects" are processed,
                    // while "($All)" and "(Hidden)" are not.
                    if (notesView.Name.StartsWith("($") && notesView.Name.EndsWith(")"))
                    {
                        if (!notesView.Name.Equals("($Trash)")
                            && !notesView.Name.Equals("($Drafts)")
                            && !notesView.Name.Equals("($Sent)")
                            && !notesView.Name.Equals("($Inbox)"))
                            continue;
                    }
                    else if (notesView.Name.StartsWith("(") && notesView.Name.EndsWith(")"))
                        continue;
                    
                        LogMessage(EmailAddress + " : Processing " + folderName + " : " + notesEntryCollection.Count + " items.", "ProcessFolder");

                        int itemsExported = 0;
                        int calendarItemNumber = 0;
                        int errorItemNumber = 0;
                        

                        // The folder is registered with its entry count before any mail is read,
                        // so it appears in the folder chunk even when all its mails are skipped.
                        var folder = foldersChunk.AddFolder(folderName, notesEntryCollection.Count);
                        EMLsChunk emlsChunk = null;

                        DateTime logDate = DateTime.UtcNow;
                        LogMessage(EmailAddress + " Starting Mime conversion", "ProcessFolder");
                    
                        // First pass: every note is converted to MIME before any is exported, so
                        // the export pass reads converted notes. The second pass fetches the
                        // entries again by position.
                        for (int currentRowCount = 1; currentRowCount <= notesEntryCollection.Count; currentRowCount++)
                        {
                            // Progress is logged at most once every five minutes in this pass;
                            // logDate carries over into the export pass.
                            if (logDate < DateTime.UtcNow.AddMinutes(-5)) //batch logging (every 5 minutes)
                            {
                            LogMessage($"{EmailAddress} - Read {currentRowCount}/{notesEntryCollection.Count} mails in folder {folderName}", "LoopMailInFolder");
                            logDate = DateTime.UtcNow;
                        }
                        if (ShouldExit())
                            {
                                _apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                                break;
                            }

                            NotesViewEntry notesCollectionEntry = null;
                            NotesDocument notesDocument = null;
                            try
                            {
                                notesCollectionEntry = notesEntryCollection.GetNthEntry(currentRowCount);
                                if (notesCollectionEntry == null || notesCollectionEntry.Document == null)
                                {
                                    throw new Exception("Failed to get the entry");
                                }
                                notesDocument = notesCollectionEntry.Document;
                                string notesDocumentNoteID = notesDocument.NoteID;
                                // The COM document and entry are released as soon as the note ID
                                // has been read, dropping their COM references early instead of
                                // waiting for garbage collection; only the ID string is used
                                // afterwards.
                                if (Marshal.IsComObject(notesDocument)) Marshal.ReleaseComObject(notesDocument);
                                if (Marshal.IsComObject(notesCollectionEntry)) Marshal.ReleaseComObject(notesCollectionEntry);

                                //Make sure this document is a mime email
                                try
                                {
                                    // An exception here skips only FlushMemory for this note;
                                    // ConvertToMIME logs its status errors itself without
                                    // throwing.
                                    ConvertToMIME(notesDocumentNoteID, _notesDB);
                                }
                                catch (Exception e)
                                {
                                    string msg = $"Document {notesDocumentNoteID} in folder {folderName} : { e.Message}";
                                    LogError("Error while Converting to MIME", msg, "DumpMails");
                                    continue;
                                }

                                try
                                {
                                    FlushMemory();
                                }
                                catch
                                {
                                    LogMessage("Error FlushMemory", "DumpMails");
                                }

                            }
                            catch (Exception e)
                            {
                                LogError("Error during folder processing: " + folderName + " | RowNumber = " + currentRowCount, e, "DumpMails");
                                continue;
                            }
                            finally
                            {
                                if (notesCollectionEntry != null)
                                    notesCollectionEntry = null;
                                if (notesDocument != null)
                                    notesDocument = null;
                            }
                        }
                        //Finished Mime converion, start to export

                        LogMessage(EmailAddress + " Starting Export", "ProcessFolder");
                        // Second pass: each entry is rendered, filtered and added to the current
                        // EML chunk; the counters here feed the per-folder summary.
                        for (int currentRowCount = 1; currentRowCount <= notesEntryCollection.Count; currentRowCount++)
                        {
                            TraceLayerMail("Processing Item  : " + currentRowCount + " - Folder :" + folderName);
                            // In this pass, progress with running counts is logged at most once a
                            // minute.
                            if (logDate < DateTime.UtcNow.AddMinutes(-1)) //batch logging (every minute)
                            {
                               string logMsg = string.Format("{0} - Read {1}/{2} mails in folder {3}; {4} dumped; {5} ignored; {6} calendar invitations; {7} errors", EmailAddress, currentRowCount, notesEntryCollection.Count, folderName, itemsExported, folder.IgnoredCount, calendarItemNumber, errorItemNumber);
                                LogMessage(logMsg, "LoopMailInFolder");
                                logDate = DateTime.UtcNow;
                            }
                            if (ShouldExit())
                            {
                                _apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                                break;
                            }

                            NotesViewEntry notesCollectionEntry = null;
                            NotesDocument notesDocument = null;
                            
                            try
                            {
                                notesCollectionEntry = notesEntryCollection.GetNthEntry(currentRowCount);
                                if (notesCollectionEntry == null || notesCollectionEntry.Document == null)
                                {
                                    throw new Exception("Failed to get the entry");
                                }
                                notesDocument = notesCollectionEntry.Document;
                                // The note ID, creation date and AppointmentType are read while
                                // the document is still held, because it is released just below.
                                string notesDocumentNoteID = notesDocument.NoteID;
                                string entryCreationDt = notesDocument.Created.ToString();
                                string strAppointmentType = GetNotesField(notesDocument, "AppointmentType");

                                if (Marshal.IsComObject(notesDocument)) Marshal.ReleaseComObject(notesDocument);
                                notesDocument = null;
                                notesCollectionEntry = null;
                                string emlString = "";

                                try
                                {

                                    // WriteMIMEOutput reopens the document by note ID from
                                    // _notesDB.
                                    emlString = WriteMIMEOutput(_notesDB, notesDocumentNoteID);
                                    if (string.IsNullOrEmpty(emlString))
                                    {
                                        throw new Exception("emlString is empty. rowCount = " + currentRowCount);
                                    }

                                    // ClearNotification removes the Disposition-Notification-To
                                    // header line, so the exported EML carries no read-receipt
                                    // request.
                                    emlString = ClearNotification(emlString);
                                    if (string.IsNullOrEmpty(emlString))
                                    {
                                        throw new Exception("emlString is empty after clearing notification. rowCount = " + currentRowCount);
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure on a document with an AppointmentType is counted
                                    // as a calendar invitation and not logged. Any other failure
                                    // counts as an error and is logged with the note ID, row,
                                    // creation date and folder. Either way the note is skipped.
                                    bool isAppoitment = false;
                                    if (!string.IsNullOrEmpty(strAppointmentType))
                                    {
                                        isAppoitment = true;
                                        calendarItemNumber = calendarItemNumber + 1;
                                    }

                                    if (!isAppoitment)
                                    {
                                        errorItemNumber = errorItemNumber + 1;
                                        string msg = $"Document {notesDocumentNoteID} at row {currentRowCount} created on {entryCreationDt} in folder {folderName} : { e.Message}";
                                        LogError("Error while generating email", msg, "DumpMails");
                                    }
                                    continue;
                                }

                                Limilabs.Mail.IMail email = null;
                                try
                                {
                                    // A parse failure is swallowed here and reported as "Failed to
                                    // parse EML", which the outer catch logs and counts as an
                                    // error.
                                    email = new Limilabs.Mail.MailBuilder().CreateFromEml(emlString);
                                }
                                catch
                                {

                                }
                                if (email is null)
                                {
                                    throw new Exception("Failed to parse EML");
                                }

                                TraceLayerMail("email.MessageID  : " + email.MessageID);
                                TraceLayerMail("email.Subject  : " + email.Subject);
                                var msgId = email.MessageID;
                              

                                // Without a Message-ID, the ID becomes the date's default string
                                // form, a semicolon and the subject. If the date is missing as
                                // well, the ID stays empty and the mail fails below.
                                if (string.IsNullOrEmpty(msgId))
                                {
                                    if (email.Date != null)
                                    {
                                        msgId = email.Date + ";" + email.Subject;
                                    }
                                }
                                if (string.IsNullOrEmpty(msgId))
                                {
                                    throw new Exception("Null msgID");
                                }

                                // IDs are compared exactly. The date in a fallback ID is formatted
                                // with the current culture, so a fallback ID only matches one
                                // stored by an earlier run under the same culture.
                                if (FindID(msgId, "mail"))
                                {
                                    TraceLayerMail(email.Subject + " already migrated");
                                    folder.IgnoredCount++;
                                    continue;
                                }

                                // The start and end limits apply only when set later than 1 Jan
                                // 2000, so an unset or earlier value disables that side. With
                                // StartTime 2020-01-01, a mail dated 2019-12-31 is skipped; a mail
                                // without a date passes both tests.
                                if (MigrationSettings.StartTime > new DateTime(2000, 1, 1))
                                {
                                    if (email.Date != null && email.Date < MigrationSettings.StartTime)
                                    {
                                        TraceLayerMail(email.Subject + " out of the time window");
                                        ignoredItems = ignoredItems + 1;
                                        folder.IgnoredCount++;
                                        continue;
                                    }
                                }

                                if (MigrationSettings.EndTime > new DateTime(2000, 1, 1))
                                {
                                    if (email.Date != null && email.Date > MigrationSettings.EndTime)
                                    {
                                        TraceLayerMail(email.Subject + " out of the time window");
                                        ignoredItems = ignoredItems + 1;
                                        folder.IgnoredCount++;
                                        continue;
                                    }
                                }
                                // Length counts characters of the EML text before base64 encoding,
                                // and 26214400 is 25 × 1024 × 1024. A 30,000,000-character mail is
                                // therefore logged as too large and counted as ignored.
                                if (!string.IsNullOrEmpty(emlString)) //1 in 10,000 exception of a memory overflow error to b64 encode it so to handle this we will skip these emails
                                {
                                    const long sizeLimit = 26214400; //25 megabytes
                                    if (emlString.Length > sizeLimit)
                                    {
                                        LogError("Email with this subject (" + email.Subject + ") is too large", "Size : " + emlString.Length, "DumpMails");
                                        ignoredItems = ignoredItems + 1;
                                        folder.IgnoredCount++;
                                        continue;
                                    }
                                    // The current chunk is saved first when its Size plus this
                                    // mail's length would pass 104857600 (100 × 1024 × 1024). For
                                    // example, Size 104,000,000 plus a 900,000-character mail
                                    // gives 104,900,000, so the chunk is saved and this mail
                                    // starts a new one.
                                    if (emlsChunk != null)
                                        if (emlsChunk.Size + emlString.Length > 104857600)
                                        {
                                            SaveToZIP(emlsChunk, chunkPrefixName);
                                            emlsChunk = null;
                                        }
                                    if (emlsChunk == null)
                                        emlsChunk = new EMLsChunk(_apiCall.AppSettings.ProjectId, ObjectId);

                                    // The chunk stores base64 of the UTF-8 bytes, so the stored
                                    // text is about a third longer than the length counted above.
                                    emlsChunk.AddEML(folder.FolderPath, ToBase64(emlString));
                                    itemsExported++;
                                    wholeMails = wholeMails + 1;
                                    // ignoredItems grows here as well as on time-window and size
                                    // skips, but not on already-migrated skips; it only drives the
                                    // throughput log after the folder.
                                    ignoredItems = ignoredItems + 1;


                                }

                                try
                                {
                                    FlushMemory();
                                }
                                catch
                                {
                                    LogMessage("Error FlushMemory", "DumpMails");
                                }

                            }
                            catch (Exception e)
                            {
                                // Any other exception in this row, including a parse or message-ID
                                // failure, is logged with folder and row and counted as an error.
                                LogError("Error during folder processing: " + folderName + " | RowNumber = " + currentRowCount, e, "DumpMails");
                                errorItemNumber++;
                                continue;
                            }
                            finally
                            {
                                if (notesCollectionEntry != null)
                                    notesCollectionEntry = null;
                                if (notesDocument != null)
                                    notesDocument = null;
                            }
                        }

                        // The last partial chunk of the folder is saved here. The chunk variable
                        // is local to one view, so a chunk never holds mails from two folders.
                        if (emlsChunk != null)
                        {
                            SaveToZIP(emlsChunk, chunkPrefixName);
                            emlsChunk = null;
                        }

                        // Once 200 or more counted items have built up, the elapsed time is logged
                        // and the counter reset; otherwise the counter carries across folders.
                        if (ignoredItems >= 200)
                        {
                            ignoredItems = 0;
                            LogMessage(wholeMails + " mails read in " + Math.Round((DateTime.Now - totalTimeOfProcess).TotalMinutes, 3) + " minutes.", "DumpMails");
                        }

                        //flush memory
                        try
                        {
                            FlushMemory();
                        }
                        catch
                        {
                            LogMessage("Error FlushMemory", "DumpMails");
                        }

                        var folderMsg = $"{EmailAddress} : Processed {folderName} : {itemsExported} dumped; {folder.IgnoredCount} ignored; {calendarItemNumber} calendar invitations; {errorItemNumber} errors in {Math.Round((DateTime.Now - totalTimeOfProcess).TotalMinutes, 3)} minutes.";
                        LogMessage(folderMsg, "DumpMails");

                    
                }
                catch (Exception e)
                {
                    LogMessage(EmailAddress + " : DumpMail Error : " + e.Message, "DumpMails");
                }
            }

            if (notesView != null)
                notesView = null;

            if (notesEntryCollection != null)
                notesEntryCollection = null;

            // The folder chunk and the count are written only when at least one mail was exported
            // across all views, and wholeMails is the count saved.
            if (wholeMails > 0)
            {
                LogMessage($"{EmailAddress} Save folders chunk to zip | Folder path: {_folderPrefix} | Prefix: {chunkPrefixName} | Count: {foldersChunk.Folders.Count}", "DumpMails");
                foldersChunk.SaveToZip(_folderPrefix, chunkPrefixName);
                EMLsChunk mailCountChunk = new EMLsChunk(_apiCall.AppSettings.ProjectId, ObjectId);
                mailCountChunk.SaveCount(_folderPrefix, chunkPrefixName, wholeMails);
            }
            LogMessage($"{EmailAddress} {wholeMails} mails read from {foldersChunk.Folders.Count} folders in {Math.Round((DateTime.Now - totalTimeOfProcess).TotalMinutes, 3)} minutes.", "DumpMails");
        }
        #endregion

        /// <summary>
        /// Encodes the UTF-8 bytes of the text as base64, so "Hi" becomes "SGk=". Non-ASCII
        /// characters take two to four bytes each before encoding.
        /// </summary>
        public string ToBase64(string toEncode)
        {
            var encodedBytes = System.Text.Encoding.UTF8.GetBytes(toEncode);
            var base64 = Convert.ToBase64String(encodedBytes);
            return base64;
        }

        /// <summary>
        /// Saves one EML chunk under the running index and records its file name against its folder
        /// path: in ChunkList for the mailbox, in ArchiveChunkList for any other prefix. The index
        /// is incremented after each save, so consecutive calls across folders and across dumps of
        /// one instance get 0, 1, 2 and so on.
        /// </summary>
        private void SaveToZIP(EMLsChunk emlsChunk, string chunkPrefixName)
        {
            processedMessage += emlsChunk.Items.Count;
            LogMessage($"{EmailAddress} Save chunk to zip for folder {emlsChunk.FolderPath} | Folder path: { _folderPrefix} | Prefix: { chunkPrefixName} | Index: { _dumpMailsFileIdx} | Count: { emlsChunk.Items.Count} | Size: {emlsChunk.Size}", "DumpMails");
            emlsChunk.SaveToZip(_folderPrefix, chunkPrefixName, _dumpMailsFileIdx);
            FolderChunkList folderChunk = null;
            // The mailbox dump is recognised by its chunk prefix being exactly EmailAddress,
            // compared case-sensitively; any other prefix goes to the archive list.
            if (chunkPrefixName == EmailAddress)
            {
                folderChunk = ChunkList.Where(x => x.FolderPath == emlsChunk.FolderPath).FirstOrDefault();
            }
            else
            {
                folderChunk = ArchiveChunkList.Where(x => x.FolderPath == emlsChunk.FolderPath).FirstOrDefault();
            }
            // The first chunk for a folder path creates its list entry; later chunks for the same
            // path are appended to it in save order.
            if (folderChunk == null)
            {
                folderChunk = new FolderChunkList() { FolderPath = emlsChunk.FolderPath };
                if (chunkPrefixName == EmailAddress)
                {
                    ChunkList.Add(folderChunk);
                }
                else
                {
                    ArchiveChunkList.Add(folderChunk);
                }
            }
            
            string chunkName = $"{chunkPrefixName}_{_dumpMailsFileIdx}{MigrationChunk.GetMigrationTypeExt(MigrationChunk.Types.EMLS)}";
            folderChunk.Chunks.Add(chunkName);
            emlsChunk = null;

            _dumpMailsFileIdx++;
        }

        /// <summary>
        /// Removes the first Disposition-Notification-To header line, including its CRLF:
        /// "A\r\nDisposition-Notification-To: x\r\nB" becomes "A\r\nB". The match is
        /// case-sensitive, and when the name is absent, or no CRLF follows it, the text is returned
        /// unchanged.
        /// </summary>
        private string ClearNotification(string emlString)
        {
            StringBuilder emlString2 = new StringBuilder();

            string notificationRecptNode = "Disposition-Notification-To";
            int indexStartNotificationRecptNode = emlString.IndexOf(notificationRecptNode);
            int indexEndRecptNode = -1;

            if (indexStartNotificationRecptNode >= 0)
            {
                indexEndRecptNode = emlString.IndexOf("\r\n", indexStartNotificationRecptNode + 1);
                if (indexEndRecptNode > indexStartNotificationRecptNode)
                {
                    emlString2 = emlString2.Append(emlString.Substring(0, indexStartNotificationRecptNode));
                    emlString2 = emlString2.Append(emlString.Substring(indexEndRecptNode + 2));
                }
            }
            if (emlString2.Length > 0)
            {
                return emlString2.ToString();
            }

            return emlString;

        }


        /// <summary>
        /// Trace output only; it goes to whatever trace listeners the process has configured.
        /// </summary>
        private void TraceLayerMail(string msg)
        {
            System.Diagnostics.Trace.WriteLine(msg);
        }

        /// <summary>
        /// Returns the text of the named item, or "" when the item is missing or has no text. The
        /// item is looked up anew for each of the up to three reads.
        /// </summary>
        private string GetNotesField(NotesDocument document, string fieldName)
        {
            if (document.GetFirstItem(fieldName) != null
                        &&
                        !String.IsNullOrEmpty(document.GetFirstItem(fieldName).Text))
            {
                return document.GetFirstItem(fieldName).Text;
            }
            return string.Empty;

        }
        #region Dump calendar

        /// <summary>
        /// Exports the "($Calendar)" view as iCalendar events in AppointmensChunk files of up to
        /// 501 items, then saves a count. Documents with a ParentDocumentUNID are treated as
        /// occurrences of their parent. The first occurrence met exports the parent's event, which
        /// can carry the recurrence rule, in place of its own; later occurrences of that parent are
        /// skipped and taken off the count. Items with an already-migrated ID, and repeats of the
        /// same start date and title within one chunk, are also skipped.
        /// </summary>
        internal override void DumpCalendars(string chunkPrefixName)
        {
            NotesView calView = null;
            NotesViewEntryCollection notesCalendarEntryCollection = null;
            int wholeCalendarEntry = 0;
            int calendarItemsExported = 0;
            try
            {
                // A database without this view exports nothing, not even a count.
                calView = _notesDB.GetView("($Calendar)");
                if (calView == null)
                {
                    return;
                }

                AppointmensChunk appointmentsChunk = null;
                int appointmentFileNumber = 0;

       
                notesCalendarEntryCollection = calView.AllEntries;

                // The count starts at the number of view entries and goes down only for skipped
                // later occurrences; items skipped as migrated, duplicate or unreadable stay in
                // it.
                wholeCalendarEntry = notesCalendarEntryCollection.Count;

                if (notesCalendarEntryCollection == null)
                {
                    return;
                }

                for (int currentRowCount = 1; currentRowCount <= notesCalendarEntryCollection.Count; currentRowCount++)
                {
                    NotesViewEntry notesViewEntry = null;
                    NotesDocument document = null;
                    try
                    {
                        if (ShouldExit())
                        {
                            _apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                            break;
                        }

                        notesViewEntry = notesCalendarEntryCollection.GetNthEntry(currentRowCount);

                        if (notesViewEntry == null)
                            continue;

                        document = notesViewEntry.Document;

                        if (document == null)
                            continue;
                        SydedexCalendarEvent objRecurrenceCalendar = null;
                        // Example: parent P with occurrences C1, C2 and C3. C1 finds no record for
                        // P, so it loads P, builds P's event and records P. C2 and C3 then find
                        // the record, take the count down by 2 and are skipped.
                        if (!string.IsNullOrEmpty(document.ParentDocumentUNID))
                        {
                            LotusRecurrence recurrence = _calendarRecurrence
                               .Where(l => l.ApptUNID == document.ParentDocumentUNID).FirstOrDefault();

                            if (recurrence == null)
                            {
                                // If the parent cannot be found, nothing is recorded: the next
                                // occurrence of the same parent tries again, and the current one
                                // is exported with its own data.
                                var parentDoc = _notesDB.GetDocumentByUNID(document.ParentDocumentUNID);
                                if (parentDoc != null)
                                {
                                    objRecurrenceCalendar = GetCalendarFromDocument(parentDoc);
                                    recurrence = new LotusRecurrence { ApptUNID = document.ParentDocumentUNID, OccurenceCount = 0 };
                                    _calendarRecurrence.Add(recurrence);
                                }
                                // First occurence ! Create the main recurring event
                            }
                            else
                            {
                                wholeCalendarEntry = wholeCalendarEntry - 1;
                                recurrence.OccurenceCount = recurrence.OccurenceCount + 1;
                                continue; //skip child calendar entries
                            }
                        }
                        System.Diagnostics.Trace.WriteLine("*****************************************");
                        System.Diagnostics.Trace.WriteLine("Calendar rowCount : " + currentRowCount);
                        System.Diagnostics.Trace.WriteLine("*****************************************");
                        SydedexCalendarEvent objCalendarEvent = GetCalendarFromDocument(document);

                        if (objCalendarEvent == null)
                        {
                            continue;
                        }
                        // The parent's event replaces this occurrence only when the occurrence is
                        // itself marked recurring and the parent's event was built. The parent's
                        // event, built from the parent document, is the one that can hold the
                        // recurrence rule.
                        if (objCalendarEvent.IsRecurrence && objRecurrenceCalendar != null)
                        {
                            objCalendarEvent = objRecurrenceCalendar;
                        }
                        
                        TraceLayerMail("objCalendar.ID : " + objCalendarEvent.ID);

                        if (appointmentsChunk == null)
                            appointmentsChunk = new AppointmensChunk(_apiCall.AppSettings.ProjectId, ObjectId);

                        // The ID checked is the document's UNID, or the parent's when the event
                        // was replaced above.
                        if (FindID(objCalendarEvent.ID, "appointment"))
                        {
                            TraceLayerMail(objCalendarEvent.Title + " already migrated");
                            continue;
                            
                        }
                        #region dedup

                        // The duplicate test looks only at the current chunk, so a repeat of an
                        // event already saved in an earlier chunk file is not caught. A match
                        // needs an equal start and an equal title.
                        bool existObj = false;
                        foreach (var obj in appointmentsChunk.Items)
                        {
                            if (obj.EventDate == objCalendarEvent.EventDate && obj.Title == objCalendarEvent.Title)
                            {
                                existObj = true;
                                break;
                            }
                        } 
                        if (existObj) //skip dups
                        {
                            continue;
                        }
                        #endregion

                        calendarItemsExported = calendarItemsExported + 1;
                        appointmentsChunk.Items.Add(objCalendarEvent);


                        // The chunk is saved once it holds more than 500 events, so each full file
                        // has 501. The file number then moves on and the next event starts a new
                        // chunk.
                        if (appointmentsChunk.Items.Count > 500)
                        {
                            appointmentsChunk.SaveToZip(_folderPrefix, chunkPrefixName, appointmentFileNumber);
                            appointmentFileNumber++;
                            appointmentsChunk = null;
                        }

                    }
                    catch (Exception e)
                    {
                        LogError("An error occured while processing a new appointment: " + e.Message, e, "DumpCalendars");
                    }
                    finally
                    {
                        if (notesViewEntry != null)
                        {
                            notesViewEntry = null;
                        }
                        if (document != null)
                        {
                            document = null;
                        }
                    }

                    //flush memory
                    try
                    {
                        FlushMemory();
                    }
                    catch
                    {
                        LogMessage("Error FlushMemory", "DumpCalendars");
                    }
                }
                // The logged number is the view's entry count, not the number of events exported.
                LogMessage(notesCalendarEntryCollection.Count + " Calendars Read.", "DumpCalendars");

                if (appointmentsChunk != null && appointmentsChunk.Items.Count > 0)
                {
                    appointmentsChunk.SaveToZip(_folderPrefix, chunkPrefixName, appointmentFileNumber);
                }
                // The count file receives wholeCalendarEntry even when nothing was exported.
                appointmentsChunk = new AppointmensChunk(_apiCall.AppSettings.ProjectId, ObjectId);
                appointmentsChunk.SaveCount(_folderPrefix, chunkPrefixName, wholeCalendarEntry);

            }

            catch (Exception e)
            {

                // An exception outside the per-entry handler ends the dump without saving the
                // pending chunk or the count.
                LogError("Error Processing calendar", e, "DumpCalendars");
            }
            finally
            {
                if (calView != null)
                    calView = null;

                if (notesCalendarEntryCollection != null)
                    notesCalendarEntryCollection = null;
            }
        }

        /// <summary>
        /// Reads strDateTime as local time in the named zone and returns it as UTC by subtracting
        /// that zone's offset at that moment: 10:00 in a zone at +01:00 becomes 09:00 UTC. Parsing
        /// uses the current culture.
        /// </summary>
        private DateTime ConvertNotesDTtoUTC(string timeZone, string strDateTime)
        {
            var sourceTimeZone = MaasDate.FirstOlsonTimeZoneToTimeZoneInfo(timeZone);
            var cDateTime = Convert.ToDateTime(strDateTime);
            return DateTime.SpecifyKind(cDateTime - sourceTimeZone.GetUtcOffset(cDateTime), DateTimeKind.Utc);
        }
        /// <summary>
        /// Sets the start and end on both the internal event and the iCalendar event, using the
        /// first of any ';'-separated values: "01/03/2021 09:00:00;08/03/2021 09:00:00" uses the
        /// first date. For full-day events the time part is dropped. An empty string leaves that
        /// side unset, and parsing follows the current culture.
        /// </summary>
        private void SetDateTimeCalendar(bool isFullDay, string strStartDateTime, string strEndDateTime, ref SydedexCalendarEvent objCalendarEvent, ref CalendarEvent entry)
        {
            try
            {
                if (!string.IsNullOrEmpty(strStartDateTime))
                {
                    var arrStart = strStartDateTime.Split(';').ToList();
                    if (arrStart.Count > 0)
                    {
                        strStartDateTime = arrStart[0];
                    }
                    var dateStart = Convert.ToDateTime(strStartDateTime);
                    if (!isFullDay)
                    {
                        objCalendarEvent.EventDate = dateStart;
                        entry.DtStart = new CalDateTime(dateStart);
                    }
                    else
                    {
                        objCalendarEvent.EventDate = dateStart.Date;
                        entry.DtStart = new CalDateTime(dateStart.Date);
                    }
                }
            }
            catch (Exception e)
            {
                LogError("Error parsing  EventDate " + strStartDateTime, e, "SetDateTimeCalendar");
                // The rethrow reaches the catch in GetCalendarFromDocument, which logs it and
                // skips the rest of that block, including any recurrence; the event is still
                // serialized.
                throw;
            }

            try
            {
                if (!string.IsNullOrEmpty(strEndDateTime))
                {
                    var arrEnd = strEndDateTime.Split(';').ToList();
                    if (arrEnd.Count > 0)
                    {
                        strEndDateTime = arrEnd[0];
                    }
                    var dateEnd = Convert.ToDateTime(strEndDateTime);
                    if (!isFullDay)
                    {
                        objCalendarEvent.EventDateTo = dateEnd;
                        entry.DtEnd = new CalDateTime(dateEnd);
                    }
                    else
                    {
                        objCalendarEvent.EventDateTo = dateEnd.Date;
                        entry.DtEnd = new CalDateTime(dateEnd.Date);
                    }
                }
            }
            catch (Exception e)
            {
                LogError("Error parsing  EventDateTo " + strEndDateTime, e, "SetDateTimeCalendar");
                throw;
            }
            
        }

        /// <summary>
        /// Builds one event from a calendar document's items. It first collects the subject,
        /// location, description, organizer, attendees, privacy, all-day kind, date lists and
        /// repeat fields, then fills an Ical.Net CalendarEvent. A recurrence rule or date list is
        /// added when the document's UNID matches its ApptUNID item. Finally the event is
        /// serialized into ICSEvent and ID is set to the document UNID. Errors on single items are
        /// logged and those items skipped; errors while setting dates or recurrence are logged and
        /// the event is still serialized. Returns null only when the document has no items.
        /// </summary>
        private SydedexCalendarEvent GetCalendarFromDocument(NotesDocument document)
        {
            SydedexCalendarEvent objCalendarEvent = new SydedexCalendarEvent();
            Object mItems = document.Items;
            if (mItems == null)
            {
                return null;
            }
            Array arr = (Array)mItems;
            if (arr == null)
            {
                return null;
            }

            string strStartTimeZone = string.Empty;

            string strRepeatFor = string.Empty;
            string strRepeatUntil = string.Empty;
            string strRepeatInterval = string.Empty;

            string strDateTimeStart = string.Empty;
            string strDateTimeEnd = string.Empty;
            EventEntryType appointmentType = EventEntryType.Single;

            string strAppointmentType = string.Empty;
            string strRepeatUnitValue = string.Empty;
            string strRepeatInstanceDates = string.Empty;
            string strRepeatIndex = string.Empty;
            
           
            NotesItem myItem = null;
            string strlocation = string.Empty;
            string strOrganizer = string.Empty;
            string strRequiredAttendees = string.Empty;
            string strInetRequiredNames = string.Empty;
            string strapptUNID = string.Empty;
            for (int i = 0; i < arr.Length; i++)
            {
                string s = "";
                try
                {
                    myItem = (NotesItem)arr.GetValue(i);
                    if (myItem == null)
                    { continue; }

                    if (String.IsNullOrEmpty(myItem.Name))
                    { continue; }

                    if (myItem.ValueLength == 0)
                    { continue; }
                    
                    // As in BuildEmptyMail, MIME body parts and items without text are skipped, so
                    // the "body" case below only sees a plain-text or rich-text body.
                    if (myItem.type == IT_TYPE.MIME_PART && myItem.Name.ToLower().Contains("body"))
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(myItem.Text))
                    {
                        continue;
                    }
                    
                    s = myItem.Name;
                    switch (s.ToLower())
                    {
                        // "Room" and "Location" both set Location, and whichever item comes later
                        // in the document wins.
                        case "room":
                            objCalendarEvent.Location = myItem.Text;
                            break;
                        case "subject":
                            objCalendarEvent.Title = myItem.Text;
                            break;
                         case "body":
                            if (myItem.type == IT_TYPE.Text || myItem.type == IT_TYPE.RICHTEXT)
                                objCalendarEvent.Description = myItem.Text;
                            break;
                        case "location":
                            if (myItem != null)
                            {
                                objCalendarEvent.Location = myItem.Text;
                            }
                            break;
                        case "starttimezone":
                            strStartTimeZone = myItem.Text;
                            break;
                        // All values of a multi-valued date item are joined with ";", so two start
                        // dates give "d1;d2" once the trailing separator is removed.
                        // SetDateTimeCalendar then uses only the first.
                        case "startdatetime":
                            foreach (var varValue in myItem.Values)
                            {
                                strDateTimeStart = strDateTimeStart + varValue.ToString() + ";";
                            }
                            
                            strDateTimeStart = strDateTimeStart.Remove(strDateTimeStart.Length - 1); //remove last ;                          

                            break;
                        case "enddatetime":
                            foreach (var varValue in myItem.Values)
                            {
                                strDateTimeEnd = strDateTimeEnd + varValue.ToString() + ";";
                            }
                            
                            strDateTimeEnd = strDateTimeEnd.Remove(strDateTimeEnd.Length - 1); //remove last ;

                            break;
                        // The organizer becomes the directory address for the sender's full name,
                        // or the name as written when it is not in the directory.
                        case "from":
                            strOrganizer = myItem.Text;
                            var lotusOrganizer = _contactDictionnary.Where(c => c.FullName == strOrganizer).FirstOrDefault();
                            var emailAddressOrganizer = strOrganizer;
                            if (lotusOrganizer != null)
                            {
                                emailAddressOrganizer = lotusOrganizer.Email;
                            }
                            objCalendarEvent.Organizer = emailAddressOrganizer;                            
                            break;
                        case "orgconfidential":
                            // Only the exact text "1" marks the event private, and the iCalendar
                            // event then gets Class PRIVATE.
                            if (myItem.Text == "1")
                            {
                                objCalendarEvent.IsPrivate = true;
                            }
                            break;
                        // Types "1" and "2" are all-day; "0", "3" and any other value are timed.
                        // This flag later decides whether SetDateTimeCalendar drops the time
                        // parts.
                        case "appointmenttype":

                            strAppointmentType = myItem.Text;
                            switch (strAppointmentType)
                            {
                                case "0": //Meeting
                                    objCalendarEvent.IsAllDayEvent = false;
                                    break;
                                case "3": //Reminder
                                    objCalendarEvent.IsAllDayEvent = false;
                                    break;
                                case "1": //Fulladay
                                    objCalendarEvent.IsAllDayEvent = true;
                                    break;
                                case "2": //Anniversary
                                    objCalendarEvent.IsAllDayEvent = true;
                                    break;
                                default:
                                    objCalendarEvent.IsAllDayEvent = false;
                                    break;
                            }
                            break;
                        case "requiredattendees":
                            strRequiredAttendees = myItem.Text;
                            break;
                        case "inetrequirednames":
                            strInetRequiredNames = myItem.Text;
                            break;
                        case "apptunid":
                            strapptUNID = myItem.Text;
                            break;
                        // A non-empty OrgRepeat marks the document as a recurrence candidate; that
                        // decision is undone below if no repeat unit or instance dates were found.
                        case "orgrepeat":
                            if (String.IsNullOrEmpty(myItem.Text))
                            {
                                continue;
                            }
                            appointmentType = EventEntryType.Recurrence;
                            break;
                        // RepeatForUnit and RepeatUnit write the same variable, so the later of
                        // the two items in the document wins.
                        case "repeatforunit":
                            if (String.IsNullOrEmpty(myItem.Text))
                            {
                                continue;
                            }
                            strRepeatUnitValue = myItem.Text;
                            break;
                        case "repeatinstancedates":
                            foreach (var varValue in myItem.Values)
                            {
                                strRepeatInstanceDates = strRepeatInstanceDates + varValue.ToString() + ";";
                            }
                            
                            strRepeatInstanceDates = strRepeatInstanceDates.Remove(strRepeatInstanceDates.Length - 1); //remove last ;
                                                     
                            break;
                        case "repeatfor":
                            if (String.IsNullOrEmpty(myItem.Text))
                            {
                                continue;
                            }
                            strRepeatFor = myItem.Text;
                            break;
                        case "repeathow":
                            if (String.IsNullOrEmpty(myItem.Text))
                            {
                                continue;
                            }
                            strRepeatIndex = myItem.Text;
                            break;
                        case "repeatuntil":
                            if (String.IsNullOrEmpty(myItem.Text))
                            {
                                continue;
                            }
                           strRepeatUntil = myItem.Text;                           
                            break;
                        case "repeatinterval":
                            if (String.IsNullOrEmpty(myItem.Text))
                            {
                                continue;
                            }
                            strRepeatInterval = myItem.Text;
                            break;
                        case "repeatunit":
                            {
                                if (!String.IsNullOrEmpty(myItem.Text))
                                {
                                    strRepeatUnitValue = myItem.Text;
                                }
                            }
                            break;
                    }

                }
                catch (Exception e)
                {
                    LogError("Error parsing calendar entry in recurrence" + s, e, "GetCalendarFromDocument");
                }
            }

            // Example: OrgRepeat is set but there is no unit and no instance dates, so the event
            // is treated as single and gets no rule or dates.
            if (appointmentType == EventEntryType.Recurrence && strRepeatUnitValue == string.Empty && strRepeatInstanceDates == string.Empty)
            {
                appointmentType = EventEntryType.Single;
            }
            
            CalendarEvent cevent = new CalendarEvent();
            RecurrencePattern recurrencePattern = null;
            PeriodList multipleRecurrenceDate = null;
            cevent.Summary = objCalendarEvent.Title;
            cevent.Location = objCalendarEvent.Location;
            cevent.Description = objCalendarEvent.Description;
            if (objCalendarEvent.IsPrivate)
            {
                cevent.Class = "PRIVATE";
            }

            // InetRequiredNames come first, so when both lists name the same person,
            // GetListAttendees keeps the internet form through its address de-duplication. Empty
            // strings from splitting an empty field are dropped there.
            var inetRequiredAttendees = strInetRequiredNames.Split(';').ToList();
            var requiredAttendees = strRequiredAttendees.Split(';').ToList();
            inetRequiredAttendees.AddRange(requiredAttendees);
            
            var recipients = GetListAttendees(inetRequiredAttendees, ref cevent);
            objCalendarEvent.Recipients = recipients;

            try
            {
                // "Romance" is the zone name used when the start-time-zone item gives no usable
                // value.
                var timeZone = "Romance";

                //strip extra values from timezone field

                var timeZoneIndex = strStartTimeZone.LastIndexOf("=");
                // Only the text after the last "=" is kept, so "A=1 B=Abc" gives "Abc". A value
                // with no "=", or with "=" only at the first position, keeps the default.
                if (timeZoneIndex > 0)
                {
                    timeZone = strStartTimeZone.Substring(timeZoneIndex+1);
                }

                // These labels for an unknown zone also fall back to the default.
                if (timeZone == "Fuseau horaire inconnu(1)" || timeZone == "Fuseau horaire inconnu (1)" || timeZone == "Unknown1")
                {
                    timeZone = "Romance";
                }

                objCalendarEvent.TimeZone = timeZone;
                objCalendarEvent.Status = CalendarEventStatus.Confirmed;
                cevent.Status = "CONFIRMED";
                // Both branches set the dates; only the all-day branch also sets IsAllDay on the
                // iCalendar event.
                if (objCalendarEvent.IsAllDayEvent) //all day event
                {
                    SetDateTimeCalendar(true, strDateTimeStart, strDateTimeEnd, ref objCalendarEvent, ref cevent);
                    cevent.IsAllDay = true;
                }
                else
                {
                    SetDateTimeCalendar(false, strDateTimeStart, strDateTimeEnd, ref objCalendarEvent, ref cevent);
                }




                // The rule is built only when the document's UNID equals its ApptUNID item. A
                // document with a different UNID is still marked recurring below but gets no rule,
                // and DumpCalendars then replaces it with the parent's event.
                if (appointmentType == EventEntryType.Recurrence && document.UniversalID == strapptUNID)
                {
                    #region recurrence
                    if (!String.IsNullOrEmpty(strRepeatUnitValue))
                    {
                        // Unit letters map regardless of case: d, w, m and y give daily, weekly,
                        // monthly and yearly rules, and c gives a date list with no rule. Any
                        // other letter leaves both null, so nothing is added unless instance dates
                        // fill a list below.
                        switch (strRepeatUnitValue.ToLower())
                        {
                            case "d":
                                recurrencePattern = new RecurrencePattern(Ical.Net.FrequencyType.Daily);
                                break;
                            case "w":
                                recurrencePattern = new RecurrencePattern(Ical.Net.FrequencyType.Weekly);
                                break;
                            case "m":
                                recurrencePattern = new RecurrencePattern(Ical.Net.FrequencyType.Monthly);
                                break;
                            case "y":
                                recurrencePattern = new RecurrencePattern(Ical.Net.FrequencyType.Yearly);
                                break;
                            case "c":
                                multipleRecurrenceDate = new PeriodList();
                                break;

                        }
                    }
                    else
                    {
                        // With no unit, both a date list and a pattern with no frequency are
                        // created. That pattern allows the instance dates below to be added, and
                        // it is itself added as a rule.
                        multipleRecurrenceDate = new PeriodList();
                        recurrencePattern = new RecurrencePattern();//set default irregular recurrence
                    }
                    int iRepeatInterval;
                    // TryParse leaves 0 on failure, so an unreadable interval keeps the pattern's
                    // own default.
                    int.TryParse(strRepeatInterval, out iRepeatInterval);
                    // A custom repeat unit ("c") has instance dates only and no rule.
                    if (iRepeatInterval != 0 && recurrencePattern != null)
                    {
                        recurrencePattern.Interval = iRepeatInterval;
                    }

                    // Example: unit "w", interval "2" and repeat-for "5" give a weekly rule with
                    // Interval 2 and Count 5, and the RepeatUntil item is then left out as
                    // described below.
                    if (!String.IsNullOrEmpty(strRepeatFor) && recurrencePattern != null)
                    {
                        int iRepeatFor;
                        int.TryParse(strRepeatFor, out iRepeatFor);
                        if (iRepeatFor != 0)
                        {
                            recurrencePattern.Count = iRepeatFor;
                        }
                        
                    }
                    // An end date is applied only when no repeat count was set (the library's unset
                    // count is negative), since a rule holds either a count or an end date.
                    if (!String.IsNullOrEmpty(strRepeatUntil) && recurrencePattern != null && recurrencePattern.Count <= 0)
                    {
                        try
                        {
                            DateTime dttimeUntil = Convert.ToDateTime(strRepeatUntil);
                            recurrencePattern.Until = dttimeUntil;

                        }
                        catch (Exception e)
                        {
                            LogError("Error parsing  strRepeatUntil " + strRepeatUntil, e, "GetCalendarFromDocument");
                            throw;
                        }
                    }
                    // Instance dates are added only when there is no rule or the rule has no
                    // frequency, so a "d", "w", "m" or "y" series ignores them. Each parsed date
                    // becomes its own entry in the period list, and one unparsable date throws out
                    // of the whole recurrence block.
                    if (!String.IsNullOrEmpty(strRepeatInstanceDates))
                    {
                        if (recurrencePattern == null || recurrencePattern.Frequency == Ical.Net.FrequencyType.None)
                        {
                            var arrDates = strRepeatInstanceDates.Split(';');
                            foreach (string str in arrDates)
                            {
                                DateTime dateparsed = Convert.ToDateTime(str);
                                {
                                    if (multipleRecurrenceDate is null) { multipleRecurrenceDate = new PeriodList(); }
                                    multipleRecurrenceDate.Add(new CalDateTime(dateparsed));
                                }
                            }
                        }

                    }
                    // A rule and a date list can both be attached, as in the no-unit case above.
                    if (recurrencePattern != null)
                    {
                        cevent.RecurrenceRules.Add(recurrencePattern);
                    }
                    if (multipleRecurrenceDate != null)
                    {
                        cevent.RecurrenceDates.Add(multipleRecurrenceDate);
                    }
                    // The iCalendar UID is set only here, inside the recurrence block; other
                    // events are serialized without a UID set by this code.
                    if (!string.IsNullOrEmpty(document.UniversalID))
                    {
                        objCalendarEvent.ID = document.UniversalID;
                        cevent.Uid = objCalendarEvent.ID;
                    }

                    #endregion
                }
            }
            catch (Exception e)
            {
                LogError("Error parsing calendar entry", e, "GetCalendarFromDocument");
            }

            
            // The event is serialized with Ical.Net's serializer, and any "STATUS:Confirmed" in
            // the result is upper-cased to the iCalendar value CONFIRMED.
            SerializationContext ctx = new SerializationContext();
            var factory = new SerializerFactory();
            var serializer = factory.Build(cevent.GetType(), ctx) as IStringSerializer;
            var icsText = serializer.SerializeToString(cevent);
            objCalendarEvent.ICSEvent = icsText.Replace("STATUS:Confirmed", "STATUS:CONFIRMED");
            // The internal ID is the UNID whether or not the recurrence block ran, and
            // DumpCalendars passes it to FindID.
            if (!string.IsNullOrEmpty(document.UniversalID))
            {
                objCalendarEvent.ID = document.UniversalID;
            }
            else
            {
                objCalendarEvent.ID = string.Empty;
            }

           
            // Set for every document typed as a recurrence, including ones that got no rule;
            // DumpCalendars uses this flag to decide whether to replace the event with the
            // parent's.
            if (appointmentType == EventEntryType.Recurrence)
            {
                objCalendarEvent.IsRecurrence = true;
            }

            return objCalendarEvent;
        }

        /// <summary>
        /// Turns attendee names into iCalendar attendees with the REQ-PARTICIPANT role and a MAILTO
        /// address from GetSMTPAddress, and returns matching recipient entries. Empty names and "."
        /// are skipped. Addresses are de-duplicated case-insensitively, keeping the first name
        /// seen, and a failure on one name drops only that name.
        /// </summary>
        private System.Collections.ObjectModel.Collection<CalendarUser> GetListAttendees(List<string> attendees, ref CalendarEvent entry)
        {
            List<string> listEmail = new List<string>();
            System.Collections.ObjectModel.Collection<CalendarUser> objRecipient = new System.Collections.ObjectModel.Collection<CalendarUser>();

            foreach (string strAtt in attendees)
            {
                CalendarUser r = new CalendarUser();
                if (!string.IsNullOrEmpty(strAtt) && strAtt != ".")
                {
                    try
                    {
                        string emailAddress = GetSMTPAddress(strAtt);                      

                        if (!listEmail.Contains(emailAddress.ToLower()))
                        {
                            r.Mail = emailAddress;
                            r.Name = strAtt;
                            Attendee attendee = new Attendee("MAILTO:" + emailAddress);
                            attendee.CommonName = strAtt;
                            attendee.Role = "REQ-PARTICIPANT";
                            entry.Attendees.Add(attendee);
                            objRecipient.Add(r);
                            listEmail.Add(emailAddress.ToLower());//prevent duplicate                            
                             
                        }

                    }
                    catch
                    {

                    }
                }
            }
            return objRecipient;
        }

        /// <summary>
        /// True when the text holds two or more ';'-separated values: "d1;d2" is multiple, "d1" and
        /// "" are not.
        /// </summary>
        private bool CheckIfMultipleDateTime(string strRepeatInstanceDates)
        {
            bool isMultiple = false;
            if (!string.IsNullOrEmpty(strRepeatInstanceDates) && strRepeatInstanceDates.Split(';').Length > 1)
            {
                isMultiple = true;
            }
            return isMultiple;
        }


        /// <summary>
        /// To Get Recurrency type based on delta calculation
        /// </summary>
        /// <param name="str"></param>
        /// <param name="strRepeatUnit"></param>
        private bool GetRecurrency(string str, string strEnd, ref string strRepeatUnit, ref string strRepeatFor, ref string strRepeatUntil, ref string strRepeatInterval, ref string strDateTimeStart, ref string strDateTimeEnd)
        {
            // Infers a repeat unit from the gaps between consecutive ';'-separated start dates.
            // When it finds one, it writes the unit, interval, count, end date, first start and
            // first end through the ref parameters and returns true. Example: 1 Jan, 8 Jan and 15
            // Jan have gaps of 7 and 7 days, giving unit "w", repeat-for "3" and until 15 Jan.
            // With fewer than two dates, or a gap pattern it cannot use, it returns false and
            // leaves the parameters as they were.
            bool bReturn = false;
            if (!String.IsNullOrEmpty(str))
            {
                var arrDates = str.Split(';').ToList();
                var arrEnd = strEnd.Split(';').ToList();
                if (arrDates.Count >= 2)
                {
                    int i = 1;
                    TimeSpan ts = TimeSpan.MinValue;
                    foreach (string strDate in arrDates)
                    {
                        // i is the index of the date after strDate; once it reaches Count, the
                        // last pair has been compared.
                        if (arrDates.Count <= i)
                        {
                            break;
                        }
                        DateTime tdate1 = Convert.ToDateTime(strDate);
                        DateTime tdate2 = Convert.ToDateTime(arrDates[i]);
                        TimeSpan tresult = tdate2.Subtract(tdate1);

                        if (ts == TimeSpan.MinValue)
                        {
                            ts = tresult;
                        }
                        else if (ts == tresult)
                        {
                            ts = tresult;
                        }
                        else
                        {
                            // A changed gap is accepted only when the previous gap is at most 366
                            // days and the two dates lie in years of different leap status, which
                            // lets a yearly series move between 366 and 365 days. For example, 1
                            // Mar 2019, 1 Mar 2020 and 1 Mar 2021 give gaps of 366 then 365 and
                            // still end as "y". Any other change gives up by setting ts to
                            // MaxValue.
                            if (ts.Days > 366 || DateTime.IsLeapYear(tdate1.Year) == DateTime.IsLeapYear(tdate2.Year))
                            {
                                ts = TimeSpan.MaxValue;
                                break;
                            }
                            else
                            {
                                ts = tresult;
                            }
                        }
                        i++;
                    }
                    // Only the whole days of the last accepted gap decide the unit: 1 is daily, 7
                    // weekly, 30 or 31 monthly, and 365 or 366 yearly.
                    switch (ts.Days)
                    {
                        case 1:
                            strRepeatUnit = "d";
                            break;
                        case 7:
                            strRepeatUnit = "w";
                            break;
                        case 365:
                        case 366:
                            strRepeatUnit = "y";
                            break;
                        case 30:
                        case 31:
                            strRepeatUnit = "m";
                            break;
                        default:
                            // Other gaps of up to 200 days become a daily rule with that many days
                            // as the interval, so a 14-day gap gives "d" with interval "14".
                            // Longer gaps, including the MaxValue marker, return false.
                            if (ts.Days > 200) //unknown loop, use multipleDate
                            {
                                return bReturn;
                            }
                            else
                            {
                                strRepeatUnit = "d";
                                strRepeatInterval = ts.Days.ToString();
                            }
                            break;

                    }
                    // The until, start and end values are the raw strings from the lists, not
                    // parsed dates.
                    strRepeatUntil = arrDates[arrDates.Count - 1];
                    strRepeatFor = arrDates.Count.ToString();
                    strDateTimeStart = arrDates[0];
                    if (arrEnd.Count > 0)
                    {
                        strDateTimeEnd = arrEnd[0];
                    }
                    bReturn = true;

                }
            }
            return bReturn;
        }
        /// <summary>
        /// Expands one event into one event per instance date, pairing the n-th start with the n-th
        /// end from the two ';'-separated lists. Each copy gets its own serialized iCalendar text
        /// with the title, place, description, all-day flag, privacy and its two dates. When the
        /// lists differ in length, an error is logged and an empty list is returned; one unparsable
        /// date throws.
        /// </summary>
        private List<SydedexCalendarEvent> CloneCalendarEvent(SydedexCalendarEvent objCalendarEvent, string strRepeatInstanceDates, string strEndDateTime)
        {

            List<SydedexCalendarEvent> objCalendarEventList = new List<SydedexCalendarEvent>();
            string[] arrDates = strRepeatInstanceDates.Split(';');
            string[] arrEnd = strEndDateTime.Split(';');
            List<DateTime> dateStarts = new List<DateTime>();
            List<DateTime> dateEnds = new List<DateTime>();
            foreach (var date in arrDates)
            {
                dateStarts.Add(Convert.ToDateTime(date));
            }
            foreach (var date in arrEnd)
            {
                dateEnds.Add(Convert.ToDateTime(date));
            }
            int j = 0;
            bool isFirst = true;
            if (dateStarts.Count == dateEnds.Count)
            {
                foreach (var dateStart in dateStarts)
                {
                    DateTime dateEnd = dateEnds[j];
                    SydedexCalendarEvent cEvent = new SydedexCalendarEvent();
                    CalendarEvent cevent = new CalendarEvent();
                    cevent.Summary = objCalendarEvent.Title;
                    cevent.Location = objCalendarEvent.Location;
                    cevent.Description = objCalendarEvent.Description;
                    cevent.IsAllDay = objCalendarEvent.IsAllDayEvent;
                    cevent.DtStart = new CalDateTime(dateStart);
                    cevent.DtEnd = new CalDateTime(dateEnd);
                    if (objCalendarEvent.IsPrivate)
                    {
                        cevent.Class = "PRIVATE";
                    }

                    

                    cEvent.Title = objCalendarEvent.Title;
                    cEvent.Location = objCalendarEvent.Location;
                    cEvent.Description = objCalendarEvent.Description;
                    cEvent.TimeZone = objCalendarEvent.TimeZone;
                    cEvent.IsAllDayEvent = objCalendarEvent.IsAllDayEvent;
                    // The first copy keeps the original ID and later copies get "-" plus their
                    // index, so "ABC" gives "ABC", "ABC-1" and "ABC-2" and the copies stay
                    // distinct for FindID.
                    if (isFirst)
                    {
                        cEvent.ID = objCalendarEvent.ID;
                        isFirst = false;
                    }
                    else
                    {
                        var cloneIdentifier = objCalendarEvent.ID + "-" + j;
                        cEvent.ID = cloneIdentifier;
                    }
                    
                    cEvent.Organizer = objCalendarEvent.Organizer;
                    cEvent.IsPrivate = objCalendarEvent.IsPrivate;
                    // Recipients is assigned, not copied, so every copy shares the source event's
                    // collection.
                    cEvent.Recipients = objCalendarEvent.Recipients;
                    cEvent.Status = objCalendarEvent.Status;
                    cEvent.EventDate = dateStart;
                    cEvent.EventDateTo = dateEnd;
                    SerializationContext ctx = new SerializationContext();
                    var factory = new SerializerFactory();
                    var serializer = factory.Build(cevent.GetType(), ctx) as IStringSerializer;
                    var icsText = serializer.SerializeToString(cevent);
                    cEvent.ICSEvent = icsText.Replace("STATUS:Confirmed", "STATUS:CONFIRMED");
                    objCalendarEventList.Add(cEvent);
                    j++;
                }
            }
            else
            {
                LogError("Your list is too small", "", "CloneCalendarEvent");
            }
            return objCalendarEventList;
        }
        #endregion

        #region Dump contact

        /// <summary>
        /// Exports the "($contacts)" view as ContactsChunk files of up to 101 contacts. Documents
        /// with no recognised contact field, or whose note ID is already in the migrated contact
        /// list, are skipped. A view lookup error is logged and treated as a missing view, and
        /// errors on single entries are logged and the entry skipped. The count file is saved only
        /// when at least one contact was exported, and it holds the view's total entry count.
        /// </summary>
        internal override void DumpContacts(string chunkPrefixName)
        {
            int wholeContact = 0;
            NotesView notesContactView = null;
            int contactEntryCount = 0;
            try
            {
                notesContactView = _notesDB.GetView("($contacts)");
            }
            catch (Exception e)
            {
                LogError("Error Processing contact", e, "DumpContacts");
            }

            if (notesContactView == null)
            {
                return;
            }
            ContactsChunk contactsChunk = null;
            int contactFileNumber = 0;
            NotesViewEntryCollection notesEntryCollection = notesContactView.AllEntries;            

            if (notesEntryCollection == null)
            {
                return;
            }
            // The count captured here includes skipped and already-migrated entries.
            contactEntryCount = notesEntryCollection.Count;
            for (int currentRowCount = 1; currentRowCount <= notesEntryCollection.Count; currentRowCount++)
            {
                if (ShouldExit())
                {
                    _apiCall.UpdateMigrationStatus(ObjectId, JobStatus.Stop).Wait();
                    break;
                }
                try
                {
                    NotesViewEntry notesViewEntry = notesEntryCollection.GetNthEntry(currentRowCount);
                    if (notesViewEntry == null)
                        continue;
                    NotesDocument notesDocument = notesViewEntry.Document;

                    if (notesDocument == null)
                        continue;

                    SydedexMailContact objContact = GetContactFromDocument(notesDocument);

                    if (objContact == null)
                    {
                        continue;
                    }

                    TraceLayerMail("objContact.ID : " + objContact.SourceRefId);


                    
                    // The ID checked is the note ID in SourceRefId, not the UNID stored in
                    // ContactID.
                    if (FindID(objContact.SourceRefId, "contact"))
                    {
                        TraceLayerMail(objContact.DisplayName + " already migrated");
                        continue;                       
                    }
                    if (contactsChunk == null)
                    {
                        contactsChunk = new ContactsChunk(_apiCall.AppSettings.ProjectId, ObjectId);
                    }
                    wholeContact = wholeContact + 1;
                    contactsChunk.Items.Add(objContact);                    

                    // The chunk is saved when it passes 100 contacts, so each full file holds 101.
                    if (contactsChunk.Items.Count > 100)
                    {
                        contactsChunk.SaveToZip(_folderPrefix, chunkPrefixName, contactFileNumber);
                        contactFileNumber++;
                        contactsChunk = null;
                    }

                }
                catch (Exception e)
                {
                    LogError("Error Processing contact", e, "DumpContacts");
                }
            }
            LogMessage(notesEntryCollection.Count + " Contacts Read.", "DumpContacts");
           
            if (contactsChunk != null && contactsChunk.Items.Count > 0)
            {
                contactsChunk.SaveToZip(_folderPrefix, chunkPrefixName, contactFileNumber);
            }

            if (wholeContact > 0)
            {
                contactsChunk = new ContactsChunk(_apiCall.AppSettings.ProjectId, ObjectId);
                contactsChunk.SaveCount(_folderPrefix, chunkPrefixName, contactEntryCount);
            }
        }

        /// <summary>
        /// Returns an empty contact record used as an address holder, with TypeAddress set to the
        /// lower-cased type. Every branch of the switch sets the same value, so "Work" and "work"
        /// both give "work".
        /// </summary>
        private SydedexMailContact GetPhysicalAddress(string type)
        {
            var objPhysicalAddress = new SydedexMailContact();

            switch (type.ToLower())
            {
                case "work":
                    objPhysicalAddress.TypeAddress = type.ToLower();
                    break;
                case "home":
                    objPhysicalAddress.TypeAddress = type.ToLower();
                    break;
                default:
                    objPhysicalAddress.TypeAddress = type.ToLower();
                    break;
            }

            return objPhysicalAddress;
        }

        /// <summary>
        /// Adds the address to the contact only when it has a street or a city, so an address with
        /// only a postal code and country is dropped.
        /// </summary>
        private void AddContactAddress(ref SydedexMailContact objMailContact, SydedexMailContact mailContactAddress)
        {
            if (!string.IsNullOrEmpty(mailContactAddress.Street) || !string.IsNullOrEmpty(mailContactAddress.City))
            {
                objMailContact.ListPhysicalAddress.Add(mailContactAddress);
            }
        }

        /// <summary>
        /// Builds a contact from a document's items, matched by lower-cased name. The five e-mail
        /// items are collected into one list, and the work and home address fields go into two
        /// address holders. Returns null when no recognised item had text. Otherwise it attaches
        /// the addresses that have a street or city, the e-mail list, the UNID as ContactID when
        /// present, and the note ID as SourceRefId.
        /// </summary>
        private SydedexMailContact GetContactFromDocument(NotesDocument document)
        {
            Object mItems = document.Items;
            if (mItems == null)
            {
                return null;
            }
            Array arr = (Array)mItems;
            if (arr == null)
            {
                return null;
            }

            var currentMailContact = new SydedexMailContact();
            var emailAddresses = new System.Collections.ObjectModel.Collection<string>();

            var workAddress = GetPhysicalAddress("work");
            var homeAddress = GetPhysicalAddress("home");

            bool isValidContact = false;

            for (int i = 0; i < arr.Length; i++)
            {
                NotesItem myItem = (NotesItem)arr.GetValue(i);
                if (myItem != null)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(myItem.Text))
                        {
                            continue;
                        }
                        if (myItem.Name == null)
                        {
                            continue;
                        }
                        var s = myItem.Name;

                        if (string.IsNullOrEmpty(s))
                        {
                            continue;
                        }
                        // The address list is created at the first item with text and a name. Any
                        // recognised field needs such an item, so the list exists before
                        // AddContactAddress runs on a valid contact.
                        if (currentMailContact.ListPhysicalAddress == null)
                        {
                            currentMailContact.ListPhysicalAddress = new List<SydedexMailContact>();
                        }

                        switch (s.ToLower())
                        {
                            case "firstname":
                                currentMailContact.FirstName = myItem.Text;
                                isValidContact = true;
                                break;
                            case "lastname":
                                currentMailContact.LastName = myItem.Text;
                                isValidContact = true;
                                break;
                            // MiddleInitial fills DisplayName; no other item sets DisplayName
                            // here.
                            case "middleinitial":
                                currentMailContact.DisplayName = myItem.Text;
                                isValidContact = true;
                                break;
                            case "companyname":
                                currentMailContact.Company = myItem.Text;
                                isValidContact = true;
                                break;
                            case "jobtitle":
                                currentMailContact.JobTitle = myItem.Text;
                                isValidContact = true;
                                break;
                            case "website":
                                currentMailContact.WWWPage = myItem.Text;
                                isValidContact = true;
                                break;

                            case "cellphonenumber":
                                currentMailContact.MobilePhone = myItem.Text;
                                isValidContact = true;
                                break;
                            case "officephonenumber":
                                currentMailContact.BusinessPhone = myItem.Text;
                                isValidContact = true;
                                break;
                            case "officefaxphonenumber":
                                currentMailContact.Fax = myItem.Text;
                                isValidContact = true;
                                break;                    
                            case "phonenumber":
                                currentMailContact.HomePhone = myItem.Text;
                                isValidContact = true;
                                break;
                            case "mailaddress":
                                emailAddresses.Add(myItem.Text);
                                isValidContact = true;
                                break;
                            case "homeemail":
                                emailAddresses.Add(myItem.Text);
                                isValidContact = true;
                                break;
                            case "work1email":
                                emailAddresses.Add(myItem.Text);
                                isValidContact = true;
                                break;
                            case "work2email":
                                emailAddresses.Add(myItem.Text);
                                isValidContact = true;
                                break;
                            case "schoolemail":
                                emailAddresses.Add(myItem.Text);
                                isValidContact = true;
                                break;

                            case "officestreetaddress":

                                workAddress.Street = myItem.Text;
                                isValidContact = true;
                                break;
                            case "officezip":
                                workAddress.PostalCode = myItem.Text;
                                isValidContact = true;
                                break;
                            case "officecity":
                                workAddress.City = myItem.Text;
                                isValidContact = true;
                                break;
                            // OfficeCountry is stored, but unlike every other recognised item it
                            // does not on its own make the document a contact.
                            case "officecountry":
                                workAddress.Country = myItem.Text;
                                break;
                            case "officestate":
                                workAddress.State = myItem.Text;
                                isValidContact = true;
                                break;
                            case "streetaddress":
                                homeAddress.Street = myItem.Text;
                                isValidContact = true;
                                break;
                            case "zip":
                                homeAddress.PostalCode = myItem.Text;
                                isValidContact = true;
                                break;
                            case "city":
                                homeAddress.City = myItem.Text;
                                isValidContact = true;
                                break;
                            case "country":
                                homeAddress.Country = myItem.Text;
                                isValidContact = true;
                                break;
                            case "state":
                                homeAddress.State = myItem.Text;
                                isValidContact = true;
                                break;
                        }

                    }
                    catch (Exception e)
                    {
                        LogError("Error parsing contact", e, "GetContactFromDocument");
                    }
                }
            }



            if (isValidContact)
            {
                //save all values to main contact
                AddContactAddress(ref currentMailContact, workAddress);
                AddContactAddress(ref currentMailContact, homeAddress);
                currentMailContact.EmailAddresses = emailAddresses;
                if (!string.IsNullOrEmpty(document.UniversalID))
                {
                    currentMailContact.ContactID = document.UniversalID;
                }
                // SourceRefId holds the note ID, which DumpContacts checks against the
                // already-migrated contacts.
                currentMailContact.SourceRefId = document.NoteID;

                return currentMailContact;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Reports whether id is already in the migrated-items list for its kind ("mail",
        /// "appointment" or "contact"), using an exact, case-sensitive linear search of that list
        /// on each call; any other kind throws. An empty id never counts as found, because a found
        /// empty string is treated as not found.
        /// </summary>
        private bool FindID(string id, string kind)
        {
            var foundId = string.Empty;
            switch (kind)
            {
                case "mail":
                    TraceLayerMail(_migratedItems.MailIds.Count + " mails already migrated");
                    foundId = _migratedItems.MailIds.Find(str => str == id);
                    if (!string.IsNullOrEmpty(foundId))
                    {
                        return true;
                    }
                    break;
                case "appointment":
                    TraceLayerMail(_migratedItems.AppointementIds.Count + " appointments already migrated");
                    
                    foundId = _migratedItems.AppointementIds.Find(str => str == id);
                    TraceLayerMail("Finding appointment Id  = " + foundId);
                    TraceLayerMail("------------------------------------------------------------------------");
                    if (!string.IsNullOrEmpty(foundId))
                    {
                        return true;
                    }
                    break;
                case "contact":
                    TraceLayerMail(_migratedItems.ContactIds.Count + " contacts already migrated");
                    foundId = _migratedItems.ContactIds.Find(str => str == id);
                    TraceLayerMail("Finding contact Id  = " + foundId);
                    TraceLayerMail("------------------------------------------------------------------------");
                    if (!string.IsNullOrEmpty(foundId))
                    {
                        return true;
                    }
                    break;
                default:
                    throw new Exception("Invalid kind (FindID)");
            }
            return false;
        }
    }
}
