using Evritra.AppProvisioningPlugin.PayloadTypes;
using Evritra.AppProvisioningPlugin.ResponseTypes;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Reflection;

namespace Evritra.AppProvisioningPlugin
{
    /// <summary>
    /// Provides dynamic invocation functionality to UDC Registry
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class PluginHostInvokerV1 : IPluginHostInvoker
	{
		private readonly object _pluginHost;
		private readonly MethodInfo _sendMethod;
		private readonly MethodInfo _logMessageMethod;

		/// <summary>
		/// The Constructor, initializes dynamic invocation objects.
		/// </summary>
		public PluginHostInvokerV1(object pluginHost)
		{
			// Objects that we need to dynamically invoke UDC APIs
			_pluginHost = pluginHost;

			_sendMethod = _pluginHost?.GetType().GetMethod("Send");
			
			_logMessageMethod = _pluginHost?.GetType().GetMethod("LogMessage");
		}

		public void LogMessage(int logSeverity, string msg)
		{
			// Prefixes each message with the calling type and method, found by skipping this
			// class's frames.
			var frame = FindStackFrame();
			var prefix = string.Empty;
			if (frame != null)
				prefix = frame.GetMethod().ReflectedType?.Name + "." + frame.GetMethod().Name;
            var parameters = new object[] { logSeverity, $"{prefix}: {msg}" };
			// A host without a LogMessage method makes logging a silent no-op.
			_logMessageMethod?.Invoke(_pluginHost, parameters);
		}

		/// <summary>
		/// Sends a command with data to UDC
		/// </summary>
		/// <param name="command">The command</param>
		/// <param name="data">The data</param>
		/// <returns>Returns a reponse if finished</returns>
		public string Send(string command, string data)
		{
			var parameters = new string[] { command, data };
			// Returns null when the host has no Send method or the host is null.
			return (string)_sendMethod?.Invoke(_pluginHost, parameters);
		}

		#region Private Methods

		private static StackFrame FindStackFrame()
		{
			try
			{
				var stackTrace = new StackTrace();
				// Starts at 2 to skip this method and LogMessage itself.
				for (var index = 2; index < stackTrace.FrameCount; ++index)
				{
					if (stackTrace.GetFrame(index).GetMethod().ReflectedType != typeof(PluginHostInvokerV1))
						return new StackFrame(index, false);
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		#endregion
	}
}
