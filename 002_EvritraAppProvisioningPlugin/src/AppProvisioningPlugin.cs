/*
 * Turns a host object into a plugin that answers text commands. The constructor wraps the host in
 * a PluginHostInvokerV1. Init hands that invoker to PluginState, to the DownloadManager singleton
 * and to the registry. OnNotification then sends each command to a newly created handler and
 * returns that handler's string reply. Stop marks the plugin stopped and shuts down the registry.
 */
using Evritra.AppProvisioningPlugin.CommandHandlers;
using Evritra.AppProvisioningPlugin.CommandHandlers.Interfaces;
using Evritra.AppProvisioningPlugin.Registry;
using Newtonsoft.Json;
using System;

namespace Evritra.AppProvisioningPlugin
{
    public class AppProvisioningPlugin : IPluginV1
	{
		private readonly IPluginHostInvoker _pluginHostInvoker;
		/// <summary>
		/// Starts true. The constructor flips it to false and Stop sets it back to true.
		/// </summary>
		private bool isPluginStopped = true;

		public AppProvisioningPlugin(object pluginHost)
		{
			_pluginHostInvoker = new PluginHostInvokerV1(pluginHost);
			// Because the field starts at true, this negation leaves a newly constructed plugin
			// marked as not stopped.
			isPluginStopped = !isPluginStopped;
		}

		public void Init()
		{
			try
            {
				// The three steps run in order. If one throws, the later ones are skipped and the
				// error is only logged, so Init itself never throws. DownloadManager needs its
				// invoker set here before any of its methods can log.
				PluginState.GetInstance().Init(_pluginHostInvoker);
				Managers.AppProvisioningPlugin.DownloadManager.GetInstance().Init(_pluginHostInvoker);
				RegistryOperations.InitRegistry(_pluginHostInvoker);
			}
			catch (Exception e)
			{
				_pluginHostInvoker.LogMessage((int)LogSeverity.Error, "\n\n" + e.Message);
			}
		}

		public string OnNotification(string command, string data)
		{
			_pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Received notification. Command: " + command + ", Data: " + data + ".");
			// The command is checked before the data, so a call where both are empty returns
			// "Invalid command".
			if (string.IsNullOrEmpty(command))
			{
				return "Invalid command";
			}
			if (string.IsNullOrEmpty(data))
			{
				return "Invalid data";
			}
			try
			{
				// Matching ignores case, so "is-entitled" reaches the same branch as
				// "IS-ENTITLED". An unknown command returns "Command not supported" rather than
				// throwing.
				switch (command.ToUpperInvariant())
				{
					case "IS-ENTITLED":
						{
							IHandler handler = new IsEntitledHandler(_pluginHostInvoker);
							return handler.HandleCommand(data);
						}
					case "GET-ENTITLEDAPPS":
						{
							IHandler handler = new GetEntitledAppsHandler(_pluginHostInvoker);
							return handler.HandleCommand(data);
						}
					case "GET-APPSREDEMPTIONCODES":
						{
							IHandler handler = new GetAppsRedemptionCodesHandler(_pluginHostInvoker);
							return handler.HandleCommand(data);
						}
					case "INSTALL-ENTITLEDAPPS":
						{
							IHandler handler = new InstallEntitledAppsHandler(_pluginHostInvoker);
							return handler.HandleCommand(data);
						}
					case "DOWNLOADPROGRESS":
						{
							IHandler handler = new DownloadProgressHandler(_pluginHostInvoker);
							return handler.HandleCommand(data);
						}
					case "CANCELDOWNLOAD":
						{
							IHandler handler = new CancelDownloadHandler(_pluginHostInvoker);
							return handler.HandleCommand(data);
						}
					case "INSTALLPROGRESS":
						{
							IHandler handler = new InstallProgressHandler(_pluginHostInvoker);
							return handler.HandleCommand(data);
						}
					case "GET-DOWNLOADANDINSTALLPROGRESS":
						{
							IHandler handler = new GetDownloadAndInstallProgressHandler(_pluginHostInvoker);
							return handler.HandleCommand(data);
						}
					case "CLEARUSERSOFTWARE":
						{
							IHandler handler = new ClearUserSoftwareHandler(_pluginHostInvoker);
							return handler.HandleCommand(data);
						}
					default:
						{
							return "Command not supported";
						}
				}
			}
			catch (Exception e)
			{
				_pluginHostInvoker.LogMessage((int)LogSeverity.Error, "\n\n" + e.Message);
				// A handler's exception is logged here and then thrown again to the host, so the
				// host sees the failure.
				throw e;
			}
		}

		public void Stop()
		{
			_pluginHostInvoker.LogMessage((int)LogSeverity.Info, "Stop message received by " + typeof(AppProvisioningPlugin).Name);
			// Only the flag and the registry are touched here.
			isPluginStopped = true;
			RegistryOperations.StopRegistry(_pluginHostInvoker);
		}
	}
}
