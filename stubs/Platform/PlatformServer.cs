// Stand-in for the migration platform that the agent polls and reports to. An HTTP server on
// 127.0.0.1 that keeps the jobs of a seed file in memory (status, failure flag, migration
// settings, ids already migrated), hands out Pending jobs, stores uploaded files under
// <uploads>/<ObjectId>/ and prints each trace and each status or flag change on its console.
// A request without the seed's token gets 401.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Platform
{
    public class PlatformJob
    {
        public int ObjectId { get; set; }
        public string SourceEmailAddress { get; set; }
        public string Status { get; set; } = "Pending";
        public string FailureFlag { get; set; } = "NotStarted";
        public JObject Settings { get; set; }
        public List<string> MailIds { get; set; } = new List<string>();
        public List<string> AppointementIds { get; set; } = new List<string>();
        public List<string> ContactIds { get; set; } = new List<string>();
    }

    public class PlatformState
    {
        public string TokenHeader { get; set; }
        public string Token { get; set; }
        public List<PlatformJob> Jobs { get; set; } = new List<PlatformJob>();
    }

    public class PlatformServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public PlatformState State { get; private set; }
        public string UploadFolder { get; private set; }

        /// <summary>
        /// Every trace received, as printed.
        /// </summary>
        public List<string> Traces { get; private set; } = new List<string>();

        public PlatformServer(int port, PlatformState state, string uploadFolder)
        {
            State = state;
            UploadFolder = uploadFolder;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            int code = 200;
            string answer;
            try
            {
                byte[] body;
                using (MemoryStream buffer = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
                if (context.Request.Headers[State.TokenHeader] != State.Token)
                {
                    code = 401;
                    answer = "Invalid token";
                }
                else
                {
                    lock (State)
                    {
                        answer = JsonConvert.SerializeObject(Route(context.Request.HttpMethod, path, body));
                    }
                }
            }
            catch (KeyNotFoundException ex)
            {
                code = 404;
                answer = ex.Message;
            }
            catch (Exception ex)
            {
                code = 400;
                answer = ex.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = code;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private object Route(string method, string[] path, byte[] body)
        {
            string route = method + " " + string.Join("/", path);
            switch (route)
            {
                case "POST api/agent/cleanup":
                    foreach (PlatformJob working in State.Jobs.Where(j => j.Status == "Working"))
                    {
                        SetStatus(working, "Pending");
                    }
                    return null;
                case "GET api/jobs/next":
                    PlatformJob next = State.Jobs.FirstOrDefault(j => j.Status == "Pending");
                    return next == null ? null : new { next.ObjectId, next.SourceEmailAddress };
                case "GET api/jobs/running":
                    return State.Jobs.Where(j => j.Status == "Working").Select(j => j.ObjectId).ToList();
                case "POST api/traces":
                    JObject log = JObject.Parse(Encoding.UTF8.GetString(body));
                    string line = $"[{log["ObjectId"]}] {log["Type"]} {log["Step"]}: {log["Message"]}";
                    if (!string.IsNullOrEmpty((string)log["Data"]))
                    {
                        line += " | " + log["Data"];
                    }
                    Traces.Add(line);
                    Console.WriteLine(line);
                    return null;
            }
            if (path.Length < 4 || path[1] != "jobs")
            {
                throw new KeyNotFoundException("No route " + route);
            }

            PlatformJob job = State.Jobs.FirstOrDefault(j => j.ObjectId.ToString() == path[2]);
            if (job == null)
            {
                throw new KeyNotFoundException("No job " + path[2]);
            }
            switch (method + " " + path[3])
            {
                case "POST status":
                    SetStatus(job, JsonConvert.DeserializeObject<string>(Encoding.UTF8.GetString(body)));
                    return null;
                case "POST stop":
                    SetStatus(job, "Stop");
                    return null;
                case "GET failureflag":
                    return job.FailureFlag;
                case "POST failureflag":
                    job.FailureFlag = JsonConvert.DeserializeObject<string>(Encoding.UTF8.GetString(body));
                    Console.WriteLine($"Job {job.ObjectId} failure flag: {job.FailureFlag}");
                    return null;
                case "GET settings":
                    return job.Settings;
                case "GET migrated":
                    switch (path.Length > 4 ? path[4] : "")
                    {
                        case "mails":
                            return job.MailIds;
                        case "calendars":
                            return job.AppointementIds;
                        case "contacts":
                            return job.ContactIds;
                    }
                    break;
                case "POST chunks":
                    if (path.Length > 4)
                    {
                        string folder = Path.Combine(UploadFolder, job.ObjectId.ToString());
                        Directory.CreateDirectory(folder);
                        File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(path[4])), body);
                        Console.WriteLine($"Job {job.ObjectId} uploaded {path[4]} ({body.Length} bytes)");
                        return new { Success = true };
                    }
                    break;
            }
            throw new KeyNotFoundException("No route " + route);
        }

        private void SetStatus(PlatformJob job, string status)
        {
            Console.WriteLine($"Job {job.ObjectId} ({job.SourceEmailAddress}) status: {job.Status} -> {status}");
            job.Status = status;
        }
    }
}
