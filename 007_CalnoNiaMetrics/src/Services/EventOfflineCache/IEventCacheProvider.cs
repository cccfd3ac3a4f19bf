using System.Collections.Generic;
using System.Linq;

namespace CalnoNia.Metrics.Services.EventOfflineCache
{
    /// <summary>
    /// Stores events that could not be sent yet, so they survive until a later flush.
    /// </summary>
    internal interface IEventCacheProvider
    {
        /// <summary>
        /// Returns true if cache file contains events
        /// </summary>
        bool CacheHasData
        {
            // The interface contract here is that this tells whether unsent events remain in the
            // cache file.
            get;
        }

        /// <summary>
        /// Adds event to cache file
        /// </summary>
        bool AddEventToCache(string eventData);

        /// <summary>
        /// Adds list of events to cache file
        /// </summary>
        /// <param name="eventList"> string </param>
        bool AddEventsToCache(List<string> eventList);

        /// <summary>
        /// Reads all non-sent events from cache file
        /// </summary>
        /// <returns>List of events</returns>
        List<string> ReadEventsFromCache();
        
        /// <summary>
        /// Clears cache file
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Records the position reached in the cache file, so events before it are not read again
        /// as non-sent.
        /// </summary>
        void UpdateIndexFile(int index);
    }
}
