using System;

namespace CalnoNia.Metrics.Services.Settings
{
    /// <summary>
    /// Per-user settings that hold the opt in choice and the current session state.
    /// </summary>
    interface IUserSettingsManager
    {
        /// <summary>
        /// Stored user choice; policy or subscription settings can still override it.
        /// </summary>
        bool UserOptedIn { get; set; }

        /// <summary>
        /// Session id as unique string
        /// </summary>
        String SessionID { get; set; }

        /// <summary>
        /// Ticks since session ID created
        /// </summary>
        String SessionCreated { get; set; }

        /// <summary>
        /// Last event logged
        /// </summary>
        String LastEventLogged { get; set; }

    }
}
