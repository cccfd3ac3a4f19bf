namespace CalnoNia.EvritraOOBE
{
    /// <summary>
    /// Plugin migration Constants
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// The default company
        /// </summary>
        internal const string DefaultCompany = "Evritra";
        /// <summary>
        /// The default title
        /// </summary>
        internal const string DefaultTitle = "Evritra oobe plug-in";
        /// <summary>
        /// The default exe name
        /// </summary>
        internal const string DefaultEXEName = "Evritra oobe plug-in dll";
        /// <summary>
        /// The sw work
        /// </summary>
        internal const string SWWORK = "SWWork";
        /// <summary>
        /// The install dir
        /// </summary>
        internal const string InstallDir = "Calnonia";

        /// <summary>
        /// The csuptxt
        /// </summary>
        internal const string CSUPTXT = "CSUP.TXT";

        /// <summary>
        /// Prefix for Microsoft account names.
        /// </summary>
        internal const string LIVEACCOUNTPREFIX = "MicrosoftAccount\\";
    }

    /// <summary>
    /// Fixed values for the ID service request, named as the service expects them.
    /// </summary>
    internal static class EvritraIDConstants
    {
        public const string Win10OOBEUrl = "https://id.vendor.example/lps/win10/oobe/2.0/";
        public const string DeviceIDTypeUUID = "uuid";
        /// <summary>
        /// Despite its name, the MTM type maps to "imei".
        /// </summary>
        public const string DeviceIDTypeMTM = "imei";
        public const string DefaultLang = "en_US";
        public const string DefaultSource = "windows:evritra_ecs:OobeAuthUDCPlugin:";
        public const string DefaultDeviceIDType = "evritra";
        public const string DefaultAutoLogin = "n";
        public const string DefaultRealm = "win8.oobe.proxy.example";
    }
}
