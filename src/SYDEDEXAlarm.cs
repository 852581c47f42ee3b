/*
 * Holds an alarm's action and its trigger offset, split into minutes and seconds, both zero until
 * set.
 */
using System;

namespace LotusNotesAgent
{
    [Serializable]
    public class SYDEDEXAlarm
    {
        #region Properties

        public string AlarmAction { get; set; }

        public int TriggerMinutes { get; set; }
        public int TriggerSeconds { get; set; }

        #endregion

        #region constructors

        public SYDEDEXAlarm()
        {
            this.TriggerMinutes = 0;
            this.TriggerSeconds = 0;

        }

        #endregion
    }

}
