using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using LotusNotesAgent;
using MimeKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform;
using Xunit;

// The agent keeps its chunk folder and its directory cache in statics, and the Notes stand-in
// reads NOTES_DATA: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LotusNotesAgent.Tests
{
    /// <summary>
    /// One test's world: the platform stand-in on a free 127.0.0.1 port holding the given jobs,
    /// a temporary folder for chunks and uploads, the sample Notes data, and the agent's
    /// configuration and ApiCall pointing at them.
    /// </summary>
    public sealed class TestWorld : IDisposable
    {
        public const string Email = "john.doe@example.com";
        public const string TokenHeader = "X-Agent-Token";
        public const string Token = "test-token";
        public static readonly string SampleData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample");

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "lotus-agent-tests", Guid.NewGuid().ToString("N"));
        public PlatformServer Platform { get; }
        public Configuration Configuration { get; }
        public ApiCall Api { get; }

        public TestWorld(params PlatformJob[] jobs)
        {
            Directory.CreateDirectory(Folder);
            int port = FreePort();
            Platform = new PlatformServer(port, new PlatformState { TokenHeader = TokenHeader, Token = Token, Jobs = jobs.ToList() }, Path.Combine(Folder, "uploads"));
            Platform.Start();
            Configuration = new Configuration
            {
                ProjectId = 1,
                PlatformUrl = $"http://127.0.0.1:{port}/",
                Security = new Security { Name = TokenHeader, Token = Token },
                LotusAgentConfiguration = new LotusAgentConfiguration
                {
                    Password = "sample-password",
                    AddressBookDatabaseName = "names.nsf",
                    UseLocalAddressBook = true,
                    MigrateArchives = true,
                    MigrateMailboxes = true
                }
            };
            Api = new ApiCall(Configuration);
            AbstractMigration.ChunkFolder = Path.Combine(Folder, "chunks");
            Environment.SetEnvironmentVariable("NOTES_DATA", SampleData);
            // The directory is cached for the whole process on first use: load it from the sample.
            new LotusLayer(Api, Email, 0, () => false, id => { }, new MigratedItemsList()).Initialize();
        }

        public void Dispose()
        {
            Platform.Dispose();
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// A Working job of the sample user that migrates the given kinds.
        /// </summary>
        public static PlatformJob Job(int objectId, bool mails = false, bool appointments = false, bool contacts = false, string status = "Working")
        {
            return new PlatformJob
            {
                ObjectId = objectId,
                SourceEmailAddress = Email,
                Status = status,
                Settings = JObject.FromObject(new { MigrateMails = mails, MigrateAppointments = appointments, MigrateContacts = contacts })
            };
        }

        public PlatformJob JobState(int objectId)
        {
            return Platform.State.Jobs.Single(j => j.ObjectId == objectId);
        }

        /// <summary>
        /// The work item for a job, joined as Program.DoWorkLotus joins it.
        /// </summary>
        public WorkItemMigration Work(int objectId, List<LotusMailbox> archives = null, LotusMailbox sharedMailbox = null)
        {
            return new WorkItemMigration
            {
                MigratedItems = new MigratedItemsList
                {
                    MailIds = Api.LoadMailItems(objectId).Result,
                    AppointementIds = Api.LoadCalendarItems(objectId).Result,
                    ContactIds = Api.LoadContactItems(objectId).Result
                },
                EmailAddress = JobState(objectId).SourceEmailAddress,
                ObjectId = objectId,
                ArchiveList = archives ?? new List<LotusMailbox>(),
                SharedMailbox = sharedMailbox,
                CallApi = Api,
                ShouldExit = () => false,
                DumpCompleted = id => { }
            };
        }

        public WorkItemMigration Migrate(int objectId, List<LotusMailbox> archives = null, LotusMailbox sharedMailbox = null)
        {
            WorkItemMigration work = Work(objectId, archives, sharedMailbox);
            work.Perform();
            return work;
        }

        /// <summary>
        /// From now on the agent's requests that match get a 500, as from a platform that fails.
        /// </summary>
        public void Refuse(Func<HttpRequestMessage, bool> refused)
        {
            HttpClient client = new HttpClient(new RefusingHandler { Refused = refused, InnerHandler = new HttpClientHandler() }) { BaseAddress = new Uri(Configuration.PlatformUrl) };
            client.DefaultRequestHeaders.Add(TokenHeader, Token);
            typeof(ApiCall).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Api, client);
        }

        private class RefusingHandler : DelegatingHandler
        {
            public Func<HttpRequestMessage, bool> Refused;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                return Refused(request) ? Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError) { Content = new StringContent("refused") }) : base.SendAsync(request, cancellationToken);
            }
        }

        public string ChunkFolderOf(int objectId)
        {
            return Path.Combine(AbstractMigration.ChunkFolder, "1_" + objectId);
        }

        public string[] Uploaded(int objectId)
        {
            string folder = Path.Combine(Folder, "uploads", objectId.ToString());
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray() : new string[0];
        }

        /// <summary>
        /// An uploaded file read back: a chunk list as it is, a chunk from the JSON in its zip.
        /// </summary>
        public JToken Read(int objectId, string fileName)
        {
            string path = Path.Combine(Folder, "uploads", objectId.ToString(), fileName);
            if (fileName.EndsWith(".chunkList"))
            {
                return JToken.Parse(File.ReadAllText(path));
            }
            using (ZipFile zip = new ZipFile(path))
            using (StreamReader reader = new StreamReader(zip.GetInputStream(zip[0])))
            {
                return JToken.Parse(reader.ReadToEnd());
            }
        }

        /// <summary>
        /// Every exported mail by its folder, parsed from the uploaded EML chunks.
        /// </summary>
        public List<KeyValuePair<string, MimeMessage>> Mails(int objectId)
        {
            List<KeyValuePair<string, MimeMessage>> mails = new List<KeyValuePair<string, MimeMessage>>();
            foreach (string file in Uploaded(objectId).Where(f => f.EndsWith(".emls") && !f.Contains("_count")))
            {
                JToken chunk = Read(objectId, file);
                foreach (string eml in chunk["Items"].Values<string>())
                {
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(eml)))
                    {
                        mails.Add(new KeyValuePair<string, MimeMessage>((string)chunk["FolderPath"], MimeMessage.Load(stream)));
                    }
                }
            }
            return mails;
        }

        public List<JToken> Items(int objectId, string extension)
        {
            return Uploaded(objectId).Where(f => f.EndsWith(extension) && !f.Contains("_count")).SelectMany(f => Read(objectId, f)["Items"]).ToList();
        }

        /// <summary>
        /// A NOTES_DATA folder with the sample directory and ID, and the given databases
        /// (file name, content), for the rest of the test.
        /// </summary>
        public void UseNotesData(params KeyValuePair<string, object>[] databases)
        {
            string folder = Path.Combine(Folder, "notesdata");
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(SampleData, "names.nsf.json"), Path.Combine(folder, "names.nsf.json"));
            File.Copy(Path.Combine(SampleData, "user.id"), Path.Combine(folder, "user.id"));
            foreach (KeyValuePair<string, object> database in databases)
            {
                File.WriteAllText(Path.Combine(folder, database.Key + ".json"), JsonConvert.SerializeObject(database.Value));
            }
            Environment.SetEnvironmentVariable("NOTES_DATA", folder);
        }

        public static KeyValuePair<string, object> Database(string file, object[] views, params object[] documents)
        {
            return new KeyValuePair<string, object>(file, new { Title = file, Views = views, Documents = documents });
        }

        /// <summary>
        /// A local database of the test's NOTES_DATA, read as the user's shared mailbox.
        /// </summary>
        public static LotusMailbox Shared(string file)
        {
            return new LotusMailbox { Email = Email, DominoServer = "", NSFFilePath = file };
        }

        public static object View(string name, params string[] noteIds)
        {
            return new { Name = name, Documents = noteIds };
        }

        public static object Document(string noteId, string parentUnid, params object[] items)
        {
            return new { NoteID = noteId, UniversalID = "UNID" + noteId, ParentDocumentUNID = parentUnid, Items = items };
        }

        public static object Item(string name, object values, string type = "Text")
        {
            return new { Name = name, Type = type, Values = values };
        }

        /// <summary>
        /// A mail document holding the raw MIME text as its Body.
        /// </summary>
        public static object Mail(string noteId, string subject, string body = "Hello")
        {
            string mime = $"From: jane.roe@example.com\r\nSubject: {subject}\r\nDate: Mon, 5 Jan 2026 09:15:00 +0100\r\nMessage-ID: <{noteId}@example.com>\r\nContent-Type: text/plain\r\n\r\n{body}";
            return Document(noteId, "", Item("Subject", subject), Item("Body", mime, "MIME_PART"));
        }
    }
}
