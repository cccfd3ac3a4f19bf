/*
 * Contract for command handlers that take a data string and return a response string.
 */
namespace Evritra.AppProvisioningPlugin.CommandHandlers.Interfaces
{
    public interface IHandler
    {
        string HandleCommand(string data);
    }
}
