/*
 * Runs the OOBE registration flow for the plugin process. DoOOBEProcess checks for administrator
 * rights and whether registration has already finished; if not, it sends the OOBE data, writes a
 * registration-status XML, applies the choices found in uap.xml and records the OOBE version in
 * the registry. Both response builders read their values through the one EvritraOobeImpl created
 * in the constructor and flatten them into a single SettingList of key/value strings, with
 * booleans as "true" or "false". Serialized XML is written into two per-user local state folders,
 * LID UAP and Companion, through Write. A failed write is remembered through the implementation
 * object so a later call retries it. Most steps catch and log their own exceptions, so one failure
 * does not stop the caller.
 */
using System;
using System.IO;
using System.Security.Principal;
using CalnoNia.EvritraOOBE;
using CalnoNia.PayloadTypes.Response;
using CalnoNia.Shared;
using CalnoNia.Shared.UWPSettings;

namespace CalnoNia
{
    public static class ContractsConstants
    {
        public static readonly int DefaultErrorCode = -1;
    }

    public class CalnoNiaAgent
    {
        /// <summary>
        /// The single OOBE implementation shared by every method here. It is assigned once in the
        /// constructor, so it is non-null once construction completes.
        /// </summary>
        private EvritraOobeImpl _oobePlug = null;
        public CalnoNiaAgent(bool isDebug = false)
        {
            // The old OOBE registry data is deleted only after the copy from HKCU to HKLM
            // succeeds, so a failed copy leaves it untouched. The implementation object is created
            // on either path.
            if (!RegistryAccessEx.CopyRegistryFromHCURToHKLM())
            {
                Logger.Error("Copy Registry is failed.");
            }
            else
            {
                RegistryAccessEx.DeleteOldOOBERegistry();
            }
            _oobePlug = new EvritraOobeImpl(isDebug);
        }

        /// <summary>
        /// Builds the 13-entry setting list that SendMetricsData serializes. Boolean checks become
        /// the strings "true" or "false", and string getters are copied as returned, so a null
        /// result gives a setting with a null Value.
        /// </summary>
        public UAPOOBEDataResponse GetUAPOOBEDataResponse()
        {
            UAPOOBEDataResponse uapOOBEDataResponse = new UAPOOBEDataResponse();
            uapOOBEDataResponse.List = new SettingList[1];
            uapOOBEDataResponse.List[0] = new SettingList();
            uapOOBEDataResponse.List[0].Settings = new Setting[13];

            uapOOBEDataResponse.List[0].Settings[0] = new Setting();
            uapOOBEDataResponse.List[0].Settings[0].Key = "IsUserConsentForRegistrationAndLIDChecked";
            uapOOBEDataResponse.List[0].Settings[0].Value = _oobePlug.AllowRegisterLID() ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[1] = new Setting();
            uapOOBEDataResponse.List[0].Settings[1].Key = "IsOOBEProcessed";
            // Passes false to IsDoneToRegisterAction here, while DoOOBEProcess passes true for its
            // early-exit check.
            uapOOBEDataResponse.List[0].Settings[1].Value = _oobePlug.IsDoneToRegisterAction(false) ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[2] = new Setting();
            uapOOBEDataResponse.List[0].Settings[2].Key = "IsSuccessRegister";
            uapOOBEDataResponse.List[0].Settings[2].Value = _oobePlug.SuccessRegister() ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[3] = new Setting();
            uapOOBEDataResponse.List[0].Settings[3].Key = "Email";
            uapOOBEDataResponse.List[0].Settings[3].Value = _oobePlug.GetEvritraID();

            uapOOBEDataResponse.List[0].Settings[4] = new Setting();
            uapOOBEDataResponse.List[0].Settings[4].Key = "Unused";
            uapOOBEDataResponse.List[0].Settings[4].Value = string.Empty;

            uapOOBEDataResponse.List[0].Settings[5] = new Setting();
            uapOOBEDataResponse.List[0].Settings[5].Key = "name";
            string fullName = _oobePlug.GetFullName();
            // When the full name is null or empty, the name setting keeps a null Value rather than
            // an empty string.
            if (!string.IsNullOrEmpty(fullName))
            {
                uapOOBEDataResponse.List[0].Settings[5].Value = fullName;
            }

            uapOOBEDataResponse.List[0].Settings[6] = new Setting();
            uapOOBEDataResponse.List[0].Settings[6].Key = "systemMtm";
            uapOOBEDataResponse.List[0].Settings[6].Value = _oobePlug.GetMTM();

            uapOOBEDataResponse.List[0].Settings[7] = new Setting();
            uapOOBEDataResponse.List[0].Settings[7].Key = "systemBrand";
            uapOOBEDataResponse.List[0].Settings[7].Value = _oobePlug.GetBrand();

            uapOOBEDataResponse.List[0].Settings[8] = new Setting();
            uapOOBEDataResponse.List[0].Settings[8].Key = "systemSubBrand";
            uapOOBEDataResponse.List[0].Settings[8].Value = _oobePlug.GetSubbrand();

            uapOOBEDataResponse.List[0].Settings[9] = new Setting();
            uapOOBEDataResponse.List[0].Settings[9].Key = "systemFamily";
            uapOOBEDataResponse.List[0].Settings[9].Value = _oobePlug.GetFamily();

            uapOOBEDataResponse.List[0].Settings[10] = new Setting();
            uapOOBEDataResponse.List[0].Settings[10].Key = "location";
            uapOOBEDataResponse.List[0].Settings[10].Value = _oobePlug.GetLocation();

            uapOOBEDataResponse.List[0].Settings[11] = new Setting();
            uapOOBEDataResponse.List[0].Settings[11].Key = "locationGeoId";
            uapOOBEDataResponse.List[0].Settings[11].Value = _oobePlug.GetLocationGeoId();

            uapOOBEDataResponse.List[0].Settings[12] = new Setting();
            uapOOBEDataResponse.List[0].Settings[12].Key = "starterAccount";
            uapOOBEDataResponse.List[0].Settings[12].Value = _oobePlug.GetStarterAccount();

            return uapOOBEDataResponse;
        }

