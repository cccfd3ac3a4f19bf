/*
 * Plugin entry point for a plugin host. The constructor first waits, then wires logging, plugin
 * state and metrics to the host and stores the country in the OOBE registry. Init runs the OOBE
 * agent unless a legacy installation or legacy registry key is found, and ends the process in both
 * cases. OnNotification maps host commands to handler objects and returns their reply.
 */
using CalnoNia;
using CalnoNia.Shared;
using CalnoNia.Dispatcher;
using CalnoNia.Windows;
using System.Threading;
using CalnoNia.CommandHandlers;
using CalnoNia.CommandHandlers.Interfaces;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Evritra.CalnoNia
{
    public class CalnoNia : IPluginV1
    {
        private readonly IPluginHostInvoker _pluginHostInvoker;
        /// <summary>
        /// Delay in milliseconds passed to Thread.Sleep; 300000 ms is five minutes, during which
        /// the constructor blocks.
        /// </summary>
        private readonly int _startDelay = 300000;
        public CalnoNia(object pluginHost)
        {
            // The wait comes first, so the host invoker and plugin state are not set until the
            // delay has passed.
            WaitToStart();
            _pluginHostInvoker = Logger.SetPluginHostInvoker(pluginHost);
            PluginState.GetInstance().Init(_pluginHostInvoker);
            MetricsLogger.SetPluginHostInvoker(pluginHost);
            try
            {
                // A failure to read or save the country is logged as a warning and does not stop
                // construction.
                global::CalnoNia.EvritraOOBE.SystemInfo.ReadAndSaveCountryToOobeRegistry();
            }
            catch (System.Exception ex)
            {
                Logger.Warn(ex.Message);
            }
        }

        public void Init()
        {
            // PluginState is initialized again here, so UdcVersion is queried from the host a
            // second time.
            PluginState.GetInstance().Init(_pluginHostInvoker);

            Logger.Info("OOBE UDC Plugin initiate");
            Logger.Info($"UDC version: {PluginState.GetInstance().UdcVersion}");

            if (WindowsFolders.HasLegacyInstallation() || WindowsRegistry.HasLegacyRegistry())
            {
                _pluginHostInvoker.LogMessage(0, "Legacy installation/registry detected. No actions were taken.");
            }
            else
            {
                EventDispatcher.RunOOBEPluginAgent();
            }
            // Runs on both branches, so the process exits after the agent returns and also after
            // the legacy check declines to act.
            StopPlugin();
        }

        public string OnNotification(string command, string data)
        {
            Logger.Info("Received notification. Command: " + command + ", Data: " + data + ".");

            IHandler commandHandler;
            // Commands match case-insensitively because they are upper-cased first; for example,
            // "do-registration" selects DoRegistration. Any other command returns "Command not
            // supported" without creating a handler.
            switch (command.ToUpper())
            {
                case "GET-CAPABILITY":
                    {
                        commandHandler = new GetCapability(_pluginHostInvoker);
                        break;
                    };
                case "DO-REGISTRATION":
                    {
                        commandHandler = new DoRegistration(_pluginHostInvoker);
                        break;
                    };
                case "GET-OOBESTATUS":
                    {
                        commandHandler = new GetOOBEStatus(_pluginHostInvoker);
                        break;
                    };
                case "GET-REGISTRATIONSTATUS":
                    {
                        commandHandler = new GetRegistrationStatus(_pluginHostInvoker);
                        break;
                    };
                default:
                    return "Command not supported";
            }
            return commandHandler.HandleCommand(data);
        }

        public void Stop()
        {
            Logger.Info("Stop message received");
        }

        private void WaitToStart()
        {
            Thread.Sleep(_startDelay);
        }

        private void StopPlugin()
        {
            // Kills self process.
            Logger.Info("Stopping the plugin");
            // Exit code 1 ends the whole process, so nothing runs in it after Init.
            System.Environment.Exit(1);
        }
    }
}
