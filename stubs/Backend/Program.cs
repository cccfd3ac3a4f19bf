// Stand-in for the cloud services that the plug-ins and libraries call: one HTTP server on
// 127.0.0.1 whose answers are computed from each request and the data file it is given.
using System;
using System.Threading;

namespace Backend
{
    class Program
    {
        /// <summary>
        /// Backend.exe &lt;port&gt; &lt;data file&gt; serves until killed;
        /// Backend.exe --sign &lt;xml file&gt; signs an XML file in place.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "--sign")
            {
                XmlSigning.SignFile(args[1]);
                Console.WriteLine("Signed " + args[1]);
                return 0;
            }
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("usage: Backend.exe <port> <data file> | --sign <xml file>");
                return 2;
            }

            using (var server = new BackendServer(port, args[1]))
            {
                server.Start();
                Console.WriteLine("Backend listening on " + server.BaseUrl);
                Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }
    }
}
