/*
 * Sends the plugin's setup telemetry events through one shared ReportMetrics object. GetInstance
 * hands out a process-wide instance; its constructor builds ReportMetrics from SystemInfo's OOBE
 * version and country, with opt-in passed as false. Each Post method packs its arguments into a
 * tag dictionary under fixed tag names and calls CallLogEventWaited with an event name held in a
 * field, returning that call's bool. An instance whose construction failed holds a null
 * ReportMetrics, and GetInstance replaces such an instance on its next call.
 */
using CalnoNia.Shared;
using System;
using System.Collections.Generic;

namespace CalnoNia.EvritraOOBE
{
    public class OobeMetricsEx
    {
        /// <summary>
        /// Event names passed to CallLogEventWaited. The tag keys are spelled inline in each Post
        /// method.
        /// </summary>
        private readonly string _strFirstBootComplete = "FirstBootComplete";
        private readonly string _strRegistrationComplete = "RegistrationComplete";
        private readonly string _strEvritraIDComplete = "EvritraIDComplete";
        private readonly string _strDeviceActivated = "DeviceActivated";
        private readonly string _strOOBEPluginUpdate = "OOBEPluginUpdated";
        private readonly string _strOpenMySoftware = "OpenMySoftware";
        /// <summary>
        /// MLock serialises creation of mInstance in GetInstance.
        /// </summary>
        private static readonly object MLock = new object();
        private static OobeMetricsEx mInstance = null;
        private ReportMetrics _mMetrics = null;
        public OobeMetricsEx()
        {
            try
            {
                if (_mMetrics == null)
                {
                    // Opt-in is always passed as false here. An exception from SystemInfo or
                    // ReportMetrics is logged and leaves _mMetrics null instead of escaping the
                    // constructor.
                    bool bGetOptIn = false;
                    var sysInfo = SystemInfo.GetInstance();
                    _mMetrics = new ReportMetrics(sysInfo.OobeVersion, sysInfo.Country, bGetOptIn);
                }
            }
            catch (Exception e)
            {
                Logger.Error("OOBEMetricsEx(), exception=" + e.Message);
            }
        }
        /// <summary>
        /// Double-checked lock, so only one instance is built when threads race. If the constructor
        /// failed, the next call builds a new instance.
        /// </summary>
        public static OobeMetricsEx GetInstance()
        {
            // If construction keeps failing, every call returns a fresh instance whose _mMetrics
            // is null, and calling ResetData or a Post method on it throws NullReferenceException.
            if (mInstance?._mMetrics == null)
            {
                lock (MLock)
                {
                    if (mInstance?._mMetrics == null)
                    {
                        mInstance = new OobeMetricsEx();
                    }
                }
            }
            return mInstance;
        }

        public void ResetData()
        {
            // Passes straight to the shared ReportMetrics, so it affects every caller holding the
            // singleton.
            _mMetrics.ResetData();
        }
        #region FirstBootComplete

        /// <summary>
        /// Some tag names differ from the parameter names: trdPartyStatus goes to 3rdPartyStatus
        /// and zipCodeStatus to ZipcodeStatus. Null arguments are stored as null tag values, since
        /// Dictionary allows null values.
        /// </summary>
        public bool PostFirstBootCompleteQl(string age, string loginType, string lIDStatus,
                                            string registerStatus, string trdPartyStatus, string mktStatus,
                                            string emailStatus, string oobeVersion,
                                            string nameStatus, string zipCodeStatus,
                                            string oobeDate, string dataCollectionStatus, string oobePageVersion,
                                            string universeOptIn, string country)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            tags.Add("WindowsLoginType", loginType);
            tags.Add("EvritraIDStatus", lIDStatus);
            tags.Add("RegistrationStatus", registerStatus);
            tags.Add("3rdPartyStatus", trdPartyStatus);
            tags.Add("EvritraMktgStatus", mktStatus);
            tags.Add("EmailStatus", emailStatus);
            tags.Add("OOBEVersion", oobeVersion);
            tags.Add("NameStatus", nameStatus);
            tags.Add("ZipcodeStatus", zipCodeStatus);
            tags.Add("OOBEDate", oobeDate);
            tags.Add("DataCollectionStatus", dataCollectionStatus);

            tags.Add("OobePageVersion", oobePageVersion);
            tags.Add("UniverseOptIn", universeOptIn);
            tags.Add("Country", country);
            // Each tag name is added once; Dictionary.Add throws on a duplicate key, so adding a
            // tag twice would end the call before anything is sent.
            return _mMetrics.CallLogEventWaited(_strFirstBootComplete, tags);
        }
        #endregion

        #region RegistrationComplete

