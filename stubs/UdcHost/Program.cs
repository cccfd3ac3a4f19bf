// Stand-in for the host service that loads the plug-ins: loads a plug-in assembly, creates its
// IPluginV1 class with a PluginHost, and passes it the lines read from standard input.
using System;
using System.Linq;
using System.Reflection;

namespace UdcHost
{
    class Program
    {
        /// <summary>
        /// UdcHost.exe &lt;plug-in dll&gt; [--backend URL] reads "init", "stop" or
        /// "&lt;COMMAND&gt; &lt;json&gt;" lines and prints each reply on a line of its own.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 1 && !(args.Length == 3 && args[1] == "--backend"))
            {
                Console.Error.WriteLine("usage: UdcHost.exe <plug-in dll> [--backend http://127.0.0.1:PORT]");
                return 2;
            }
            var backendUrl = args.Length == 3 ? args[2] : "http://127.0.0.1:8750";
            var pluginType = Assembly.LoadFrom(args[0]).GetTypes()
                .First(type => type.IsClass && !type.IsAbstract && type.GetInterfaces().Any(i => i.Name == "IPluginV1"));
            var plugin = Activator.CreateInstance(pluginType, new PluginHost(backendUrl));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var split = line.IndexOf(' ');
                var command = split < 0 ? line.Trim() : line.Substring(0, split);
                var data = split < 0 ? "" : line.Substring(split + 1);
                try
                {
                    switch (command)
                    {
                        case "":
                            break;
                        case "init":
                        case "stop":
                            pluginType.GetMethod(command == "init" ? "Init" : "Stop").Invoke(plugin, null);
                            Console.WriteLine("ok");
                            break;
                        default:
                            Console.WriteLine(pluginType.GetMethod("OnNotification").Invoke(plugin, new object[] { command, data }));
                            break;
                    }
                }
                catch (TargetInvocationException e)
                {
                    Console.Error.WriteLine("error: " + e.InnerException);
                }
            }
            return 0;
        }
    }
}
