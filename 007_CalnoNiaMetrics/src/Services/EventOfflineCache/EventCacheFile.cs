/*
 * Keeps events that could not be sent in a folder, one Base64 line per event in the data file,
 * while the index file counts how many leading lines were already sent. ReadEventsFromCache
 * remembers the index it started from, so a following UpdateIndexFile(n) moves the index n lines
 * past that point, and ClearCache deletes both files once everything is sent. Each cache operation
 * takes _lock, so adds, reads and index writes on one instance do not interleave.
 */
using CalnoNia.Metrics.Common.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CalnoNia.Metrics.Services.EventOfflineCache
{
    /// <summary>
    /// Offline event cache in a folder: EventCache.dat holds one event a line (Base64, so an event
    /// may hold line breaks), EventCache.idx the number of lines already sent.
    /// </summary>
    internal sealed class EventCacheFile : IEventCacheProvider
    {
        private readonly string _folder;
        private readonly string _cacheFile;
        private readonly string _indexFile;
        private readonly object _lock = new object();
        /// <summary>
        /// Index the last ReadEventsFromCache started from; if it was 3 and two events were then
        /// sent, UpdateIndexFile(2) writes 5.
        /// </summary>
        private int _readStart;

        /// <summary>
        /// Keeps the cache in the given folder, which is created on the first add.
        /// </summary>
        internal EventCacheFile(string folder)
        {
            _folder = folder;
            _cacheFile = Path.Combine(folder, "EventCache.dat");
            _indexFile = Path.Combine(folder, "EventCache.idx");
        }

        public bool CacheHasData
        {
            get
            {
                lock (_lock)
                {
                    // With 5 lines and an index of 5 this is false although the file still exists;
                    // with neither file it is 0 > 0, also false.
                    return ReadLines().Length > ReadIndex();
                }
            }
        }

        public bool AddEventToCache(string eventData)
        {
            return AddEventsToCache(new List<string> { eventData });
        }

        public bool AddEventsToCache(List<string> eventList)
        {
            lock (_lock)
            {
                try
                {
                    // AppendAllLines does not create missing folders, so the folder is made first.
                    Directory.CreateDirectory(_folder);
                    // Base64 keeps each event on exactly one line even when it holds line breaks,
                    // which ReadLines and the index rely on.
                    File.AppendAllLines(_cacheFile, eventList.Select(e => Convert.ToBase64String(Encoding.UTF8.GetBytes(e))));
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Log(Logger.LogSeverity.Error, "Exception Thrown in AddEventsToCache: {0}", e.Message);
                    return false;
                }
            }
        }

        public List<string> ReadEventsFromCache()
        {
            lock (_lock)
            {
                _readStart = ReadIndex();
                // Skips the lines already sent and decodes the rest back from Base64 UTF-8.
                return ReadLines().Skip(_readStart).Select(l => Encoding.UTF8.GetString(Convert.FromBase64String(l))).ToList();
            }
        }

        public void ClearCache()
        {
            lock (_lock)
            {
                if (File.Exists(_cacheFile))
                {
                    File.Delete(_cacheFile);
                }
                if (File.Exists(_indexFile))
                {
                    File.Delete(_indexFile);
                }
            }
        }

        /// <summary>
        /// index counts the events of the last ReadEventsFromCache that were sent.
        /// </summary>
        public void UpdateIndexFile(int index)
        {
            lock (_lock)
            {
                File.WriteAllText(_indexFile, (_readStart + index).ToString());
            }
        }

        private string[] ReadLines()
        {
            return File.Exists(_cacheFile) ? File.ReadAllLines(_cacheFile) : new string[0];
        }

        private int ReadIndex()
        {
            int index = 0;
            if (File.Exists(_indexFile))
            {
                // An index that does not parse leaves 0, so every line counts as unsent.
                int.TryParse(File.ReadAllText(_indexFile), out index);
            }
            return index;
        }
    }
}
