/*
 * Builds URL query strings for the account-creation and marketing opt-in requests from device and
 * locale data, and parses the XML replies into public string fields that the Is* and Get* helpers
 * turn into status words. The constructor fills the language, source and device fields from
 * SystemInfo. BuildCreateParameterString_v2 and BuildMarketingOptParameter combine those fields
 * with caller values and encode them into "key=value&" text through GetStringFromDictionary.
 * SetCreateEvritraIDResponse loads the create reply, trying several text repairs if the XML will
 * not load, and then fills the ResponseResult fields. ParseMarketingOptResponse later refreshes
 * only the registration and marketing fields. The decision methods such as GetResponseLIDResult
 * read only those fields, so they give meaningful answers only after a parse.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;
using CalnoNia.Shared;
using System.Web;

namespace CalnoNia.EvritraOOBE
{
    /// <summary>
    /// Holds the request state (language, device ids, resend flag) and the last parsed reply.
    /// InitializeMembers draws a random deviceid for each instance, so two instances send different
    /// deviceid values for the same machine.
    /// </summary>
    public class EvritraIdData
    {
        /// <summary>
        /// Set to true only when every parse attempt in SetCreateEvritraIDResponse fails. Nothing
        /// here resets it except the constructor.
        /// </summary>
        public bool EvritraIDResponseParseFailure;
        /// <summary>
        /// Every ResponseResult field starts as null from InitializeMembers.
        /// SetCreateEvritraIDResponse fills them only when one of its load attempts succeeds.
        /// Missing elements take the defaults passed to GetXMLInnerText or GetXMLInnerXml there,
        /// such as "unknown" for the opt-in flags.
        /// </summary>
        public string ResponseResultSubmitted;
        public string ResponseResultBlobVersion;
        public string ResponseResultFullnameitem;
        public string ResponseResultFullnamestatus;
        public string ResponseResultEmailitem;
        public string ResponseResultEmailstatus;
        public string ResponseResultEmailgov;
        public string ResponseResultCreatelidaccount;
        public string ResponseResultRegisterdevice;
        public string ResponseResultLenovomarketing;
        public string ResponseResultThirdparties;
        public string ResponseResultAccountgov;
        public string ResponseResultCreatelidaccountId;
        public string ResponseResultCreatelidaccountPwd;
        /// <summary>
        /// Holds the raw content of the Result element under Triggers/EvritraID. It is either
        /// captured by the regex before loading or read as inner XML, and the EvritraID checks
        /// search it for substrings.
        /// </summary>
        public string ResponseResultCreatelidaccountResult;
        public string ResponseResultCreatelidaccountStatus;
        /// <summary>
        /// ParseMarketingOptResponse also overwrites this field and
        /// RegisterdeviceAlreadyRegistered, so the registration checks reflect whichever reply was
        /// parsed last.
        /// </summary>
        public string ResponseResultRegisterdeviceResult;
        public string ResponseResultRegisterdeviceStatus;
        public string ResponseResultRegisterdeviceAlreadyRegistered;
        public string ResponseResultMarketoptSignupResult;
        public string ResponseResultMarketoptStatus;
        /// <summary>
        /// Set only by ParseMarketingOptResponse, from the AccountInfo email item.
        /// </summary>
        public string ResponseResultMarketoptEmail;

        private string _lang;  //Language = zh_CN/en_US

        /// <summary>
        /// Column 0 is the language code that SetAPILang matches against. Column 1 is a display
        /// name that this class never reads.
        /// </summary>
        public static string[,] LANGTABLE =
        {
            {"en_US", "English"},
            {"da_DK", "Dansk"},
            {"nl_NL", "Nederlands"},
            {"fi_FI", "Suomi"},
            {"fr_FR", "Français"},
            {"de_DE", "Deutsch"},
            {"it_IT", "Italiano"},
            {"ja_JP", "日本語"},
            {"ko_KR", "한국어"},
            {"nb", "Norsk"},
            {"pt_BR", "Português(Brasil)"},
            {"pt_PT", "Português(Portugal)"},
            {"es_ES", "Español"},
            {"sv_SE", "Svenska"},
            {"ru", "Pусский"},
            {"zh_CN", "中文（简体)"},
            {"zh-tw", "中文（繁體)"}
        };
        /// <summary>
        /// Length counts all 34 cells and Rank is 2, so this yields 17, the number of rows. It must
        /// stay declared after LANGTABLE because static initializers run in textual order.
        /// </summary>
        public static int LANGMAX = LANGTABLE.Length / LANGTABLE.Rank;

        /// <summary>
        /// InitializeMembers fills the source, device, model and serial fields once, and both the
        /// create query and the marketing query send them unchanged.
        /// </summary>
        private string _source = null; //Source = "windows:evritra_ecs:OobeAuthUDCPlugin:r1.02.36"
        private string _deviceidtype = null; //deviceidtype = "thinkpad"
        private string _deviceid = null; //Random GUID
        private string _realdeviceid = null; //real device id of local system
        private string _realm = null;
        private string _model = null;
        private string _serial = null;

        /// <summary>
        /// The order matters. InitializeMembers sets Info and a default _lang first.
        /// EvritraIDInitialize then replaces _lang with Locale_Country whenever Info is non-null,
        /// and replaces the realm if the registry holds one.
        /// </summary>
        public EvritraIdData()
        {
            //Initialize member variables
            InitializeMembers();
            //Initialize global config
            EvritraIDInitialize();
        }

        /// <summary>
        /// OOBE plugin data
        /// </summary>
        public SystemInfo Info { get; set; }

        /// <summary>
        /// CreateEvritraID response xml data
        /// </summary>
        public string Create_lenovoid_response { get; private set; }

        #region Create request data

        /// <summary>
        /// Sent as isResend in the create query. It is 0 until SetReSendMarking runs, and only
        /// InitializeMembers sets it back to 0.
        /// </summary>
        private int _mIsResend = 0;
        /// <summary>
        /// After this call, every later BuildCreateParameterString_v2 call on this instance sends
        /// isResend=1. The marketing query does not carry the flag.
        /// </summary>
        public void SetReSendMarking()
        {
            _mIsResend = 1;
        }

        /// <summary>
        /// When Info is present, _lang becomes Locale + "_" + Country, for example "fr" and "FR"
        /// give "fr_FR". This overrides the value SetAPILang chose. A registry value for the realm
        /// replaces the default set in InitializeMembers.
        /// </summary>
        public void EvritraIDInitialize()
        {
            // On the constructor path, InitializeMembers has just assigned Info from
            // SystemInfo.GetInstance. So this branch runs whenever that call returned non-null,
            // and it discards whatever match SetAPILang found.
            if (Info != null)
            {
                _lang = Info.Locale + "_" + Info.Country;
            }

            string realm = null;
            // The realm set in InitializeMembers stays when the registry lookup returns null.
            if (null != (realm = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDRealm")))
            {
                _realm = realm;
            }
        }

        /// <summary>
        /// Maps a null field (nothing parsed yet, or a failed parse) to an empty string so callers
        /// need no null check.
        /// </summary>
        public string GetOOBEFullNameInResponse()
        {
            if (string.IsNullOrEmpty(ResponseResultFullnameitem))
            {
                return string.Empty;
            }
            return ResponseResultFullnameitem;
        }

        /// <summary>
        /// Collects the request fields in a Dictionary and joins them with GetStringFromDictionary.
        /// oBlob and sessionId appear only when their byte arrays are non-null, and oobePageVersion
        /// only when it is non-empty. Any exception is logged and the result stays string.Empty
        /// rather than a partial query.
        /// </summary>
        public string BuildCreateParameterString_v2(byte[] userdata, byte[] sessionkey, string oobeVersion, 
            string evritraUniverseVersion, string email = "", string name = "")
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            string strQuery = string.Empty;
            try
            {
                if (userdata != null)
                {
                    // The byte-array overload of UrlEncode percent-encodes the raw bytes directly,
                    // so the binary data needs no prior text conversion.
                    keyValues.Add("oBlob", HttpUtility.UrlEncode(userdata));
                }
                if (sessionkey != null)
                {
                    keyValues.Add("sessionId", HttpUtility.UrlEncode(sessionkey));
                }
                keyValues.Add("oobeversion", HttpUtility.UrlEncode(oobeVersion));
                keyValues.Add("email", HttpUtility.UrlEncode(email));
                keyValues.Add("name", HttpUtility.UrlEncode(name));
                keyValues.Add("lang", HttpUtility.UrlEncode(_lang));
                keyValues.Add("source", HttpUtility.UrlEncode(_source));
                keyValues.Add("deviceid", HttpUtility.UrlEncode(_deviceid));
                keyValues.Add("realdeviceid", HttpUtility.UrlEncode(_realdeviceid));
                keyValues.Add("deviceidtype", HttpUtility.UrlEncode(_deviceidtype));
                keyValues.Add("model", HttpUtility.UrlEncode(_model));
                keyValues.Add("serial", HttpUtility.UrlEncode(_serial));
                keyValues.Add("isResend", HttpUtility.UrlEncode(_mIsResend.ToString()));
                if (!string.IsNullOrEmpty(evritraUniverseVersion))
                {
                    keyValues.Add("oobePageVersion", HttpUtility.UrlEncode(evritraUniverseVersion));
                }

                // The "s" format gives local time as yyyy-MM-ddTHH:mm:ss with no offset, and
                // UrlEncode then escapes the colons.
                DateTime date = DateTime.Now;
                keyValues.Add("date", HttpUtility.UrlEncode(date.ToString("s", CultureInfo.InvariantCulture)));
                Logger.Info("Build query parameter model number=" + _model + ", sn=" + _serial);
                strQuery = GetStringFromDictionary(keyValues);
            }
            catch (Exception e)
            {
                Logger.Info("Build query parameter, exception=" + e.Message);
            }
            return strQuery;
        }

        /// <summary>
        /// Builds the marketing opt-in query from the same device fields as the create query, but
        /// without oBlob, sessionId or isResend. The version gets "_A" appended, so "1.2" becomes
        /// "1.2_A", and optins is a fixed literal. Any exception is swallowed and string.Empty is
        /// returned.
        /// </summary>
        public string BuildMarketingOptParameter(string email, string userId, string fullName, string oobeVersion)
        {
            string strQuery = string.Empty;
            try 
            {
                Dictionary<string, string> keyValues = new Dictionary<string, string>();
                string version = oobeVersion + "_A";
                keyValues.Add("oobeversion", HttpUtility.UrlEncode(version));
                keyValues.Add("optins", HttpUtility.UrlEncode("00:01:00:00"));
                keyValues.Add("liduid", HttpUtility.UrlEncode(userId));
                keyValues.Add("email", HttpUtility.UrlEncode(email));
                keyValues.Add("name", HttpUtility.UrlEncode(fullName));
                keyValues.Add("lang", HttpUtility.UrlEncode(_lang));
                keyValues.Add("source", HttpUtility.UrlEncode(_source));
                keyValues.Add("deviceid", HttpUtility.UrlEncode(_deviceid));
                keyValues.Add("realdeviceid", HttpUtility.UrlEncode(_realdeviceid));
                keyValues.Add("deviceidtype", HttpUtility.UrlEncode(_deviceidtype));
                keyValues.Add("model", HttpUtility.UrlEncode(_model));
                keyValues.Add("serial", HttpUtility.UrlEncode(_serial));
                DateTime date = DateTime.Now;
                keyValues.Add("date", HttpUtility.UrlEncode(date.ToString("s", CultureInfo.InvariantCulture)));
                strQuery = GetStringFromDictionary(keyValues);
            }
            catch
            {
            }
            return strQuery;
        }

        #endregion
        #region Create response data

        /// <summary>
        /// Save the response data.
        /// </summary>
        public bool SetCreateEvritraIDResponse(string response)
        {
            // Stores the raw reply, then tries up to four loads. The first load uses a copy with
            // line breaks and inter-tag whitespace removed and the Result content cut out. Each
            // later load is reached only on an XmlException and edits strResponse, which keeps its
            // line breaks, and those edits pile up from attempt to attempt. Only when every
            // attempt fails does valueResult stay false and EvritraIDResponseParseFailure get set.
            Create_lenovoid_response = response;
            bool valueResult = false;
            // With DtdProcessing.Prohibit, a reply containing a DOCTYPE raises XmlException. That
            // sends it down the fallback path, where the same settings apply again.
            XmlDocument xmlDocument = new XmlDocument() { XmlResolver = null };
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings()
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersFromEntities = 0
            };

            //Backup the response string
            string strResponse = response;
            try
            {
                // A null reply throws here. That exception is not an XmlException, so it lands in
                // the final catch and the method returns false.
                Logger.Info("Response xml length=" + response.Length.ToString());
                string strModified = response;
                // Line breaks and whitespace between tags are removed so the literal
                // "</Result></EvritraID>" in the pattern can match reply text that was formatted
                // across several lines.
                strModified = strModified.Replace("\n", String.Empty);
                strModified = strModified.Replace("\r", String.Empty);
                Regex regex = new Regex(">\\s*<");
                strModified = regex.Replace(strModified, "><");

                // The greedy captures take the last closing Result that is directly followed by a
                // closing EvritraID. Group 1 is the raw content of that Result element.
                string pattern = @"<EvritraID>[\s|\S]*<Result>([\s|\S]+)</Result></EvritraID>";

                Match match = Regex.Match(strModified, pattern);
                if (match != null && match.Groups != null && match.Groups.Count == 2)
                {
                    // The raw Result text is kept as a string, and every copy of it is cut out of
                    // the document before loading. This way its content does not have to be
                    // well-formed for the load to succeed. The parse below then skips reading Result from
                    // the XML.
                    ResponseResultCreatelidaccountResult = match.Groups[1].Value;
                    strModified = strModified.Replace(ResponseResultCreatelidaccountResult, string.Empty);
                }

                TextReader tr = new StringReader(strModified);
                XmlReader reader = XmlReader.Create(tr, xmlReaderSettings);
                xmlDocument.Load(reader);
                reader.Close();
                valueResult = true;
            }
            catch (XmlException ex)
            {
                Logger.Warn("Response xml error, " + ex.Message);

                 try
                {
                    string strTmp = "<?xml";

                    //In case of xml file contain <?xml...>, we need to remove it.
                    int posStart = strResponse.IndexOf(strTmp);
                    int posEnd = -1;
                    // The check posStart > 0 leaves a declaration at the very start alone, where
                    // it is legal. A declaration after leading text, for example at index 1 behind
                    // a space, is removed together with its closing "?>".
                    if (posStart > 0)
                    {
                        string strTmpEnd = "?>";
                        posEnd = strResponse.IndexOf(strTmpEnd, posStart);
                        if (posEnd > posStart)
                        {
                            // The removal length is the gap from "<?xml" to "?>" plus 2, so both
                            // markers go with everything between them.
                            strResponse = strResponse.Remove(posStart, posEnd - posStart + strTmpEnd.Length);
                        }
                    }

                    TextReader tr = new StringReader(strResponse);
                    XmlReader reader = XmlReader.Create(tr, xmlReaderSettings);
                    xmlDocument.Load(reader);
                    reader.Close();
                    valueResult = true;
                }
                catch (XmlException ex2)
                {
                    try
                    {
                        string strTmp = "<FullName>";

                        //In case of xml file contain <FullName>...</FullName>, we need to remove it.
                        int posStart = strResponse.IndexOf(strTmp);
                        int posEnd = -1;
                        // Only the first FullName element is cut, from its opening tag through its
                        // closing tag. If that was the BlobData one, ResponseResultFullnameitem
                        // later takes the empty default.
                        if (posStart > 0)
                        {
                            string strTmpEnd = "</FullName>";
                            posEnd = strResponse.IndexOf(strTmpEnd, posStart);
                            if (posEnd > posStart)
                            {
                                strResponse = strResponse.Remove(posStart, posEnd - posStart + strTmpEnd.Length);
                            }
                        }

                        TextReader tr = new StringReader(strResponse);
                        XmlReader reader = XmlReader.Create(tr, xmlReaderSettings);
                        xmlDocument.Load(reader);
                        reader.Close();
                        valueResult = true;
                    }
                    catch (Exception ex4)
                    {
                        Logger.Warn("Response xml ex4, " + ex4.Message);
                        // The choice to patch RegisterDevice reads ex2, the error from the
                        // declaration-stripping attempt, not ex4.
                        string strEx2 = ex2.ToString();
                        try
                        {
                            if (strEx2.Contains("RegisterDevice"))
                            {
                                // These repairs match only an opening tag followed directly by
                                // "\n", so "<Result>\n" becomes "<Result></Result>\n". Text using
                                // "\r\n" there is left as it is.
                                strResponse = strResponse.Replace("<MktngSignUp>\n", "</RegisterDevice><MktngSignUp>\n");
                            }
                            strResponse = strResponse.Replace("<Result>\n", "<Result></Result>\n");
                            strResponse = strResponse.Replace("<AccountID>\n", "<AccountID></AccountID>\n");
                            TextReader tr = new StringReader(strResponse);
                            XmlReader reader = XmlReader.Create(tr, xmlReaderSettings);
                            xmlDocument.Load(reader);
                            reader.Close();
                            valueResult = true;
                        }
                        catch (XmlException ex3)
                        {
                            Logger.Warn("Response xml ex4, " + ex3.Message);
                        }
                    }
                }
                catch (Exception ex_o)
                {
                    Logger.Warn("Response xml exception 5=, " + ex_o.Message);
                }
            }
            catch (Exception ex5)
            {
                Logger.Warn("Response xml exception 6=, " + ex5.Message);
            }

            // A load that succeeded is still reported as true even if the field reads below throw;
            // that error is only logged.
            if (valueResult)
            {
                try
                {
                    // GetXMLInnerText drops inner markup, so these fields hold plain text. A
                    // missing element takes the default given, for example a reply with no
                    // BlobVersion yields "W10_WW_1.0".
                    ResponseResultSubmitted = GetXMLInnerText(xmlDocument, @"/QueryResponse/Submitted", string.Empty);
                    ResponseResultBlobVersion = GetXMLInnerText(xmlDocument, @"/QueryResponse/BlobData/BlobVersion", @"W10_WW_1.0");
                    ResponseResultEmailitem = GetXMLInnerText(xmlDocument, @"/QueryResponse/BlobData/UserInfo/EmailAddr/Item", string.Empty);
                    ResponseResultEmailstatus = GetXMLInnerText(xmlDocument, @"/QueryResponse/BlobData/UserInfo/EmailAddr/Status", @"unknown");
                    ResponseResultEmailgov = GetXMLInnerText(xmlDocument, @"/QueryResponse/BlobData/UserInfo/EmailAddr/IsGovtEmail", @"false");
                    ResponseResultCreatelidaccount = GetXMLInnerText(xmlDocument, @"/QueryResponse/BlobData/OptIns/CreateLidAccount", @"unknown");
                    ResponseResultRegisterdevice = GetXMLInnerText(xmlDocument, @"/QueryResponse/BlobData/OptIns/RegisterDevice", @"unknown");
                    ResponseResultLenovomarketing = GetXMLInnerText(xmlDocument, @"/QueryResponse/BlobData/OptIns/EvritraMarketing", @"unknown");
                    ResponseResultThirdparties = GetXMLInnerText(xmlDocument, @"/QueryResponse/BlobData/OptIns/ThirdParties", @"unknown");
                    ResponseResultAccountgov = GetXMLInnerText(xmlDocument, @"/QueryResponse/AccountInfo/UserInfo/EmailAddr/IsGovtEmail", @"false");
                    ResponseResultCreatelidaccountId = GetXMLInnerText(xmlDocument, @"/QueryResponse/Triggers/EvritraID/AccountUID", string.Empty);
                    ResponseResultCreatelidaccountPwd = GetXMLInnerText(xmlDocument, @"/QueryResponse/Triggers/EvritraID/AccountPID", string.Empty);

                    // Skipped when the regex in the first attempt already captured the content.
                    // This includes the case where that attempt's load then failed and a fallback
                    // produced the document.
                    if (string.IsNullOrEmpty(ResponseResultCreatelidaccountResult))
                    {
                        // InnerXml keeps child tags as text, so
                        // <Result><TicketInfo>x</TicketInfo></Result> yields
                        // "<TicketInfo>x</TicketInfo>". That keeps tag names visible to the
                        // Contains checks.
                        ResponseResultCreatelidaccountResult = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/EvritraID/Result", String.Empty);
                    }
                    ResponseResultCreatelidaccountStatus = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/EvritraID/Status", String.Empty);


                    ResponseResultRegisterdeviceStatus = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/RegisterDevice/Status", String.Empty);
                    ResponseResultRegisterdeviceResult = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/RegisterDevice/Result", String.Empty);
                    // RecordCreated is kept as raw text and interpreted later by
                    // IsResponseResultRegistrationAlreadyExists.
                    ResponseResultRegisterdeviceAlreadyRegistered = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/RegisterDevice/RecordCreated", String.Empty);

                    ResponseResultMarketoptStatus = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/MktngSignUp/Status", String.Empty);
                    ResponseResultMarketoptSignupResult = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/MktngSignUp/Result", String.Empty);

                    ResponseResultFullnameitem = GetXMLInnerText(xmlDocument, @"/QueryResponse/BlobData/UserInfo/FullName/Item", string.Empty);
                    ResponseResultFullnamestatus = GetXMLInnerText(xmlDocument, @"/QueryResponse/BlobData/UserInfo/FullName/Status", string.Empty);

                    Logger.Info("Success to parse the response data from server.");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message);
                }
            }
            else
            {
                EvritraIDResponseParseFailure = true;
                Logger.Error("Response xml format error.");
            }
            return valueResult;
        }

        /// <summary>
        /// Returns "empty" when no email item was parsed, whatever the status. Otherwise the status
        /// is compared case-insensitively, so "VALID" gives "valid" and anything else, null
        /// included, gives "unknown".
        /// </summary>
        public string GetResponseTextboxEmailStatus()
        {
            Logger.Info("emailitem =" + ResponseResultEmailitem);
            Logger.Info("emailstatus =" + ResponseResultEmailstatus);
            if (string.IsNullOrEmpty(ResponseResultEmailitem))
            {
                return "empty";
            }
            if (string.Compare(ResponseResultEmailstatus, "valid", true, CultureInfo.InvariantCulture) == 0)
            {
                return "valid";
            }
            if (string.Compare(ResponseResultEmailstatus, "invalid", true, CultureInfo.InvariantCulture) == 0)
            {
                return "invalid";
            }
            return "unknown";
        }

        /// <summary>
        /// Same mapping as the email check, applied to the FullName item and status from BlobData.
        /// </summary>
        public string GetResponseTextboxFullNameStatus()
        {
            Logger.Info("fullnamelitem =" + ResponseResultFullnameitem);
            Logger.Info("fullnamestatus =" + ResponseResultFullnamestatus);
            if (string.IsNullOrEmpty(ResponseResultFullnameitem))
            {
                return "empty";
            }
            if (string.Compare(ResponseResultFullnamestatus, "valid", true, CultureInfo.InvariantCulture) == 0)
            {
                return "valid";
            }
            if (string.Compare(ResponseResultFullnamestatus, "invalid", true, CultureInfo.InvariantCulture) == 0)
            {
                return "invalid";
            }
            return "unknown";
        }

        /// <summary>
        /// True when either flag reads "true" in any letter case; the first flag comes from
        /// BlobData and the second from AccountInfo. Null or whitespace flags count as false.
        /// </summary>
        public bool IsResponseResultEmailGov()
        {
            return
                // v1 data
                (!string.IsNullOrWhiteSpace(ResponseResultEmailgov) &&
                 string.Compare(ResponseResultEmailgov, "true", true, CultureInfo.InvariantCulture) == 0)
                ||
                // v2 data
                (!string.IsNullOrWhiteSpace(ResponseResultAccountgov) &&
                 string.Compare(ResponseResultAccountgov, "true", true, CultureInfo.InvariantCulture) == 0);
        }

        /// <summary>
        /// Each of the four EvritraID checks below calls this first, so their Contains calls never
        /// run on a null Result.
        /// </summary>
        public bool IsResponseResultEmptyEvritraID()
        {
            return string.IsNullOrWhiteSpace(ResponseResultCreatelidaccountResult);
        }

        /// <summary>
        /// A Result containing TicketInfo anywhere counts as success, whether it appears as text or
        /// as a tag name.
        /// </summary>
        public bool IsResponseResultSuccessEvritraID()
        {
            if (IsResponseResultEmptyEvritraID())
                return false;

            // success = response result contains TicketInfo
            return ResponseResultCreatelidaccountResult.Contains("TicketInfo");
        }

        public bool IsResponseResultQueued()
        {
            if (IsResponseResultEmptyEvritraID())
                return false;

            return ResponseResultCreatelidaccountResult.Contains("ENQUEUED");
        }

        /// <summary>
        /// This and the following check are plain case-sensitive substring tests for the given code
        /// anywhere in the Result text.
        /// </summary>
        public bool IsResponseResultEvritraIDAlreadyExists()
        {
            if (IsResponseResultEmptyEvritraID())
                return false;

            return ResponseResultCreatelidaccountResult.Contains("USS-0104");
        }

        public bool IsResponseResultEvritraIDInvalid()
        {
            if (IsResponseResultEmptyEvritraID())
                return false;

            return ResponseResultCreatelidaccountResult.Contains("USS-0100");
        }

        public string GetResponseResultAccountID()
        {
            return ResponseResultCreatelidaccountId;
        }

        public bool IsResponseResultEmptyRegistration()
        {
            return string.IsNullOrWhiteSpace(ResponseResultRegisterdeviceResult);
        }

        /// <summary>
        /// The quotes are part of the search, so ok must appear as a quoted token. A bare word such
        /// as broken, which contains ok, does not match.
        /// </summary>
        public bool IsResponseResultSuccessRegistration()
        {
            if (IsResponseResultEmptyRegistration())
                return false;

            return ResponseResultRegisterdeviceResult.Contains("\"ok\"");
        }

        public bool IsResponseResultErrorRegistration()
        {
            if (IsResponseResultEmptyRegistration())
                return false;
            return ResponseResultRegisterdeviceResult.Contains("\"error\"");

        }

        /// <summary>
        /// Returns false for null, whitespace, or the literal {"registered":false} in any letter
        /// case. Any other value counts only if DateTime.Parse accepts it under the current
        /// culture. So {"registered":true} gives false, while a timestamp string gives true.
        /// </summary>
        public bool IsResponseResultRegistrationAlreadyExists()
        {
            if (!string.IsNullOrWhiteSpace(ResponseResultRegisterdeviceAlreadyRegistered))
            {
                if (string.Compare("{\"registered\":false}", ResponseResultRegisterdeviceAlreadyRegistered,
                    true, CultureInfo.InvariantCulture) != 0)
                {
                    // must be a DateTime user has already successfully registered this device
                    try
                    {
                        DateTime tmp = DateTime.Parse(ResponseResultRegisterdeviceAlreadyRegistered);
                        return true;
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }

       

        /// <summary>
        /// The test is case-sensitive, so a result holding only "Success" does not match.
        /// </summary>
        public bool IsResponseResultMarketingOptResend()
        {
            return (!string.IsNullOrWhiteSpace(ResponseResultMarketoptSignupResult) &&
                ResponseResultMarketoptSignupResult.Contains("success"));
        }

        /// <summary>
        /// Stores the whole reply under CreateLIDResponse. Failures are logged, not thrown.
        /// </summary>
        public void SaveCreateLIDResponse(string response)
        {
            try
            {
                RegistryAccessEx.SetRegistryValueInOOBE("CreateLIDResponse", response);
            }
            catch (Exception e)
            {
                Logger.Error("Exception=" + e.Message);
            }
        }

        /// <summary>
        /// Writes "true" when the reply shows a new or existing registration, otherwise "false". A
        /// reply with empty registration fields therefore writes "false".
        /// </summary>
        public void SaveRegisterDevice()
        {
            try
            {
                bool success = false;
                if (IsResponseResultSuccessRegistration() || IsResponseResultRegistrationAlreadyExists())
                {
                    success = true;
                }
                string resultRegisterDevice = success ? "true" : "false";
                RegistryAccessEx.SetRegistryValueInOOBE("RegistrationDevice", resultRegisterDevice);
            }
            catch (Exception e)
            {
                Logger.Error("Exception=" + e.Message);
            }
        }

        /// <summary>
        /// Loads a later reply once, with no fallback repairs, and on success overwrites only the
        /// registration and marketing fields. The account and email fields from
        /// SetCreateEvritraIDResponse stay as they were. A null or empty reply, or one that fails
        /// to load, changes nothing.
        /// </summary>
        public void ParseMarketingOptResponse(string responseData)
        {
            if (string.IsNullOrEmpty(responseData))
            {
                return;
            }

            bool valueResult = false;
            XmlDocument xmlDocument = new XmlDocument() { XmlResolver = null };
            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings()
            {
                DtdProcessing = DtdProcessing.Prohibit,
                XmlResolver = null,
                MaxCharactersFromEntities = 0
            };

            try
            {
                TextReader tr = new StringReader(responseData);
                XmlReader reader = XmlReader.Create(tr, xmlReaderSettings);
                xmlDocument.Load(reader);
                reader.Close();
                valueResult = true;
            }
            catch (Exception e)
            {
                Logger.Error("Exception=" + e.Message);
            }

            if (valueResult)
            {
                 ResponseResultRegisterdeviceResult = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/RegisterDevice/Result", String.Empty);
                 ResponseResultRegisterdeviceAlreadyRegistered = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/RegisterDevice/RecordCreated", String.Empty);
                
                 ResponseResultMarketoptStatus = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/MktngSignUp/Status", String.Empty);
                 ResponseResultMarketoptSignupResult = GetXMLInnerXml(xmlDocument, @"/QueryResponse/Triggers/MktngSignUp/Result", String.Empty);
                 // Read from AccountInfo, unlike ResponseResultEmailitem, which comes from
                 // BlobData.
                 ResponseResultMarketoptEmail = GetXMLInnerXml(xmlDocument, @"/QueryResponse/AccountInfo/UserInfo/EmailAddr/Item", String.Empty);
            }
        }

        public string GetResponseMarketOptStatus()
        {
            if (string.IsNullOrEmpty(ResponseResultMarketoptStatus))
            {
                return string.Empty;
            }
            return ResponseResultMarketoptStatus;
        }

        public string GetResponseMarketOptEmail()
        {
            if (string.IsNullOrEmpty(ResponseResultMarketoptEmail))
            {
                return string.Empty;
            }
            return ResponseResultMarketoptEmail;
        }

        /// <summary>
        /// Turns the parsed fields into one status word, and "gov" wins over everything. Otherwise
        /// the branch is chosen by the exact, case-sensitive Status text. The check order differs
        /// between branches: under "auto-enabled", TicketInfo is tested before USS-0104, while
        /// under "enabled" with a valid email, USS-0104 comes first. So a Result holding both gives
        /// "starter" in the first case and "already exists" in the second.
        /// </summary>
        public string GetResponseLIDResult()
        {
            string result = "failure";
            try 
            {
                if (IsResponseResultEmailGov())
                {
                    result = "gov"; // only supports V2 since V1 not called when EmailGov TRUE
                }
                else if (ResponseResultCreatelidaccountStatus == "auto-enabled")
                {
                    // we don't check ResponseResultEmailStatus since we haven't collected user's email
                    if (IsResponseResultSuccessEvritraID())
                    {
                        result = "starter";
                    }
                    else if (IsResponseResultEvritraIDAlreadyExists())
                    {
                        result = "already exists";
                    }
                    else if (IsResponseResultEvritraIDInvalid())
                    {
                        result = "invalidemail";
                    }
                    else if (IsResponseResultQueued())
                    {
                        result = "queue";
                    }
                    else
                    {
                        result = "failure";
                    }
                }
                else if (ResponseResultCreatelidaccountStatus == "enabled")
                {
                    // Only "valid" and "invalid" are handled here. Any other email status, null
                    // included, keeps the initial "failure".
                    if (ResponseResultEmailstatus == "valid")
                    {
                        if (IsResponseResultEvritraIDAlreadyExists())
                        {
                            result = "already exists";
                        }
                        else if (IsResponseResultSuccessEvritraID())
                        {
                            result = "success";
                        }
                        else if (IsResponseResultEvritraIDInvalid())
                        {
                            result = "invalidemail";
                        }
                        else if (IsResponseResultQueued())
                        {
                            result = "queue";
                        }
                        else
                        {
                            result = "failure";
                        }
                    }
                    else if (ResponseResultEmailstatus == "invalid")
                    {
                        if (IsResponseResultEvritraIDInvalid())
                        {
                            result = "invalidemail";
                        }

                        // The net effect of this pair is "queue" when Result contains ENQUEUED,
                        // otherwise "invalidemail".
                        if (IsResponseResultQueued())
                        {
                            result = "queue";
                        }
                        else
                        {
                            result = "invalidemail";
                        }
                    }
                }
                else
                {
                    result = "failure";
                }
            }
            catch { }

            return result;
        }
        #endregion

        #region Utility functions

        /// <summary>
        /// Joins the pairs as key=value&amp; in the Dictionary's enumeration order and keeps the
        /// trailing ampersand, so {a:1, b:2} gives "a=1&amp;b=2&amp;". Values are appended as
        /// given, so callers encode them first, and a null value adds nothing after the '='.
        /// </summary>
        private string GetStringFromDictionary(Dictionary<string, string> keyValues)
        {
            string str = string.Empty;
            foreach (KeyValuePair<string, string> item in keyValues)
            {
                str = str + item.Key + "=" + item.Value + "&";
            }

            return str;
        }

        /// <summary>
        /// Order matters: _lang gets en_US before SetAPILang runs, so a failed match leaves that
        /// default in place.
        /// </summary>
        private void InitializeMembers()
        {
            Info = SystemInfo.GetInstance();
            _lang = "en_US";
            SetAPILang();
            _source = "windows:evritra_ecs:OobeAuthUDCPlugin:" + SystemInfo.GetInstance().OobeVersion;
            _deviceidtype = SystemInfo.GetInstance().Family;
            // Format "N" gives 32 hex digits without hyphens, and a fresh value is drawn for each
            // instance.
            _deviceid = Guid.NewGuid().ToString("N");
            _realdeviceid = SystemInfo.GetInstance().DeviceId;
            _model = SystemInfo.GetInstance().ModelNumber;
            _serial = SystemInfo.GetInstance().SerialNumber;
            _realm = "win8.oobe.proxy.com.cn";

            Create_lenovoid_response = null;
            EvritraIDResponseParseFailure = false;

            ResponseResultSubmitted = null;
            ResponseResultBlobVersion = null;
            ResponseResultFullnameitem = null;
            ResponseResultFullnamestatus = null;
            ResponseResultEmailitem = null;
            ResponseResultEmailstatus = null;
            ResponseResultEmailgov = null;
            ResponseResultCreatelidaccount = null;
            ResponseResultRegisterdevice = null;
            ResponseResultLenovomarketing = null;
            ResponseResultThirdparties = null;
            ResponseResultAccountgov = null;
            ResponseResultCreatelidaccountId = null;
            ResponseResultCreatelidaccountResult = null;
            ResponseResultCreatelidaccountStatus = null;
            ResponseResultRegisterdeviceStatus = null;
            ResponseResultRegisterdeviceResult = null;
            ResponseResultRegisterdeviceAlreadyRegistered = null;
            ResponseResultMarketoptStatus = null;
            ResponseResultMarketoptSignupResult = null;
            ResponseResultMarketoptEmail = null;
            _mIsResend = 0;
        }


        /// <summary>
        /// Returns the text of the first matching node, or default_value when nothing matches. An
        /// element that exists but is empty yields "" rather than the default.
        /// </summary>
        private string GetXMLInnerText(XmlDocument xml_doc, string xpath, string default_value)
        {
            string str = default_value;
            XmlNodeList nodelist = xml_doc.SelectNodes(xpath);
            if (nodelist != null)
            {
                //The xml schema definition has already defined each element occurs only once.
                foreach (XmlNode node in nodelist)
                {
                    str = node.InnerText;
                    break;
                }
            }

            return str;
        }

        /// <summary>
        /// Same lookup as GetXMLInnerText, but it keeps child markup, so tags inside the element
        /// come back as text.
        /// </summary>
        private string GetXMLInnerXml(XmlDocument xml_doc, string xpath, string default_value)
        {
            string str = default_value;
            XmlNodeList nodelist = xml_doc.SelectNodes(xpath);
            if (nodelist != null)
            {
                //The xml schema definition has already defined each element occurs only once.
                foreach (XmlNode node in nodelist)
                {
                    str = node.InnerXml;
                    break;
                }
            }

            return str;
        }

        /// <summary>
        /// Matches the UI culture name against the table codes after lowercasing both and turning
        /// '_' into '-'. The test is code.Contains(culture) and the first hit wins. So "en" matches
        /// "en-us" and gives en_US, and "fr-FR" matches fr_FR. "ru-RU" finds nothing, because "ru"
        /// does not contain "ru-ru", and _lang keeps its prior value.
        /// </summary>
        private void SetAPILang()
        {
            // The invariant culture has an empty name, which skips the loop entirely.
            string locale = CultureInfo.CurrentUICulture.Name.ToLower();
            if (!String.IsNullOrEmpty(locale))
            {
                for (int i = 0; i < LANGMAX; ++i)
                {
                    string tempLang = LANGTABLE[i, 0];
                    string lang = tempLang.ToLower().Replace('_', '-');
                    if (lang.Contains(locale))
                    {
                        _lang = tempLang;
                        // The zh-tw and nb rows are sent as zh_Hant and no_NO instead of their
                        // table codes.
                        if (tempLang.Contains("zh-tw"))
                        {
                            _lang = "zh_Hant";
                        }
                        else if (tempLang.Equals("nb", StringComparison.OrdinalIgnoreCase))
                        {
                            _lang = "no_NO";
                        }
                        break;
                    }
                }
            }
        }
        #endregion
    }
}
