/*
 * Carries a device-level context record: identifiers and a timestamp, plus four nested blocks for
 * region, device, UDC and schema data. Guid properties serialize through utils.GuidConverter for
 * Newtonsoft. Equals compares all eleven properties and hands each nested block to that block's
 * own Equals. GetHashCode folds the same properties in the same order, so equality and hashing
 * agree as long as each nested type keeps its own pair consistent.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evritra.Udc.TelemetrySdk.datasets
{
	

	public class DeviceContext
	{
        public string DeviceId { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid Source { get; set; }
        public string SourceComponent { get; set; }
        public string SchemaVer { get; set; }
        
        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid DatasetId { get; set; }
        
        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid DeviceContextId { get; set; }
        public DateTime DeviceContextDatetime { get; set; }
        /// <summary>
        /// Resolves to the datasets.RegionInfo type, not the System.Globalization one, because only
        /// this namespace is in scope here.
        /// </summary>
        public RegionInfo RegionInfo { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public UDCInfo UdcInfo { get; set; }
        public SchemaInfo SchemaInfo { get; set; }

        public override bool Equals(object obj)
        {
            // EqualityComparer<T>.Default treats two null blocks as equal and a single null block
            // as unequal, and otherwise calls the block's overridden Equals. For example, two
            // contexts match only if their DeviceInfo blocks match field by field, including the
            // extension list.
            var context = obj as DeviceContext;
            return context != null &&
                   DeviceId == context.DeviceId &&
                   Source.Equals(context.Source) &&
                   SourceComponent == context.SourceComponent &&
                   SchemaVer == context.SchemaVer &&
                   DatasetId.Equals(context.DatasetId) &&
                   DeviceContextId.Equals(context.DeviceContextId) &&
                   DeviceContextDatetime == context.DeviceContextDatetime &&
                   EqualityComparer<RegionInfo>.Default.Equals(RegionInfo, context.RegionInfo) &&
                   EqualityComparer<DeviceInfo>.Default.Equals(DeviceInfo, context.DeviceInfo) &&
                   EqualityComparer<UDCInfo>.Default.Equals(UdcInfo, context.UdcInfo) &&
                   EqualityComparer<SchemaInfo>.Default.Equals(SchemaInfo, context.SchemaInfo);
        }

        public override int GetHashCode()
        {
            // A null nested block adds 0 through EqualityComparer<T>.Default.GetHashCode, the same
            // as a null string does.
            var hashCode = -1342813097;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceId);
            hashCode = hashCode * -1521134295 + Source.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SourceComponent);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SchemaVer);
            hashCode = hashCode * -1521134295 + DatasetId.GetHashCode();
            hashCode = hashCode * -1521134295 + DeviceContextId.GetHashCode();
            hashCode = hashCode * -1521134295 + DeviceContextDatetime.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<RegionInfo>.Default.GetHashCode(RegionInfo);
            hashCode = hashCode * -1521134295 + EqualityComparer<DeviceInfo>.Default.GetHashCode(DeviceInfo);
            hashCode = hashCode * -1521134295 + EqualityComparer<UDCInfo>.Default.GetHashCode(UdcInfo);
            hashCode = hashCode * -1521134295 + EqualityComparer<SchemaInfo>.Default.GetHashCode(SchemaInfo);
            return hashCode;
        }
    }
}
