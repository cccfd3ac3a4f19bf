/*
 * Explains the opt-in state's source: policy, subscription, user setting, or NotSet.
 */
namespace CalnoNia.Metrics.CoreTypes
{
    public enum SettingReason
    {
        DisabledByPolicy,
        DisabledBySubscription,
        EnabledByPolicy,
        EnabledBySubscription,
        EnabledByUserSetting,
        DisabledByUserSetting,
        NotSet
    }
}
