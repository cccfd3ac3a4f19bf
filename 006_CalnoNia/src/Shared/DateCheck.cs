using System;
using System.Globalization;
using CalnoNia.EvritraOOBE;
using CalnoNia.Utilities;

namespace CalnoNia.Shared
{
    /// <summary>
    /// The dates the setup steps compare: now, the plug-in's first boot (recorded in the registry),
    /// the preload date and the date the user finished the setup.
    /// </summary>
    public class DateCheck
    {
        /// <summary>
        /// The first release only processed machines preloaded before this day.
        /// </summary>
        private static readonly DateTime FirstReleaseDate = new DateTime(2016, 10, 10);

        /// <summary>
        /// The local time now.
        /// </summary>
        public DateTime Now => DateTime.Now;

        /// <summary>
        /// Now in the sortable "s" format.
        /// </summary>
        public string NowString => Now.ToString("s", CultureInfo.InvariantCulture);

        /// <summary>
        /// True when the machine's preload date (MachineInfo CSUP, MM-dd-yyyy) is before
        /// 10/10/2016.
        /// </summary>
        public bool CheckPluginRunTime()
        {
            return DateTime.TryParseExact(RegistryAccessEx.ReadRegistryFromMachineInfo("CSUP"), "MM-dd-yyyy",
                CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime preloadDate) && preloadDate < FirstReleaseDate;
        }

        /// <summary>
        /// The recorded first boot, or null before RecordFirstBoot.
        /// </summary>
        public string GetFirstBoot()
        {
            return RegistryAccessEx.ReadRegistryValueFromOOBE("FirstBoot");
        }

        /// <summary>
        /// Records now as the first boot (FirstBoot).
        /// </summary>
        public void RecordFirstBoot()
        {
            RegistryAccessEx.SetRegistryValueInOOBE("FirstBoot", NowString);
        }

        /// <summary>
        /// Whole days since the recorded first boot; 0 when none is recorded.
        /// </summary>
        public int GetDaysSinceFirstBoot()
        {
            if (DateTime.TryParseExact(GetFirstBoot(), "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime firstBoot))
            {
                return (Now - firstBoot).Days;
            }
            return 0;
        }

        /// <summary>
        /// The day the user finished the setup, as yyyy-MM-dd.
        /// </summary>
        public string GetOOBEDate()
        {
            return OobeHelper.GetOobeCompleteTime().ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