        /// <summary>
        /// Builds the registration-status list that CheckRegistrationStatusXML writes to
        /// OOBERegistationStatus.xml. It shares the location and system keys with
        /// GetUAPOOBEDataResponse and adds the consent, marketing and serial number entries.
        /// </summary>
        public UAPOOBEDataResponse GetOOBEDataRegistrationStatus()
        {
            UAPOOBEDataResponse uapOOBEDataResponse = new UAPOOBEDataResponse();
            uapOOBEDataResponse.List = new SettingList[1];
            uapOOBEDataResponse.List[0] = new SettingList();
            uapOOBEDataResponse.List[0].Settings = new Setting[13];

            uapOOBEDataResponse.List[0].Settings[0] = new Setting();
            uapOOBEDataResponse.List[0].Settings[0].Key = "SucceedCreateLID";
            uapOOBEDataResponse.List[0].Settings[0].Value = _oobePlug.SucceedLIDAlreadyRegistered() ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[1] = new Setting();
            uapOOBEDataResponse.List[0].Settings[1].Key = "IsSuccessRegsterDevice";
            uapOOBEDataResponse.List[0].Settings[1].Value = _oobePlug.SuccessRegisterDevice() ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[2] = new Setting();
            uapOOBEDataResponse.List[0].Settings[2].Key = "LIDCheckBoxValue";
            // LIDCheckBoxValue reads the same AllowRegisterLID check that GetUAPOOBEDataResponse
            // reports as IsUserConsentForRegistrationAndLIDChecked.
            uapOOBEDataResponse.List[0].Settings[2].Value = _oobePlug.AllowRegisterLID() ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[3] = new Setting();
            uapOOBEDataResponse.List[0].Settings[3].Key = "MarketOptCheckBoxValue";
            uapOOBEDataResponse.List[0].Settings[3].Value = _oobePlug.AllowEvritraMarketing() ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[4] = new Setting();
            uapOOBEDataResponse.List[0].Settings[4].Key = "location";
            uapOOBEDataResponse.List[0].Settings[4].Value = _oobePlug.GetLocation();

            uapOOBEDataResponse.List[0].Settings[5] = new Setting();
            uapOOBEDataResponse.List[0].Settings[5].Key = "locationGeoId";
            uapOOBEDataResponse.List[0].Settings[5].Value = _oobePlug.GetLocationGeoId();

            uapOOBEDataResponse.List[0].Settings[6] = new Setting();
            uapOOBEDataResponse.List[0].Settings[6].Key = "MarketOptPreCheckboxValue";
            uapOOBEDataResponse.List[0].Settings[6].Value = _oobePlug.GetMarketOptPreCheckboxValue() ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[7] = new Setting();
            uapOOBEDataResponse.List[0].Settings[7].Key = "serialNumber";
            uapOOBEDataResponse.List[0].Settings[7].Value = _oobePlug.GetSN();

            uapOOBEDataResponse.List[0].Settings[8] = new Setting();
            uapOOBEDataResponse.List[0].Settings[8].Key = "systemMtm";
            uapOOBEDataResponse.List[0].Settings[8].Value = _oobePlug.GetMTM();

            uapOOBEDataResponse.List[0].Settings[9] = new Setting();
            uapOOBEDataResponse.List[0].Settings[9].Key = "systemBrand";
            uapOOBEDataResponse.List[0].Settings[9].Value = _oobePlug.GetBrand();

            uapOOBEDataResponse.List[0].Settings[10] = new Setting();
            uapOOBEDataResponse.List[0].Settings[10].Key = "systemSubBrand";
            uapOOBEDataResponse.List[0].Settings[10].Value = _oobePlug.GetSubbrand();

            uapOOBEDataResponse.List[0].Settings[11] = new Setting();
            uapOOBEDataResponse.List[0].Settings[11].Key = "systemFamily";
            uapOOBEDataResponse.List[0].Settings[11].Value = _oobePlug.GetFamily();

            return uapOOBEDataResponse;
        }

