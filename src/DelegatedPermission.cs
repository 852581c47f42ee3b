/*
 * Records which users hold which access rights on a folder path. The ETag is left out of JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LotusNotesAgent
{
    public class DelegatedPermission
    {
        public List<string> Users { get; set; }

        public string FolderPath { get; set; }

        public AccessRights UserRights { get; set; }

        string _eTag;


        [JsonIgnore]
        public string ETag
        {
            get { return _eTag; }
            // Every double quote is stripped, so a quoted tag such as "\"12\"" is stored as 12.
            set { _eTag = value.Replace("\"", ""); }
        }


        public DelegatedPermission()
        {
            this.Users = new List<string>();
        }
    }

}
