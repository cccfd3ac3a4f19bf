using Evritra.AppProvisioningPlugin.CommandHandlers.Interfaces;
using System;

namespace Evritra.AppProvisioningPlugin.CommandHandlers
{
    /// <summary>  
    /// Abstract class to be inherited by Command Handlers. 
    /// </summary> 
    public abstract class BaseHandler : IHandler
    {
        protected IPluginHostInvoker _pluginHostInvoker;

        /// <summary>  
        /// Default class constructor. 
        /// </summary> 
        protected BaseHandler(IPluginHostInvoker pluginHostInvoker)
        {
            _pluginHostInvoker = pluginHostInvoker;
        }

        /// <summary>  
        /// Method to handle an UDP command.
        /// </summary> 
        /// <param name="data">The command payload.</param> 
        /// <returns>Operation result.</returns>
        public abstract string HandleCommand(string data);

        /// <summary>  
        /// Method to invoke UDC.
        /// </summary> 
        /// <param name="relativeUrl">The UDP http relative URL to be invoked.</param> 
        /// <param name="payload">The payload to be sent in the invocation.</param>
        /// <param name="silent">Flag to indicate wether the method should log invocation result. Default is false.</param>
        /// <returns>The http request operation result.</returns>
        protected string SendInvokeCommand(string relativeUrl, string payload, bool silent = false)
        {
            var command = "Invoke-HttpRequest";
            try
            {
                // The instance header uses the MtlsUri from plugin state. Both JSON strings are
                // built by concatenation, so the values are inserted without any escaping.
                var headers = "{\"Content-Type\":\"application/json\",\"x-registered-instance\": \"" + PluginState.GetInstance().MtlsUri + "\"}";
                // The payload is inserted raw, as a JSON value, not quoted. It must already be
                // valid JSON.
                var invokeData = "{\"relativeUrl\": \"" + relativeUrl + "\", \"httpMethod\": \"post\", \"responseType\":\"text\", \"payload\":" + payload + ", \"headers\":" + headers + "}";

                return SendRequestAndPrintResult(command, invokeData, silent);
            }
            catch (Exception e)
            {
                 // Failures are logged and turned into an empty string. Callers cannot tell an
                 // exception apart from an empty response.
                 _pluginHostInvoker.LogMessage((int)LogSeverity.Info, e.Message);
                 _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Command was not triggered");
            }
            return string.Empty;
        }

        private string SendRequestAndPrintResult(string command, string data, bool silent)
        {
            string result;
            // The silent flag only suppresses the log lines. The request is sent the same way
            // either way.
            if (silent)
            {
                result = _pluginHostInvoker.Send(command, data);
            }
            else
            {
                _pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Sending request to udc");
                result = _pluginHostInvoker.Send(command, data);
                _pluginHostInvoker.LogMessage((int)LogSeverity.Info, $"Result received\n{result}");
            }
            return result;
        }
    }
}
