using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LotusNotesAgent
{
    /// <summary>
    /// Client of the migration platform's API. Every request carries the agent's token in the
    /// header named by Security.Name. A failed call throws, except TraceMessage, which the callers
    /// use inside their own catch blocks.
    /// </summary>
    public class ApiCall
    {
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings { Converters = { new StringEnumConverter() } };
        private readonly HttpClient _client;

        public Configuration AppSettings { get; private set; }

        public ApiCall(Configuration appSettings)
        {
            AppSettings = appSettings;
            _client = new HttpClient { BaseAddress = new Uri(appSettings.PlatformUrl.TrimEnd('/') + "/") };
            _client.DefaultRequestHeaders.Add(appSettings.Security.Name, appSettings.Security.Token);
        }

        /// <summary>
        /// Puts jobs left Working by an earlier run back to Pending.
        /// </summary>
        public Task CleanupInvalidStates()
        {
            return Post("api/agent/cleanup", null);
        }

        /// <summary>
        /// The next Pending job, or null when there is none.
        /// </summary>
        public Task<LotusJob> GetNextJob()
        {
            return Get<LotusJob>("api/jobs/next");
        }

        /// <summary>
        /// Object ids of the jobs the platform still counts as Working.
        /// </summary>
        public Task<List<int>> GetRunningUsers()
        {
            return Get<List<int>>("api/jobs/running");
        }

        public Task UpdateMigrationStatus(int objectId, JobStatus status)
        {
            return Post($"api/jobs/{objectId}/status", status);
        }

        public Task StopMigration(int objectId)
        {
            return Post($"api/jobs/{objectId}/stop", null);
        }

        public Task<List<string>> LoadMailItems(int objectId)
        {
            return Get<List<string>>($"api/jobs/{objectId}/migrated/mails");
        }

        public Task<List<string>> LoadCalendarItems(int objectId)
        {
            return Get<List<string>>($"api/jobs/{objectId}/migrated/calendars");
        }

        public Task<List<string>> LoadContactItems(int objectId)
        {
            return Get<List<string>>($"api/jobs/{objectId}/migrated/contacts");
        }

        public Task<FailureFlag> GetFailureFlag(int objectId)
        {
            return Get<FailureFlag>($"api/jobs/{objectId}/failureflag");
        }

        public Task UpdateFailureFlag(int objectId, FailureFlag failureFlag)
        {
            return Post($"api/jobs/{objectId}/failureflag", failureFlag);
        }

        public Task<LotusMigrationSettings> GetMigrationSettings(int objectId)
        {
            return Get<LotusMigrationSettings>($"api/jobs/{objectId}/settings");
        }

        /// <summary>
        /// Writes the message on the console and posts it to the platform. A failed post is
        /// written on the console and not thrown.
        /// </summary>
        public async Task TraceMessage(int objectId, Level level, string category, string step, string message, string data)
        {
            Console.WriteLine(string.IsNullOrEmpty(data) ? message : message + " : " + data);
            try
            {
                Log log = new Log
                {
                    ProjectId = AppSettings.ProjectId,
                    ObjectId = objectId,
                    Type = level.ToString(),
                    Category = category,
                    Step = step,
                    Message = message,
                    Data = data,
                    TimeStamp = DateTime.UtcNow
                };
                await Post("api/traces", log).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error sending trace to platform : " + (ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Sends one file under its own name. False, with the platform's answer in message, when
        /// the platform refuses it.
        /// </summary>
        public bool UploadChunk(int objectId, string filePath, out string message)
        {
            string fileName = filePath.Substring(filePath.LastIndexOfAny(new[] { '/', '\\' }) + 1);
            using (ByteArrayContent content = new ByteArrayContent(File.ReadAllBytes(filePath)))
            {
                HttpResponseMessage response = _client.PostAsync($"api/jobs/{objectId}/chunks/{Uri.EscapeDataString(fileName)}", content).Result;
                message = response.Content.ReadAsStringAsync().Result;
                return response.IsSuccessStatusCode;
            }
        }

        private async Task<T> Get<T>(string path)
        {
            HttpResponseMessage response = await _client.GetAsync(path).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            return JsonConvert.DeserializeObject<T>(json, _jsonSettings);
        }

        private async Task Post(string path, object body)
        {
            StringContent content = new StringContent(JsonConvert.SerializeObject(body, _jsonSettings), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _client.PostAsync(path, content).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }
    }
}
