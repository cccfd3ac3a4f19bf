/*
 * Holds UDC identity, name, version, channel, key and a timestamp, with value equality over all
 * six properties and a hash that folds the same six in the same order.
 */
using System;
using System.Collections.Generic;

namespace Evritra.Udc.TelemetrySdk.datasets
{
	public class UDCInfo
	{
        public string UdcId { get; set; }
        public string UdcName { get; set; }
        public string UdcVersion { get; set; }
        /// <summary>
        /// Included in both Equals and GetHashCode, so otherwise identical records stamped at
        /// different times are distinct values.
        /// </summary>
        public DateTime UdcDatetime { get; set; }
        public string UdcChannel { get; set; }
        /// <summary>
        /// Compared by ordinal string value. A null key equals only another null key and adds 0 to
        /// the hash.
        /// </summary>
        public string UdcKey { get; set; }

        public override bool Equals(object obj)
        {
            var info = obj as UDCInfo;
            return info != null &&
                   UdcId == info.UdcId &&
                   UdcName == info.UdcName &&
                   UdcVersion == info.UdcVersion &&
                   UdcDatetime == info.UdcDatetime &&
                   UdcChannel == info.UdcChannel &&
                   UdcKey == info.UdcKey;
        }

        public override int GetHashCode()
        {
            var hashCode = 910936549;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UdcId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UdcName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UdcVersion);
            hashCode = hashCode * -1521134295 + UdcDatetime.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UdcChannel);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UdcKey);
            return hashCode;
        }
    }
}