        /// <summary>
        /// Loads the user settings file from the Companion local state folder first. It falls back
        /// to the LID UAP folder only when that Init returns false. Any exception, including one
        /// from the folder lookups, is swallowed, leaving the settings as far as Init got.
        /// </summary>
        public void InitSettingData()
        {
            try
            {
                String localFilePath = Path.Combine(CurrentUserDirectory.Instance.GetCompanionLocalStateDir(), "EvritraID_User_Settings.xml");
                if (!EvritraIDUserSettings.GetInstance().Init(localFilePath))
                {
                    localFilePath = Path.Combine(CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(), "EvritraID_User_Settings.xml");
                    EvritraIDUserSettings.GetInstance().Init(localFilePath);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Either writes fresh OOBE data to both local state folders or retries an earlier failed
        /// write. When CheckToOOBEProcess is true, a new response is built, serialized and written;
        /// each target's success flag is stored, and on failure the XML is stored for reuse.
        /// Otherwise only targets whose flag is false are rewritten from the stored XML, and each
        /// flag is set to true when its write succeeds.
        /// </summary>
        public void SendMetricsData()
        {
            try
            {
                InitSettingData();

                OobeMetricsEx.GetInstance().ResetData();

                bool isMakeSenseToOOBEProcess = _oobePlug.CheckToOOBEProcess();
                string strFilePathLID = Path.Combine(CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(), "UAPOOBEDataResponse.xml");
                string strFilePathCompanion = Path.Combine(CurrentUserDirectory.Instance.GetCompanionLocalStateDir(), "UAPOOBEDataResponse.xml");

                if (isMakeSenseToOOBEProcess)
                {
                    UAPOOBEDataResponse oobeDataResponse = GetUAPOOBEDataResponse();
                    string xml = Serializer.Serialize(oobeDataResponse);
                    // An empty serialization result skips both writes and leaves both success
                    // flags unchanged.
                    if (string.IsNullOrEmpty(xml))
                    {
                        Logger.Error("UAPOOBEDataResponse is null.");
                    }
                    else
                    {
                        Logger.Info("xml=" + Environment.NewLine + xml);
                        bool result = Write(strFilePathLID, xml);
                        if (!result)
                        {
                            Logger.Error("Fail to write the response data to evritra id UAP, it will be store for next time to copy again.");
                            _oobePlug.SetResultForCopyXmlFileToLID(false);
                            _oobePlug.StoreXmlFileToLID(xml);
                        }
                        else
                        {
                            Logger.Info("Success to write the response data to evritra id UAP.");
                            _oobePlug.SetResultForCopyXmlFileToLID(true);
                        }

                        result = Write(strFilePathCompanion, xml);
                        if (!result)
                        {
                            Logger.Error("Fail to write the response data to Companion, it will be store for next time to copy again.");
                            _oobePlug.SetResultForCopyXmlFileToCompanion(false);
                            // The Companion failure path stores the XML through the same
                            // StoreXmlFileToLID call as the LID path. Both retries below therefore
                            // read one stored copy through GetXmlFileToLID.
                            _oobePlug.StoreXmlFileToLID(xml);
                        }
                        else
                        {
                            Logger.Info("Success to write the response data to Companion.");
                            _oobePlug.SetResultForCopyXmlFileToCompanion(true);
                        }
                    }
                }
                else
                {
                    Logger.Info("CheckToCreateAccount() is false.");
                    // Example: if the LID write failed on the previous call, its flag is false, so
                    // the stored XML is written again here and the flag flips to true. A further
                    // failure leaves the flag false for the next call.
                    if (!_oobePlug.GetResultForCopyXmlFileToLID())
                    {
                        Logger.Info("Try to copy response data to evritra id UAP again.");
                        string xml = _oobePlug.GetXmlFileToLID();
                        bool result = Write(strFilePathLID, xml);
                        if (result)
                        {
                            _oobePlug.SetResultForCopyXmlFileToLID(true);
                        }
                    }

                    if (!_oobePlug.GetResultForCopyXmlFileToCompanion())
                    {
                        Logger.Info("Try to copy response data to Companion again.");
                        string xml = _oobePlug.GetXmlFileToLID();
                        bool result = Write(strFilePathCompanion, xml);
                        if (result)
                        {
                            _oobePlug.SetResultForCopyXmlFileToCompanion(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info("SendMetricsData, exception=" + ex.Message);
            }

            // Runs in its own try block, so the plugin update check still happens when the metrics
            // step threw. Its own exceptions are ignored.
            try
            {
                _oobePlug.CheckIsSendOOBEPluginUpdated();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Serializes the registration status and writes it as OOBERegistationStatus.xml to both
        /// the LID UAP and Companion folders. A null serialization still reaches Write, which
        /// returns false without touching the files. The results of Write are not checked.
        /// </summary>
        public void CheckRegistrationStatusXML()
        {
            try
            {
                Logger.Info("To process OOBE Data Registation Status.");

                UAPOOBEDataResponse oobeDataRegisterStatus = GetOOBEDataRegistrationStatus();
                string xml = Serializer.Serialize(oobeDataRegisterStatus);
                if (string.IsNullOrEmpty(xml))
                {
                    Logger.Error("OOBEDataRegistationStatus is null.");
                }
                else
                {
                    Logger.Info("xml=" + Environment.NewLine + xml);
                }

                String path = Path.Combine(CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(), "OOBERegistationStatus.xml");
                Write(path, xml);
                path = Path.Combine(CurrentUserDirectory.Instance.GetCompanionLocalStateDir(), "OOBERegistationStatus.xml");
                Write(path, xml);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Main OOBE sequence. It does nothing when the implementation object is missing and stops
        /// after logging when the process lacks administrator rights. When registration is already
        /// done, it only runs the plugin update check. Otherwise the steps run in order and the
        /// Version value is written to the OOBE registry last, so an exception in any earlier step
        /// skips that write.
        /// </summary>
        public void DoOOBEProcess()
        {
            if (_oobePlug != null)
            {
                // If the registry has processed OOBE already, return directly.
                try
                {
                    Logger.Info("DoOOBEProcess entry...");

                    if (!IsAdministrator())
                    {
                        Logger.Info("OOBEPlugin have to run as system...");
                        return;
                    }

                    if (_oobePlug.IsDoneToRegisterAction(true))
                    {
                        _oobePlug.CheckIsSendOOBEPluginUpdated();
                        return;
                    }

                    // The first-run flag is read before SendMetricsData and the later steps run,
                    // and it is then passed to OpenMySoftwarePage.
                    bool isFirstRun = RegistryAccessEx.IsCheckPluginFirstRun();

                    SendMetricsData();

                    CheckRegistrationStatusXML();

                    DoUapRegistration(Path.Combine(CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(), "uap.xml"), _oobePlug);

                    _oobePlug.TryFixSNMtmInEmptyInEarlierRelease();

                    // Wait blocks this thread until the asynchronous page-opening task completes.
                    // A fault in the task surfaces as an exception that the catch below logs.
                    _oobePlug.OpenMySoftwarePage(isFirstRun).Wait();

                    string version = SystemInfo.GetInstance().OobeVersion;
                    RegistryAccessEx.SetRegistryValueInOOBE("Version", version);
                }
                catch (Exception ex)
                {
                    Logger.Error("DoOOBEProcess Exception=" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns true when the current Windows identity is in the built-in Administrators role.
        /// The identity is disposed after the check.
        /// </summary>
        private static bool IsAdministrator()
        {
            bool result = false;
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(identity);
                result = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }

            return result;
        }

        /// <summary>
        /// Writes text to filePath and reports success. Null text returns false without touching
        /// the file, and an I/O exception is logged and returns false. Both branches open the file
        /// with File.CreateText, which creates it or truncates an existing one, and WriteLine adds
        /// a trailing newline.
        /// </summary>
        private bool Write(string filePath, string text)
        {
            bool result = false;
            if (text != null)
            {
                try
                {
                    if (!File.Exists(filePath))
                    {
                        using (StreamWriter streamWriter = File.CreateText(filePath))
                        {
                            streamWriter.WriteLine(text);
                            streamWriter.Close();
                        }
                    }
                    else
                    {
                        using (StreamWriter streamWriter = File.CreateText(filePath))
                        {
                            streamWriter.WriteLine(text);
                            streamWriter.Close();
                        }
                    }

                    result = true;
                }
                catch (Exception ex)
                {
                    Logger.Error("Write file Exception=" + ex.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the user's marketing choices from uap.xml and hands them to ProcessMarketingOpt.
        /// Settings are read by position: index 0 is the marketing name, 1 the marketing status and
        /// 2 the LID consent. A missing file, unreadable XML, an empty list or fewer than three
        /// settings all end without calling the implementation. Example: a file with two settings
        /// leaves all three strings empty, so "user info is empty." is logged.
        /// </summary>
        private void DoUapRegistration(string uapxmlPath, EvritraOobeImpl oobeImpl)
        {
            if (!File.Exists(uapxmlPath))
            {
                Logger.Info("Not found the aup.xml file.");
                return;
            }

            string marketingName = string.Empty;
            string marketingStatus = string.Empty;
            string userConsentForLid = string.Empty;

            try
            {
                string text = File.ReadAllText(uapxmlPath);

                UAPOOBEDataResponse dataResponse = Serializer.Deserialize<UAPOOBEDataResponse>(text);
                if (dataResponse == null || dataResponse.List.Length == 0)
                {
                    Logger.Error($"fail to read from uap.xml, settting list is null.");
                    return;
                }

                SettingList list = dataResponse.List[0];
                if (list == null || list.Settings == null)
                {
                    Logger.Error($"fail to read from uap.xml, settting name is null.");
                    return;
                }
                if (list.Settings.Length >= 3)
                {
                    marketingName = list.Settings[0].Value;
                    marketingStatus = list.Settings[1].Value;
                    userConsentForLid = list.Settings[2].Value;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Parse xml exception=" + ex.Message);
                return;
            }

            if (string.IsNullOrEmpty(marketingName) || string.IsNullOrEmpty(marketingStatus) || string.IsNullOrEmpty(userConsentForLid))
            {
                Logger.Error("user info is empty.");
            }
            else
            {
                if (oobeImpl != null)
                {
                    oobeImpl.ProcessMarketingOpt(marketingName, marketingStatus, userConsentForLid);
                }
                else
                {
                    Logger.Error("DoUapRegistration() oobe impl is null.");
                }
            }
        }
    }
}
