// Reads the data collection policy that an administrator sets by group policy (Active Directory).
// Group policy lands in the registry, so the policy of a setting is the DWORD value of that name
// under HKLM\SOFTWARE\Policies\Evritra\QualityStats: 1 enables, 0 disables, no value leaves it to
// the subscription file and the user.
using Microsoft.Win32;

namespace CalnoNia.Metrics.Services.ActiveDirectory
{
    /// <summary>
    /// Looks up the administrator's policy for a setting.
    /// </summary>
    internal static class ActiveDirectoryAblenessChecker
    {
        private const string PolicyKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Policies\\Evritra\\QualityStats";

        /// <summary>
        /// State of a policy value.
        /// </summary>
        internal enum ActiveDirectorySettingkeyState
        {
            NotFound,
            Enabled,
            Disabled
        }

        /// <summary>
        /// Returns the policy state of the setting; NotFound when no policy is set.
        /// </summary>
        internal static ActiveDirectoryResults GetSettingValue(string settingName)
        {
            ActiveDirectoryResults results = new ActiveDirectoryResults();
            object value = Registry.GetValue(PolicyKey, settingName, null);
            if (value is int)
            {
                results.Value = (int)value != 0 ? ActiveDirectorySettingkeyState.Enabled : ActiveDirectorySettingkeyState.Disabled;
            }
            return results;
        }
    }

    /// <summary>
    /// Result of a policy lookup.
    /// </summary>
    internal sealed class ActiveDirectoryResults
    {
        /// <summary>
        /// The policy state; NotFound by default.
        /// </summary>
        internal ActiveDirectoryAblenessChecker.ActiveDirectorySettingkeyState Value { get; set; }
    }
}
