/*
 * Common command entry point: takes request text and returns reply text.
 */
namespace CalnoNia.CommandHandlers.Interfaces
{
    public interface IHandler
    {
        string HandleCommand(string data);
    }
}
