// Stand-in for the host service's utility library: the settings the host delivers to an add-in
// from the cloud. No host delivers any here, so Setup leaves an empty set.
using System.Collections.Generic;

namespace Evritra.VantageService.Utilities.Addin
{
    /// <summary>
    /// The environment of the running add-in.
    /// </summary>
    public static class AddinEnvironment
    {
        /// <summary>
        /// The add-in's cloud settings by name; null before Setup.
        /// </summary>
        public static IDictionary<string, string> CloudSettings { get; private set; }

        /// <summary>
        /// Loads the settings of the named add-in.
        /// </summary>
        public static void Setup(string addinName)
        {
            CloudSettings = new Dictionary<string, string>();
        }
    }
}
