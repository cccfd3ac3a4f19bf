/*
 * Holds one row of an event table: the id, the log_index string, the JSON data and the logtime, in
 * the column order that Database's queries read them.
 */
using System;

namespace Evritra.Udc.TelemetrySdk
{
    public class EventRecord
    {
        public int Id { get; set; }
        public string LogIndex { get; set; }
        public string Data { get; set; }
        public DateTime LogTime { get; set; }

        public EventRecord(int id, string logIndex, string data, DateTime logTime)
        {
            Id = id;
            LogIndex = logIndex;
            Data = data;
            LogTime = logTime;
        }
    }
}
