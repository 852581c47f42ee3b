/*
 * Plain data record for one log entry: what it concerns, its type, category, step, message and
 * data, when it happened, whether it was fatal, where it came from and whether it is a user log.
 */
using System;

namespace LotusNotesAgent
{
    public class Log
    {

        #region Properties

        public int ProjectId { get; set; }

        public int ObjectId { get; set; }

        public string Type { get; set; }

        public string Category { get; set; }

        public string Step { get; set; }

        public string Message { get; set; }

        public string Data { get; set; }

        public DateTime TimeStamp { get; set; }

        public bool IsFatal { get; set; }

        public string SourceLocation { get; set; }

        public bool UserLog { get; set; }

        #endregion

        #region constructors

        /// <summary>
        /// Leaves every property at its default: null strings, zero ids, false flags and
        /// DateTime.MinValue.
        /// </summary>
        public Log()
        {

        }

        #endregion
    }
}
