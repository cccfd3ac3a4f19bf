/*
 * Wraps one SQLite file path. NewDatabase builds the object and runs ValidateDatabaseFile, which
 * creates a missing file and rejects an oversized one unless in read-only mode. It also deletes
 * and recreates a file that fails SQLite's integrity check. The query and non-query methods each
 * open a fresh connection from the stored connection string, run one statement and dispose the
 * connection, so no connection is shared between calls. The query methods map each row to an
 * EventRecord by column position, so they expect the id, log_index, data, logtime column order of
 * the event tables.
 */
using Evritra.Udc.Common;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace Evritra.Udc.TelemetrySdk
{
    public class Database
    {
        private string ConnectionString { get; }
        private string DbPath { get; }

        /// <summary>
        /// Compared against whole megabytes in IsMaxLimitReached, not against bytes.
        /// </summary>
        private static readonly long MaximumFileSize = 1024; // 1024 MB

        /// <summary>
        /// Returns null when validation fails. In read-only mode the size limit is not enforced,
        /// but a corrupt file is still rebuilt.
        /// </summary>
        public static Database NewDatabase(string dbPath, bool readOnlyMode)
        {
            Database newSqliteDatabase = new Database(dbPath);
            if (!newSqliteDatabase.ValidateDatabaseFile(readOnlyMode))
            {
                return null;
            }

            return newSqliteDatabase;
        }

        public static bool IsMaxLimitReached(string dbPath)
        {
            bool ret = false;

            // A missing file counts as under the limit.
            if (File.Exists(dbPath))
            {
                // Integer division drops the remainder. A 1024.9 MB file gives 1024, which is not
                // over the limit, while a file of 1025 MB or more is.
                long file_size_mb = (new FileInfo(dbPath)).Length / (1024 * 1024);
                if (file_size_mb > MaximumFileSize)
                {
                    Logger.Log(Logger.LogSeverity.Error, $"database file size exceeds {MaximumFileSize} MB");
                    ret = true;
                }
            }

            return ret;
        }

        public bool ValidateDatabaseFile(bool readOnlyMode)
        {
            // A brand new file skips both the size check and the integrity check.
            if (!File.Exists(DbPath))
            {
                //in this context, we have to self create the database file
                CreateDbIfNotExists();
                return true;
            }

            if (!readOnlyMode && IsMaxLimitReached(DbPath))
            {
                Logger.Log(Logger.LogSeverity.Error, $"database file size exceeds {MaximumFileSize} MB");
                return false;
            }

            // A failed check triggers Reconstruct, which discards the file's contents. False is
            // returned only if that file cannot be deleted.
            if (!IntegrityCheck())
            {
                if (!Reconstruct())
                {
                    return false;
                }
            }

            return true;
        }

        internal Database(string dbPath)
        {
            DbPath = dbPath;
            // The URI form opens the file at dbPath. Opening a connection to a missing file
            // creates it, which CreateDbIfNotExists and Reconstruct rely on.
            ConnectionString = $"URI=file:{dbPath};Version=3;";
        }

        private void CreateDbIfNotExists()
        {
            if (!File.Exists(DbPath))
            {
                Logger.Log(Logger.LogSeverity.Information, $"not exist database file {DbPath}, try to create it");
                using (var connection = new SQLiteConnection(ConnectionString))
                {
                    connection.Open();
                    Logger.Log(Logger.LogSeverity.Information, "database file created");
                }
            }
        }

        public bool IntegrityCheck()
        {
            // Opening the connection sits outside the try, so a failure to open propagates to the
            // caller instead of returning false.
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand("PRAGMA integrity_check", connection))
                {
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            // Only the first row is read. SQLite reports a healthy file as a
                            // single row holding "ok", and otherwise returns rows describing
                            // problems, of which only the first is logged here.
                            if (reader.Read())
                            {
                                string result = reader.GetString(0);
                                if ("ok" == result)
                                {
                                    return true;
                                }

                                Logger.Log(Logger.LogSeverity.Error, $"integrity check: sqlite database {DbPath} error: {result}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.LogSeverity.Error, $"integrity check: sqlite databse {DbPath} throw exception: {ex.Message}");
                    }
                }
            }
            return false;
        }
        public bool Reconstruct()
        {
            if (File.Exists(DbPath))
            {
                try
                {
                    // Deleting and then opening a connection leaves an empty database with no
                    // tables, so callers recreate their tables with CREATE TABLE IF NOT EXISTS.
                    File.Delete(DbPath);
                }
                catch (Exception ex)
                {
                    Logger.Log(Logger.LogSeverity.Error, $"reconstruct database file failed: {ex.Message}");
                    return false;
                }
            }

            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                return true;
            }
        }

        /// <summary>
        /// Reads result columns by position as an integer id, two strings and a date-time, which is
        /// the event table layout. Returns an empty list when no rows match.
        /// </summary>
        public List<EventRecord> ExecuteQuery(string statement)
        {
            var result = new List<EventRecord>();
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(statement, connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int id = reader.GetInt32(0);
                            string logIndex = reader.GetString(1);
                            string data = reader.GetString(2);
                            DateTime logtime = reader.GetDateTime(3);

                            var eventRecord = new EventRecord(id, logIndex, data, logtime);
                            result.Add(eventRecord);
                        }
                    }
                }
            }
            return result;
        }

        internal List<EventRecord> ExecuteQuery(string statement, Dictionary<string, object> parameters)
        {
            var result = new List<EventRecord>();
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(statement, connection))
                {
                    foreach (var pair in parameters)
                    {
                        command.Parameters.AddWithValue(pair.Key, pair.Value);
                    }
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int id = reader.GetInt32(0);
                            string logIndex = reader.GetString(1);
                            string data = reader.GetString(2);
                            DateTime logtime = reader.GetDateTime(3);

                            result.Add(new EventRecord(id, logIndex, data, logtime));
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Used for schema statements such as CREATE TABLE IF NOT EXISTS, and any SQLite error
        /// propagates to the caller.
        /// </summary>
        public void ExecuteNonQuery(string statement)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(statement, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Binds every dictionary entry by name before executing, so values travel as parameters
        /// rather than as part of the SQL text.
        /// </summary>
        public void ExecuteNonQueryWithParameters(string statement, Dictionary<string, object> parameters)
        {
            using (var connection = new SQLiteConnection(ConnectionString))
            {
                connection.Open();
                using (var command = new SQLiteCommand(statement, connection))
                {
                    foreach (var pair in parameters)
                    {
                        command.Parameters.AddWithValue(pair.Key, pair.Value);
                    }
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
