/*
 * Runs the registration action on a plugin interface and wraps the outcome in a Response. On
 * success the output text goes into Payload. On failure the default error code is set and the
 * output, which holds the error JSON, becomes ErrorDesc.
 */
using System;
using Evritra.VantageService.Utilities.Contract;


namespace CalnoNia.ContractHandlers.DoRegistrationCommand
{
    public class DoRegistrationCommand : PluginInterfaceProvider
    {
        public static Response Handle(string payload, Action<Response>
        progressCallback = null)
        {
            var instance = CreateNewPluginInterface();
            string outputJson = string.Empty;

            if (instance.DoRegistration(payload, out outputJson))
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
