/*
 * Holds the JSON shapes for per-country page flags, an HTTP sender that remembers its last result,
 * and static registry helpers for the plugin's first-run data. The registry helpers all go through
 * the shared Registry wrapper. Most of them read and write one machine-wide plugin key
 * (UdcPlugins\CalnoNia) and its SysInfo subkey; a few read per-user, MachineInfo or other keys.
 * CopyRegistryFromHCURToHKLM moves older per-user choices into the machine key, and
 * DeleteOldOOBERegistry removes the old OOBEPluginInfo tree. Reads of the machine key return
 * migrated values only after that copy has run.
 */
using CalnoNia.Shared;
using Registry = CalnoNia.Shared.Registry.Registry;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace CalnoNia.EvritraOOBE
{
    /// <summary>
    /// One set of page flags mapped to JSON by the attribute names. Because the two flags are
    /// Nullable&lt;bool&gt;, a key missing from a country entry stays null instead of becoming
    /// false.
    /// </summary>
    public class CountryFlag
    {
        [JsonProperty("EvritraUniverse")]
        public string EvritraUniverseVersion { get; set; }

        [JsonProperty("OpenMySoftware")]
        public Nullable<bool> OpenMySoftware { get; set; }

        [JsonProperty("Pre-SelectCheckbox")]
        public Nullable<bool> PreSelectCheckbox { get; set; }
    }

    /// <summary>
    /// Root of the page-config JSON: a version string, a fallback flag set in Default, and
    /// per-country overrides in Countries, keyed by string.
    /// </summary>
    public class OobePageVersion
    {
        /// <summary>
        /// Seeds the defaults so that an instance built without JSON, or from JSON that lacks these
        /// keys, has version "1.0", a Default with both flags false and an empty Countries map
        /// rather than nulls.
        /// </summary>
        public OobePageVersion()
        {
            Version = "1.0";

            Default = new CountryFlag
            {
                EvritraUniverseVersion = string.Empty,
                OpenMySoftware = false,
                PreSelectCheckbox = false,
            };

            Countries = new Dictionary<string, CountryFlag>();
        }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("default")]
        public CountryFlag Default { get; set; }

        [JsonProperty("countries")]
        public Dictionary<string, CountryFlag> Countries { get; set; }
    }

    /// <summary>
    /// Sends one request per PostData call, either to the URI fixed at construction or to a
    /// per-call override. It keeps the status and body of the latest call for the two getters.
    /// </summary>
    public class PostXml
    {
        private readonly Uri _posturl = null;
        /// <summary>
        /// Unused means that no response object was obtained. PostData resets it at the start of
        /// every call, so it never carries over from an earlier call.
        /// </summary>
        private HttpStatusCode _status = HttpStatusCode.Unused;
        private string _response = null;

        public PostXml(string post_url)
        {
            // new Uri throws UriFormatException on a malformed or relative string, so a bad base
            // URL fails here rather than at send time.
            _posturl = new Uri(post_url);
        }

        public HttpStatusCode GetLastHTTPStatus()
        {
            return _status;
        }
        /// <summary>
        /// Null when the last call got no response or when reading its body failed.
        /// </summary>
        public string GetLastResponseBody()
        {
            return _response;
        }

        /// <summary>
        /// A non-blank body makes the request a POST; a null, empty or whitespace body makes it a
        /// GET. Errors are logged or swallowed, never thrown, so the return value is the only
        /// failure signal. An HTTP error reply is still recorded through WebException.Response: an
        /// XML body posted to a server answering 500 returns InternalServerError, with the error
        /// body in GetLastResponseBody.
        /// </summary>
        public HttpStatusCode PostData(string xml_string, string url = null /* can override */)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;
            StreamWriter requestWriter = null;
            StreamReader responseReader = null;
            // Cleared first, so that a failure early in this call cannot leave the previous call's
            // status or body visible.
            _status = HttpStatusCode.Unused;
            _response = null;

            try
            {
                // A non-null url takes precedence over the constructor's URI for this call only. A
                // malformed url makes WebRequest.Create throw; the outer empty catch absorbs that
                // and Unused is returned.
                if (url != null)
                {
                    request = WebRequest.Create(url) as HttpWebRequest;
                }
                else
                {
                    request = WebRequest.Create(_posturl) as HttpWebRequest;
                }

                // The as-cast yields null for a non-HTTP scheme such as file:. In that case
                // nothing is sent and Unused is returned.
                if (request != null)
                {
                    if (!String.IsNullOrWhiteSpace(xml_string))
                    {
                        request.Method = "POST";
                        // The content type is chosen from the first character alone: a leading '<'
                        // means XML, and anything else is sent as a form-encoded string.
                        if (StringIsXML(xml_string))
                        {
                            request.ContentType = "text/xml";
                            // Turns off the Expect: 100-continue handshake for this request's
                            // service point, so the body goes out with the headers instead of
                            // waiting for an interim reply.
                            request.ServicePoint.Expect100Continue = false;
                        }
                        else
                        {
                            // This assigns the static ServicePointManager callback, which then
                            // applies to every later HTTPS request in the process. It accepts a
                            // certificate only when no policy errors were reported.
                            ServicePointManager.ServerCertificateValidationCallback
                            = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
                            request.ContentType = "application/x-www-form-urlencoded";
                        }
                        try
                        {
                            // A failure while opening or writing the request stream is logged, and
                            // the code still goes on to ask for a response.
                            if ((requestWriter = new StreamWriter(request.GetRequestStream())) != null)
                            {
                                requestWriter.Write(xml_string);
                            }
                        }
                        catch (Exception ex) { Logger.Error(ex.Message); }
                        finally
                        {
                            // Closing the writer also closes the request stream, so the body is
                            // complete before GetResponse is called.
                            try
                            { if (requestWriter != null) requestWriter.Close(); }
                            catch (Exception ex) { Logger.Error(ex.Message); }
                            finally
                            {
                                requestWriter = null;
                                PluginState.GetInstance().LogMessage(LogLevel.INFO, string.Format("writer was unloaded successfuly. [{0}]", requestWriter));
                            }
                        }
                    }
                    else
                    {
                        request.Method = "GET";
                    }
                    try
                    {
                        // GetResponse throws WebException for 4xx and 5xx replies. The catch below
                        // recovers that reply, so its status and body are still recorded.
                        response = request.GetResponse() as HttpWebResponse;
                    }
                    catch (WebException we)
                    {
                        // Response is null when no reply arrived at all, for example on a DNS
                        // failure, a timeout or a refused connection. That leads to Unused below.
                        response = we.Response as HttpWebResponse;
                        Logger.Error(we.Message);
                    }
                    catch { response = null; }
                    finally
                    {
                        try
                        {
                            if (response != null)
                            {
                                _status = response.StatusCode;
                                // The body is always decoded as UTF-8, whatever charset the server
                                // declares.
                                System.Text.Encoding encode = System.Text.Encoding.UTF8;
                                try
                                {
                                    if ((responseReader = new StreamReader(response.GetResponseStream(), encode)) != null)
                                    {
                                        _response = responseReader.ReadToEnd();
                                    }
                                }
                                catch (Exception ex) { Logger.Error(ex.Message); }
                                finally
                                {
                                    try
                                    { if (responseReader != null) responseReader.Close(); }
                                    catch (Exception ex) { Logger.Error(ex.Message); }
                                    finally
                                    {
                                        responseReader = null;
                                        PluginState.GetInstance().LogMessage(LogLevel.INFO, string.Format("reader was unloaded successfuly. [{0}]", responseReader));
                                    }
                                }
                            }
                            else
                            {
                                _status = HttpStatusCode.Unused;
                            }
                        }
                        catch (Exception ex) { Logger.Error(ex.Message); }
                    }
                }
            }
            catch { }
            finally
            {
                // Cleanup runs on every path: first the response stream and the response are
                // closed, then the request stream.
                try
                {
                    try
                    { if (response != null) response.GetResponseStream().Close(); }
                    catch { }
                    finally { if (response != null) response.Close(); }
                }
                finally
                {
                    response = null;
                    PluginState.GetInstance().LogMessage(LogLevel.INFO, string.Format("rsp was unloaded successfuly. [{0}]", response));
                }
                // GetRequestStream throws for a GET or after the response was obtained. The empty
                // catch absorbs this, so this step never changes the returned status.
                try
                { if (request != null) request.GetRequestStream().Close(); }
                catch { }
                finally
                {
                    request = null;
                    PluginState.GetInstance().LogMessage(LogLevel.INFO, string.Format("req was unloaded successfuly. [{0}]", request));
                }
            }
            // Only the response handling above sets this, so it is Unused whenever no response
            // object was obtained.
            return _status;
        }

        /// <summary>
        /// Looks only at the first character and trims nothing: " &lt;a/&gt;" with a leading space
        /// counts as not XML. The ignore-case flag has no effect on '&lt;'.
        /// </summary>
        private bool StringIsXML(string s)
        {
            if ((s != null) && (s.StartsWith("<", true, CultureInfo.InvariantCulture)))
                return true;
            return false;
        }
    }

    public class RegistryAccessEx
    {
        /// <summary>
        /// bTryHKLM picks the hive outright: true reads only HKLM and false reads only
        /// Registry.USERS, with no fallback between them. Any exception becomes null, so null
        /// covers both a missing and an unreadable value.
        /// </summary>
        public static string ReadRegistryValueString(string root, string name, bool bTryHKLM = false)
        {
            try
            {
                if (bTryHKLM)
                {
                    return Registry.HKLM.GetStr(root, name);
                }
                else
                {
                    return Registry.USERS.GetStr(root, name);
                }
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Uses the same hive choice and null-on-exception as ReadRegistryValueString, but returns
        /// the wrapper's Get result without GetStr's string handling.
        /// </summary>
        public static object ReadRegistryValue(string root, string name, bool bTryHKLM = false)
        {
            try
            {
                if (bTryHKLM)
                {
                    return Registry.HKLM.Get(root, name);
                }
                else
                {
                    return Registry.USERS.Get(root, name);
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// If the machine plugin key already exists, returns true without copying. With no per-user
        /// source, it writes FromVersion=neverinstalled and returns true whatever that write
        /// reports; IsCheckPluginFirstRun still treats that marker as a first run.
        /// </summary>
        public static bool CopyRegistryFromHCURToHKLM()
        {
            bool bRet = true;
            var OOBEKey = "SOFTWARE\\Evritra\\UDC\\UdcPlugins\\CalnoNia";
            if (Registry.HKLM.IsExist(OOBEKey)) { return bRet; }
            var oobeInfo = "SOFTWARE\\Evritra\\OOBEPluginInfo";
            if (!Registry.USERS.IsExist(oobeInfo))
            {
                SetRegistryValueInOOBE("FromVersion", "neverinstalled");
                return bRet;
            }
            // From the top-level key, only these five named values are copied. The SysInfo subkey
            // below is copied with null passed in place of a name list.
            string[] valueNames = { "UserChoice_CheckboxDataCollection", "UserChoice_CheckboxLID", "UserChoice_CheckboxMarkOpt",
                                            "UserChoice_CheckboxProtectStuff", "Version"};
            bRet = Registry.USERS.Copy(oobeInfo, OOBEKey, Registry.HKLM, valueNames);

            // The result reflects only the last copy performed: a failed top-level copy followed
            // by a successful SysInfo copy returns true.
            oobeInfo += "\\SysInfo";
            if (!Registry.USERS.IsExist(oobeInfo)) { return bRet; }
            bRet = Registry.USERS.Copy(oobeInfo, OOBEKey + "\\SysInfo", Registry.HKLM, null);
            return bRet;
        }

        /// <summary>
        /// Reads through GetBothRegistryView. Any non-null value is turned into text with ToString,
        /// and an exception is logged and gives null.
        /// </summary>
        public static string ReadRegistryValueFromOOBEIMC(string name)
        {
            try
            {
                var value = Registry.HKLM.GetBothRegistryView(@"SOFTWARE\Evritra\ImController\PluginData\EvritraAuthenticationPlugin", name);
                return value != null ? value.ToString() : null;
            }
            catch (Exception ex)
            {
                Logger.Error("ReadRegistryValueFromOOBEIMC(), exception=" + ex.Message);
            }
            return null;
        }
        /// <summary>
        /// Unlike the readers above, it has no try/catch, so whatever GetStr throws reaches the
        /// caller. Several helpers below build on it.
        /// </summary>
        public static string ReadRegistryValueFromOOBE(string name)
        {
            return Registry.HKLM.GetStr(@"SOFTWARE\Evritra\UDC\UdcPlugins\CalnoNia", name);
        }
        public static string[] ReadRegistryValueFromOOBESys(string[] names)
        {
            return Registry.HKLM.GetStr(@"SOFTWARE\Evritra\UDC\UdcPlugins\CalnoNia\SysInfo", names);
        }
        public static string ReadRegistryValueFromOOBESys(string name)
        {
            return Registry.HKLM.GetStr(@"SOFTWARE\Evritra\UDC\UdcPlugins\CalnoNia\SysInfo", name);
        }
        public static bool IsCheckExistForMachineInfo()
        {
            return Registry.HKLM.IsExist(@"SOFTWARE\Evritra\MachineInfo");
        }
        /// <summary>
        /// Returns false only when the plugin key exists and FromVersion holds some non-empty text
        /// other than "neverinstalled". A missing key, a missing or empty FromVersion, or the
        /// neverinstalled marker all count as a first run.
        /// </summary>
        public static bool IsCheckPluginFirstRun()
        {
            if (Registry.HKLM.IsExist(@"SOFTWARE\Evritra\UDC\UdcPlugins\CalnoNia"))
            {
                string strFromVersion = ReadRegistryValueFromOOBE("FromVersion");
                if (!string.IsNullOrEmpty(strFromVersion) && (strFromVersion != "neverinstalled")) return false;
            }
            return true;
        }

        /// <summary>
        /// Checks each of the three hives separately and deletes the OOBEPluginInfo subtree
        /// wherever it is found, so a hive without it does not stop the others.
        /// </summary>
        public static void DeleteOldOOBERegistry()
        {
            var key = @"SOFTWARE\Evritra\OOBEPluginInfo";
            if (Registry.USERS.IsExist(key))
            {
                Registry.USERS.DeleteSubKeyTree(@"SOFTWARE\Evritra", "OOBEPluginInfo");
            }

            if (Registry.HKLM.IsExist(key))
            {
                Registry.HKLM.DeleteSubKeyTree(@"SOFTWARE\Evritra", "OOBEPluginInfo");
            }

            if (Registry.HCUR.IsExist(key))
            {
                Registry.HCUR.DeleteSubKeyTree(@"SOFTWARE\Evritra", "OOBEPluginInfo");
            }
        }

        public static string ReadRegistryFromMachineInfo(string name)
        {
            try
            {
                var ret = Registry.HKLM.GetBothRegistryView(@"SOFTWARE\Evritra\MachineInfo", name);
                // The as-cast turns a present value that is not a string, such as a DWORD, into
                // null as well.
                if (ret != null) return ret as string;
            }
            catch { }
            return null;
        }
        public static string[] ReadSubKeyNamesFromRegistry()
        {
            return Registry.USERS.GetStr(@"SOFTWARE\Microsoft\IdentityCRL\UserExtendedProperties", true);
        }
        /// <summary>
        /// Prefers Version under the OOBE key and falls back to OOBEVersion under MachineInfo only
        /// when that value is absent. A Version that exists but is not a string yields null, and
        /// the fallback is not tried.
        /// </summary>
        public static string ReadRegistryValueForVersion()
        {
            try
            {
                object strVersion = Registry.HKLM.GetBothRegistryView(@"SOFTWARE\Evritra\OOBE", "Version");
                if (strVersion == null)
                {
                    return ReadRegistryFromMachineInfo("OOBEVersion");
                }
                return strVersion as string;
            }
            catch { return null; }
        }

        public static bool DeleteRegistryValueInOOBE(string name)
        {
            return Registry.HKLM.Delete(@"SOFTWARE\Evritra\UDC\UdcPlugins\CalnoNia", name);
        }

        /// <summary>
        /// Stored as REG_SZ in the machine plugin key. The bool is the wrapper's success flag.
        /// </summary>
        public static bool SetRegistryValueInOOBE(string name, string value)
        {
            return Registry.HKLM.Set(@"SOFTWARE\Evritra\UDC\UdcPlugins\CalnoNia", name, value, RegistryValueKind.String);
        }

        public static bool SetRegistryValueInOOBESys(string[] names, string[] values)
        {
            return Registry.HKLM.Set(@"SOFTWARE\Evritra\UDC\UdcPlugins\CalnoNia\SysInfo", names, values, RegistryValueKind.String);
        }

        public static bool SetRegistryValueInOOBESys(string name, string value)
        {
            return Registry.HKLM.Set(@"SOFTWARE\Evritra\UDC\UdcPlugins\CalnoNia\SysInfo", name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Writes OOBEStatus on every call. The anonymous-metrics values are written once per
        /// machine: when OOBEComplete is 1, Enabled is left as it is. For example checkboxValue "maybe"
        /// sets only OOBEComplete=1 and leaves Enabled untouched.
        /// </summary>
        public static bool SetThefourthValueToHKLM(string checkboxValue, string oobeStatus)
        {
            try
            {
                // Written before any check, so the new status stays in place even when a later
                // step fails or checkboxValue is not recognised.
                Registry.HKLM.SetX86(@"SOFTWARE\Evritra\AnonymousMetrics", "OOBEStatus", oobeStatus, RegistryValueKind.String);

                int iVal = 0;
                // The comparison ignores case, so "TRUE" and "True" map to 1 and "false" in any
                // case maps to 0. Anything else, null included, takes the else branch.
                if (String.Compare("true", checkboxValue, true, CultureInfo.InvariantCulture) == 0)
                {
                    iVal = 1;
                }
                else if (String.Compare("false", checkboxValue, true, CultureInfo.InvariantCulture) == 0)
                {
                    iVal = 0;
                }
                else
                {
                    Registry.HKLM.SetX86(@"SOFTWARE\Evritra\AnonymousMetrics", "OOBEComplete", "1", RegistryValueKind.DWord);
                    return true;
                }

                // Enabled is seeded when missing, and then set again below, because isEnabled
                // still holds the earlier null.
                object isEnabled = Registry.HKLM.GetX86(@"SOFTWARE\Evritra\AnonymousMetrics", "Enabled");
                if (isEnabled == null)
                {
                    Registry.HKLM.SetX86(@"SOFTWARE\Evritra\AnonymousMetrics", "Enabled", iVal.ToString(), RegistryValueKind.DWord);
                }

                object oValue = Registry.HKLM.GetX86(@"SOFTWARE\Evritra\AnonymousMetrics", "OOBEComplete");
                if (oValue != null)
                {
                    // int.Parse throws on non-numeric text. The catch turns that into a false
                    // return after OOBEStatus, and possibly Enabled, were already written.
                    int iValue = int.Parse(oValue.ToString());
                    if (iValue == 1) return true;
                }

                // Enabled is rewritten only when it was missing, or when the choice is 0 and the
                // stored value is not "0". Trace: stored 1 with choice false writes 0; stored 0
                // with choice true leaves 0, because a stored 0 is never raised here.
                if ((isEnabled == null) || ((iVal == 0) && (isEnabled.ToString() != "0")))
                {
                    if (!Registry.HKLM.SetX86(@"SOFTWARE\Evritra\AnonymousMetrics", "Enabled", iVal.ToString(), RegistryValueKind.DWord))
                    {
                        return false;
                    }
                }

                // Completion is marked last, so a failed Enabled write returns false with
                // OOBEComplete unset, and a later call goes through the steps again.
                Registry.HKLM.SetX86(@"SOFTWARE\Evritra\AnonymousMetrics", "OOBEComplete", "1", RegistryValueKind.DWord);

                return true;

            }
            catch
            {
                return false;
            }
        }

        public static bool IsCheckWin10Preload()
        {
            //check it's a windows 10 evritra preload pc.
            List<string> valueNames = new List<string>() { "CSUP", "MFGPART", "MFGLOC", "MFGDATE",
                                                        "PFS", "PBRRF", "PBRRT"
            };
            // True as soon as any one listed MachineInfo value reads as a string; ARM64 machines
            // also count AuditDate or MTM. A value stored as a non-string reads as null and does
            // not count.
            if (OobeInfo.IsArm64())
            {
                valueNames.Add("AuditDate");
                valueNames.Add("MTM");
            }

            bool bCheck = false;
            foreach (string key in valueNames)
            {
                object value = ReadRegistryFromMachineInfo(key);
                if (value != null)
                {
                    bCheck = true;
                    break;
                }
            }
            return bCheck;
        }

        /// <summary>
        /// Only "true", compared without regard to case, counts; "1", "yes" or a missing value give
        /// false.
        /// </summary>
        public static bool IsKeyValueTrueInOOBE(string name)
        {
            string strRegistry = ReadRegistryValueFromOOBE(name);

            if (!string.IsNullOrEmpty(strRegistry))
            {
                if (strRegistry.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Writes only when the value is absent. An existing value, even an empty string, is kept
        /// and false is returned.
        /// </summary>
        public static bool SetRegistryValueInOOBENoReWrite(string name, string value)
        {
            string strRegistry = ReadRegistryValueFromOOBE(name);
            if (strRegistry == null) return SetRegistryValueInOOBE(name, value);
            return false;
        }

        public static void SetMarketingOptProcessResult(bool result, string email, string strStatus)
        {
            // The result is stored as the text "true" or "false", which
            // GetMarketingOptProcessResult reads back.
            var strResult = result ? "true" : "false";
            SetRegistryValueInOOBE("MarketOptProcessResult", strResult);
            SetRegistryValueInOOBE("MarketOptEmail", email);

            SetRegistryValueInOOBE("MarketOptProcessStatus", strStatus);
        }

        public static bool GetMarketingOptProcessAllowResend()
        {
            bool bRet = false;
            try
            {
                string strResult = string.Empty;
                if ((strResult = RegistryAccessEx.ReadRegistryValueFromOOBE("MarketOptProcessStatus")) != null)
                {
                    // A substring match that is case-sensitive: a status holding "Enabled" with a
                    // capital E does not allow a resend.
                    if (strResult.Contains("enabled")) bRet = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception=" + ex.Message);
            }
            return bRet;
        }

        public static bool GetMarketingOptProcessResult()
        {
            bool bRet = false;
            try
            {
                string strResult = RegistryAccessEx.ReadRegistryValueFromOOBE("MarketOptProcessResult");
                if (!string.IsNullOrEmpty(strResult))
                {
                    // Only a case-insensitive "true" gives true. A missing value, or an exception
                    // that is logged, gives false.
                    if (strResult.Equals("true", StringComparison.OrdinalIgnoreCase)) bRet = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception=" + ex.Message);
            }
            return bRet;
        }

        /// <summary>
        /// Returns true when the given email should be sent again: nothing stored yet, or the
        /// stored email differs from this one. An empty input always returns false.
        /// </summary>
        public static bool GetMarketingOptProcessEmail(string email)
        {
            bool bRet = false;
            try
            {
                if (!string.IsNullOrEmpty(email))
                {
                    string emailOrg = RegistryAccessEx.ReadRegistryValueFromOOBE("MarketOptEmail");
                    // The comparison is ordinal and case-sensitive, so the same address in
                    // different letter case counts as a change and returns true.
                    if (string.IsNullOrEmpty(emailOrg) || (email != emailOrg)) bRet = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception=" + ex.Message);
            }
            return bRet;
        }

        /// <summary>
        /// These three helpers work on the per-user partner registration key through
        /// Registry.USERS. The two after them use a different key in HKLM.
        /// </summary>
        public static bool SetMcAfeeValueInRegistry(string name, string value)
        {
            return Registry.USERS.Set(@"SOFTWARE\PartnerShared\Evritra\registration", name, value, RegistryValueKind.String);
        }
        public static bool DeleteMcAfeeValueInRegistry(string name)
        {
            return Registry.USERS.Delete(@"SOFTWARE\PartnerShared\Evritra\registration", name);
        }
        public static string GetMcAfeeValueInRegistry(string name)
        {
            return Registry.USERS.GetStr(@"SOFTWARE\PartnerShared\Evritra\registration", name);
        }

        public static string GetMcAfeePublicKeyInRegistry(string name)
        {
            return Registry.HKLM.GetStr(@"SOFTWARE\McAfee\WPS\subscriptionjob", name);
        }

        public static bool DeleteMcAfeePublicKeyInRegistry(string name)
        {
            return Registry.HKLM.Delete(@"SOFTWARE\McAfee\WPS\subscriptionjob", name);
        }

        /// <summary>
        /// Stamps the value with local time in the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss, no
        /// zone). If that write throws, "Y" is stored instead, so the value shows that the step ran
        /// but not always when.
        /// </summary>
        public static void DoneSendOOBEMetrics(string strName)
        {
            try
            {
                SetRegistryValueInOOBE(strName, DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
            }
            catch
            {
                SetRegistryValueInOOBE(strName, "Y");
            }
        }

        /// <summary>
        /// Any non-empty PluginFirstLaunch value means a launch already happened. SetLaunchTag
        /// writes one, so this stays true until SetLaunchTag has run once.
        /// </summary>
        public static bool IsFirstLaunch()
        {
            string tag = ReadRegistryValueFromOOBE("PluginFirstLaunch");
            return String.IsNullOrEmpty(tag);
        }

        public static void SetLaunchTag()
        {
            SetRegistryValueInOOBE("PluginFirstLaunch", DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
        }
    }
}
