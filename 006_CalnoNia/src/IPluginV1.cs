/*
 * A plugin contract with start and stop hooks and a command notification that returns a string
 * reply.
 */
namespace CalnoNia
{
    public interface IPluginV1
    {
        void Init();
        string OnNotification(string command, string data);
        void Stop();
    }
}
