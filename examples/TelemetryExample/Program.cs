using Evritra.Udc.TelemetrySdk;
using Evritra.Udc.TelemetrySdk.datasets;
using System;
using System.Collections.Generic;

namespace TelemetryExample
{
    /// <summary>
    /// Logs two item events and a device context under the folder given on the command line,
    /// then prints what it reads back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Takes the folder that stands for the UDC data folder.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: TelemetryExample.exe <folder>");
                return 1;
            }
            Environment.SetEnvironmentVariable("EVRITRA_UDC_DIRECTORY", args[0]);
            Guid datasetId = Guid.NewGuid();
            EventDataLogging logging = EventDataLogging.NewEventDataLogging();
            foreach (string itemName in new[] { "DeviceInit", "BatteryNearFull" })
            {
                logging.LogItemEvent(new ItemEvent
                {
                    DatasetId = datasetId,
                    DatasetName = "SystemPowerEvent",
                    ItemId = Guid.NewGuid(),
                    ItemName = itemName,
                    ItemTime = DateTime.Now,
                    ItemData = new Dictionary<string, object> { { "PowerMode", "AC" } }
                });
            }
            logging.LogDeviceContext(new DeviceContext { DeviceId = Environment.MachineName, DeviceContextId = Guid.NewGuid(), DeviceContextDatetime = DateTime.Now });

            logging.GetItemEvents(datasetId).ForEach(item => Console.WriteLine("ItemEvent: " + EventDataSerializer.JsonSerialize(item)));
            Console.WriteLine("DeviceContext: " + EventDataSerializer.JsonSerialize(logging.GetLastDeviceContext()));
            return 0;
        }
    }
}
