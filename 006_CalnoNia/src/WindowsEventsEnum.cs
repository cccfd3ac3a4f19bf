/*
 * Windows event log IDs for resume, standby, logon, logoff, lock and unlock, with separate modern
 * and traditional IDs for resume and standby.
 */
namespace CalnoNia
{
    public enum WindowsEventsEnum
    {
        ModernResumeEventID = 507,
        TraditionalResumeEventID = 107,
        ModernStandbyEventID = 506,
        TraditionalStandbyEventID = 106,
        LogonEventID = 4624,
        LogoffEventID = 4647,
        LockEventID = 4800,
        UnlockEventID = 4801
    }
}
