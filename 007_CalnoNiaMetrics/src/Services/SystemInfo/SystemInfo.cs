/*
 * Collects hardware identity by reading the raw SMBIOS table, first through the firmware table API
 * and, if that yields nothing, from WMI. The constructor does all the work: it records country and
 * language from the current region and culture, walks the table structures to fill model, family
 * and serial, then derives a sub-brand and brand from the family text. The parse helpers share the
 * raw byte array and index into it relative to a structure's start offset. Any failure while
 * reading or parsing is swallowed, so fields not yet set stay null.
 */
using CalnoNia.Metrics.CoreTypes;
using System;
using System.Text;
using System.Management;
using System.Globalization;
using System.Linq;
using System.Security;

namespace CalnoNia.Metrics.Services.SystemInfo
{
    sealed class SystemInfo
    {
        internal string modelNumber { get; private set; }
        internal string serialNumber { get; private set; }
        internal string brand { get; private set; }
        internal string family { get; private set; }
        internal string subbrand { get; private set; }
        internal string os { get; private set; }
        internal string locale { get; private set; }
        internal string country { get; private set; }
        private const byte NULL = 0x00;

        private byte[] raw = null;

        internal SystemInfo(bool SaveInRegistry = false)
        {
            raw = null;
            modelNumber = null;
            serialNumber = null;
            brand = null;
            subbrand = null;
            family = null;

            // Set before the guarded block so these two stay filled even when the SMBIOS read or
            // parse throws.
            country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            locale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;

            try
            {
                // The fallback's return value is not checked; ParseSMBiosTable itself skips a null
                // or empty array.
                raw = SafeNativeMethods.ReadSMBiosTable();
                if (raw == null || raw.Length == 0)
                {
                    GetSMBiosTableFromWMI();
                }
                ParseSMBiosTable();

                // Takes the first space-separated word of family, e.g. "ThinkPad X1 Carbon" gives
                // "ThinkPad", which the checks below map to "Think". An exception during parsing
                // jumps past this step, leaving subbrand and brand null.
                if (subbrand == null && family != null)
                {
                    subbrand = family.Split(' ')[0];
                }

                if (subbrand != null && brand == null)
                {
                    // Checks run in this order and the first case-insensitive substring match
                    // wins; a subbrand matching none becomes "Other".
                    if (subbrand.Contains("think", StringComparison.OrdinalIgnoreCase))
                    {
                        brand = "Think";
                    }
                    else if (subbrand.Contains("idea", StringComparison.OrdinalIgnoreCase))
                    {
                        brand = "Idea";
                    }
                    else if (subbrand.Contains("evritra", StringComparison.OrdinalIgnoreCase))
                    {
                        brand = "Evritra";
                    }
                    else if (subbrand.Contains("nec", StringComparison.OrdinalIgnoreCase))
                    {
                        brand = "NEC";
                    }
                    else if (subbrand.Contains("medion", StringComparison.OrdinalIgnoreCase))
                    {
                        brand = "Medion";
                    }
                    else
                    {
                        brand = "Other";
                    }
                }

            }
            catch
            { }
        }

        /// <summary>
        /// Splits the byte at offset 16: the low three bits become enclosureType and the upper five
        /// bits brandType. For 0x1A, enclosure is 0x1A &amp; 0x07 = 2 and brand is 0x18 &gt;&gt; 3
        /// = 3, the pair IsIdeaPad accepts. An out-of-range index leaves both at zero.
        /// </summary>
        private void ParseType0SMBiosStructure(int curLen, out byte enclosureType, out byte brandType)
        {
            enclosureType = 0;
            brandType = 0;

            try
            {
                // For IdeaPad/edge series we identify the category by the brandType.
                enclosureType = (byte)(raw[curLen + 16] & 0x07);
                brandType = (byte)((raw[curLen + 16] & 0xF8) >> 3);
            }
            catch
            { }
        }
        /// <summary>
        /// Model and family are kept from the first structure that supplies them, while the serial
        /// is returned on every call. When the string at offset 6 is missing or empty, the one
        /// referenced at offset 26 is used for family instead.
        /// </summary>
        private void ParseType1SMBiosStructure(int curLen, out string serial_type1)
        {
            if (null == modelNumber)
            {
                modelNumber = GetString(raw[curLen + 5], curLen);
            }

            serial_type1 = GetString(raw[curLen + 7], curLen);

            if (null == family)
            {
                family = GetString(raw[curLen + 6], curLen);
                if (null == family || 0 == family.Length)
                {
                    family = GetString(raw[curLen + 26], curLen);
                }
            }
        }
        private void ParseSMBiosTable()
        {
            byte enclosureType = 0, brandType = 0;
            string serial_type1 = null;
            string serial_type2 = null;

            if (null != raw && 0 != raw.Length)
            {
                int handledStructures = 0;

                // Advances by the structure's full size, formatted area plus string set, so i
                // lands on the next type byte.
                for (int i = 0; i < raw.Length; i = i + GetLengthOfStructure(i))
                {
                    switch (raw[i])
                    {
                        case NULL:
                            ParseType0SMBiosStructure(i, out enclosureType, out brandType);
                            break;

                        case 1:
                            ParseType1SMBiosStructure(i, out serial_type1);
                            break;
                        case 2:
                            serial_type2 = GetString(raw[i + 7], i);
                            break;
                        // In a for loop, continue still runs the increment, so other structure
                        // types are passed over without being counted.
                        default:
                            continue;
                    }

                    if (3 == ++handledStructures)
                    {
                        break;
                    }
                }

                if (null == serialNumber)
                {
                    // The baseboard serial from type 2 is used only for the brand and enclosure
                    // pair IsIdeaPad accepts; otherwise the type 1 serial is used.
                    if (IsIdeaPad(brandType, enclosureType))
                    {
                        serialNumber = serial_type2;
                    }
                    else
                    {
                        serialNumber = serial_type1;
                    }
                }
            }
        }

