/*
 * Gathers first-run setup facts for the machine: the account identity, manufacturing and setup
 * dates, and the answers given to up to four setup checkboxes. LiveId reads the account email and
 * local-account flag from the OOBE registry values and, when asked, derives them from the WinLogon
 * default user name and writes them back. MetricsData turns manufacturing and preload dates from
 * machine info into yyyy-MM-dd dates and a day count. OobeInfo resolves files under the Windows
 * OOBE Info folder and loads the checkbox answers on a background task, from either saved registry
 * values or the XML files. It maps those answers to OOBEXmlResult and persists them, and its
 * answer getters wait for that task first. Static flags set by the OobeInfo constructor (debug
 * paths, the 32-bit-on-ARM64 folder choice) are shared by every instance and by the static path
 * properties.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml;
using CalnoNia.Shared;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace CalnoNia.EvritraOOBE
{
	/// <summary>
	/// Holds the account email and local-account flag kept among the OOBE registry values;
	/// construction loads them at once through Init.
	/// </summary>
	internal class LiveId
	{
		public LiveId(bool reloadIfEmpty = false)
		{
			IsLocalAccount = null;
			LiveID_Email = null;
			Init(reloadIfEmpty);
		}

		public bool? IsLocalAccount { get; private set; }
		public string LiveID_Email { get; private set; }
		/// <summary>
		/// Reads LiveIDEmail first, and only when it is absent and reloadIfEmpty is set does it
		/// rebuild the values through LoadLiveIDEmail, which also writes them back. The return
		/// value reports the email only: true if it was already stored or if the rebuild's writes
		/// succeeded.
		/// </summary>
		public bool Init(bool reloadIfEmpty)
		{
			bool isLoaded = false;

			LiveID_Email = RegistryAccessEx.ReadRegistryValueFromOOBE("LiveIDEmail");
			if (null != LiveID_Email)
			{
				isLoaded = true;
			}
			else if (reloadIfEmpty)
			{
				isLoaded = LoadLiveIDEmail();
			}
			
			try
			{
				// Runs after any rebuild, so a flag just written by WriteRegistryKeys is read back
				// here; a missing or non-bool value leaves IsLocalAccount as it was, possibly
				// null.
				if (bool.TryParse(RegistryAccessEx.ReadRegistryValueFromOOBE("IsLocalAccount"), out bool isLocal))
				{
					IsLocalAccount = isLocal;
				}
			}
			catch
			{

			}

			return isLoaded;
		}
		/// <summary>
		/// Always writes IsLocalAccount; a flag with no value becomes an empty string, because
		/// Nullable ToString returns empty then. The email is written only when non-empty, and
		/// &amp;= keeps the result true only if every attempted write reported success.
		/// </summary>
		public bool WriteRegistryKeys()
		{
			bool isSucceed = RegistryAccessEx.SetRegistryValueInOOBE("IsLocalAccount", IsLocalAccount.ToString().ToLowerInvariant());
			if (null != LiveID_Email && 0 < LiveID_Email.Length)
			{
				isSucceed &= RegistryAccessEx.SetRegistryValueInOOBE("LiveIDEmail", LiveID_Email);
			}
			return isSucceed;
		}
		/// <summary>
		/// True when the registry lookup returns at least one subkey name; a null array, an empty
		/// one or an exception all give false.
		/// </summary>
		public bool IsHasLiveID()
		{
			bool isHasLiveID = false;
			try
			{
				string[] allKeys = RegistryAccessEx.ReadSubKeyNamesFromRegistry();
				if (null != allKeys && 0 != allKeys.Length)
				{
					isHasLiveID = true;
				}
			}
			catch (Exception)
			{

			}
			return isHasLiveID;
		}
		/// <summary>
		/// Assumes a local account first, then checks the WinLogon default user name: a
		/// MicrosoftAccount\ prefix, matched ignoring case, marks a non-local account and the rest
		/// of the name becomes the email, so MicrosoftAccount\someone gives someone. The result is
		/// whatever WriteRegistryKeys reports, or false if anything throws.
		/// </summary>
		private bool LoadLiveIDEmail()
		{
			bool isSucceed = false;
			try
			{
				IsLocalAccount = true;
				string defaultUserName = RegistryAccessEx.ReadRegistryValueString(@"Software\Microsoft\Windows NT\CurrentVersion\WinLogon", "DefaultUserName", false);
				if (null != defaultUserName)
				{
					if (defaultUserName.StartsWith(@"MicrosoftAccount\", true, System.Globalization.CultureInfo.InvariantCulture))
					{
						IsLocalAccount = false;
						try
						{
							LiveID_Email = defaultUserName.Substring(@"MicrosoftAccount\".Length);
						}
						catch
						{

						}
					}
				}
				// Fallback when no prefixed default user name gave an email; the first subkey name
				// is taken and IsLocalAccount stays true on this path.
				if (null == LiveID_Email)
				{
					string[] allKeys = RegistryAccessEx.ReadSubKeyNamesFromRegistry();
					if (null != allKeys && 0 != allKeys.Length)
					{
						LiveID_Email = allKeys[0];
					}
				}

				isSucceed = WriteRegistryKeys();
			}
			catch
			{
				isSucceed = false;
			}
			return isSucceed;

		}
	}
	/// <summary>
	/// Collects setup-time metrics as strings, all computed once in the constructor.
	/// </summary>
	internal class MetricsData
	{
		public string PreloadDate;
		public string MFGDate;
		public string Latency;
		public string OOBEDate;
		public string MfgLocation;

		/// <summary>
		/// OOBEDate must be set before InitDevicesMetrics runs, because the day count is measured
		/// from it.
		/// </summary>
		public MetricsData()
		{
			DateCheck dateCheck = new DateCheck();
			OOBEDate = dateCheck.GetOOBEDate();
			InitDevicesMetrics();
			MfgLocation = RegistryAccessEx.ReadRegistryFromMachineInfo("MFGLOC");
		}

		/// <summary>
		/// Needs both CSUP and MFGDATE in MM-dd-yyyy form; if either is null or empty, PreloadDate,
		/// MFGDate and Latency all stay null. Latency is the absolute whole-day gap between the
		/// OOBE date and the manufacturing date, so MFGDATE 03-15-2021 and OOBE date 2021-04-14
		/// give 30.
		/// </summary>
		private void InitDevicesMetrics()
		{
			string mfgDate = RegistryAccessEx.ReadRegistryFromMachineInfo("MFGDATE");
			string CSUP = RegistryAccessEx.ReadRegistryFromMachineInfo("CSUP");
			if (!string.IsNullOrEmpty(CSUP) && !string.IsNullOrEmpty(mfgDate))
			{
				try
				{
					DateTime preDate = DateTime.ParseExact(CSUP, "MM-dd-yyyy", System.Globalization.CultureInfo.InvariantCulture);
					DateTime MFDate = DateTime.ParseExact(mfgDate, "MM-dd-yyyy", System.Globalization.CultureInfo.InvariantCulture);
					PreloadDate = preDate.ToString("yyyy-MM-dd");
					MFGDate = MFDate.ToString("yyyy-MM-dd");
					DateTime inputOOBEDate = DateTime.ParseExact(OOBEDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
					Latency = Math.Abs((inputOOBEDate - MFDate).Days).ToString();

				}
				catch
				{
					Latency = string.Empty;
				}
			}
		}
	}
	/// <summary>
	/// Each checkbox answer is kept twice: as the raw string (true, false, not offered, unknown or
	/// whatever the source held) and as the OOBEXmlResult that SetOOBEXMlValues derives from it.
	/// </summary>
	public class OobeInfo
	{
		/// <summary>
		/// Checked and Unchecked come from true and false answers, NotFound from not offered, and
		/// Unknown from any other text or from no load at all.
		/// </summary>
		public enum OOBEXmlResult
		{
			Checked = 0,
			Unchecked,
			NotFound,
			Unknown
		};

		//global var
		private static bool mIsDebug = false;

		/// <summary>
		/// Backing fields for the UserChoice_Checkbox_* properties; the constructor resets them to
		/// Unknown before any load.
		/// </summary>
		OOBEXmlResult _mUserChoiceCheckboxLID = OOBEXmlResult.Unchecked;
		OOBEXmlResult _mUserChoiceCheckboxMarketOpt = OOBEXmlResult.Unchecked;
		OOBEXmlResult _mUserChoiceCheckboxProtect = OOBEXmlResult.Unchecked;
		OOBEXmlResult _mUserChoiceCheckboxTelemetry = OOBEXmlResult.Unchecked;
		XmlDocument _xmlChoices = null;
		/// <summary>
		/// Starts as an already completed false task, so the getters never block when Init is
		/// skipped; Init replaces it with the real load.
		/// </summary>
		Task<bool> _initOobeInfoTask = Task.FromResult(false);
		/// <summary>
		/// Picks the load source in Init: true reads the XML files and writes the registry, false
		/// only applies saved registry values.
		/// </summary>
		readonly bool _mReloadIfEmpty = false;
		/// <summary>
		/// Raw answer strings; they feed both SetOOBEXMlValues and the registry writes.
		/// </summary>
		string _userChoiceCheckboxLIDValue = "unknown";
		string _userChoiceCheckboxMarketOptValue = "unknown";
		string _userChoiceCheckboxProtectStuffValue = "unknown";
		string _userChoiceCheckboxTelemetryValue = "unknown";
		string _emailAction = null;
		string _emailResult = null;
		/// <summary>
		/// Becomes W10_WW_1.1 only when LoadOOBEXml detects the older two-checkbox layout.
		/// </summary>
		string _oobePageVersion = "W10_WW_1.0";
		OobePageVersion _newOobePageVersion = null;

		/// <summary>
		/// Static and only ever set to true, by any constructor; once set, every path below uses
		/// the Sysnative folder.
		/// </summary>
		static bool _is32BitRunOnArm64 = false;

		/// <summary>
		/// Reports both the process and native machine types; IsArm64 uses only the native one.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.SafeDirectories)]
		static extern bool IsWow64Process2(IntPtr process, out ushort processMachine, out ushort nativeMachine);

		/// <summary>
		/// Order matters: mIsDebug and the ARM64 flag are set first because ReadNewOobePageVersion
		/// and UserChoicesXMLExists build their paths from them. On a first launch with no
		/// userchoices.xml, Init is skipped and every answer stays unknown. Init is not awaited,
		/// but an async method runs synchronously up to its first await, so _initOobeInfoTask
		/// already holds the load when the constructor returns.
		/// </summary>
		public OobeInfo(bool reloadIfEmpty = false, bool bDebugOOBEFile = false)
		{
			mIsDebug = bDebugOOBEFile;
			_mReloadIfEmpty = reloadIfEmpty;
			_xmlChoices = null;

			if (!Environment.Is64BitProcess)
			{
				if (IsArm64())
				{
					_is32BitRunOnArm64 = true;
				}
			}

			_userChoiceCheckboxLIDValue = "unknown";
			UserChoice_Checkbox_LID = OOBEXmlResult.Unknown;

			_userChoiceCheckboxMarketOptValue = "unknown";
			UserChoice_Checkbox_MarketOpt = OOBEXmlResult.Unknown;

			_userChoiceCheckboxProtectStuffValue = "unknown";
			UserChoice_Checkbox_Protect = OOBEXmlResult.Unknown;

			_userChoiceCheckboxTelemetryValue = "unknown";
			UserChoice_Checkbox_Telemetry = OOBEXmlResult.Unknown;

			_oobePageVersion = "W10_WW_1.0";

			_newOobePageVersion = ReadNewOobePageVersion();

			_emailAction = null;
			_emailResult = null;
			if (RegistryAccessEx.IsFirstLaunch()
				&& !UserChoicesXMLExists())
			{
				return;
			}
			Init();
		}

		/// <summary>
		/// Read new oobe page version info, contains checkbox pre-selected and show hide state.
		/// If read failed, return null.
		/// </summary>
		private OobePageVersion ReadNewOobePageVersion()
		{
			var filePath = NewOobePageVersionFile;
			// A missing file is logged as info and a read or JSON error as a warning; both give
			// null, which GetOobeCountryFlag treats as no data.
			if (File.Exists(filePath))
			{
				try
				{
					var content = File.ReadAllText(filePath);
					return JsonConvert.DeserializeObject<OobePageVersion>(content);
				}
				catch (Exception ex)
				{
					Logger.Warn("Read NewOobePageVersion failed: " + ex.Message);
				}
			}
			else
			{
				Logger.Info("NewOobePageVersionFile not exist. File path:" + filePath);
			}
			return null;
		}

		/// <summary>
		/// A 32-bit process on a 64-bit system has System32 redirected, and Sysnative is the alias
		/// that reaches the native folder, so it is chosen when the 32-bit-on-ARM64 flag is set.
		/// </summary>
		public static string System32FolderName
		{
			get => _is32BitRunOnArm64 ? "Sysnative" : "System32";
		}

		/// <summary>
		/// Debug mode uses a fixed test path; otherwise the file lies in OOBE\Info under the
		/// Windows directory, and if building that path throws, a fixed C:\Windows root is used
		/// instead.
		/// </summary>
		public static string UserChoicesXMLFile
		{
			get
			{
				try
				{
					if (mIsDebug)
						return @"C:\info\userchoices.xml";

					return Path.Combine(
							Path.Combine(CurrentUserDirectory.GetWindowsDir, System32FolderName,
								"OOBE", "Info"),
							"userchoices.xml");
				}
				catch
				{
					return @"C:\Windows\" + System32FolderName + @"\OOBE\Info\userchoices.xml";
				}
			}
		}

		/// <summary>
		/// Unlike the other paths, this one ignores debug mode.
		/// </summary>
		public static string NewOobePageVersionFile
		{
			get
			{
				try
				{
					return Path.Combine(
							CurrentUserDirectory.GetWindowsDir,
							System32FolderName,
							"OOBE",
							"Info",
							"OobePageVersion.json");
				}
				catch
				{
					return @"C:\Windows\" + System32FolderName + @"\OOBE\Info\OobePageVersion.json";
				}
			}
		}

		/// <summary>
		/// UserChoice_CheckboxLID is true or false.
		/// </summary>
		public bool IsChecked_UserChoice_CheckboxLID
		{
			// Blocks until the load finishes, then compares the raw string with true ignoring
			// case, so TRUE counts while not offered or unknown give false. A faulted load makes
			// Wait throw, which is caught and reported as false.
			get
			{
				try
				{
					_initOobeInfoTask.Wait();
					return string.Compare("true", _userChoiceCheckboxLIDValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// UserChoice_CheckBoxMarkOpt is true or false or not offered;
		/// </summary>
		public bool IsChecked_UserChoice_CheckboxMkOpt
		{
			// Same wait and case-insensitive true test as above, applied to the marketing-option
			// string.
			get
			{
				try
				{
					_initOobeInfoTask.Wait();
					return string.Compare("true", _userChoiceCheckboxMarketOptValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// UserChoice_CHeckboxProtectStuff is String.True 
		/// </summary>
		public bool IsChecked_UserChoice_ProtectStuff
		{
			// Same wait and case-insensitive true test, applied to the protect string.
			get
			{
				try
				{
					_initOobeInfoTask.Wait();
					return string.Compare("true", _userChoiceCheckboxProtectStuffValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0;
				}
				catch 
				{
					return false;
				}
			}
		}

		/// <summary>
		/// UserChoice_CheckboxLID_value is true or false.
		/// </summary>
		public OOBEXmlResult UserChoice_Checkbox_LID
		{
			// Waits with no catch, so a faulted load surfaces here as an AggregateException; the
			// private setter does not wait, which lets SetOOBEXMlValues assign it from inside the
			// load.
			get
			{
				_initOobeInfoTask.Wait();
				return _mUserChoiceCheckboxLID;
			}
			private set
			{
				_mUserChoiceCheckboxLID = value;
			}
		}

		/// <summary>
		/// UserChoice_CheckBoxMarkOpt is true or false or not offered;
		/// </summary>
		public OOBEXmlResult UserChoice_Checkbox_MarketOpt
		{
			get
			{
				_initOobeInfoTask.Wait();
				return _mUserChoiceCheckboxMarketOpt;
			}
			private set
			{
				_mUserChoiceCheckboxMarketOpt = value;
			}
		}

		/// <summary>
		/// UserChoice_CHeckboxProtectStuff is String.True 
		/// </summary>
		public OOBEXmlResult UserChoice_Checkbox_Protect
		{
			get
			{
				_initOobeInfoTask.Wait();
				return _mUserChoiceCheckboxProtect;
			}
			private set
			{
				_mUserChoiceCheckboxProtect = value;
			}
		}

		/// <summary>
		/// UserChoice_CheckboxDataCollection is true or false or not offered;
		/// </summary>
		public OOBEXmlResult UserChoice_Checkbox_Telemetry
		{
			get
			{
				_initOobeInfoTask.Wait();
				return _mUserChoiceCheckboxTelemetry;
			}
			private set
			{
				_mUserChoiceCheckboxTelemetry = value;
			}
		}

		/// <summary>
		/// Same path rules as UserChoicesXMLFile, for oobe.xml; the two blob paths below follow the
		/// same pattern.
		/// </summary>
		public string UserOOBEXmlFile
		{
			get
			{
				try
				{
					if (mIsDebug)
						return @"C:\info\oobe.xml";

					return Path.Combine(
							Path.Combine(CurrentUserDirectory.GetWindowsDir, System32FolderName,
								"OOBE", "Info"),
							"oobe.xml");
				}
				catch
				{
					return @"C:\Windows\" + System32FolderName + @"\OOBE\Info\oobe.xml";
				}
			}
		}
		public string UserDataBlobFile
		{
			get
			{
				try
				{
					if (mIsDebug)
						return @"C:\info\userdata.blob";

					return Path.Combine(
							Path.Combine(CurrentUserDirectory.GetWindowsDir, System32FolderName,
								"OOBE", "Info"),
							"userdata.blob");
				}
				catch
				{
					return @"C:\Windows\" + System32FolderName + @"\OOBE\Info\userdata.blob";
				}
			}
		}

		public string SessionKeyBlobFile
		{
			get
			{
				try
				{
					if (mIsDebug)
						return @"C:\info\sessionkey.blob";

					return Path.Combine(
							Path.Combine(CurrentUserDirectory.GetWindowsDir, System32FolderName,
								"OOBE", "Info"),
							"sessionkey.blob");
				}
				catch
				{
					return @"C:\Windows\" + System32FolderName + @"\OOBE\Info\sessionkey.blob";
				}
			}
		}

		/// <summary>
		/// Compares the native machine type reported for the current process with 0xAA64; the
		/// process machine output is discarded.
		/// </summary>
		public static bool IsArm64()
		{
			IntPtr hProcess = Process.GetCurrentProcess().Handle;
			IsWow64Process2(hProcess, out _, out ushort nativeMachine);
			return nativeMachine == 0xAA64;
		}

		public static bool UserChoicesXMLExists()
		{
			return File.Exists(UserChoicesXMLFile);
		}

		/// <summary>
		/// Turns an OOBEXmlResult into the text written for metrics; values outside the enum also
		/// give unknown.
		/// </summary>
		public static string GetMetrics_Checkbox_Result(OOBEXmlResult checkbox)
		{
			switch (checkbox)
			{
				case OOBEXmlResult.Checked:
					return "enabled";

				case OOBEXmlResult.Unchecked:
					return "disabled";

				case OOBEXmlResult.NotFound:
					return "not offered";

				case OOBEXmlResult.Unknown:
					return "unknown";

				default:
					return "unknown";
			}
		}

		/// <summary>
		/// Does nothing and returns false unless an action is given; the result value is written
		/// only when it is also supplied. Returns true once the writes finish without throwing.
		/// </summary>
		public bool SetOOBEHasBeenProcessed(string evritraID_email_action = null, string evritraID_email_result = null)
		{
			bool isSuccess = false;

			if (null != evritraID_email_action)
			{
				_emailAction = evritraID_email_action;

				try
				{
					RegistryAccessEx.SetRegistryValueInOOBE("EvritraIDStatus", _emailAction);
					if (null != evritraID_email_result)
					{
						_emailResult = evritraID_email_result;
						RegistryAccessEx.SetRegistryValueInOOBE("EvritraIDResult", _emailResult);
					}

					isSuccess = true;
				}
				catch (Exception)
				{

				}
			}
			return isSuccess;
		}
		/// <summary>
		/// Returns the raw string, which may be true, false, not offered, unknown or any other text
		/// read from the sources.
		/// </summary>
		public string GetUserChoice_checkboxLID_value()
		{
			_initOobeInfoTask.Wait();
			return _userChoiceCheckboxLIDValue;
		}
		/// <summary>
		/// With reload set, the load reads the files and writes the registry; otherwise stored
		/// registry values are applied only when all four are present, else the raw strings stay
		/// unchanged and the enums stay Unknown. The registry branch leaves isLoaded false, so only
		/// the reload path can report true.
		/// </summary>
		public async Task<bool> Init()
		{
			// Assigned before the first await, so getters called afterwards wait on this load.
			_initOobeInfoTask = Task.Run(() =>
			{
				bool isLoaded = false;
				if (_mReloadIfEmpty)
				{
					isLoaded = LoadOOBEXml();
				}
				else
				{
					string strUserChoice_checkboxLID = RegistryAccessEx.ReadRegistryValueFromOOBE("UserChoice_CheckboxLID");
					string strUserChoice_checkboxMarketOpt = RegistryAccessEx.ReadRegistryValueFromOOBE("UserChoice_CheckboxMarkOpt");
					string strUserChoice_checkboxProtectStuff = RegistryAccessEx.ReadRegistryValueFromOOBE("UserChoice_CheckboxProtectStuff");
					string strUserChoice_checkboxTelemetry = RegistryAccessEx.ReadRegistryValueFromOOBE("UserChoice_CheckboxDataCollection");
					if (null != strUserChoice_checkboxLID &&
						null != strUserChoice_checkboxMarketOpt &&
						null != strUserChoice_checkboxProtectStuff &&
						null != strUserChoice_checkboxTelemetry)
					{
						if (null != strUserChoice_checkboxLID)
						{
							_userChoiceCheckboxLIDValue = strUserChoice_checkboxLID;
						}
						if (null != strUserChoice_checkboxMarketOpt)
						{
							_userChoiceCheckboxMarketOptValue = strUserChoice_checkboxMarketOpt;
						}
						if (null != strUserChoice_checkboxProtectStuff)
						{
							_userChoiceCheckboxProtectStuffValue = strUserChoice_checkboxProtectStuff;
						}
						if (null != strUserChoice_checkboxTelemetry)
						{
							_userChoiceCheckboxTelemetryValue = strUserChoice_checkboxTelemetry;
						}
						SetOOBEXMlValues();
					}
				}
				return isLoaded;
			});
			return await _initOobeInfoTask;
		}
		public bool OOBEInfoXmlFileExists()
		{
			return File.Exists(UserOOBEXmlFile);
		}
		/// <summary>
		/// Both blob readers return null when the file is missing or cannot be read.
		/// </summary>
		public byte[] ReadUserDataBlob()
		{
			return ReadBlobData(UserDataBlobFile);
		}
		public byte[] ReadSessionKeyBlob()
		{
			return ReadBlobData(SessionKeyBlobFile);
		}
		/// <summary>
		/// Does not wait on _initOobeInfoTask, so before the load finishes it returns the default
		/// W10_WW_1.0.
		/// </summary>
		public string GetOOBEPageVersion()
		{
			return _oobePageVersion;
		}

		public OobePageVersion NewOobePageVersion
		{
			get => _newOobePageVersion;
		}

		/// <summary>
		/// Returns null when no page-version file was read. Otherwise it looks up the lowercased
		/// country; a matching entry gets any null member filled from Default, changing the cached
		/// object so later calls see the merged values, and an unmatched country gets Default
		/// itself.
		/// </summary>
		public CountryFlag GetOobeCountryFlag()
		{

			if (NewOobePageVersion == null)
			{
				return null;
			}

			var defaultFlag = NewOobePageVersion.Default;

			var country = SystemInfo.GetInstance().Country.ToLower();
			if (NewOobePageVersion.Countries.TryGetValue(country, out var countryFlag))
			{
				if (countryFlag.EvritraUniverseVersion == null)
				{
					countryFlag.EvritraUniverseVersion = defaultFlag.EvritraUniverseVersion;
				}
				if (countryFlag.OpenMySoftware == null)
				{
					countryFlag.OpenMySoftware = defaultFlag.OpenMySoftware;
				}
				if (countryFlag.PreSelectCheckbox == null)
				{
					countryFlag.PreSelectCheckbox = defaultFlag.PreSelectCheckbox;
				}
				return countryFlag;
			}
			else
			{
				return defaultFlag;
			}
		}

		/// <summary>
		/// Null when the value is absent or the read throws.
		/// </summary>
		public string GetPostDataInReg()
		{
			string strPostData;
			try
			{
				strPostData = RegistryAccessEx.ReadRegistryValueFromOOBE("PostData");
			}
			catch
			{
				strPostData = null;
			}
			return strPostData;
		}
		/// <summary>
		/// Runs inside the background load after SetOOBEXMlValues, so the telemetry enum it reads
		/// is current. The first three answers go through the NoReWrite setter and decide the
		/// result; the telemetry answer is written with its metrics text, and a failure there is
		/// only logged.
		/// </summary>
		private bool WriteRegistryKeys()
		{
			bool isSucceed = true;

			isSucceed &= RegistryAccessEx.SetRegistryValueInOOBENoReWrite("UserChoice_CheckboxLID", _userChoiceCheckboxLIDValue);
			isSucceed &= RegistryAccessEx.SetRegistryValueInOOBENoReWrite("UserChoice_CheckboxMarkOpt", _userChoiceCheckboxMarketOptValue);
			isSucceed &= RegistryAccessEx.SetRegistryValueInOOBENoReWrite("UserChoice_CheckboxProtectStuff", _userChoiceCheckboxProtectStuffValue);

			// Write collect data file result
			if (!RegistryAccessEx.SetThefourthValueToHKLM(_userChoiceCheckboxTelemetryValue, GetMetrics_Checkbox_Result(_mUserChoiceCheckboxTelemetry)))
			{
				Logger.Info("the registry CollectData write to AnonymousMetrics failed...");
			}

			return isSucceed;
		}

		/// <summary>
		/// Copies the file to a fixed temp name, reads the copy and deletes it in finally, even
		/// when the read fails. Returns null for a missing file or any error, which is logged.
		/// </summary>
		private byte[] ReadBlobData(string filename)
		{
			byte[] binData = null;
			string tempFile = null;
			try
			{
				if (File.Exists(filename))
				{
					tempFile = Path.Combine(Path.GetTempPath(), "data.blob");
					File.Copy(filename, tempFile, true);
					binData = File.ReadAllBytes(tempFile);
					GC.Collect();
					GC.WaitForPendingFinalizers();
					Logger.Info("Success to read blob data. file name=" + filename);
				}
			}
            catch (Exception e)
            {
				Logger.Error("ReadBlobData, " + e.Message);
            }
			finally
			{
				try
				{
					if (null != tempFile)
					{
						File.Delete(tempFile);
					}
				}
				catch
				{

				}
			}
			return binData;
		}
		/// <summary>
		/// With both oobe.xml and userchoices.xml present, each answer starts as not offered and
		/// AnalyzeXmlValue fills it; name routing means a later call can overwrite an earlier one,
		/// and the result is true if any answer was found. Without both files it falls back to
		/// LoadUserChoices. Either way the enums are refreshed and the registry written, and failed
		/// writes make the result false.
		/// </summary>
		private bool LoadOOBEXml()
		{
			bool isSucceed = false;
			try
			{
				if (OOBEInfoXmlFileExists() && UserChoicesXMLExists())
				{
					_xmlChoices = new XmlDocument();
					using (XmlTextReader reader = new XmlTextReader(UserChoicesXMLFile))
					{
						reader.XmlResolver = null;
						_xmlChoices.Load(reader);
					}

					XmlDocument xml_oobeinfo = new XmlDocument();
					using (XmlTextReader reader = new XmlTextReader(UserOOBEXmlFile))
					{
						reader.XmlResolver = null;
						xml_oobeinfo.Load(reader);
					}

					// Initialize checkboxes
					_userChoiceCheckboxLIDValue = "not offered";
					_userChoiceCheckboxMarketOptValue = "not offered";
					_userChoiceCheckboxProtectStuffValue = "not offered";
					_userChoiceCheckboxTelemetryValue = "not offered";

					isSucceed = AnalyzeXmlValue(xml_oobeinfo, "/FirstExperience/oobe/oem/registration/customerinfo", _xmlChoices, "/oobe/oemdata/customerinfo/value", ref _userChoiceCheckboxLIDValue);
					isSucceed |= AnalyzeXmlValue(xml_oobeinfo, "/FirstExperience/oobe/oem/registration/checkbox1", _xmlChoices, "/oobe/oemdata/checkbox1/value", ref _userChoiceCheckboxMarketOptValue);
					isSucceed |= AnalyzeXmlValue(xml_oobeinfo, "/FirstExperience/oobe/oem/registration/checkbox2", _xmlChoices, "/oobe/oemdata/checkbox2/value", ref _userChoiceCheckboxProtectStuffValue);
					isSucceed |= AnalyzeXmlValue(xml_oobeinfo, "/FirstExperience/oobe/oem/registration/checkbox3", _xmlChoices, "/oobe/oemdata/checkbox3/value", ref _userChoiceCheckboxTelemetryValue);

					// Both layout checks run after all four answers are read, since they test the
					// telemetry and protect strings. Each moves the second answer into the
					// telemetry slot and deletes the registry value named Email; the old layout
					// marks the second slot not offered and raises the page version, the other
					// case marks it false.
					if (IsCheckOldOOBEXMLFile(xml_oobeinfo))
					{
						_userChoiceCheckboxTelemetryValue = _userChoiceCheckboxProtectStuffValue;
						_userChoiceCheckboxProtectStuffValue = "not offered";
						_oobePageVersion = "W10_WW_1.1";
						RegistryAccessEx.DeleteMcAfeeValueInRegistry("Email");
					}
					else if (IsCheck3CheckboxInPRC(xml_oobeinfo, _xmlChoices))
					{
						_userChoiceCheckboxTelemetryValue = _userChoiceCheckboxProtectStuffValue;
						_userChoiceCheckboxProtectStuffValue = "false";
						RegistryAccessEx.DeleteMcAfeeValueInRegistry("Email");
					}

					// The parsed documents are dropped and a collection forced once the answers
					// are held as strings.
					_xmlChoices = null;
					xml_oobeinfo = null;

					GC.Collect();
					GC.WaitForPendingFinalizers();
					PluginState.GetInstance().LogMessage(LogLevel.INFO, string.Format("xml_oobeinfo was unloaded successfuly. [{0}]", xml_oobeinfo));
				}
				else
				{
					isSucceed = LoadUserChoices();
				}

				SetOOBEXMlValues();
				isSucceed &= WriteRegistryKeys();
			}
			catch
			{

			}

			return isSucceed;

		}
		/// <summary>
		/// OOBEXML has only two checkbox when xml file is old, and only McAfee has information.
		/// </summary>
		private bool IsCheckOldOOBEXMLFile(XmlDocument xmlInfo)
		{
			// has three checkbox;
			if (_userChoiceCheckboxTelemetryValue == "true" || _userChoiceCheckboxTelemetryValue == "false")
			{
				return false;
			}

			// two checkbox;
			if (_userChoiceCheckboxProtectStuffValue == "true" || _userChoiceCheckboxProtectStuffValue == "false")
			{
				// If Lable of xml has no "McAfee", it means no McAfee information.
				XmlNodeList xmlNodeList = xmlInfo.SelectNodes("/FirstExperience/oobe/oem/registration/checkbox2/label");
				// Only the first label node in oobe.xml is used.
				String strLabel = null;
				if (null != xmlNodeList)
				{
					foreach (XmlNode xmlNode in xmlNodeList)
					{
						strLabel = xmlNode.InnerText;
						break;
					}
				}
				if (!string.IsNullOrEmpty(strLabel))
				{
					// These substring tests are case-sensitive. With telemetry not offered,
					// protect true and a label holding none of the three words, the result is
					// true; an empty or missing label gives false.
					if (-1 != strLabel.IndexOf("McAfee") || -1 != strLabel.IndexOf("anti-virus") || -1 != strLabel.IndexOf("antivirus"))
					{
						return false;
					}
					else
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// OOBEXML has two checkbox values and the label of the second has no McAfee information
		/// </summary>
		private bool IsCheck3CheckboxInPRC(XmlDocument xmlInfo, XmlDocument xmlChoices)
		{
			// has three checkbox;
			if (_userChoiceCheckboxTelemetryValue == "true" || _userChoiceCheckboxTelemetryValue == "false")
			{
				return false;
			}

			// two checkbox;
			if (_userChoiceCheckboxProtectStuffValue == "true" || _userChoiceCheckboxProtectStuffValue == "false")
			{
				// If Lable of xml has no "McAfee", it means no McAfee information.
				var strLabel = xmlChoices.SelectSingleNode("/oobe/oemdata/checkbox2/label")?.InnerText;
				// Unlike the old-layout check, this reads the label from the choices document and
				// ignores case; a missing or empty label counts as lacking the word and gives
				// true.
				if (string.IsNullOrEmpty(strLabel) || -1 == strLabel.IndexOf("mcafee", StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}
		/// <summary>
		/// Maps the name attribute found in oobe.xml to the answer field it fills; any other name
		/// changes nothing.
		/// </summary>
		private void SetXmlChoiceValue(string strname, string strvalue)
		{
			if (strname == "register")
			{
				_userChoiceCheckboxLIDValue = strvalue;
			}
			else if (strname == "news")
			{
				_userChoiceCheckboxMarketOptValue = strvalue;
			}
			else if (strname == "thirdparty")
			{
				_userChoiceCheckboxProtectStuffValue = strvalue;
			}
			else if (strname == "datacollection")
			{
				_userChoiceCheckboxTelemetryValue = strvalue;
			}

		}
		/// <summary>
		/// The first value node in the choices file gives the answer. If the matching element in
		/// oobe.xml has a name attribute, the answer is routed by that name through
		/// SetXmlChoiceValue into whichever field the name selects, and strCheckbox is left
		/// untouched. Without a name, the answer goes into strCheckbox. Returns false only when no
		/// value was found or an exception occurred; an exception still copies any value already
		/// read.
		/// </summary>
		private bool AnalyzeXmlValue(XmlDocument xmlInfo, string strInfo, XmlDocument xmlChoices,
									string strChoice, ref string strCheckbox)
		{
			string strname = null;
			string strvalue = null;
			try
			{
				// Only the first value node from the choices document and the first matching
				// element in oobe.xml are used.
				XmlNodeList xmlNodeList = xmlChoices.SelectNodes(strChoice);
				if (null != xmlNodeList)
				{
					foreach (XmlNode node in xmlNodeList)
					{
						strvalue = node.InnerText;
						break;
					}
				}
				xmlNodeList = null;

				xmlNodeList = xmlInfo.SelectNodes(strInfo);
				if (null != xmlNodeList)
				{
					foreach (XmlNode node in xmlNodeList)
					{
						// A matching node that is not an element makes this cast throw, which ends
						// in the catch.
						XmlElement xmlEle = (XmlElement)node;
						strname = xmlEle.GetAttribute("name");
						break;
					}
				}
				xmlNodeList = null;
				PluginState.GetInstance().LogMessage(LogLevel.INFO, string.Format("xmlist was unloaded successfuly. [{0}]", xmlNodeList));

				if (string.IsNullOrEmpty(strname) || string.IsNullOrEmpty(strvalue))
				{
					if (!string.IsNullOrEmpty(strvalue))
					{
						strCheckbox = strvalue;
						return true;
					}
					else
						return false;
				}

				// Returns true even when the name matches none of the four handled names and
				// nothing is stored.
				SetXmlChoiceValue(strname, strvalue);
				return true;

			}
			catch
			{
				if (!string.IsNullOrEmpty(strvalue))
					strCheckbox = strvalue;

				return false;
			}


		}
		/// <summary>
		/// Fallback when oobe.xml is missing: reads the first value of each of the four checkbox
		/// paths from userchoices.xml, each defaulting to not offered, and returns true if any was
		/// found. When userchoices.xml is also missing it returns true and leaves the answers as
		/// they were; a parse error returns false.
		/// </summary>
		private bool LoadUserChoices()
		{
			bool bSucceed = false;
			try
			{
				if (UserChoicesXMLExists())
				{

					_xmlChoices = new XmlDocument();
					using (XmlTextReader reader = new XmlTextReader(UserChoicesXMLFile))
					{
						reader.XmlResolver = null;
						_xmlChoices.Load(reader);
					}

					//read customerinfo
					_userChoiceCheckboxLIDValue = "not offered";
					XmlNodeList customerInfoList;
					customerInfoList = _xmlChoices.SelectNodes("/oobe/oemdata/customerinfo/value");
					if (null != customerInfoList)
					{
						foreach (XmlNode checkboxValue in customerInfoList)
						{
							_userChoiceCheckboxLIDValue = checkboxValue.InnerText;
							bSucceed = true;
							break;
						}
					}

					//read checkbox1
					_userChoiceCheckboxMarketOptValue = "not offered";
					customerInfoList = _xmlChoices.SelectNodes("/oobe/oemdata/checkbox1/value");
					if (null != customerInfoList)
					{
						foreach (XmlNode checkboxValue in customerInfoList)
						{
							_userChoiceCheckboxMarketOptValue = checkboxValue.InnerText;
							bSucceed = true;
							break;
						}
					}

					//read checkbox2
					_userChoiceCheckboxProtectStuffValue = "not offered";
					customerInfoList = _xmlChoices.SelectNodes("/oobe/oemdata/checkbox2/value");
					if (null != customerInfoList)
					{
						foreach (XmlNode checkboxValue in customerInfoList)
						{
							_userChoiceCheckboxProtectStuffValue = checkboxValue.InnerText;
							bSucceed = true;
							break;
						}
					}

					//read checkbox3
					_userChoiceCheckboxTelemetryValue = "not offered";
					customerInfoList = _xmlChoices.SelectNodes("/oobe/oemdata/checkbox3/value");
					if (null != customerInfoList)
					{
						foreach (XmlNode checkboxValue in customerInfoList)
						{
							_userChoiceCheckboxTelemetryValue = checkboxValue.InnerText;
							bSucceed = true;
							break;
						}
					}

					customerInfoList = null;
					_xmlChoices = null;

					GC.Collect();
					GC.WaitForPendingFinalizers();
					PluginState.GetInstance().LogMessage(LogLevel.INFO, string.Format("xmlist was unloaded successfuly. [{0}]", customerInfoList));
				}
				else
				{
					bSucceed = true;
				}

			}
			catch
			{
				bSucceed = false;
			}

			return bSucceed;

		}
		/// <summary>
		/// Maps each raw string ignoring case: true to Checked, false to Unchecked, not offered to
		/// NotFound, and anything else, null included, to Unknown. So TRUE gives Checked and yes
		/// gives Unknown.
		/// </summary>
		private void SetOOBEXMlValues()
		{
			//checkbox lid
			if (string.Compare("true", _userChoiceCheckboxLIDValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_LID = OOBEXmlResult.Checked;
			}
			else if (string.Compare("false", _userChoiceCheckboxLIDValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_LID = OOBEXmlResult.Unchecked;
			}
			else if (string.Compare("not offered", _userChoiceCheckboxLIDValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_LID = OOBEXmlResult.NotFound;
			}
			else
			{
				UserChoice_Checkbox_LID = OOBEXmlResult.Unknown;
			}

			//checkbox MarketOpt
			if (string.Compare("true", _userChoiceCheckboxMarketOptValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_MarketOpt = OOBEXmlResult.Checked;
			}
			else if (string.Compare("false", _userChoiceCheckboxMarketOptValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_MarketOpt = OOBEXmlResult.Unchecked;
			}
			else if (string.Compare("not offered", _userChoiceCheckboxMarketOptValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_MarketOpt = OOBEXmlResult.NotFound;
			}
			else
			{
				UserChoice_Checkbox_MarketOpt = OOBEXmlResult.Unknown;
			}

			//checkbox protect stuff
			if (string.Compare("true", _userChoiceCheckboxProtectStuffValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_Protect = OOBEXmlResult.Checked;
			}
			else if (string.Compare("false", _userChoiceCheckboxProtectStuffValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_Protect = OOBEXmlResult.Unchecked;
			}
			else if (string.Compare("not offered", _userChoiceCheckboxProtectStuffValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_Protect = OOBEXmlResult.NotFound;
			}
			else
			{
				UserChoice_Checkbox_Protect = OOBEXmlResult.Unknown;
			}

			//checkbox telemetry
			if (string.Compare("true", _userChoiceCheckboxTelemetryValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_Telemetry = OOBEXmlResult.Checked;
			}
			else if (string.Compare("false", _userChoiceCheckboxTelemetryValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_Telemetry = OOBEXmlResult.Unchecked;
			}
			else if (string.Compare("not offered", _userChoiceCheckboxTelemetryValue, true, System.Globalization.CultureInfo.InvariantCulture) == 0)
			{
				UserChoice_Checkbox_Telemetry = OOBEXmlResult.NotFound;
			}
			else
			{
				UserChoice_Checkbox_Telemetry = OOBEXmlResult.Unknown;
			}


		}
	}
}
