/*
 * Runs the OOBE agent at startup, on resume from suspend, on user logon, and on demand through
 * RunOOBEPluginAgent. A static lock serializes the runs, so overlapping triggers execute one at a
 * time.
 */
using System;
using Evritra.VantageService.Utilities.EventHub.EventArgs;

using System.ServiceProcess;
using CalnoNia.EvritraOOBE;
using CalnoNia.Shared;

namespace CalnoNia.Dispatcher
{
    public static class EventDispatcher
    {
        private static readonly object _locker = new object();

        public static void OnInit()
        {
            RunOOBEPluginAgent();
        }

        public static void OnPowerEvent(PowerEventArgs eventArgs)
        {
            if (eventArgs.Trigger == PowerTrigger.OnResume)
            {
                RunOOBEPluginAgent();
            }
        }

        public static void OnSessionChange(SessionChangeEventArgs eventArgs)
        {
            if (eventArgs.Trigger == SessionChangeTrigger.UserLogon)
            {
                RunOOBEPluginAgent();
            }
        }

        public static void RunOOBEPluginAgent()
        {
            // Exceptions are logged as fatal and not rethrown, so event sources and direct callers
            // such as DoRegistration see no failure.
            try
            {
                // Triggers that arrive together wait here, so two agents never process OOBE at
                // once within this process. The agent is built before the first-launch check, even
                // for runs that end early.
                lock (_locker)
                {
                    var agent = new CalnoNiaAgent(false);
                    //check if first launch
                    if (RegistryAccessEx.IsFirstLaunch())
                    {
                        // The launch tag is written before the user-choices check, so it is set
                        // even when that check ends this run without processing.
                        RegistryAccessEx.SetLaunchTag();
                        // Check that user choices exist on first launch.

                        if (!OobeInfo.UserChoicesXMLExists())
                            return;
                    }

                    Logger.Info("Start to OOBE processing...,");
                    agent.DoOOBEProcess();
                }
            }
            catch (Exception ex)
            {
                // Absorb all exception.
                Logger.Fatal("Unable to respond to event: " + ex.Message);
            }
        }
    }
}
