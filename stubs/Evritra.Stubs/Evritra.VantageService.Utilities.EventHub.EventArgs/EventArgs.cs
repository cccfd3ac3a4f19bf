// Stand-in for the host service's utility library: the power and session events the host's
// event hub delivers to an add-in.
namespace Evritra.VantageService.Utilities.EventHub.EventArgs
{
    public enum PowerTrigger
    {
        OnSuspend,
        OnResume
    }

    public enum SessionChangeTrigger
    {
        UserLogon,
        UserLogoff
    }

    /// <summary>
    /// A power state change.
    /// </summary>
    public class PowerEventArgs
    {
        public PowerTrigger Trigger { get; set; }
    }

    /// <summary>
    /// A change of the user session.
    /// </summary>
    public class SessionChangeEventArgs
    {
        public SessionChangeTrigger Trigger { get; set; }
    }
}
