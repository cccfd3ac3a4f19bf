/*
 * Implements the four plugin calls on top of an OOBE plugin object created at construction.
 * Construction first migrates OOBE registry data. Each query then builds a fixed three-entry
 * key/value list, fills some entries from the OOBE plugin and others with constants, and
 * serializes the list to JSON. Every method catches exceptions inside its body, returns false and
 * reports the exception message as a small JSON object, so a failure still yields text in the out
 * parameter.
 */
using CalnoNia.ContractHandlers.Interfaces;
using CalnoNia.EvritraOOBE;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json.Linq;
using System;
using CalnoNia.PayloadTypes.Response;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;
using CalnoNia.Dispatcher;
using CalnoNia.Shared;

namespace CalnoNia.ContractHandlers
{
    public class PluginInterface : IPluginInterface
    {
        /// <summary>
        /// The OOBE plugin that supplies registration, register-action and consent state; one is
        /// created for each PluginInterface instance.
        /// </summary>
        EvritraOobeImpl _oobePlug = null;

        public PluginInterface(bool isDebug= false)
        {
            // The old OOBE values are deleted only after the copy succeeds. A failed copy is just
            // logged and leaves those values in place.
            if (!RegistryAccessEx.CopyRegistryFromHCURToHKLM())
                Logger.Error("Copy Registry is failed.");
            else
                RegistryAccessEx.DeleteOldOOBERegistry();

            _oobePlug = new EvritraOobeImpl(isDebug);
        }

        public bool GetCapability(String inputJson, out String outputJson)
        {
            bool isSuccess = false;
            // The millisecond tick count at entry serves as a call id in this call's log line.
            string callId = Environment.TickCount.ToString();
            Logger.Info("ID:"+callId+" GetCapability entry...");
            try
            {
                // Builds one capability list with three entries: the registration result from the
                // OOBE plugin, a constant true for applicability, and whether the register action
                // is done. These values are booleans, not strings.
                CapabilityResponse retResult = new CapabilityResponse();
                retResult.List = new CapabilityList[1];
                retResult.List[0] = new CapabilityList();
                retResult.List[0].Capabilities = new Capability[3];
                retResult.List[0].Capabilities[0] = new Capability();
                retResult.List[0].Capabilities[0].Key = "RegistrationStatus";
                retResult.List[0].Capabilities[0].Value = _oobePlug.SuccessRegister();
                retResult.List[0].Capabilities[1] = new Capability();
                retResult.List[0].Capabilities[1].Key = "IsRegistrationApplicable";
                retResult.List[0].Capabilities[1].Value = true;
                retResult.List[0].Capabilities[2] = new Capability();
                retResult.List[0].Capabilities[2].Key = "DoRegistration";
                retResult.List[0].Capabilities[2].Value = _oobePlug.IsDoneToRegisterAction(false);
                outputJson = retResult.ToJson();

                isSuccess = true;
            }
            catch(Exception ex)
            {
                // On any exception the reply becomes an object with a single Message property
                // holding the exception text, and the method returns false. The command layer
                // turns that into an error response.
                JObject jo = new JObject()
                {
                    { "Message", ex.Message },
                };
                outputJson = jo.ToString();
            }
            return isSuccess;
        }

        public bool GetRegistrationStatus(String inputJson, out String outputJson)
        {
            bool isSuccess = false;
            outputJson = "{}";
            string callId = Environment.TickCount.ToString();
            Logger.Info("ID:" + callId + " GetCapability entry...");
            try
            {
                // These setting values are the strings "true" and "false", unlike the boolean
                // capability values. Only IsRegisteredbyOOBE depends on the plugin; the other two
                // are fixed at "true".
                SystemRegistrationResponse retResult = new SystemRegistrationResponse();
                retResult.List = new SettingList[1];
                retResult.List[0] = new SettingList();
                retResult.List[0].Settings = new Setting[3];
                retResult.List[0].Settings[0] = new Setting();
                retResult.List[0].Settings[0].Key = "IsCurrentSystemRegistered";
                retResult.List[0].Settings[0].Value = "true";
                retResult.List[0].Settings[1] = new Setting();
                retResult.List[0].Settings[1].Key = "IsRegisteredbyOOBE";
                retResult.List[0].Settings[1].Value = _oobePlug.SuccessRegister() ? "true" : "false";
                retResult.List[0].Settings[2] = new Setting();
                retResult.List[0].Settings[2].Key = "IsRegisteredbyCompanion";
                retResult.List[0].Settings[2].Value = "true";
                outputJson = retResult.ToJson();

                isSuccess = true;
            }
            catch (Exception ex)
            {
                JObject jo = new JObject()
                {
                    { "Message", ex.Message },
                };
                outputJson = jo.ToString();
            }
            return isSuccess;
        }

        public bool DoRegistration(String inputJson, out String outputJson)
        {
            bool isSuccess = false;
            string callId = Environment.TickCount.ToString();
            Logger.Info("ID:" + callId + " DoRegistration entry...");
            try
            {
                // The reply text is set before the agent runs, so a successful run returns this
                // fixed message rather than JSON.
                outputJson = "Do System Registration Action";
                // Runs the OOBE agent synchronously on this thread. RunOOBEPluginAgent logs and
                // absorbs its own exceptions, so an agent failure still leaves isSuccess true.
                EventDispatcher.RunOOBEPluginAgent();
                
                isSuccess = true;
            }
            catch (Exception ex)
            {
                JObject jo = new JObject()
                {
                    { "Message", ex.Message },
                };
                outputJson = jo.ToString();
            }
            return isSuccess;
        }

        public bool GetOobeStatus(String inputJson, out String outputJson)
        {
            bool isSuccess = false;
            outputJson = "{}";
            string callId = Environment.TickCount.ToString();
            Logger.Info("ID:" + callId + " GetCapability entry...");
            try
            {
                // The processed flag comes from the register-action check, IsMSADataReceived is
                // fixed at "false", and the consent flag comes from AllowRegisterLID.
                OOBEDataResponse retResult = new OOBEDataResponse();
                retResult.List = new SettingList[1];
                retResult.List[0] = new SettingList();
                retResult.List[0].Settings = new Setting[3];
                retResult.List[0].Settings[0] = new Setting();
                retResult.List[0].Settings[0].Key = "IsOOBEProcessed";
                retResult.List[0].Settings[0].Value = _oobePlug.IsDoneToRegisterAction(false) ? "true" : "false";
                retResult.List[0].Settings[1] = new Setting();
                retResult.List[0].Settings[1].Key = "IsMSADataReceived";
                retResult.List[0].Settings[1].Value = "false";
                retResult.List[0].Settings[2] = new Setting();
                retResult.List[0].Settings[2].Key = "IsUserConsentForRegistrationAndLIDChecked";
                retResult.List[0].Settings[2].Value = _oobePlug.AllowRegisterLID() ? "true" : "false";

                outputJson = retResult.ToJson();

                isSuccess = true;
            }
            catch (Exception ex)
            {
                JObject jo = new JObject()
                {
                    { "Message", ex.Message },
                };
                outputJson = jo.ToString();
            }
            return isSuccess;
        }
    }
}