        private bool IsIdeaPad(byte _brandType, byte _enclosureType)
        {
            // This serialnumber reading is added for some IdeaPad/edge products like 'IdeaPad Y470 series'.
            // BIOS brand type '3' (consumer) and enclosure type '2' (notebook).
            return (3 == _brandType && 2 == _enclosureType);
        }

        // Smbios structures follow the format as below:    >
        // +0x00(1byte)                                       |
        // Structure Type (128 - 256(decimal) vendor specific)|   Only structure types '00', '01' and '02' are read
        // +0x01(1byte)                                       |
        // Structure Length(Value Len~)                       |
        // +0x02(2byte)                     HandleID          |
        // Structure Value                                    |
        // +Len(N byte)                     Value
        // Structure Closing                                  |
        // +0x00(1byte)                                       |
        // +0x01(1byte)                                      >

        private int GetLengthOfStructure(int p)
        {
            // The byte at offset 1 is the formatted length; the string set starts there and ends
            // at the first pair of NUL bytes. With length 24 and bytes A, B, 0, 0 from offset 24,
            // the scan stops at 26 and returns 28.
            int len = raw[p + 1];

            while ((NULL != raw[p + len]) || (NULL != raw[p + len + 1]))
            {
                len++;
            }
            return len + 2;
        }

        /// <summary>
        /// strNum is the 1-based string index stored in the structure; zero, an empty string set or
        /// an empty string gives null. For strNum 2 over "AB", 0, "CD", 0, 0, the loop skips "AB"
        /// and its terminator and returns "CD" decoded as ASCII.
        /// </summary>
        private string GetString(int strNum, int p)
        {
            int iCnt = 1;
            p += raw[p + 1];

            if (0 < strNum && NULL != raw[p])
            {
                while (iCnt < strNum)
                {
                    while (NULL != raw[p])
                    {
                        p++;
                    }
                    p++;
                    iCnt++;
                }

                int strLen = 0;

                while (NULL != raw[p + strLen])
                {
                    strLen++;
                }

                if (0 < strLen)
                {
                    return Encoding.ASCII.GetString(raw, p, strLen);
                }
            }
            return null;
        }

        private bool GetSMBiosTableFromWMI()
        {
            bool success = false;
            ManagementObjectCollection mosc = null;
            ManagementObjectSearcher mos = null;

            try
            {
                // Only the first returned object's SMBiosData is used; the finally block disposes
                // the searcher and collection even when the query throws.
                mos = new ManagementObjectSearcher("root\\WMI", "SELECT SMBiosData FROM MSSMBios_RawSMBiosTables");
                mosc = mos.Get();

                if (mosc != null)
                {
                    foreach (ManagementObject mo in mosc)
                    {
                        raw = (byte[])mo["SMBiosData"];
                        break;
                    }
                }

                if (raw != null && raw.Length != 0)
                {
                    success = true;
                }
            }
            catch
            { }

            finally
            {
                if (mosc != null)
                {
                    mosc.Dispose();
                }

                if (mos != null)
                {
                    mos.Dispose();
                }
            }

            return success;
        }
    }
}
