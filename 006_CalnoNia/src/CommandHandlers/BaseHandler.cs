/*
 * Adapts the four contract commands to one string-in, string-out handler shape. Each subclass
 * passes the raw request data straight to its matching static command class. That class runs the
 * plugin call and returns a response object, which the handler flattens into a single string: the
 * error description when the code is nonzero, otherwise the payload text. The host invoker given
 * to each constructor is only kept in a base field here.
 */
using CalnoNia.CommandHandlers.Interfaces;
using CalnoNia.Shared;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using CalnoNia.ContractHandlers.DoRegistrationCommand;
using CalnoNia.ContractHandlers.GetCapabilityCommand;
using CalnoNia.ContractHandlers.GetOOBEStatusCommand;
using CalnoNia.ContractHandlers.GetRegistrationStatusCommand;

namespace CalnoNia.CommandHandlers
{
    public abstract class BaseHandler : IHandler
    {
        protected IPluginHostInvoker _pluginHostInvoker;

        public abstract string HandleCommand(string data);

        public BaseHandler(IPluginHostInvoker pluginHostInvoker)
        {
            _pluginHostInvoker = pluginHostInvoker;
        }

        /// <summary>
        /// Serializes any object to a JSON string with the Newtonsoft default settings.
        /// </summary>
        protected string ParsePayload(object payload) => JsonConvert.SerializeObject(payload);

    }

    public class DoRegistration : BaseHandler
    {
        public DoRegistration(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        public override string HandleCommand(string data)
        {
            var result = DoRegistrationCommand.Handle(data);
            // A nonzero ErrorCode means the plugin call failed, and ErrorDesc then carries the
            // JSON error text. Callers therefore get either the error or the payload as the same
            // string type, with no separate flag to tell them apart.
            if (result.ErrorCode != 0)
                return result.ErrorDesc;
            // Payload was set from the plugin's output string, so ToString gives that text back.
            return result.Payload.ToString();
        }
    }

    public class GetCapability : BaseHandler
    {
        public GetCapability(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        public override string HandleCommand(string data)
        {
            var result = GetCapabilityCommand.Handle(data);
            // Same flattening as DoRegistration: error text when the code is nonzero, otherwise
            // the payload text.
            if (result.ErrorCode != 0)
                return result.ErrorDesc;
            return result.Payload.ToString();
        }
    }

    public class GetOOBEStatus : BaseHandler
    {
        public GetOOBEStatus(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        public override string HandleCommand(string data)
        {
            var result = GetOobeStatusCommand.Handle(data);
            if (result.ErrorCode != 0)
                return result.ErrorDesc;
            return result.Payload.ToString();
        }
    }

    public class GetRegistrationStatus : BaseHandler
    {
        public GetRegistrationStatus(IPluginHostInvoker pluginHostInvoker) : base(pluginHostInvoker)
        {
        }

        public override string HandleCommand(string data)
        {
            var result = GetRegistrationStatusCommand.Handle(data);
            if (result.ErrorCode != 0)
                return result.ErrorDesc;
            return result.Payload.ToString();
        }
    }
}
