/*
 * Queries OOBE status through a plugin interface and converts the bool-plus-text result into a
 * Response. On success the text becomes Payload; on failure it becomes ErrorDesc, together with
 * the default error code.
 */
using System;
using Evritra.VantageService.Utilities.Contract;

namespace CalnoNia.ContractHandlers.GetOOBEStatusCommand
{
    public class GetOobeStatusCommand : PluginInterfaceProvider
    {
        public static Response Handle(string payload, Action<Response>
        progressCallback = null)
        {
            var instance = CreateNewPluginInterface();
            string outputJson = string.Empty;

            if (instance.GetOobeStatus(payload, out outputJson))
            {
                return new Response()
                {
                    Payload = outputJson
                };
            }
            else
            {
                return new Response()
                {
                    ErrorCode = ContractsConstants.DefaultErrorCode,
                    ErrorDesc = outputJson
                };
            }
        }
    }
}