        /// <summary>
        /// Sends three tags under RegistrationComplete and returns CallLogEventWaited's bool
        /// unchanged.
        /// </summary>
        public bool PostRegistrationCompleteQl(string registrationResult, string oobeVersion, string oobeDate)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            tags.Add("RegistrationResult", registrationResult);
            tags.Add("OOBEVersion", oobeVersion);
            tags.Add("OOBEDate", oobeDate);
            return _mMetrics.CallLogEventWaited(_strRegistrationComplete, tags);
        }
        #endregion

        #region EvritraIDComplete

        /// <summary>
        /// lIDStatus goes to the IDResult tag here, while the first-boot event sends a similar
        /// value under an IDStatus tag.
        /// </summary>
        public bool PostEvritraIDCompleteQl(string lIDStatus, string oobeVersion, string oobeDate)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            tags.Add("EvritraIDResult", lIDStatus);
            tags.Add("OOBEVersion", oobeVersion);
            tags.Add("OOBEDate", oobeDate);
            return _mMetrics.CallLogEventWaited(_strEvritraIDComplete, tags);
        }
        #endregion

        #region DeviceActivated
        /// <summary>
        /// Sends eight manufacturing and timing tags under the DeviceActivated event.
        /// </summary>
        public bool PostDeviceActivatedQl(string latency, string mfgdate, string mfgLocation, string preloadDate,
                                        string mfgFreeDiskSpace, string mfgSoftwarePNList, string oSSource,
                                        string oobeDate)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            tags.Add("Latency", latency);
            tags.Add("MfgDate", mfgdate);
            tags.Add("MfgLocation", mfgLocation);
            tags.Add("PreloadDate", preloadDate);
            tags.Add("MfgFreeDiskSpace", mfgFreeDiskSpace);
            tags.Add("MfgSoftwarePNList", mfgSoftwarePNList);
            tags.Add("OSSource", oSSource);
            tags.Add("OOBEDate", oobeDate);
            return _mMetrics.CallLogEventWaited(_strDeviceActivated, tags);
        }
        /// <summary>
        /// Uses the same DeviceActivated event name as the eight-argument overload but sends only
        /// MfgDate and OOBEDate, so the two overloads send differently shaped events.
        /// </summary>
        public bool PostDeviceActivatedQl(string mfgdate, string strOptInStatus, string oobeDate)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            tags.Add("MfgDate", mfgdate);
            tags.Add("OOBEDate", oobeDate);
            return _mMetrics.CallLogEventWaited(_strDeviceActivated, tags);
        }

        #endregion

        #region OOBEPluginUpdate
        /// <summary>
        /// Combines caller arguments with Latency, MfgDate, MfgLocation and PreloadDate taken from
        /// a new MetricsData built on each call. lIDSend is sent under the LIDSent tag.
        /// </summary>
        public bool PostOOBEPluginUpdateQl(string fromVersion, string lIDSend, string auditDate,
                                            string preloadActivationType, string pluginSource, string oobeDate)
        {
            Dictionary<string, string> tags = new Dictionary<string, string>();
            MetricsData metricInfo = new MetricsData();

            tags.Add("FromVersion", fromVersion);
            tags.Add("LIDSent", lIDSend);
            tags.Add("AuditDate", auditDate);
            tags.Add("PreloadActivationType", preloadActivationType);
            tags.Add("PluginSource", pluginSource);
            tags.Add("OOBEDate", oobeDate);
            tags.Add("Latency", metricInfo.Latency);
            tags.Add("MfgDate", metricInfo.MFGDate);
            tags.Add("MfgLocation", metricInfo.MfgLocation);
            tags.Add("PreloadDate", metricInfo.PreloadDate);
            return _mMetrics.CallLogEventWaited(_strOOBEPluginUpdate, tags);
        }
        #endregion

        #region OpenMySoftware
        public bool PostOpenMySoftware(string openMySoftwareResult, string cTO, string configVersion,
                                        string evritraUniverse, string openMySoftware, string preSelectCheckbox)
        {
            // The last three tag keys match CountryFlag's JSON property names, so the page flags
            // are reported under the same names they are configured with.
            Dictionary<string, string> tags = new Dictionary<string, string>{
                                                    { "OpenMySoftwareResult", openMySoftwareResult },
                                                    { "CTO", cTO},
                                                    { "ConfigVersion", configVersion},
                                                    { "EvritraUniverse", evritraUniverse},
                                                    { "OpenMySoftware", openMySoftware },
                                                    { "Pre-SelectCheckbox", preSelectCheckbox}}
                                                    ;
            return _mMetrics.CallLogEventWaited(_strOpenMySoftware, tags);
        }
        #endregion
    }
}
