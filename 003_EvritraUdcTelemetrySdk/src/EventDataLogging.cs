/*
 * Stores telemetry objects as JSON rows in per-type SQLite tables and reads them back. Each Log
 * method serializes its item and picks a file from the item's type name and dataset id through
 * GetDbPath. If that file has grown past the size limit, it is trimmed to its newest rows before
 * one row is inserted. The Get methods resolve the same path, or the cloned copy when
 * SourceType.Copy is asked for, open it read-only, and either filter by date or take the highest
 * id. They deserialize the data column back to the requested type, and yield an empty list or a
 * default value when a file is missing or fails validation.
 */
using Evritra.Udc.Common;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace Evritra.Udc.TelemetrySdk
{
    public class EventDataLogging
    {
        /// <summary>
        /// Folder for the writable .sqlite3 files, and also the default folder for reads.
        /// </summary>
        private readonly string _sourceDbDirectory;
        /// <summary>
        /// Folder for the ML_*.dat copies read with SourceType.Copy; nothing in this class writes
        /// them.
        /// </summary>
        private readonly string _clonedDbDirectory;
        public static EventDataLogging NewEventDataLogging()
        {
            string dbPath = Utility.GetDBPathByProcessRole();
            string cloneDbPath = Utility.ClonedDBPath;

            return NewEventDataLogging(dbPath, cloneDbPath);
        }
        internal static EventDataLogging NewEventDataLogging(string sourceDbDirectory, string clonedDbDirectory)
        {
            var eventDataLogging = new EventDataLogging(sourceDbDirectory, clonedDbDirectory);
            if (!Directory.Exists(sourceDbDirectory))
            {
                Directory.CreateDirectory(sourceDbDirectory);
            }
            // The clone folder is only created when the process runs elevated; otherwise a missing
            // folder stays missing.
            if (!Directory.Exists(clonedDbDirectory))
            {
                if (ProcessIdentity.IsProcessRunUnderElevatedRole.Value)
                {
                    Directory.CreateDirectory(clonedDbDirectory);
                }
            }

            return eventDataLogging;
        }
        private EventDataLogging(string sourceDbDirectory, string clonedDbDirectory)
        {
            _sourceDbDirectory = sourceDbDirectory;
            _clonedDbDirectory = clonedDbDirectory;
        }

        public void EnableAndConfigLogger(Logger.Configuration configuration)
        {
            Logger.Setup(configuration);
        }

        private string GetDbPath(Guid datasetId, string tableName, SourceType sourceType = SourceType.Source, string dbFolder = null)
        {
            // Example: for dataset G and table ItemEvent, the source path is
            // <source>/G_ItemEvent.sqlite3 and the copy path is <clone>/ML_G_ItemEvent.dat. With
            // Guid.Empty the prefix is dropped, giving DeviceContext.sqlite3 for the device
            // context.
            string dbName = tableName ?? "";
            if (Guid.Empty != datasetId)
            {
                dbName = $"{datasetId}_{dbName}";
            }
            // The ?? operator binds tighter than ?:, so dbFolder only replaces the source folder,
            // and a Copy path always uses the clone folder.
            string path = sourceType == SourceType.Copy ? _clonedDbDirectory : dbFolder ?? _sourceDbDirectory;
            dbName = sourceType == SourceType.Copy ? $"ML_{dbName}.dat" : $"{dbName}.sqlite3";

            return Path.Combine(path, dbName);
        }

        /// <summary>
        /// A dataset-less read opens the file its write path names. If that file is missing it
        /// returns null, as a dataset read does.
        /// </summary>
        private Database GetDatabaseForRead(Guid datasetId, string tableName, SourceType sourceType = SourceType.Source)
        {
            string dbPath = null;
            if (datasetId == Guid.Empty)
            {
                // Context tables without a dataset have no shared-folder fallback.
                dbPath = GetDbPath(datasetId, tableName, sourceType);
                if (!File.Exists(dbPath))
                {
                    Logger.Log(Logger.LogSeverity.Warning, "Can not find device context " + dbPath);
                    return null;
                }
            }
            else
            {
                dbPath = GetDbPath(datasetId, tableName, sourceType);
                if (!File.Exists(dbPath))
                {
                    // Only an elevated process may look for the file in the shared folder.
                    if (!ProcessIdentity.IsProcessRunUnderElevatedRole.Value)
                    {
                        Logger.Log(Logger.LogSeverity.Warning, $"process does not run under elevated role, can not read: {dbPath}");
                        return null;
                    }
                    //from share directory again
                    dbPath = GetDbPath(datasetId, tableName, sourceType, Utility.SharedDBPath);
                    if (!File.Exists(dbPath))
                    {
                        Logger.Log(Logger.LogSeverity.Warning, $"database file {dbPath} does not exist");
                        return null;
                    }
                }
            }

            // Read-only mode skips the size check, but an integrity failure still rebuilds the
            // file as empty.
            var database = Database.NewDatabase(dbPath, true);
            if(database != null)
            {
                // Creating the table keeps later SELECTs from failing on a fresh or rebuilt file.
                // Because of IF NOT EXISTS, whichever runs first, this DATE default or the write
                // path's DATETIME default, defines the column.
                string sql = "CREATE TABLE IF NOT EXISTS " + tableName + "(id INTEGER PRIMARY KEY AUTOINCREMENT, log_index LOGNGVARCHAR, data TEXT NOT NULL, logtime DATE DEFAULT (DATE('NOW', 'localtime')))";
                database.ExecuteNonQuery(sql);
            }

            return database;

        }

        /// <summary>
        /// Keeps only the 20 newest rows of an oversized file. It reads them, empties the file in
        /// place, and writes them back with their original ids.
        /// </summary>
        private void ReCreateDbWithLastItems(string dbPath, string tableName)
        {
            var lastItems = new List<EventRecord>(); 
            Database database = Database.NewDatabase(dbPath, true);
            if (database != null)
            {
                string sql = "SELECT * FROM " + tableName + " ORDER BY id DESC LIMIT 20";
                lastItems = database.ExecuteQuery(sql);
            }

            // With no rows to keep, the file is left untouched, so a file still over the limit
            // makes the following NewDatabase call in GetDatabaseForWrite return null.
            if (lastItems == null || lastItems.Count == 0)
            {
                Logger.Log(Logger.LogSeverity.Warning, $"get last 20 record return null or 0 record");
                return;
            }

            // Truncates the file to zero bytes instead of deleting it. FileShare.ReadWrite lets
            // the truncation coexist with other open handles to the file.
            using (FileStream fs = new FileStream(dbPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                fs.SetLength(0);
                fs.Close();
            }

            Database db = Database.NewDatabase(dbPath, false);
            // The query returned the rows newest first, so reversing them reinserts oldest first
            // and the ids rise in the same order as before.
            lastItems.Reverse();
            lastItems.ForEach(record =>
            {
                string sql = "CREATE TABLE IF NOT EXISTS " + tableName + "(id INTEGER PRIMARY KEY AUTOINCREMENT, log_index LOGNGVARCHAR, data TEXT NOT NULL, logtime DATE DEFAULT (DATE('NOW', 'localtime')))";
                db.ExecuteNonQuery(sql);

                // Inserting the explicit id keeps record ids unchanged, so AUTOINCREMENT continues
                // above the highest kept id.
                string sql_insert = @"INSERT INTO " + tableName + "(id, log_index, data, logtime) VALUES(@id, @log_index, @data, @logtime)";
                // The stored time is rewritten with a local offset, in the same format LogEvent
                // uses.
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "@id", record.Id },
                    { "@log_index", record.LogIndex },
                    { "@data", record.Data },
                    { "@logtime", DateTime.SpecifyKind(record.LogTime, DateTimeKind.Local).ToString("yyyy-MM-ddTHH:mm:ssK") }
                };
                db.ExecuteNonQueryWithParameters(sql_insert, parameters);
            });

        }

        private Database GetDatabaseForWrite(Guid datasetId, string tableName)
        {
            string dbPath = GetDbPath(datasetId, tableName);
            // A trim failure is only logged. The write still proceeds, and NewDatabase then
            // decides whether the file is usable.
            if (Database.IsMaxLimitReached(dbPath))
            {
                try
                {
                    ReCreateDbWithLastItems(dbPath, tableName);

                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Warning, "Exception in ReCreateDbWithLastItems: " + ex.Message);
                }
            }

            // Null here when the file is still over the limit, and LogEvent then drops the item.
            var database = Database.NewDatabase(dbPath, false);
            if (database != null)
            {
                string sql = "CREATE TABLE IF NOT EXISTS " + tableName + "(id INTEGER PRIMARY KEY AUTOINCREMENT, log_index LOGNGVARCHAR, data TEXT NOT NULL, logtime DATETIME DEFAULT (DATETIME('NOW', 'localtime')))";
                database.ExecuteNonQuery(sql);
            }
            return database;
        }

        private void LogEvent<T>(Guid datasetId, T item)
        {
            // The table name is the item type's short name, for example ItemEvent, and it also
            // names the file.
            string tableName = typeof(T).Name;
            Database database = GetDatabaseForWrite(datasetId, tableName);
            if (database == null)
            {
                Logger.Log(Logger.LogSeverity.Error, $"could not get database when log event of dataset {datasetId}");
                return;
            }
            // Each row gets a fresh upper-case GUID as its log_index.
            string logIndex = Guid.NewGuid().ToString().ToUpper();
            string data = EventDataSerializer.JsonSerialize(item);
            // Local time with its UTC offset; the K specifier emits the offset for local DateTime
            // values.
            string time = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ssK");
            string sql = @"INSERT INTO " + tableName + "(log_index, data, logtime) VALUES(@log_index, @data, @logtime)";
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "@log_index", logIndex },
                { "@data", data },
                { "@logtime", time }
            };
            database.ExecuteNonQueryWithParameters(sql, parameters);
        }

        public void LogItemEvent(in datasets.ItemEvent itemEvent)
        {
            LogEvent(itemEvent.DatasetId, itemEvent);
        }
        public void LogGlobalContext(in datasets.GlobalContext globalContext)
        {
            // Global and device contexts pass Guid.Empty, so each type is kept in a single file
            // without a dataset prefix.
            LogEvent(Guid.Empty, globalContext);
        }
        public void LogDeviceContext(in datasets.DeviceContext deviceContext)
        {
            LogEvent(Guid.Empty, deviceContext);
        }
        public void LogDatasetContext(in datasets.DatasetContext datasetContext)
        {
            LogEvent(datasetContext.DatasetId, datasetContext);
        }
        public void LogItemContext(in datasets.ItemContext itemContext)
        {
            LogEvent(itemContext.DatasetId, itemContext);
        }

        /// <summary>
        /// Without dates, the overload below uses the full date range.
        /// </summary>
        private List<T> GetEvents<T>(Guid datasetId, SourceType sourceType = SourceType.Source)
        {
            return GetEvents<T>(datasetId, null, null, sourceType);
        }

        private List<T> GetEvents<T>(Guid datasetId, Date startDate, Date stopDate, SourceType sourceType = SourceType.Source)
        {
            var eventDatas = new List<T>();
            string tableName = typeof(T).Name;
            Database database = GetDatabaseForRead(datasetId, tableName, sourceType);
            if (database == null)
            {
                Logger.Log(Logger.LogSeverity.Error, $"could not get database when get events of dataset {datasetId}");
                return eventDatas;
            }

            // Missing bounds are replaced with the widest possible dates, so the BETWEEN clause
            // needs no special case. BETWEEN includes both end dates.
            if (startDate == null)
            {
                startDate = Date.Parse("0001-01-01");
            }
            if (stopDate == null)
            {
                stopDate = Date.Parse("9999-12-31");
            }

            // Only the date part of logtime is compared, so a stop date includes every entry
            // logged on that day.
            string sql = string.Format(@"SELECT * FROM {0} WHERE DATE(logtime) BETWEEN DATE(@startDate) AND DATE(@stopDate);", tableName);
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "@startDate", startDate.ToString() },
                { "@stopDate", stopDate.ToString() }
            };
            // The data column of each matched row is deserialized to T, in the order the query
            // returns the rows.
            database.ExecuteQuery(sql, parameters).ForEach(record =>
            {
                eventDatas.Add(EventDataSerializer.JsonDeserialize<T>(record.Data));
            });
            return eventDatas;
        }

        public List<datasets.GlobalContext> GetGlobalContexts(SourceType sourceType = SourceType.Source)
        {
            return GetEvents<datasets.GlobalContext>(Guid.Empty, sourceType);
        }
        public List<datasets.DeviceContext> GetDevicContexts(SourceType sourceType = SourceType.Source)
        {
            return GetEvents<datasets.DeviceContext>(Guid.Empty, sourceType);
        }
        public List<datasets.DatasetContext> GetDatasetContexts(Guid datasetId, Date startDate = null, Date stopDate = null, SourceType sourceType = SourceType.Source)
        {
            return GetEvents<datasets.DatasetContext>(datasetId, startDate, stopDate, sourceType);
        }

        public List<datasets.ItemEvent> GetItemEvents(Guid datasetId, Date startDate = null, Date stopDate = null, SourceType sourceType = SourceType.Source)
        {
            return GetEvents<datasets.ItemEvent>(datasetId, startDate, stopDate, sourceType);
        }
        public List<datasets.ItemContext> GetItemContexts(Guid datasetId, SourceType sourceType = SourceType.Source)
        {
            return GetEvents<datasets.ItemContext>(datasetId, sourceType);
        }

        private T GetLast<T>(Guid datasetId, SourceType sourceType = SourceType.Source)
        {
            string tableName = typeof(T).Name;
            Database database = GetDatabaseForRead(datasetId, tableName, sourceType);
            if (database == null)
            {
                Logger.Log(Logger.LogSeverity.Error, $"could not get database when get last record of dataset {datasetId}");
                return default(T);
            }

            // The highest id is the most recently inserted row, since AUTOINCREMENT never reuses
            // ids.
            string sql = "SELECT * FROM " + tableName + " ORDER BY id DESC LIMIT 1";
            List<EventRecord> dataList = database.ExecuteQuery(sql);

            // An empty table yields default(T), as does a missing or invalid file above.
            if (dataList == null || dataList.Count == 0)
            {
                Logger.Log(Logger.LogSeverity.Warning, $"get last record of dataset {datasetId} return null or 0 record");
                return default(T);
            }

            return EventDataSerializer.JsonDeserialize<T>(dataList[0].Data);
        }

        public datasets.ItemEvent GetLastItemEvent(Guid datasetId, SourceType sourceType = SourceType.Source)
        {
            return GetLast<datasets.ItemEvent>(datasetId, sourceType);
        }
        public datasets.DatasetContext GetLastDatasetContext(Guid datasetId, SourceType sourceType = SourceType.Source)
        {
            return GetLast<datasets.DatasetContext>(datasetId, sourceType);
        }
        public datasets.ItemContext GetLastItemContext(Guid datasetId, SourceType sourceType = SourceType.Source)
        {
            return GetLast<datasets.ItemContext>(datasetId, sourceType);
        }
        public datasets.GlobalContext GetLastGlobalContext(SourceType sourceType = SourceType.Source)
        {
            return GetLast<datasets.GlobalContext>(Guid.Empty, sourceType);
        }
        public datasets.DeviceContext GetLastDeviceContext(SourceType sourceType = SourceType.Source)
        {
            return GetLast<datasets.DeviceContext>(Guid.Empty, sourceType);
        }
    }
}
