/*
 * Four plugin queries and actions. Each takes input JSON, returns success as a bool and passes its
 * reply text back through an out parameter.
 */
using System;

namespace CalnoNia.ContractHandlers.Interfaces
{
    public interface IPluginInterface
    {
        bool GetOobeStatus(String inputJson, out String outputJson);
        bool GetCapability(String inputJson, out String outputJson);
        bool GetRegistrationStatus(String inputJson, out String outputJson);
        bool DoRegistration(String inputJson, out String outputJson);
    }
}
