using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace LotusNotesAgent
{
    /// <summary>
    /// Base of the chunk files uploaded to the platform. Each file is a zip holding the chunk as
    /// JSON, named "{chunkPrefixName}_{index or count or folders}{extension of its kind}".
    /// </summary>
    public abstract class MigrationChunk
    {
        public enum Types
        {
            EMLS,
            FOLDERS,
            APPOINTMENTS,
            CONTACTS
        }

        public int ProjectId { get; set; }
        public int ObjectId { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public Types Type { get; set; }

        protected MigrationChunk(int projectId, int objectId, Types type)
        {
            ProjectId = projectId;
            ObjectId = objectId;
            Type = type;
        }

        /// <summary>
        /// ".emls", ".folders", ".appointments" or ".contacts".
        /// </summary>
        public static string GetMigrationTypeExt(Types type)
        {
            return "." + type.ToString().ToLower();
        }

        public void SaveToZip(string folderPrefix, string chunkPrefixName, int index)
        {
            Save(folderPrefix, chunkPrefixName, index.ToString(), this);
        }

        /// <summary>
        /// Writes how many items of this kind the mailbox holds.
        /// </summary>
        public void SaveCount(string folderPrefix, string chunkPrefixName, long count)
        {
            Save(folderPrefix, chunkPrefixName, "count", new { ProjectId, ObjectId, Type = Type.ToString(), Count = count });
        }

        protected void Save(string folderPrefix, string chunkPrefixName, string suffix, object content)
        {
            string fileName = $"{chunkPrefixName}_{suffix}{GetMigrationTypeExt(Type)}";
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content));
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(folderPrefix + fileName)))
            {
                zip.PutNextEntry(new ZipEntry(fileName + ".json"));
                zip.Write(json, 0, json.Length);
            }
        }
    }
}
