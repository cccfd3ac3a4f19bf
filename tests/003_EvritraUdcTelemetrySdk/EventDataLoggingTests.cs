using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evritra.Udc.Common;
using Evritra.Udc.TelemetrySdk;
using Evritra.Udc.TelemetrySdk.datasets;
using Xunit;

namespace Evritra.Udc.TelemetrySdk.Tests
{
    public class EventDataLoggingTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temp folder; Dispose deletes it recursively, so no
        /// database file carries over between tests.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "udc-tests-" + Guid.NewGuid().ToString("N"));
        private readonly Guid _datasetId = Guid.NewGuid();
        private readonly EventDataLogging _logging;

        public EventDataLoggingTests()
        {
            // The variable is set before NewEventDataLogging, and the tests expect every database
            // file to be created under this folder.
            Environment.SetEnvironmentVariable("EVRITRA_UDC_DIRECTORY", _folder);
            _logging = EventDataLogging.NewEventDataLogging();
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private ItemEvent NewItemEvent(string itemName)
        {
            return new ItemEvent
            {
                DatasetId = _datasetId,
                ItemId = Guid.NewGuid(),
                ItemName = itemName,
                ItemTime = new DateTime(2020, 3, 4, 10, 4, 0),
                ItemData = new Dictionary<string, object> { { "PowerMode", "AC" } }
            };
        }

        private string ItemEventFile()
        {
            // Single() throws on zero or several matches, so any lookup also checks that item
            // events go to exactly one file.
            return Directory.GetFiles(_folder, "*_ItemEvent.sqlite3", SearchOption.AllDirectories).Single();
        }

        [Fact]
        public void EachKind_LoggedThenReadBack()
        {
            var itemEvent = NewItemEvent("DeviceInit");
            var datasetContext = new DatasetContext { DatasetId = _datasetId, DatasetContextId = Guid.NewGuid(), DatasetName = "SystemPowerEvent" };
            var itemContext = new ItemContext { DatasetId = _datasetId, ItemId = Guid.NewGuid(), ItemName = "DeviceInit" };
            var globalContext = new GlobalContext { GlobalContextId = Guid.NewGuid(), ItemData = new Dictionary<string, string> { { "key1", "value1" } } };
            var deviceContext = new DeviceContext { DeviceId = "device", DeviceContextId = Guid.NewGuid() };

            _logging.LogItemEvent(itemEvent);
            _logging.LogDatasetContext(datasetContext);
            _logging.LogItemContext(itemContext);
            _logging.LogGlobalContext(globalContext);
            _logging.LogDeviceContext(deviceContext);

            // Assert.Equal compares arrays element by element with Equals, so each record read
            // back must be value-equal to the one logged, not the same instance.
            Assert.Equal(new[] { itemEvent }, _logging.GetItemEvents(_datasetId));
            Assert.Equal(new[] { datasetContext }, _logging.GetDatasetContexts(_datasetId));
            Assert.Equal(new[] { itemContext }, _logging.GetItemContexts(_datasetId));
            Assert.Equal(new[] { globalContext }, _logging.GetGlobalContexts());
            Assert.Equal(new[] { deviceContext }, _logging.GetDevicContexts());
        }

        [Fact]
        public void EqualContexts_HashAlike()
        {
            Func<GlobalContext> global = () => new GlobalContext
            {
                DeviceInfo = new DeviceInfo { DeviceExtensionkeyvalue = new List<string> { "key1=value1" } },
                AppInfo = new List<AppInfo> { new AppInfo { AppId = "app" } },
                ItemData = new Dictionary<string, string> { { "key1", "value1" } }
            };
            Func<SchemaInfo> schema = () => new SchemaInfo { ExtensionKeyvalue = new Dictionary<string, string> { { "key1", "value1" } } };

            // Two separately built contexts with the same list and dictionary contents must hash
            // and compare equal, or the set would hold two entries.
            Assert.Single(new HashSet<GlobalContext> { global(), global() });
            Assert.Single(new HashSet<SchemaInfo> { schema(), schema() });
        }

        [Fact]
        public void ItemEvents_FilteredByLogDay()
        {
            _logging.LogItemEvent(NewItemEvent("DeviceInit"));
            // The filter uses the UTC day the event was logged, not ItemTime. That is why an event
            // stamped 2020-03-04 is missing from the March 2020 range.
            Date today = Date.Parse(DateTime.UtcNow.ToString("yyyy-MM-dd"));

            Assert.Single(_logging.GetItemEvents(_datasetId, today, today));
            Assert.Empty(_logging.GetItemEvents(_datasetId, Date.Parse("2020-03-01"), Date.Parse("2020-03-31")));
        }

        [Fact]
        public void GetLast_ReturnsNewestOrNull()
        {
            Assert.Null(_logging.GetLastItemEvent(_datasetId));
            Assert.Null(_logging.GetLastDeviceContext());

            _logging.LogItemEvent(NewItemEvent("DeviceInit"));
            _logging.LogItemEvent(NewItemEvent("BatteryNearFull"));
            _logging.LogDeviceContext(new DeviceContext { DeviceId = "first" });
            _logging.LogDeviceContext(new DeviceContext { DeviceId = "second" });

            Assert.Equal("BatteryNearFull", _logging.GetLastItemEvent(_datasetId).ItemName);
            Assert.Equal("second", _logging.GetLastDeviceContext().DeviceId);
        }

        [Fact]
        public void OversizedFile_KeepsLastTwentyRecords()
        {
            // Twenty-five records before the file is grown, so trimming has older rows to drop.
            for (int i = 0; i < 25; i++)
            {
                _logging.LogItemEvent(NewItemEvent("Item" + i));
            }
            using (var file = new FileStream(ItemEventFile(), FileMode.Open))
            {
                // This only extends the file to 1025 MiB, just over 1 GiB, without adding rows,
                // which pushes it past the size limit.
                file.SetLength(1025L * 1024 * 1024);
            }

            _logging.LogItemEvent(NewItemEvent("Item25"));

            // The newest twenty old records (Item5..Item24) plus the new Item25 give Range(5, 21).
            Assert.Equal(Enumerable.Range(5, 21).Select(i => "Item" + i), _logging.GetItemEvents(_datasetId).Select(e => e.ItemName));
            // After trimming, the file is back under the limit.
            Assert.False(Database.IsMaxLimitReached(ItemEventFile()));
        }

        [Fact]
        public void CorruptFile_RebuiltAndLogged()
        {
            string logFolder = Path.Combine(_folder, "log");
            // Error severity is enough for the integrity-check message that is asserted on below.
            _logging.EnableAndConfigLogger(new Logger.Configuration { LogPath = logFolder, LogSeverity = Logger.LogSeverity.Error, FileSizeRollOverKb = 1024 });
            _logging.LogItemEvent(NewItemEvent("DeviceInit"));
            // Text overwrites the file, so it no longer opens as an SQLite database.
            File.WriteAllText(ItemEventFile(), "not a database");

            // A corrupt file reads as empty instead of throwing, and the next write goes to a
            // rebuilt file.
            Assert.Empty(_logging.GetItemEvents(_datasetId));
            _logging.LogItemEvent(NewItemEvent("BatteryNearFull"));

            Assert.Equal("BatteryNearFull", _logging.GetLastItemEvent(_datasetId).ItemName);
            Assert.Contains("integrity check", File.ReadAllText(Path.Combine(logFolder, "telemetrysdk.log")));
        }
    }
}
