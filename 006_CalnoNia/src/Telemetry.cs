/*
 * Builds a fixed list of two sample telemetry item events and sends the first one through the
 * SDK's EventDataLogging. Each call to LogItemEvent rebuilds the list with PrepareData and obtains
 * a new logger, so no state carries over between calls apart from the shared dataset id.
 */
using System;
using System.Collections.Generic;
using Evritra.Udc.TelemetrySdk.datasets;
using Evritra.Udc.TelemetrySdk;

namespace CalnoNia
{
    public class Telemetry
    {
        /// <summary>
        /// Both sample events use this one dataset id, even though their DatasetName values differ.
        /// It is parsed once, when the class is first used.
        /// </summary>
        private static readonly Guid DATASET_ID = Guid.Parse("937F9CAE-8AF1-4E88-A690-61DD550E32D9");

        /// <summary>
        /// Builds the sample list anew on each call and logs only its element 0.
        /// </summary>
        public void LogItemEvent()
        {
            // PrepareData always returns two items, so index 0 cannot throw. Element 0 is the
            // DeviceInit event.
            ItemEvent itemEvent = PrepareData()[0];
            EventDataLogging eventDataLogging = EventDataLogging.NewEventDataLogging();
            // The event is passed by ref, so LogItemEvent may modify or replace itemEvent; the
            // local copy is not used again afterwards here.
            eventDataLogging.LogItemEvent(ref itemEvent);
        }

        /// <summary>
        /// The result depends on no instance state. Every call returns a new list holding the same
        /// two literal events.
        /// </summary>
        private List<ItemEvent> PrepareData()
        {
            const string sourceComponent = "udc/systempower";
            string[] arrayData = new string[2] { "arr_str1", "arr_str2" };
            // This dictionary and arrayData become values inside the first event's ItemData, so
            // that map mixes a string array, a nested dictionary and a plain string under object.
            Dictionary<string, string> kvData = new Dictionary<string, string>
            {
                { "key1", "value1" },
                { "key2", "value2" }
            };

            List<ItemEvent> items = new List<ItemEvent>
            {
                // 1st ItemEvent.
                new ItemEvent()
                {
                    // Source and DeviceContextId are identical in both events. The events differ
                    // in dataset name and context, item id, name, time and data.
                    Source = Guid.Parse("0F9C839C-B366-47FC-9251-97B675DC39BB"),
                    SourceComponent = sourceComponent,
                    SchemaVer = "2.0",
                    DeviceContextId = Guid.Parse("15DAFCC7-F134-4D0C-8BB3-81F1003AB798"),
                    DatasetId = DATASET_ID,
                    DatasetName = "SystemPowerEvent",
                    DatasetContextId = Guid.Parse("6670CF20-1C34-4636-A568-3A84C6393E47"),
                    ItemId = Guid.Parse("FC8782AC-7C54-4D27-9A21-E2B87D2A197B"),
                    ItemContextId = null,
                    ItemName = "DeviceInit",
                    ItemTime = DateTime.Parse("2020-03-04T10:04:00+08:00"),
                    ItemData = new Dictionary<string, object>
                    {
                        { "key1", arrayData },
                        { "key2", kvData },
                        { "PowerMode", "AC" }
                    }
                },
                //===============================================================
                // 2nd ItemEvent.
                new ItemEvent()
                {
                    Source = Guid.Parse("0F9C839C-B366-47FC-9251-97B675DC39BB"),
                    SourceComponent = "udc/battery",
                    SchemaVer = "2.0",
                    DeviceContextId = Guid.Parse("15DAFCC7-F134-4D0C-8BB3-81F1003AB798"),
                    DatasetId = DATASET_ID,
                    DatasetName = "BatteryEvent",
                    DatasetContextId = Guid.Parse("F4B88902-50D2-4540-A8AD-608B7083F610"),
                    ItemId = Guid.Parse("B1457E42-F597-471B-9754-D503D8AA1EDE"),
                    ItemContextId = null,
                    ItemName = "BatteryNearFull",
                    ItemTime = DateTime.Parse("2020-03-02T08:04:26+08:00"),
                    ItemData = new Dictionary<string, object>
                    {
                        { "AC/DC mode", "1" },
                        { "BatteryChargeRemaining", "95" }
                    }
                }
            };

            return items;
        }
    }
}
