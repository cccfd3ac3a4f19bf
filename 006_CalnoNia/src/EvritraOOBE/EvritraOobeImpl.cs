/*
 * Runs the plug-in's out-of-box registration flow: it reads the user's OOBE checkbox choices,
 * posts a create-account request to the configured OOBE URL, records each outcome as a registry
 * value and posts one-time metrics. CheckToOOBEProcess is the main entry point. It gates on
 * preload state through IsAccessCreateID, runs OOBERegisterLIDProcess (which calls
 * CreateAccountV2), records the first boot, posts the day-one activation metric and then writes
 * the third-party info. Most steps are kept to a single run by registry flags that are checked
 * before the work and set after it, such as OOBEProcessed, DoneRegistrationComplete and
 * UpdateDay1DeviceActived. The response parsed in CreateAccountV2 stays in the shared
 * EvritraIdData instance and later feeds the registration metric, GetFullName and
 * GetStarterAccount.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.ProcessUtil;
using CalnoNia.Shared;
using CalnoNia.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Web;

using Evritra.CertificateValidation;
using System.Globalization;

namespace CalnoNia.EvritraOOBE
{
    // OOBE Page interface class
    public class EvritraOobeImpl
    {
        // data
        private EvritraIdData _evritraIdData = null;
        /// <summary>
        /// Holds the user's checkbox choices and the page and country data; every Allow* method and
        /// each metric reads it rather than the registry.
        /// </summary>
        private OobeInfo _oobeInfo;
        /// <summary>
        /// Supplies the first-boot record, the OOBE date strings and the current time used in
        /// registry timestamps and day counts.
        /// </summary>
        private DateCheck _mDate = null;
        private SystemInfo _sysInfo = null;
        /// <summary>
        /// Stays empty until CreateAccountV2 parses a successful response; it is then written as
        /// the EvritraID only when the account status is "enabled".
        /// </summary>
        private string _accountId;
        /// <summary>
        /// Read once in the constructor; each PostXml built in this class, for both account
        /// creation and marketing opt-in, posts to this URL.
        /// </summary>
        private readonly string _win10OOBEUrl;

        // Evritra OOBE object to handle all Evritra OOBE actions of Plug-ins
        public EvritraOobeImpl(bool bDebugOOBEFile = false)
        {
            Logger.Info("Plugin.EvritraAuthenticationPlugin PluginEntry...");
            // The same SystemInfo singleton is later kept in _sysInfo; its OobeVersion is also
            // compared in CheckIsSendOOBEPluginUpdated.
            string oobeVersion = SystemInfo.GetInstance().OobeVersion;
            Logger.Info("EvritraOOBEImpl version=" + oobeVersion);
            _accountId = string.Empty;
            _mDate = new DateCheck();
            _oobeInfo = new OobeInfo(true, bDebugOOBEFile);
            _evritraIdData = new EvritraIdData();
            _sysInfo = SystemInfo.GetInstance();
            // Because the URL is captured here, a later change to PluginConfig has no effect on an
            // existing instance.
            _win10OOBEUrl = PluginConfig.Instance.OobeUrl;
        } // End of EvritraOobeImpl

        // true-- allow us to send mailing with update newsletters
        public bool AllowEvritraMarketing()
        {
            return _oobeInfo.IsChecked_UserChoice_CheckboxMkOpt;
        } // end of function

        public bool AllowRegisterLID()
        {
            return _oobeInfo.IsChecked_UserChoice_CheckboxLID;
        }

        public bool AllowProtectStuff()
        {
            return _oobeInfo.IsChecked_UserChoice_ProtectStuff;
        }

        /// <summary>
        /// Returns true when a registration attempt has reached a settled answer, not only a
        /// successful one; a missing or empty value gives false and is logged as an error.
        /// </summary>
        public bool IsDoneToRegisterAction(bool checkPlugin = false)
        {
            bool bRet = false;
            // checkPlugin selects the registry location the result is read from; both read the
            // same value name "EvritraIDResult".
            string value = checkPlugin ? RegistryAccessEx.ReadRegistryValueFromOOBEIMC("EvritraIDResult") : RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDResult");
            if (!string.IsNullOrEmpty(value))
            {
                // The negated AND is true when the value matches any one of "success", "already
                // exists" or "USS Error"; "invalidemail" is added by the OR. For example, "Already
                // Exists" gives true because the comparisons ignore case, while "queue" fails
                // every test and is logged as not complete.
                if (!(!value.Equals("success", StringComparison.OrdinalIgnoreCase)
                    && !value.Equals("already exists", StringComparison.OrdinalIgnoreCase)
                    && !value.Equals("USS Error", StringComparison.OrdinalIgnoreCase))
                    || value.Equals("invalidemail", StringComparison.OrdinalIgnoreCase))
                {
                    bRet = true;
                }
                else
                {
                    Logger.Info("IsDoneToRegisterAction(), do not complete register. REGISTRY_KEY_OOBE_EMAIL_RESULT=" + value);
                }
            }
            else
            {
                Logger.Error("IsDoneToRegisterAction(), can not read key 'REGISTRY_KEY_OOBE_EMAIL_RESULT' at registry.");
            }
            return bRet;
        }

        /// <summary>
        /// True only for an exact "success" result, compared case-insensitively; "already exists"
        /// counts as failure here, unlike in SucceedLIDAlreadyRegistered.
        /// </summary>
        public bool SuccessRegister()
        {
            string value = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDResult");
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Equals("success", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                else
                {
                    Logger.Info("IsDoneToRegisterAction(), fail to register. REGISTRY_KEY_OOBE_EMAIL_RESULT=" + value);
                }
            }
            else
            {
                Logger.Error("SuccessRegister(), can not read key 'REGISTRY_KEY_OOBE_EMAIL_RESULT' at registry.");
            }
            return false;
        }

        /// <summary>
        /// Accepts "success" or "already exists" in any case; an empty value simply returns false
        /// with no log entry, unlike SuccessRegister.
        /// </summary>
        public bool SucceedLIDAlreadyRegistered()
        {
            string value = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDResult");
            if (!string.IsNullOrEmpty(value))
            {
                if (value.Equals("success", StringComparison.OrdinalIgnoreCase)
                    || value.Equals("already exists", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public bool SuccessRegisterDevice()
        {
            return RegistryAccessEx.IsKeyValueTrueInOOBE("RegistrationDevice");
        }

        /// <summary>
        /// Returns the raw registry value, which CreateAccountV2 writes only for an "enabled"
        /// account.
        /// </summary>
        public string GetEvritraID()
        {
            return RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraID");
        }

        /// <summary>
        /// Reads the full name from the in-memory response, so it yields a name only after this
        /// instance has parsed a create-account response; otherwise it returns an empty string.
        /// </summary>
        public string GetFullName()
        {
            if (_evritraIdData != null)
            {
                string fullName = _evritraIdData.ResponseResultFullnameitem;
                if (!string.IsNullOrEmpty(fullName))
                {
                    return fullName;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// A false return tells CheckToOOBEProcess to stop at once and return ret; true means the
        /// full OOBE processing should continue.
        /// </summary>
        public bool IsAccessCreateID(ref bool ret)
        {
            // A machine that is not a preload skips all processing but still reports success
            // through ret.
            if (!RegistryAccessEx.IsCheckWin10Preload())
            {
                // if this value not exist, this computer is not a preload PC, it should return.
                Logger.Info("the registry didn't have ADT value in MachineInfo...");
                ret = true;
                return false;
            }
            else
            {
                // On a preload that has run before, with no AuditDate and CheckPluginRunTime true,
                // the data is marked for resend and registration is attempted here;
                // CheckToOOBEProcess then returns that result without running its own steps.
                if (!RegistryAccessEx.IsCheckPluginFirstRun())
                {
                    // if the AuditDate value is not exist, it can NOT resend at this time.
                    if (string.IsNullOrEmpty(RegistryAccessEx.ReadRegistryFromMachineInfo("AuditDate")))
                    {
                        //The plugin would check the preload time, in 1st release, we only allow to process preload before 10/10/2016
                        if (_mDate.CheckPluginRunTime())
                        {
                            Logger.Info("the preload time before 10/10/2016, so Plug-in can not re-send the preload data and blob file.");
                            _evritraIdData.SetReSendMarking();

                            ret = OOBERegisterLIDProcess();
                            return false;
                        }
                    }
                }
            }
            // Every other path, including the plug-in's first run, lets the caller go on.
            return true;
        }

        // OOBE pages submit these results - get value from checkbox result.
        // @return true - Do this.
        public bool OOBERegisterLIDProcess()
        {
            // Stays false on every early return, so "skipped" and "failed" look the same to the
            // caller.
            bool bSucceed = false;

            try
            {
                // Early first boots stop here, before any registration request or completion
                // metric.
                if (IsFirstBootBeforeCutOff())
                {
                    return bSucceed;
                }

                // Without the user-choices XML there is nothing to post, so only the completion
                // metrics are reported.
                if (OobeInfo.UserChoicesXMLExists())
                {
                    //Check the registry;
                    // if this vale exist, Starter account have been created then it's no need to create starter and legion account again.
                    string strStarter;
                    strStarter = RegistryAccessEx.ReadRegistryValueFromOOBE("StarterAccount");
                    // Any non-blank StarterAccount value stops the flow without reporting metrics.
                    if (!string.IsNullOrWhiteSpace(strStarter))
                    {
                        return bSucceed;
                    }

                    // Starts true and is cleared only when a previous attempt left a settled
                    // result.
                    bool doCreateEvritraId = true;
                    string dataResendFlag;
                    // The flag name chosen in each branch is passed to CreateAccountV2, which sets
                    // that registry value after an HTTP 200, so the next run sees it.
                    if (AllowRegisterLID())
                    {
                        dataResendFlag = "OOBEProcessed";
                        //if this vale exist, the register evritra id process is finished, then it's no need to create starter and legion account again.
                        string strResend = RegistryAccessEx.ReadRegistryValueFromOOBE(dataResendFlag);
                        if (!string.IsNullOrWhiteSpace(strResend))
                        {
                            string strResult = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDResult");
                            if (!string.IsNullOrEmpty(strResult))
                            {
                                // These string comparisons are case-sensitive, unlike those in
                                // IsDoneToRegisterAction. A stored "failure" therefore suppresses
                                // a new request, while a value such as "Success" or an empty
                                // result leaves doCreateEvritraId true and sends the request
                                // again.
                                if ((strResult == "gov")
                                || (strResult == "success")
                                || (strResult == "already exists")
                                || (strResult == "queue")
                                || (strResult == "failure")
                                || (strResult == "invalidemail")
                                )
                                {
                                    // don't need to create an Legion ID or Starter account
                                    doCreateEvritraId = false;
                                }
                                // For Invalid email we should not CREATE LID if for some reason WCSSA OOBE is still running and user has already gone past EULA page for starter ID.
                                // we should not create a starter ID in such a scenario
                                if (strResult == "invalidemail")
                                {
                                    // "invalidemail" is already caught by the list above, so this
                                    // setting check cannot change the outcome for that value.
                                    if (CalnoNia.Shared.UWPSettings.EvritraIDUserSettings.GetInstance().IsLogOptin_outOrCreateStarter())
                                    {
                                        doCreateEvritraId = false;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // When the user did not opt in, the blob-sent flag is used instead, and it
                        // blocks a new request only if the user setting also agrees.
                        dataResendFlag = "IsAlreadySendBlob";
                        // if this value exist, the blob file was uploaded then it's no need to create starter account.
                        string strNoCreate = RegistryAccessEx.ReadRegistryValueFromOOBE(dataResendFlag);
                        if (!string.IsNullOrWhiteSpace(strNoCreate))
                        {
                            if (CalnoNia.Shared.UWPSettings.EvritraIDUserSettings.GetInstance().IsLogOptin_outOrCreateStarter())
                            {
                                doCreateEvritraId = false;
                            }
                        }
                    }

                    if (doCreateEvritraId)
                    {
                        // A true result means an HTTP 200 with a response that parsed; the account
                        // itself may still be a starter or an existing one.
                        bSucceed = CreateAccountV2(dataResendFlag);
                        if (bSucceed)
                        {
                            // sleep some times here to get result from file - on experiment on the server
                            System.Threading.Thread.Sleep(200);
                        }
                        else
                        {
                            Logger.Warn("Failed to request http, register failed.");
                        }
                        // Both completion metrics are reported whether or not the request
                        // succeeded; each is sent at most once through its own done flag.
                        ReportRegistrationAndComplete();
                    }
                }
                else
                {
                    ReportRegistrationAndComplete();
                }
            }
            catch
            {
                // Any exception ends the flow quietly and returns whatever bSucceed held at that
                // point.
                Logger.Info("OOBERegisterLIDProcess() crashed...");
            }
            return bSucceed;
        }

        //checkbox results -> post data -> get result from file -> BIOS criteria
        //The entry of all OOBE process
        public bool CheckToOOBEProcess()
        {
            bool isSuccess = false;
            Logger.Info("Try to CheckToOOBEProcess()...");

            // IsAccessCreateID has already set isSuccess on this path, so its value is returned
            // unchanged and none of the steps below run.
            if (!IsAccessCreateID(ref isSuccess))
                return isSuccess;

            // do steps on file was not created before
            isSuccess = OOBERegisterLIDProcess();

            // A null first-boot record means this is the first pass, so the record is written and
            // the first-boot metric is posted only then.
            if (_mDate.GetFirstBoot() == null)
            {
                Logger.Info("It is first boot in OOBE plugin.");
                _mDate.RecordFirstBoot();

                PostFirstBootCompleteMetric();
            }
            else
            {
                Logger.Info("It is NOT the first boot in OOBE plugin.");
            }

            // do day1 when the user complete oobe process
            string day1ActivatedValue = RegistryAccessEx.ReadRegistryValueFromOOBE("UpdateDay1DeviceActived");
            // UpdateDay1DeviceActived is set by PostDeviceActivated after posting. If posting
            // throws, the flag stays empty and the event is tried again on the next call.
            if (string.IsNullOrEmpty(day1ActivatedValue))
            {
                // The checkbox choice selects which of the two day-one metric forms is posted.
                if (AllowRegisterLID())
                {
                    PostDeviceActivated(true);
                }
                else
                {
                    PostDeviceActivated(false);
                }
            }
            else
            {
                Logger.Info("Aready did day1 device activated event, it do not need send again.");
            }

            // Runs on every call; ProcessThirdPartyInfo itself writes the vendor value only once.
            ProcessThirdPartyInfo();

            Logger.Info("CheckToOOBEProcess() end...");

            // Reflects only the registration step; metric and third-party failures are logged and
            // do not change it.
            return isSuccess;
        }

        /// <summary>
        /// Posts the update metric when no FromVersion is stored or when it differs from the
        /// running OobeVersion. PostOOBEPluginUpdated then stores the current version, so a repeat
        /// call with the same version posts nothing.
        /// </summary>
        public void CheckIsSendOOBEPluginUpdated()
        {
            string fromVersion = RegistryAccessEx.ReadRegistryValueFromOOBE("FromVersion");
            if (string.IsNullOrEmpty(fromVersion))
            {
                PostOOBEPluginUpdated();
            }
            else if (fromVersion != SystemInfo.GetInstance().OobeVersion)
            {
                PostOOBEPluginUpdated();
            }
        }

        /// <summary>
        /// build the string to POST for CreateAccount NA api
        /// POST the string
        /// </summary>
        public bool CreateAccountV2(string strRegistryName)
        {
            bool isSuccess = false;
            try
            {
                Logger.Info("Try to do CreateAccountV2()...");
                // Each call builds a new PostXml, so the status and body read below come from this
                // request alone.
                PostXml createEvritraID = new PostXml(_win10OOBEUrl);
                string resultRequ = "NA-unknown";
                // Posts synchronously; the last HTTP status is read back right after to decide the
                // outcome.
                POSTEvritraIDString(_oobeInfo, _evritraIdData, createEvritraID, _mDate);
                HttpStatusCode lastStatus = createEvritraID.GetLastHTTPStatus();
                // HttpStatusCode.Unused is treated as "no response at all" and is logged as a
                // time-out.
                if (lastStatus != HttpStatusCode.Unused)
                {
                    //Check the resptone string
                    if (lastStatus == HttpStatusCode.OK)
                    {
                        // set doneBlobFileRequest value to true
                        RegistryAccessEx.DoneSendOOBEMetrics(strRegistryName);

                        // The caller's flag is marked just before this point, so a 200 whose body
                        // fails to parse still counts as sent for the resend checks in
                        // OOBERegisterLIDProcess.
                        string responseText = createEvritraID.GetLastResponseBody();
                        //save all lenovoid response to file.
                        Assembly asm = Assembly.GetExecutingAssembly();
                        string version = "version=" + (asm != null ? asm.GetName().Version.ToString() : string.Empty);
                        _evritraIdData.SaveCreateLIDResponse(version);
                        _evritraIdData.SetCreateEvritraIDResponse(responseText);
                        // Only a parsed response counts as success; the registered device, the
                        // full name and the account id are all taken from it.
                        if (!_evritraIdData.EvritraIDResponseParseFailure)
                        {
                            isSuccess = true;
                            _evritraIdData.SaveRegisterDevice();
                            RegistryAccessEx.SetRegistryValueInOOBE("InOOBEFullName", _evritraIdData.GetOOBEFullNameInResponse());
                            resultRequ = _evritraIdData.GetResponseLIDResult();
                            _accountId = _evritraIdData.GetResponseResultAccountID();
                            if (!string.IsNullOrEmpty(_accountId))
                            {
                                // An "enabled" status records the account id as the EvritraID;
                                // "auto-enabled" records only the creation time as the starter
                                // account. Any other status records neither.
                                if (_evritraIdData.ResponseResultCreatelidaccountStatus == "enabled")
                                {
                                    //set the evritra ID in registry;
                                    RegistryAccessEx.SetRegistryValueInOOBE("EvritraID", _accountId);
                                }
                                else if (_evritraIdData.ResponseResultCreatelidaccountStatus == "auto-enabled")
                                {
                                    //set the starter account existing date
                                    RegistryAccessEx.SetRegistryValueInOOBE("StarterAccount", _mDate.NowString);
                                }
                            }
                        }
                        else
                        {
                            // A 200 with an unparseable body is recorded as "failure".
                            resultRequ = "failure";
                            Logger.Info("Http respone error.");
                        }

                        Logger.Info("Evritra id:" + _accountId + ", result=" + resultRequ);

                    }
                    else
                    {
                        // Any HTTP status other than 200 lands here and is recorded as "server not
                        // found", the same as a time-out.
                        resultRequ = "server not found";
                        Logger.Error("Http status is Unused.");
                    }
                }
                else
                {
                    resultRequ = "server not found";
                    Logger.Error("Http request time out.");
                }

                // The result string is recorded on every path that does not throw; an exception
                // skips this write.
                _oobeInfo.SetOOBEHasBeenProcessed("TryRegister", resultRequ);
            }
            catch
            {
                // Exceptions are swallowed, so the method returns false without recording a
                // result.
                Logger.Error("The function CreateAccountV2 was cached.");
            }

            return isSuccess;
        }

        /// <summary>
        /// for known issue [8618], it will not send POST data with empty MTM/SN the device was low version.
        /// it should be fix again when find the data was empty.
        /// </summary>
        public bool TryFixSNMtmInEmptyInEarlierRelease()
        {
            bool isSuccess = false;
            try
            {
                // Works on the query string saved in the PostData registry value; with nothing
                // saved there is nothing to check.
                string strData = _oobeInfo.GetPostDataInReg();
                if (string.IsNullOrEmpty(strData))
                {
                    Logger.Info("The PostData key is empty.");
                    return isSuccess;
                }

                bool isEmptySNOrMTM = false;
                int indexStart = -1;
                int indexEnd = -1;
                // A match must be at an index greater than 0, so a parameter at the very start of
                // the string is not inspected. The value must also be followed by another "&" to
                // be read.
                indexStart = strData.IndexOf("&model=");
                if (indexStart > 0)
                {
                    indexEnd = strData.IndexOf("&", indexStart + "&model=".Length);
                    if (indexEnd > 0)
                    {
                        // Example: for "a=1&model=&serial=X&b=2", indexStart is 3 and indexEnd is
                        // the "&" at 10. The length is 10 - 3 - 7 = 0, so the model is empty.
                        string strMTM = strData.Substring(indexStart + "&model=".Length, indexEnd - indexStart - "&model=".Length);
                        if (string.IsNullOrEmpty(strMTM))
                        {
                            isEmptySNOrMTM = true;
                        }
                    }
                }

                if (!isEmptySNOrMTM)
                {
                    // The serial is checked only when the model was not already found empty.
                    indexStart = strData.IndexOf("&serial=");
                    if (indexStart > 0)
                    {
                        indexEnd = strData.IndexOf("&", indexStart + "&serial=".Length);
                        if (indexEnd > 0)
                        {
                            string strSN = strData.Substring(indexStart + "&serial=".Length, indexEnd - indexStart - "&serial=".Length);
                            if (string.IsNullOrEmpty(strSN))
                            {
                                isEmptySNOrMTM = true;
                            }
                        }
                    }
                }

                // An empty field triggers a full new request. PostData is deleted only if that
                // request succeeds, so a failed resend leaves PostData in place for the next call
                // to try again.
                if (isEmptySNOrMTM)
                {
                    Logger.Info("It finds the SN or MTM is empty, it will send again registration data to oobe server.");
                    bool postRet = CreateAccountV2("OOBEProcessed");
                    if (postRet)
                    {
                        isSuccess = true;
                        RegistryAccessEx.DeleteRegistryValueInOOBE("PostData");
                        Logger.Info("It deletes the PostData key in registry.");
                    }
                }
                else
                {
                    // Stored data with both fields filled is not needed any more and is deleted
                    // without a resend.
                    RegistryAccessEx.DeleteRegistryValueInOOBE("PostData");
                    Logger.Info("It deletes the PostData key in registry.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("TryFixSNMtmInEmptyInEarlierRelease(), exception=" + ex.Message);
            }
            return isSuccess;
        }

        /// <summary>
        /// These accessors return an empty string when no SystemInfo is held; GetLocation and
        /// GetLocationGeoId read it directly.
        /// </summary>
        public string GetMTM()
        {
            if (_sysInfo == null)
                return string.Empty;
            else
                return _sysInfo.ModelNumber;
        }

        public string GetBrand()
        {
            if (_sysInfo == null)
                return string.Empty;
            else
                return _sysInfo.Brand;
        }

        public string GetSubbrand()
        {
            if (_sysInfo == null)
            {
                return string.Empty;
            }
            else
            {
                return _sysInfo.Subbrand;
            }
        }

        public string GetFamily()
        {
            if (_sysInfo == null)
            {
                return string.Empty;
            }
            else
            {
                return _sysInfo.Family;
            }
        }

        public string GetSN()
        {
            if (_sysInfo == null)
                return string.Empty;
            else
                return _sysInfo.SerialNumber;
        }

        public string GetLocation()
        {
            return _sysInfo.Location;
        }

        public string GetLocationGeoId()
        {
            return _sysInfo.LocationGeoId;
        }

        /// <summary>
        /// A non-blank StarterAccount value makes this return the account id held in the in-memory
        /// response, not a registry value; otherwise it returns null.
        /// </summary>
        public string GetStarterAccount()
        {
            string strStarter = RegistryAccessEx.ReadRegistryValueFromOOBE("StarterAccount");
            if (!string.IsNullOrWhiteSpace(strStarter))
            {
                //It means that the EvritraId Starter account has been processed.
                return _evritraIdData.ResponseResultCreatelidaccountId;
            }
            else
                return null;
        }

        //To get marketing opt-in checbox value.
        public bool GetMarketOptPreCheckboxValue()
        {
            // The pre-check state of the marketing checkbox is decided from the device's geo id
            // alone.
            string geoId = GetLocationGeoId();
            return CMarketingCheck.IsChecking(geoId);
        }

        //Pocess marketing optIn to auto-pilot portal.
        public void ProcessMarketingOpt(string email, string userid, string fullName)
        {
            Logger.Info("Pocess Marketing Opt...");

            // When GetMarketingOptProcessEmail returns false, the post goes ahead only if a resend
            // is allowed and no earlier result is recorded. When it returns true, the post always
            // proceeds.
            if (!RegistryAccessEx.GetMarketingOptProcessEmail(email)) // email address change.
            {
                if (!RegistryAccessEx.GetMarketingOptProcessAllowResend() || RegistryAccessEx.GetMarketingOptProcessResult())
                {
                    Logger.Info("ProcessMarketingOpt(), already process the marketing opt.");
                    return;
                }
            }

            // Uses a separate EvritraIdData, so parsing the marketing response leaves the shared
            // create-account response untouched.
            EvritraIdData evritraData = new EvritraIdData();
            string postData = evritraData.BuildMarketingOptParameter(email, userid, fullName, _oobeInfo.GetOOBEPageVersion());
            PostXml uploadData = new PostXml(_win10OOBEUrl);

            // The post-decrement gives at most three attempts (postCount 3, 2, 1). There is a 3000
            // ms sleep after each failed attempt, including the last one.
            int postCount = 3;
            bool processResult = false;
            while (postCount-- > 0)
            {
                HttpStatusCode httpRet = uploadData.PostData(postData);
                if (httpRet == HttpStatusCode.OK)
                {
                    processResult = true;
                    break;
                }
                Logger.Warn("Failed to request http when procss marketing opt, try again after sleeping milliseconds=" + 3000.ToString());
                System.Threading.Thread.Sleep(3000);
            }

            // The resend flag, email and status from the response are stored together; when all
            // attempts fail, nothing is written and a later call can try again.
            if (processResult)
            {
                string strRes = uploadData.GetLastResponseBody();
                evritraData.ParseMarketingOptResponse(strRes);
                bool resend = evritraData.IsResponseResultMarketingOptResend();
                string resEmail = evritraData.GetResponseMarketOptEmail();
                string resStatus = evritraData.GetResponseMarketOptStatus();
                RegistryAccessEx.SetMarketingOptProcessResult(resend, resEmail, resStatus);
                Logger.Info("Done for pocess Marketing Opt ");
            }
            else
            {
                Logger.Info("Error on Pocess Marketing Opt, fail to requery.");
            }
        }

        /// <summary>
        /// Writes the vendor Email value once, only when the user allowed third-party sharing and a
        /// EvritraID exists.
        /// </summary>
        public void ProcessThirdPartyInfo()
        {
            Logger.Info("Processing ThirdParty Info...");

            // EvritraID is the address written, so nothing is sent until CreateAccountV2 has
            // stored an "enabled" account id.
            bool allowThirdParty = AllowProtectStuff();
            string email = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraID");
            if (allowThirdParty)
            {
                // Only process email address to McAfee
                if (string.IsNullOrEmpty(RegistryAccessEx.GetMcAfeeValueInRegistry("Email")) && allowThirdParty && !string.IsNullOrEmpty(email))
                {
                    // encrypt the email address with pubkey that get from McAfee
                    string pubKey = RegistryAccessEx.GetMcAfeePublicKeyInRegistry("pubkey");
                    // The stored public key, when present, is used for RSA-OAEP with SHA-256
                    // encryption before the value is written.
                    if (!string.IsNullOrEmpty(pubKey))
                    {
                        try
                        {
                            email = Encryptor.EncryptWithRsaOaepSha256(email, pubKey, true);
                            Logger.Info("Encrypt email for McAfee successfully.");
                        }
                        catch (Exception ex)
                        {
                            Logger.Warn("Failed to encrypt email for McAfee , exception:" + ex.Message);
                        }
                    }
                    else
                    {
                        Logger.Warn("McAfee public key is not exist, can not encrypt email for McAfee.");
                    }
                    RegistryAccessEx.SetMcAfeeValueInRegistry("Email", email);
                }
            }
            else
            {
                Logger.Info("ProcessThirdPartyInfo() It do not allow thirdparty to process.");
            }
        }

        /// <summary>
        /// Runs the decision once per machine: the result label written to OpenMySoftwareResult at
        /// the end blocks later calls, whatever the outcome was.
        /// </summary>
        public async Task OpenMySoftwarePage(bool isFirstRun)
        {
            try
            {
                Logger.Info("Open MySoftware page...");

                string strResult = RegistryAccessEx.ReadRegistryValueFromOOBE("OpenMySoftwareResult");
                if (!string.IsNullOrEmpty(strResult))
                {
                    Logger.Info("Skip open MySoftware page, because it not the first to process. History result is:" + strResult);
                    return;
                }

                // The CTO flag is read before the first-run check so the metric below always
                // reports it.
                bool isBoughtCTO = CheckCTO();
                CountryFlag countryFlag = _oobeInfo.GetOobeCountryFlag();
                // With no country flag the pre-select setting counts as false, so the app opens at
                // once rather than being scheduled.
                bool preCheckboxChecked = countryFlag?.PreSelectCheckbox ?? false;
                string logMsg = "NotSet";

                if (isFirstRun)
                {
                    if (countryFlag != null && countryFlag.OpenMySoftware == true)
                    {
                        bool isVantageInstalled = VantageInstallationChecker.IsConsumerVantageInstalled();
                        bool isLegionSpaceSupported = VantageInstallationChecker.IsLegionSpaceSupported();

                        // At least one of the two supported apps must be present; the one to
                        // launch is chosen from these flags below.
                        if (isVantageInstalled || isLegionSpaceSupported)
                        {
                            // A CTO machine skips the separate MySoftware support check.
                            bool mySoftwareDetectionDownBySSM = isBoughtCTO;
                            if (!mySoftwareDetectionDownBySSM)
                            {
                                mySoftwareDetectionDownBySSM = VantageInstallationChecker.IsMySoftwareSupported();
                            }

                            if (mySoftwareDetectionDownBySSM)
                            {
                                bool allowThirdParty = AllowProtectStuff();
                                bool allowRegisterLID = AllowRegisterLID();
                                try
                                {
                                    DateTime oobeCompleteTime = OobeHelper.GetOobeCompleteTime();
                                    // Scheduling is used only while the one-hour window is still
                                    // ahead. For example, OOBE complete at 10:00 and now 10:20
                                    // gives a schedule of 11:00, which is in range; at 11:05 it is
                                    // not, and the app opens at once.
                                    DateTime schedule = oobeCompleteTime.AddMinutes(60);
                                    bool scheduleInRange = schedule > DateTime.Now;

                                    Logger.Info($"Open MySoftware condition, boughtCTO:{isBoughtCTO}, allowThirdParty:{allowThirdParty}, allowRegisterLID:{allowRegisterLID}, preSelected:{preCheckboxChecked}, schedule:{schedule:s}, scheduleInRange:{scheduleInRange}");

                                    int app2Launch = 0;
                                    // appTag is 0 by default and 2 when only the second app is
                                    // supported; it is passed through as a launch argument.
                                    if ((!isVantageInstalled) && isLegionSpaceSupported) app2Launch = 2;

                                    // The order sets priority: CTO first, then third-party consent
                                    // (page 0), then LID consent (page 1). A user who checked both
                                    // gets the third-party page.
                                    if (isBoughtCTO)
                                    {
                                        // CTO user always should not see the thirdparty, register LID check boxes, so the logic should not work here.
                                        LaunchOpenMySoftwareProxy(false,app2Launch);
                                        logMsg = "Open";
                                    }
                                    else if (allowThirdParty)
                                    {
                                        if (preCheckboxChecked && scheduleInRange)
                                        {
                                            LaunchOpenMySoftwareProxy(true, app2Launch, 0, schedule);
                                            logMsg = allowRegisterLID ? "Scheduling-CheckedMcAfeeLID" : "Scheduling-CheckedMcAfee";
                                        }
                                        else
                                        {
                                            LaunchOpenMySoftwareProxy(true,app2Launch, 0);
                                            logMsg = allowRegisterLID ? "Open-CheckedMcAfeeLID" : "Open-CheckedMcAfee";
                                        }
                                    }
                                    else if (allowRegisterLID)
                                    {
                                        if (preCheckboxChecked && scheduleInRange)
                                        {
                                            LaunchOpenMySoftwareProxy(true,app2Launch, 1, schedule);
                                            logMsg = "Scheduling-CheckedRegisterLID";
                                        }
                                        else
                                        {
                                            LaunchOpenMySoftwareProxy(true,app2Launch, 1);
                                            logMsg = "Open-CheckedRegisterLID";
                                        }
                                    }
                                    else
                                    {
                                        Logger.Info("OpenMySoftwarePage is not checked in Thirdparty&RegisterLID checkbox.");
                                        logMsg = "NotAllowed";
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Open MySoftware page failed, exception:" + ex.Message);
                                    logMsg = "FailToOpen";
                                }
                            }
                            else
                            {
                                Logger.Info("Open MySoftware page failed for MPA is not installed or IsEntitled is false.");
                                logMsg = "MySoftwareNotSupport";
                            }
                        }
                        else
                        {
                            Logger.Info("Open MySoftware page failed for Consumer Vantage and Legion Space are both not installed.");
                            logMsg = "NotInstalled";
                        }
                    }
                    else
                    {
                        Logger.Info($"OpenMySoftwarePage is not configured in OobePageVersion.xml in country '{SystemInfo.GetInstance().Country}'.");
                        // A null country flag means the configuration could not be loaded; a flag
                        // without OpenMySoftware means the country is out of scope.
                        logMsg = countryFlag == null ? "ConfigFileNotExist" : "CountryNotInScope";
                    }
                }
                else
                {
                    Logger.Info("Skip open MySoftware page, because it is not first run.");
                    logMsg = "NotFirstRun";
                }

                // The metric is posted on every path that reaches here, including those that open
                // nothing.
                OobeMetricsEx.GetInstance().PostOpenMySoftware(logMsg, isBoughtCTO.ToString(),
                    _oobeInfo.NewOobePageVersion?.Version, countryFlag?.EvritraUniverseVersion,
                    countryFlag?.OpenMySoftware.ToString(), countryFlag?.PreSelectCheckbox.ToString());

                // The label gets a sortable timestamp suffix, such as "Open_" followed by the time
                // in the "s" format.
                logMsg += "_" + DateTime.Now.ToString("s");
                Logger.Info("Set OpenMySoftwarePage result to registry: " + logMsg);
                RegistryAccessEx.SetRegistryValueInOOBE("OpenMySoftwareResult", logMsg);
            }
            catch (Exception ex)
            {
                Logger.Error("Open MySoftware page failed, exception:" + ex.Message);
            }
        }

        // Launch the MySoftware proxy in the user session, or schedule it when a start time is given.
        public void LaunchOpenMySoftwareProxy(bool showWindow, int appTag, int? pageType = null, DateTime? scheduleStartTime=null)
        {
            // The proxy is expected next to the running assembly; a failing trust check throws, so
            // nothing is launched or scheduled.
            string executablePath = Assembly.GetExecutingAssembly().Location;
            string opProxyProcessPath = Path.Combine(Path.GetDirectoryName(executablePath), "MySoftware.exe");
            TrustStatus result = FileValidator.GetTrustStatus(opProxyProcessPath);
            if(result != TrustStatus.TRUST_E_SUCCESS)
            {
                string errMsg = "'" + opProxyProcessPath + "' is not a trusted file.";
                Logger.Warn(errMsg);
                throw new Exception(errMsg);
            }
            // Null arguments format as empty text, so an immediate launch with no page type
            // becomes "True 0  " with trailing gaps. The date part uses the current culture's
            // default format.
            string processArguments = string.Format("{0} {1} {2} {3}", showWindow, appTag, pageType, scheduleStartTime);
            // With a start time, a one-time scheduled task under the fixed task folder runs the
            // proxy later; without one, it is launched at once.
            if (scheduleStartTime.HasValue)
            {
                ScheduleTaskHelper.CreateOneTimeTask("OpenMySoftwareProxyTask", scheduleStartTime.Value, opProxyProcessPath, processArguments, "\\Evritra\\UDC\\Schedule");
                Logger.Info($"Schedule OpenMySoftwareProxyTask to start at {scheduleStartTime.Value:s}.");
            }
            else
            {
                ProcessLauncher processLauncher = new ProcessLauncher();
                processLauncher.LaunchUserProcess(opProxyProcessPath, processArguments, null);
                Logger.Info("Launch proxy to open MySoftware.");
            }
        }

        /// <summary>
        /// Only an exact string "1" under the local-machine CTO key counts; a missing value or a
        /// read exception gives false.
        /// </summary>
        public bool CheckCTO()
        {
            bool isCTO = false;
            try
            {
                object value = RegistryAccessEx.ReadRegistryValue("SOFTWARE\\Evritra\\CTO", "Result", true /*local machine*/);
                if ((value != null) && (value.ToString().Equals("1")))
                {
                    isCTO = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("CheckCTO(), exception=" + ex.Message);
            }
            Logger.Info("CheckCTO(), isCTO=" + isCTO.ToString());
            return isCTO;
        }

        /// <summary>
        /// Stores the flag as the text "true" or "false"; GetResultForCopyXmlFileToLID reads it
        /// back.
        /// </summary>
        public void SetResultForCopyXmlFileToLID(bool bRes)
        {
            string valueData = "false";
            if (bRes)
            {
                valueData = "true";
            }
            RegistryAccessEx.SetRegistryValueInOOBE("SuccessToLIDUAP", valueData);
        }

        public void SetResultForCopyXmlFileToCompanion(bool bRes)
        {
            string valueData = "false";
            if (bRes)
            {
                valueData = "true";
            }
            RegistryAccessEx.SetRegistryValueInOOBE("SuccessToCompanion", valueData);
        }


        /// <summary>
        /// Compares without case, so "TRUE" also counts; a missing value compares unequal and gives
        /// false.
        /// </summary>
        public bool GetResultForCopyXmlFileToLID()
        {
            bool bRet = false;
            try
            {
                string valueData = RegistryAccessEx.ReadRegistryValueFromOOBE("SuccessToLIDUAP");
                if (string.Compare("true", valueData, true, CultureInfo.InvariantCulture) == 0)
                {
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetResultForXmlFileToLID(), exception=" + ex.Message);
            }
            return bRet;
        }

        /// <summary>
        /// Same read-back rule as the LID result, for the companion flag.
        /// </summary>
        public bool GetResultForCopyXmlFileToCompanion()
        {
            bool bRet = false;
            try
            {
                string valueData = RegistryAccessEx.ReadRegistryValueFromOOBE("SuccessToCompanion");
                if (string.Compare("true", valueData, true, CultureInfo.InvariantCulture) == 0)
                {
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetResultForXmlFileToLID(), exception=" + ex.Message);
            }
            return bRet;
        }

        /// <summary>
        /// Null or empty data is ignored, so any value already stored is kept.
        /// </summary>
        public void StoreXmlFileToLID(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            RegistryAccessEx.SetRegistryValueInOOBE("XmlFileToLIDUAP", data);
        }

        public string GetXmlFileToLID()
        {
            return RegistryAccessEx.ReadRegistryValueFromOOBE("XmlFileToLIDUAP");
        }

        /// ///////////////////////////////////////////
        ///  private functions in object
        /// ///////////////////////////////////////////

        private static void POSTEvritraIDString(OobeInfo oobe, EvritraIdData lenovoid, PostXml createEvritraID, DateCheck date)
        {
            // Builds the request from the user and session blobs read through OobeInfo, the page
            // version and the country's universe version, which may be null.
            date.GetFirstBoot();
            string strPost = lenovoid.BuildCreateParameterString_v2(oobe.ReadUserDataBlob(), oobe.ReadSessionKeyBlob(), oobe.GetOOBEPageVersion(), oobe.GetOobeCountryFlag()?.EvritraUniverseVersion);
            createEvritraID.PostData(strPost);
            HttpStatusCode lastStatus = createEvritraID.GetLastHTTPStatus();
            // Any real HTTP status, even an error, counts as having reached the server, and the
            // time is stored in LIDConnect in the invariant "s" format.
            if (lastStatus != HttpStatusCode.Unused)
            {
                RegistryAccessEx.SetRegistryValueInOOBE("LIDConnect", date.Now.ToString("s", CultureInfo.InvariantCulture));
                Logger.Info("If I EVER connect to Riley's server - remember that and do NOT return a \"Sever_Not_Found\".");
            }
        }

        /// <summary>
        /// Each metric checks its own done flag, and that flag is set only after its post succeeds.
        /// A throw inside a metric leaves the flag empty, so the next call tries again.
        /// </summary>
        private void ReportRegistrationAndComplete()
        {
            // this metric only report at a time
            if (string.IsNullOrEmpty(RegistryAccessEx.ReadRegistryValueFromOOBE("DoneEvritraIDComplete")))
                PostEvritraIDCompleteMetric();

            // this metric only report at a time
            if (string.IsNullOrEmpty(RegistryAccessEx.ReadRegistryValueFromOOBE("DoneRegistrationComplete")))
                PostRegistrationCompleteMetric();
        }

        /// <summary>
        /// Returns true, meaning "do not resend", for first boots strictly before 2017-03-20. A
        /// missing or unparsable FirstBoot value gives false.
        /// </summary>
        private bool IsFirstBootBeforeCutOff()
        {
            try
            {
                string date;
                // A null value skips the check and returns false. An empty or malformed value
                // makes ParseExact throw, which is caught and also gives false.
                if ((date = RegistryAccessEx.ReadRegistryValueFromOOBE("FirstBoot")) != null)
                {
                    DateTime oobeDate = DateTime.ParseExact(date, "s", CultureInfo.InvariantCulture);
                    // 3-20 is CTO cut off day
                    DateTime maxDate = DateTime.ParseExact("2017-03-20", "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    if ((maxDate - oobeDate).TotalDays > 0)
                    {
                        //It means that OOBE Day is merchandised before 3/20 cut off day
                        return true;
                    }
                }
            }
            catch
            {
                Logger.Info("CheckAllowResendBlob() crashed...");
            }
            return false;
        }

        /// <summary>
        /// Called only on the first boot, from CheckToOOBEProcess; a failure is logged and not
        /// retried, because the first boot has already been recorded.
        /// </summary>
        private void PostFirstBootCompleteMetric()
        {
            Logger.Info("PostFirstBootCompleteMetric()...");
            try
            {
                // Day numbers start at 1, so a machine on its first day reports "1".
                int dayNumber = _mDate.GetDaysSinceFirstBoot() + 1;
                string days = dayNumber.ToString();
                string lidAccountType = IsLiveIDAccount() ? "liveid" : "local";
                // The same LID checkbox result is sent both as the registration id and as the
                // EvritraID result.
                string evritraIdResult = OobeInfo.GetMetrics_Checkbox_Result(_oobeInfo.UserChoice_Checkbox_LID);
                string regIDResult = evritraIdResult;
                string thirdPartyResult = OobeInfo.GetMetrics_Checkbox_Result(_oobeInfo.UserChoice_Checkbox_Protect);
                string mtm_subOptinResult = OobeInfo.GetMetrics_Checkbox_Result(_oobeInfo.UserChoice_Checkbox_MarketOpt);
                string emailPrefillStatus = _evritraIdData.GetResponseTextboxEmailStatus();
                string appVersion = RegistryAccessEx.ReadRegistryValueForVersion();
                string nameSuggestionMetric = _evritraIdData.GetResponseTextboxFullNameStatus();
                String nameAutoPopulatedMetric = "empty";
                String oobeCompleteDate = _mDate.GetOOBEDate();
                string telemetryResult = OobeInfo.GetMetrics_Checkbox_Result(_oobeInfo.UserChoice_Checkbox_Telemetry);
                string countryUniverseVersion = _oobeInfo.GetOobeCountryFlag()?.EvritraUniverseVersion;
                // A missing universe version counts as "1.0", which keeps the subscription metric
                // false.
                if (string.IsNullOrEmpty(countryUniverseVersion))
                {
                    countryUniverseVersion = "1.0";
                }
                bool subscriptionTypeAndPriceMetric = false;
                // The subscription metric is true only for a parseable version of 2.0 or higher
                // and a checked LID box. For example, "2.1" with the box checked gives "True", and
                // "1.5" gives "False".
                if (Version.TryParse(countryUniverseVersion, out Version oobeUniverseVersion))
                {
                    if (oobeUniverseVersion >= new Version("2.0"))
                    {
                        subscriptionTypeAndPriceMetric = _oobeInfo.UserChoice_Checkbox_LID == OobeInfo.OOBEXmlResult.Checked;
                    }
                }
                string country = SystemInfo.GetInstance().Country;
                OobeMetricsEx.GetInstance().PostFirstBootCompleteQl(days, lidAccountType, regIDResult,
                 evritraIdResult, thirdPartyResult, mtm_subOptinResult, emailPrefillStatus, appVersion,
                 nameSuggestionMetric, nameAutoPopulatedMetric, oobeCompleteDate, telemetryResult,
                 countryUniverseVersion, subscriptionTypeAndPriceMetric.ToString(), country);
            }
            catch (Exception ex)
            {
                Logger.Info("PostFirstBootCompleteMetric, exception:" + ex.Message);
            }
        }

        /// <summary>
        /// The outcome comes from the response held in _evritraIdData, so it reflects only a
        /// request made by this instance; with no request, it falls through to the checkbox-based
        /// branches.
        /// </summary>
        private void PostRegistrationCompleteMetric()
        {
            Logger.Info("PostRegistrationCompleteMetric()...");
            try
            {
                int dayNumber = _mDate.GetDaysSinceFirstBoot() + 1;
                string registrationId = "failure";
                // Checks run in order: success, gov, already exists, then errors, where an error
                // on day 90 or later is "timeout". For example, 89 days since first boot gives day
                // 90, so an error there reports "timeout".
                if (_evritraIdData.IsResponseResultSuccessRegistration())
                {
                    registrationId = "success";
                }
                else
                {
                    if (_evritraIdData.IsResponseResultEmailGov())
                    {
                        registrationId = "gov";
                    }
                    else if (_evritraIdData.IsResponseResultRegistrationAlreadyExists())
                    {
                        registrationId = "already exists";
                    }
                    else if (_evritraIdData.IsResponseResultErrorRegistration() && (dayNumber >= 90))
                    {
                        registrationId = "timeout";
                    }
                    else if (_evritraIdData.IsResponseResultErrorRegistration())
                    {
                        registrationId = "failure";
                    }
                    else if (AllowRegisterLID())
                    {
                        // An opted-in user with no recognizable response is reported as "failure";
                        // only users who did not opt in get the checkbox-based labels.
                        registrationId = "failure";
                    }
                    else
                    {
                        registrationId = GetLIDResult();
                    }
                }

                string appVersion = RegistryAccessEx.ReadRegistryValueForVersion();
                String oobeCompleteDate = _mDate.GetOOBEDate();
                OobeMetricsEx.GetInstance().PostRegistrationCompleteQl(registrationId, appVersion, oobeCompleteDate);
                // Marked done only after a successful post; an exception above skips this, so the
                // metric is retried.
                RegistryAccessEx.DoneSendOOBEMetrics("DoneRegistrationComplete");
            }
            catch (Exception ex)
            {
                Logger.Info("PostRegistrationCompleteMetric, exception:" + ex.Message);
            }
        }

        /// <summary>
        /// Returns "unknown" without the choices XML, "not offered" when the LID box was not shown,
        /// and otherwise "disabled".
        /// </summary>
        private string GetLIDResult()
        {
            string result;
            if (!OobeInfo.UserChoicesXMLExists())
            {
                result = "unknown";
            }
            else if (_oobeInfo.GetUserChoice_checkboxLID_value() == "not offered")
            {
                result = "not offered";
            }
            else // Assume checkMarked as false condition
            {
                result = "disabled";
            }
            return result;
        }

        private void PostEvritraIDCompleteMetric()
        {
            Logger.Info("PostEvritraIDCompleteMetric()...");
            try
            {
                // Prefers the raw stored result, such as "queue" or "gov", and falls back to the
                // checkbox-based label when it is empty.
                string registrationId = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDResult");
                if (string.IsNullOrEmpty(registrationId))
                {
                    registrationId = GetLIDResult();
                }

                String appVersion = RegistryAccessEx.ReadRegistryValueForVersion();
                String oobeCompleteDate = _mDate.GetOOBEDate();
                OobeMetricsEx.GetInstance().PostEvritraIDCompleteQl(registrationId, appVersion, oobeCompleteDate);
                RegistryAccessEx.DoneSendOOBEMetrics("DoneEvritraIDComplete");
            }
            catch (Exception ex)
            {
                Logger.Info("PostEvritraIDCompleteMetric, exception:" + ex.Message);
            }
        }

        private void PostDeviceActivated(bool isChecked)
        {
            Logger.Info("PostDeviceActivated()...");
            try
            {
                // Expected in "yyyy-MM-dd" form, since the checked branch parses it with that
                // pattern to count days.
                string evritraOOBEDate = _mDate.GetOOBEDate();
                string mfgDate = RegistryAccessEx.ReadRegistryFromMachineInfo("MFGDATE");
                // The opted-in form carries manufacturing details; the other form sends only the
                // manufacturing date and checkbox status.
                if (isChecked)
                {
                    string completeFlag = RegistryAccessEx.ReadRegistryFromMachineInfo("CSUP");
                    string diff = string.Empty;
                    // Both machine-info dates are converted from "MM-dd-yyyy" to "yyyy-MM-dd", and
                    // diff is the absolute number of days between the OOBE date and the
                    // manufacturing date. For example, an OOBE date 40 days after manufacture
                    // gives "40".
                    if (!string.IsNullOrEmpty(completeFlag) && !string.IsNullOrEmpty(mfgDate))
                    {
                        // transform formart for calc days differences
                        try
                        {
                            DateTime cmpDate = DateTime.ParseExact(completeFlag, "MM-dd-yyyy", CultureInfo.InvariantCulture);
                            DateTime mDate = DateTime.ParseExact(mfgDate, "MM-dd-yyyy", CultureInfo.InvariantCulture);
                            completeFlag = cmpDate.ToString("yyyy-MM-dd");
                            mfgDate = mDate.ToString("yyyy-MM-dd");
                            DateTime nowDate = DateTime.ParseExact(evritraOOBEDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                            diff = Math.Abs((nowDate - mDate).Days).ToString();
                        }
                        catch
                        {
                            // If only the OOBE date fails to parse, both machine-info dates have
                            // already been converted; diff alone becomes null.
                            diff = null;
                        }
                    }
                    string mfgLocation = RegistryAccessEx.ReadRegistryFromMachineInfo("MFGLOC");
                    string pfsNumber = RegistryAccessEx.ReadRegistryFromMachineInfo("PFS");
                    string audit = "Win10 Preload";
                    string mtmNumber = RegistryAccessEx.ReadRegistryFromMachineInfo("MFGPART");
                    try
                    {
                        if (!string.IsNullOrEmpty(mtmNumber))
                        {
                            // A multi-line part list is flattened, so "A\r\nB" is sent as "A,B";
                            // an empty list is sent as "empty".
                            mtmNumber = mtmNumber.Replace("\r\n", ",");
                        }
                        else
                        {
                            mtmNumber = "empty";
                        }
                    }
                    catch
                    {
                        mtmNumber = "empty";
                    }

                    OobeMetricsEx.GetInstance().PostDeviceActivatedQl(diff, mfgDate, mfgLocation, completeFlag, pfsNumber, mtmNumber, audit, evritraOOBEDate);
                }
                else
                {
                    if (!string.IsNullOrEmpty(mfgDate))
                    {
                        // transform formart for calc days differences
                        try
                        {
                            DateTime mDate = DateTime.ParseExact(mfgDate, "MM-dd-yyyy", CultureInfo.InvariantCulture);
                            mfgDate = mDate.ToString("yyyy-MM-dd");
                        }
                        catch
                        {
                            // An unparseable manufacturing date is sent as null rather than in its
                            // original form.
                            mfgDate = null;
                        }
                    }

                    string status = OobeInfo.GetMetrics_Checkbox_Result(_oobeInfo.UserChoice_Checkbox_LID);
                    OobeMetricsEx.GetInstance().PostDeviceActivatedQl(mfgDate, status, evritraOOBEDate);
                }

                // Setting this flag stops CheckToOOBEProcess from sending the day-one event again.
                RegistryAccessEx.DoneSendOOBEMetrics("UpdateDay1DeviceActived");
            }
            catch (Exception ex)
            {
                Logger.Info("PostDeviceActivated, exception:" + ex.Message);
            }
        }

        private void PostOOBEPluginUpdated()
        {
            Logger.Info("PostOOBEPluginUpdated()...");

            string fromVersion;
            // "neverinstalled" marks the plug-in's first run; a later run with no stored
            // FromVersion is reported as "downlevel".
            if (RegistryAccessEx.IsCheckPluginFirstRun())
            {
                fromVersion = "neverinstalled";
            }
            else
            {
                fromVersion = RegistryAccessEx.ReadRegistryValueFromOOBE("FromVersion");
                if (string.IsNullOrEmpty(fromVersion))
                {
                    fromVersion = "downlevel";
                }
            }

            string auditDate = RegistryAccessEx.ReadRegistryFromMachineInfo("AuditDate");
            if (string.IsNullOrEmpty(auditDate))
            {
                auditDate = "empty";
            }
            else
            {
                try
                {
                    // AuditDate is expected in the "s" format and sent as a date only; a parse
                    // failure is sent as "empty".
                    auditDate = DateTime.ParseExact(auditDate, "s", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                }
                catch (Exception ex)
                {
                    auditDate = "empty";
                    Logger.Info("PostDeviceActivated, exception:" + ex.Message);
                }
            }

            // value type should be defined by metric dash board
            string blobFileState;
            // "starter" wins over every other state. Otherwise an opted-in user without
            // OOBEProcessed is "resend", with it "yes", and a user who did not opt in is "no".
            if (!string.IsNullOrWhiteSpace(RegistryAccessEx.ReadRegistryValueFromOOBE("StarterAccount")))
            {
                blobFileState = "starter";
            }
            else
            {
                if (AllowRegisterLID())
                {
                    if (string.IsNullOrWhiteSpace(RegistryAccessEx.ReadRegistryValueFromOOBE("OOBEProcessed")))
                    {
                        blobFileState = "resend";
                    }
                    else
                    {
                        blobFileState = "yes";
                    }
                }
                else
                {
                    blobFileState = "no";
                }
            }

            string source;
            // No machine-info data means "shrinkwrap"; with it, the preload check separates
            // "preload" from "upgrade".
            if (RegistryAccessEx.IsCheckExistForMachineInfo())
            {
                if (RegistryAccessEx.IsCheckWin10Preload())
                {
                    source = "preload";
                }
                else
                {
                    source = "upgrade";
                }
            }
            else
            {
                source = "shrinkwrap";
            }

            string installType = "upgrade";
            //first run minimum oobe package was install successfully the first time
            //plugin will record the first run
            if (RegistryAccessEx.IsCheckPluginFirstRun())
                installType = "firstinstall";

            string oobeDate = _mDate.GetOOBEDate();

            OobeMetricsEx.GetInstance().PostOOBEPluginUpdateQl(fromVersion, blobFileState, auditDate, source, installType, oobeDate);

            // Storing the running version is what makes CheckIsSendOOBEPluginUpdated skip this
            // metric until the version changes.
            RegistryAccessEx.SetRegistryValueInOOBE("FromVersion", SystemInfo.GetInstance().OobeVersion);
            RegistryAccessEx.DoneSendOOBEMetrics("DoneOOBEPluginUpdated");
        }

        /// <summary>
        /// get Liveid from common function
        /// </summary>
        private bool IsLiveIDAccount()
        {
            // Builds a new LiveId helper on each call; the result only selects the "liveid" or
            // "local" label in the first-boot metric.
            LiveId liveId = new LiveId(true);
            return liveId.IsHasLiveID();
        }

        private string GetSettingFromAssistantManifest(string settingName, string defaultValue = "")
        {
            string settingValue = defaultValue;
            try
            {
                // The add-in environment is set up only when no cloud settings are loaded yet; a
                // failure in setup or lookup is logged and the default is returned.
                if (AddinEnvironment.CloudSettings == null)
                {
                    AddinEnvironment.Setup("EvritraAuthenticationPlugin");
                }

                if (AddinEnvironment.CloudSettings != null)
                {
                    settingValue = AddinEnvironment.CloudSettings[settingName];
                }
            }
            catch (Exception ex)
            {
                Logger.Warn("GetSettingInAssistantManifest for key " + settingName + " failed for exception: " + ex.Message);
            }

            return settingValue;
        }
    } // end of class EvritraOobeImpl
} // end of namespace
