// Example for part 005: reads an add-in manifest, prints its default values and the XML written back.
using System;
using System.Collections.Generic;
using System.IO;
using Evritra.VantageService.UtilitiesExtensions.Addin;

namespace AddinManifestExample
{
    class Program
    {
        /// <summary>
        /// AddinManifestExample.exe &lt;manifest file&gt;
        /// </summary>
        static int Main(string[] args)
        {
            // Exits with 2 when not given exactly one argument.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: AddinManifestExample.exe <manifest file>");
                return 2;
            }

            AddinManifestEx manifest = AddinManifestEx.FromXml(File.ReadAllText(args[0]));
            DefaultValues values = manifest.DefaultValues;
            // When the manifest has no DefaultValues, ?. yields null and the line prints an empty
            // priority.
            Console.WriteLine("Priority: " + values?.Priority);
            // Missing app or config lists are replaced by empty ones, so the loops simply run zero
            // times.
            foreach (App app in values?.Apps ?? new List<App>())
            {
                Console.WriteLine("App " + app.Id + ", filter: " + app.Filter);
                foreach (Config config in app.Configs ?? new Config[0])
                {
                    Console.WriteLine("  " + config.Key + " = " + config.DefaultValue + (config.NeedReset ? " (needReset)" : ""));
                }
            }
            Console.WriteLine();
            // Prints the manifest serialized back to XML after the values listed above.
            Console.WriteLine(manifest.ToXml());
            return 0;
        }
    }
}
