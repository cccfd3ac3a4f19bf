/*
 * Gathers one device's global context: identifiers, a timestamp, a schema version, nested region,
 * device, UDC and user blocks, a list of app entries and a string-to-string map. Guid properties
 * serialize through utils.GuidConverter for Newtonsoft. Equals compares all fifteen properties and
 * hands nested blocks and app entries to their own equality. GetHashCode folds the same properties
 * in the same order, so equal contexts hash equal.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Udc.TelemetrySdk.datasets
{
	public class GlobalContext
	{
        public string DeviceId { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid Source { get; set; }
        public string SourceComponent { get; set; }
        public string SchemaVer { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid DeviceContextId { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid DatasetId { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid GlobalContextId { get; set; }

        public DateTime GlobalContextDatetime { get; set; }
        public string DatasetSchemaVersion { get; set; }
        public RegionInfo RegionInfo { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public UDCInfo UdcInfo { get; set; }
        public UserInfo UserInfo { get; set; }
        /// <summary>
        /// Compared in order with SequenceEqual using AppInfo's default equality, so two lists
        /// holding the same entries in a different order are unequal.
        /// </summary>
        public List<AppInfo> AppInfo { get; set; }
        /// <summary>
        /// Unlike the Dictionary&lt;string, Object&gt; maps on the dataset and item types, this map
        /// is compared here by the enumeration order of its key-value pairs rather than through
        /// DictionaryUtils.
        /// </summary>
        public Dictionary<string, string> ItemData { get; set; }

        public override bool Equals(object obj)
        {
            var context = obj as GlobalContext;
            // Each collection clause is true for the same reference, including both being null, or
            // for two non-null sequences whose items match in order. A null collection never
            // equals an empty one. For ItemData, maps holding x=1 and y=2 that were built in
            // opposite insertion orders may enumerate differently and then compare unequal.
            return context != null &&
                   DeviceId == context.DeviceId &&
                   Source.Equals(context.Source) &&
                   SourceComponent == context.SourceComponent &&
                   SchemaVer == context.SchemaVer &&
                   DeviceContextId.Equals(context.DeviceContextId) &&
                   DatasetId.Equals(context.DatasetId) &&
                   GlobalContextId.Equals(context.GlobalContextId) &&
                   GlobalContextDatetime == context.GlobalContextDatetime &&
                   DatasetSchemaVersion == context.DatasetSchemaVersion &&
                   EqualityComparer<RegionInfo>.Default.Equals(RegionInfo, context.RegionInfo) &&
                   EqualityComparer<DeviceInfo>.Default.Equals(DeviceInfo, context.DeviceInfo) &&
                   EqualityComparer<UDCInfo>.Default.Equals(UdcInfo, context.UdcInfo) &&
                   EqualityComparer<UserInfo>.Default.Equals(UserInfo, context.UserInfo) &&
                   (AppInfo == context.AppInfo ||
                    (AppInfo != null && context.AppInfo != null && AppInfo.SequenceEqual(context.AppInfo))) &&
                   (ItemData == context.ItemData ||
                    (ItemData != null && context.ItemData != null && ItemData.SequenceEqual(context.ItemData)));
        }

        /// <summary>
        /// The collection steps add their items' hashes in order, as Equals compares them.
        /// </summary>
        public override int GetHashCode()
        {
            // Null references add 0 at every step. An empty AppInfo list or ItemData map also
            // folds to 0, so null and empty collections share a hash even though Equals keeps them
            // apart.
            var hashCode = 3337738;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DeviceId);
            hashCode = hashCode * -1521134295 + Source.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SourceComponent);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SchemaVer);
            hashCode = hashCode * -1521134295 + DeviceContextId.GetHashCode();
            hashCode = hashCode * -1521134295 + DatasetId.GetHashCode();
            hashCode = hashCode * -1521134295 + GlobalContextId.GetHashCode();
            hashCode = hashCode * -1521134295 + GlobalContextDatetime.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DatasetSchemaVersion);
            hashCode = hashCode * -1521134295 + EqualityComparer<RegionInfo>.Default.GetHashCode(RegionInfo);
            hashCode = hashCode * -1521134295 + EqualityComparer<DeviceInfo>.Default.GetHashCode(DeviceInfo);
            hashCode = hashCode * -1521134295 + EqualityComparer<UDCInfo>.Default.GetHashCode(UdcInfo);
            hashCode = hashCode * -1521134295 + EqualityComparer<UserInfo>.Default.GetHashCode(UserInfo);
            hashCode = hashCode * -1521134295 + (AppInfo?.Aggregate(0, (h, a) => h * -1521134295 + EqualityComparer<AppInfo>.Default.GetHashCode(a)) ?? 0);
            hashCode = hashCode * -1521134295 + (ItemData?.Aggregate(0, (h, p) => h * -1521134295 + p.GetHashCode()) ?? 0);
            return hashCode;
        }
    }
}
