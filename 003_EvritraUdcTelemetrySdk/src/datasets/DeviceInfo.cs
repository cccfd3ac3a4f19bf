/*
 * Describes one device's hardware, firmware and operating-system details as plain string
 * properties, together with a capture timestamp and an ordered list of extension strings. Equals
 * compares all twenty-one properties: strings by ordinal value and the list element by element.
 * GetHashCode folds the same properties in the same order, using a fixed seed and multiplier. The
 * context types compare this class as a nested block, so any property added here must join both
 * methods to keep equal objects hashing equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Udc.TelemetrySdk.datasets
{
    public class DeviceInfo
    {
        public string DeviceId { get; set; }
        public string DeviceId2 { get; set; }
        public string DeviceName { get; set; }
        public string DeviceManufacturer { get; set; }
        public string DeviceBrand { get; set; }
        public string DeviceSubbrand { get; set; }
        public string DeviceFamily { get; set; }
        public string DeviceModeltype { get; set; }
        public string DeviceEnclosuretype { get; set; }
        public string DeviceBiosversion { get; set; }
        public string DeviceImageinfo { get; set; }
        public string DeviceEcversion { get; set; }
        public string DeviceSmbiosversion { get; set; }
        public string OsName { get; set; }
        public string OsVersion { get; set; }
        public string OsLanguage { get; set; }
        public string OsCountry { get; set; }
        public string OsUpdatetitle { get; set; }
        public string OsUpdatedescription { get; set; }
        public DateTime DeviceInfoDatetime { get; set; }
        /// <summary>
        /// Order matters here: equality and hashing both walk the list front to back, so ["a","b"]
        /// and ["b","a"] are different values.
        /// </summary>
        public List<string> DeviceExtensionkeyvalue { get; set; }

        public override bool Equals(object obj)
        {
            // `as` yields null for a null argument or any other type, and the leading null check
            // then makes Equals false without reading any property.
            var info = obj as DeviceInfo;
            // The list clause accepts the same reference, including both lists being null, or two
            // non-null lists with matching elements. A null list never equals an empty one.
            return info != null &&
                   DeviceId == info.DeviceId &&
                   DeviceId2 == info.DeviceId2 &&
                   DeviceName == info.DeviceName &&
                   DeviceManufacturer == info.DeviceManufacturer &&
                   DeviceBrand == info.DeviceBrand &&
                   DeviceSubbrand == info.DeviceSubbrand &&
                   DeviceFamily == info.DeviceFamily &&
                   DeviceModeltype == info.DeviceModeltype &&
                   DeviceEnclosuretype == info.DeviceEnclosuretype &&
                   DeviceBiosversion == info.DeviceBiosversion &&
                   DeviceImageinfo == info.DeviceImageinfo &&
                   DeviceEcversion == info.DeviceEcversion &&
                   DeviceSmbiosversion == info.DeviceSmbiosversion &&
                   OsName == info.OsName &&
                   OsVersion == info.OsVersion &&
                   OsLanguage == info.OsLanguage &&
                   OsCountry == info.OsCountry &&
                   OsUpdatetitle == info.OsUpdatetitle &&
                   OsUpdatedescription == info.OsUpdatedescription &&
                   DeviceInfoDatetime == info.DeviceInfoDatetime &&
                   (DeviceExtensionkeyvalue == info.DeviceExtensionkeyvalue ||
                    (DeviceExtensionkeyvalue != null && info.DeviceExtensionkeyvalue != null &&
                     DeviceExtensionkeyvalue.SequenceEqual(info.DeviceExtensionkeyvalue)));
        }

        /// <summary>
        /// The products wrap on overflow in the default unchecked context, so large intermediate
        /// values wrap rather than throw.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 951183928;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceId2);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceManufacturer);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceBrand);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceSubbrand);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceFamily);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceModeltype);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceEnclosuretype);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceBiosversion);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceImageinfo);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceEcversion);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceSmbiosversion);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OsName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OsVersion);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OsLanguage);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OsCountry);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OsUpdatetitle);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(OsUpdatedescription);
            hashCode = hashCode * -1521134295 + DeviceInfoDatetime.GetHashCode();
            // The elements add their hashes in order, as Equals compares them; a null list adds zero.
            hashCode = hashCode * -1521134295 + (DeviceExtensionkeyvalue?.Aggregate(0, (h, s) => h * -1521134295 + EqualityComparer<string>.Default.GetHashCode(s)) ?? 0);
            // Worked case for the list step above: an empty list folds to the aggregate seed 0,
            // just as null adds 0, and ["a"] folds to 0 * multiplier + hash("a") = hash("a"). Null
            // and empty lists therefore share a hash while Equals keeps them apart, which a hash
            // is allowed to do.
            return hashCode;
        }
    }
}
