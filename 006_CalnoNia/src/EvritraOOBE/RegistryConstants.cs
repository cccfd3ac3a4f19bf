/*
 * Names the Windows registry keys and values the OOBE code reads and writes, as string constants
 * plus one chunk size. Entries that begin with SOFTWARE or Control Panel are key paths from a hive
 * root. Short entries such as OOBEPluginInfo or ToSend name subkeys or values and only resolve
 * beneath a key that is already open. Every member is public const, so its value is copied into
 * each assembly that uses it at compile time, and a change here reaches other assemblies only
 * after they are rebuilt.
 */
using System;

namespace CalnoNia.EvritraOOBE
{
	public static class RegistryConstants
	{
		/// <summary>
		/// This is the only numeric member and is held as int, so callers compare int lengths
		/// against it without conversion; as a const, a new value takes effect in other assemblies
		/// only after they are recompiled.
		/// </summary>
		public const int REGISTRYCHUNKSIZE = 131068;
		public const string REGISTRYPATHADDIN = @"SOFTWARE\Evritra\VantageService\AddinData\EvritraAuthenticationAddin";
		public const string REGISTRYPATHPARENTIMC = @"SOFTWARE\Evritra\ImController\PluginData\EvritraAuthenticationPlugin";
		public const string REGISTRYPATHPARENTVSC = @"SOFTWARE\Evritra\UDC\UdcPlugins\CalnoNia";
		public const string REGISTRYPATHOOBEVERSION = @"SOFTWARE\Evritra\OOBE";
		/// <summary>
		/// Common prefix of several full paths below, such as REGISTRYPATHOOBEVERSION,
		/// REGISTRYPATHFOURTHCHECKBOX and REGISTRYPATHMACHINEINFO; each of them spells the prefix
		/// out itself, so renaming this constant alone does not move them.
		/// </summary>
		public const string REGISTRYPATHPARENT = @"SOFTWARE\Evritra";
		/// <summary>
		/// From here to REGISTRYPATHTOSEND2URL the names have no root and mean something only
		/// beneath an opened key; for example REGISTRYPATHPARENT + "\\" + REGISTRYPATHMAIN gives
		/// SOFTWARE\Evritra\OOBEPluginInfo.
		/// </summary>
		public const string REGISTRYPATHMAIN = @"OOBEPluginInfo";
		public const string REGISTRYPATHSYSINFO = @"SysInfo";
		public const string REGISTRYPATHTOPROCESS = @"ToProcess";
		public const string REGISTRYPATHTOSEND = @"ToSend";
		public const string REGISTRYPATHTOSEND2 = @"ToSendv2";
		public const string REGISTRYPATHSENT = @"Sent";
		public const string REGISTRYPATHTOSEND2URL = @"ToSendv2-URL";
		public const string REGISTRYPATHMCAFEE = @"SOFTWARE\PartnerShared\Evritra\registration";
		public const string REGISTRYPATHMCAFEEEMAIL = @"Email";
		public const string REGISTRYPATHMCAFEEFULLNAME = @"FullName";
		public const string REGISTRYPATHMCAFEEISALREADYSENDDATA = @"IsAlreadySendData";
		public const string REGISTRYMCAFEEPUBLICKEYPATH = @"SOFTWARE\McAfee\WPS\subscriptionjob";
		public const string REGISTRYMCAFEEPUBLICKEY = @"pubkey";
		public const string REGISTRYOPENMYSOFTWARERESULT = @"OpenMySoftwareResult";
		public const string REGISTRYPATHFOURTHCHECKBOX = @"SOFTWARE\Evritra\AnonymousMetrics";
		public const string REGISTRYKEYCOMPLETED = @"OOBEComplete";
		public const string REGISTRYKEYFOURTHVALUE = @"Enabled";
		public const string REGISTRYKEYFOURTHSTRINGSVALUE = @"OOBEStatus";
		public const string REGISTRYKEYMODEL = @"MTM";
		public const string REGISTRYKEYSERIAL = @"Serial";
		public const string REGISTRYKEYBRAND = @"Brand";
		public const string REGISTRYKEYSUBBRAND = @"Subbrand";
		public const string REGISTRYKEYFAMILY = @"Family";
		public const string REGISTRYKEYOOBECOUNTRY = @"OobeCountry";
		/// <summary>
		/// Relative path with no SOFTWARE prefix, which Windows normally keeps under the current
		/// user's hive; REGISTRYKEYGEOID names the value read inside it.
		/// </summary>
		public const string REGISTRYKEYGEO = @"Control Panel\International\GEO";
		public const string REGISTRYKEYGEOID = @"Name";
		/// <summary>
		/// The standard Windows uninstall list, with one subkey per installed program; the value
		/// names from REGISTRYKEYDISPLAYNAME to REGISTRYKEYUNINSTALLSTRING are read inside each of
		/// those subkeys.
		/// </summary>
		public const string REGISTRYKEYUNINSTALL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
		/// <summary>
		/// On 64-bit Windows, entries from 32-bit installers appear under Wow6432Node, so seeing
		/// every installed program means reading both this path and the one above.
		/// </summary>
		public const string REGISTRYKEYUNINSTALL32 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
		public const string REGISTRYKEYDISPLAYNAME = @"DisplayName";
		public const string REGISTRYKEYPARENTNAME = @"ParentDisplayName";
		public const string REGISTRYKEYDISPLAYICO = @"DisplayIcon";
		public const string REGISTRYKEYDISPLAYVER = @"DisplayVersion";
		public const string REGISTRYKEYPUBLISHER = @"Publisher";
		/// <summary>
		/// Windows stores this value as UninstallString; registry value names ignore case, so this
		/// spelling still matches it.
		/// </summary>
		public const string REGISTRYKEYUNINSTALLSTRING = @"Uninstallstring";
		public const string REGISTRYKEYISDELETEREGISTER = @"IsDeleteRegister";
		public const string REGISTRYKEYREGISTRYEXISTTIME = @"RegisterExistTime";
		public const string REGISTRYKEYVERSION = @"Version";
		public const string REGISTRYKEYOOBEVERSION = @"OOBEVersion";
		public const string REGISTRYKEYVISITORID = @"VisitorID";
		/// <summary>
		/// Holds the same string as REGISTRYKEYSYSTEMIDNAME, so both address one value; if only one
		/// of them is changed, code that uses one constant and code that uses the other stop seeing
		/// each other's data.
		/// </summary>
		public const string REGISTRYKEYSYSTEMID = @"SystemID";
		public const string REGISTRYKEYPOSTURL = @"PostDataURL";
		public const string REGISTRYKEYPOSTDATA = @"PostData";
		public const string REGISTRYKEYTRACKEDURL = @"DownloadTracked";
		/// <summary>
		/// Names the value under which a report suite is stored; the suite strings themselves are
		/// MetricsConstants.EvritraReportSuite and its siblings.
		/// </summary>
		public const string REGISTRYKEYREPORTSUITE = @"EvritraReportSuite";
		public const string REGISTRYKEYPAGENAME = @"PageName";
		public const string REGISTRYKEYUPDATEURL = @"UpdateBaseURL";
		public const string REGISTRYKEYUPDATEXML = @"UpdateXMLFile";
		public const string REGISTRYKEYDEBUG = @"Debug";
		public const string REGISTRYKEYISALREADYRUNTODAY = @"IsAlreadyRunToday";
		public const string REGISTRYKEYMACHINEINFOPART = @"MFGPART";
		public const string REGISTRYKEYMACHINEINFOAUDITDATE = @"AuditDate";
		public const string REGISTRYKEYMACHINEINFOMFGLOC = @"MFGLOC";
		public const string REGISTRYKEYMACHINEINFOMFGDATE = @"MFGDATE";
		public const string REGISTRYKEYMACHINEINFOCSUP = @"CSUP";
		public const string REGISTRYKEYMACHINEINFOPFS = @"PFS";
		public const string REGISTRYKEYMACHINEINFOPBRRF = @"PBRRF";
		public const string REGISTRYKEYMACHINEINFOPBRRT = @"PBRRT";
		public const string REGISTRYKEYTRACKEDAPPS = @"TrackedApps";
		public const string REGISTRYKEYMFGAPPS = @"MFGApps";
		public const string REGISTRYKEYMFGAPPSOLD = @"MFGAppsOld";
		public const string REGISTRYKEYMILESTONEAPPLIST = @"AppList_Day";
		public const string REGISTRYKEYLASTRUN = @"LastRun";
		/// <summary>
		/// Differs from REGISTRYKEYMACHINEINFOMFGDATE ("MFGDATE") only in case, so under the same
		/// key the two address one value.
		/// </summary>
		public const string REGISTRYKEYMFGDATE = @"MFGDate";
		public const string REGISTRYKEYFIRSTBOOT = @"FirstBoot";
		public const string REGISTRYKEYLASTMILESTONE = @"LastMilestone";
		public const string REGISTRYKEYOOBECHECKBOXTelemetry = @"UserChoice_CheckboxDataCollection";
		public const string REGISTRYKEYOOBECHECKBOXLID = @"UserChoice_CheckboxLID";
		public const string REGISTRYKEYOOBECHECKBOXMkOpt = @"UserChoice_CheckboxMarkOpt";
		public const string REGISTRYKEYOOBECHECKBOXProtectStuff = @"UserChoice_CheckboxProtectStuff";
		public const string REGISTRYKEYOOBEPLUGINUPDATED = @"DoneOOBEPluginUpdated";
		public const string REGISTRYKEYOOBEDAYONE = @"Day1DeviceActivated";
		/// <summary>
		/// Matched exactly against the stored value name, so its spelling must stay as it is or
		/// lookups find nothing.
		/// </summary>
		public const string REGISTRYKEYOOBENEWDAYONE = @"UpdateDay1DeviceActived";
		public const string REGISTRYKEYOOBEPROCESSED = @"OOBEProcessed";
		public const string REGISTRYKEYOOBEISSENDBLOB = @"IsAlreadySendBlob";
		public const string REGISTRYKEYOOBEEMAIL = @"EvritraID";
		public const string REGISTRYKEYOOBESTARTEREMAIL = @"StarterAccount";
		public const string REGISTRYKEYOOBEEMAILACTION = @"EvritraIDStatus";
		public const string REGISTRYKEYOOBEEMAILRESULT = @"EvritraIDResult";
		public const string REGISTRYKEYOOBEEMAILCONTACTONCE = @"LIDConnect";
		public const string REGISTRYKEYOOBERESEND = @"OOBEResend";
		public const string REGISTRYKEYOOBEFROMVERSION = @"FromVersion";
		public const string REGISTRYKEYLENOVOIDCOMPLETE = @"DoneEvritraIDComplete";
		public const string REGISTRYKEYLIVEIDTOPROCESS = @"LiveIDToProcess";
		public const string REGISTRYKEYLIVEIDCOMPLETE = @"LiveIDComplete";
		public const string REGISTRYKEYREGISTRATIONCOMPLETE = @"DoneRegistrationComplete";
		public const string REGISTRYKEYSYSTEMIDNAME = @"SystemID";
		public const string REGISTRYKEYLIDRESPONSE = @"CreateLIDResponse";
		public const string REGISTRYKEYDEVICE = @"RegistrationDevice";
		public const string REGISTRYKEYMARKETRESPONSE = @"MarketOptResponse";
		public const string REGISTRYKEYMARKETPROCESSRESULT = @"MarketOptProcessResult";
		public const string REGISTRYKEYMARKETPROCESSSTATUS = @"MarketOptProcessStatus";
		public const string REGISTRYKEYMARKETEMAIL = @"MarketOptEmail";
		public const string REGISTRYKEYINOOBEFULLNAME = @"InOOBEFullName";
		/// <summary>
		/// Written as Software rather than SOFTWARE, which the registry treats as the same path;
		/// REGISTRYKEYLOGGEDONUSER names the value read under it.
		/// </summary>
		public const string REGISTRYKEYLOGONSESSION = @"Software\Microsoft\Windows NT\CurrentVersion\WinLogon";
		public const string REGISTRYKEYLOGGEDONUSER = @"DefaultUserName";
		public const string REGISTRYKEYLIVEEMAIL = @"SOFTWARE\Microsoft\IdentityCRL\UserExtendedProperties";
		public const string REGISTRYKEYLOCALACCOUNT = @"IsLocalAccount";
		public const string REGISTRYKEYLIVEIDEMAIL = @"LiveIDEmail";
		public const string REGISTRYKEYLENOVOIDPROD = @"EvritraIDURL";
		public const string REGISTRYKEYLENOVOIDPRODCREATE = @"EvritraIDCreate";
		public const string REGISTRYKEYLENOVOIDPRODLOGIN = @"EvritraIDLogin";
		public const string REGISTRYKEYLENOVOIDPUKI = @"EvritraIDPUKIURL";
		public const string REGISTRYKEYLENOVOIDPUKICREATE = @"EvritraIDPUKICreate";
		public const string REGISTRYKEYLENOVOIDPUKIV2 = @"EvritraIDPUKIURL_V2";
		public const string REGISTRYKEYLENOVOIDPUKICREATEV2 = @"EvritraIDPUKICreate_V2";
		public const string REGISTRYKEYLENOVOIDREALM = @"EvritraIDRealm";
		public const string REGISTRYPATHMACHINEINFO = @"SOFTWARE\Evritra\MachineInfo";
		public const string REGISTRYKEYXMLTOLIDUAPSUCCESS = @"SuccessToLIDUAP";
		public const string REGISTRYKEYXMLTOCOMPANIONSUCCESS = @"SuccessToCompanion";
		public const string REGISTRYKEYXMLTOLIDUAPFILE = @"XmlFileToLIDUAP";
		public const string REGISTRYKEYOOBEFIRSTLAUNCH = @"PluginFirstLaunch";
	}
}
