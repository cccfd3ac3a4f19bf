/*
 * Holds one dataset's context record for Newtonsoft JSON serialization and gives it value equality
 * over all ten properties. Each Guid property is read and written through utils.GuidConverter.
 * ItemData's comparison and hash are handed to DictionaryUtils, the same helper the item types use
 * for their maps. Equals and GetHashCode walk the properties in the same order, so two instances
 * that compare equal also hash equal.
 */
using Evritra.Udc.TelemetrySdk.utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;



namespace Evritra.Udc.TelemetrySdk.datasets
{
    public class DatasetContext
    {
        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid Source { get; set; }
        public string SourceComponent { get; set; }
        public string SchemaVer { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid DeviceContextId { get; set; }
        
        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid DatasetId { get; set; }
        public string DatasetName { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid DatasetContextId { get; set; }
        public string DatasetType { get; set; }
        public DateTime DatasetContextDatetime { get; set; }
        /// <summary>
        /// Values are untyped objects, so whether two maps match is decided entirely by
        /// DictionaryUtils.Equals, and DictionaryUtils.GetHashCode has to agree with it.
        /// </summary>
        public Dictionary<string, Object> ItemData { get; set; }

        /// <summary>
        /// Strings compare by ordinal value, with null equal only to null. DatasetContextDatetime
        /// compares by ticks only, so equal ticks with different DateTimeKind still match.
        /// </summary>
        public override bool Equals(object obj)
        {
            var context = obj as DatasetContext;
            return context != null &&
                   Source.Equals(context.Source) &&
                   SourceComponent == context.SourceComponent &&
                   SchemaVer == context.SchemaVer &&
                   DeviceContextId.Equals(context.DeviceContextId) &&
                   DatasetId.Equals(context.DatasetId) &&
                   DatasetName == context.DatasetName &&
                   DatasetContextId.Equals(context.DatasetContextId) &&
                   DatasetType == context.DatasetType &&
                   DatasetContextDatetime == context.DatasetContextDatetime &&
                   DictionaryUtils.Equals(ItemData, context.ItemData);
        }

        public override int GetHashCode()
        {
            // Every setter is public and every property feeds the hash. Changing one after the
            // object is stored as a dictionary key or set member leaves it filed under its old
            // hash.
            var hashCode = 660754890;
            hashCode = hashCode * -1521134295 + Source.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SourceComponent);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SchemaVer);
            hashCode = hashCode * -1521134295 + DeviceContextId.GetHashCode();
            hashCode = hashCode * -1521134295 + DatasetId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DatasetName);
            hashCode = hashCode * -1521134295 + DatasetContextId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DatasetType);
            hashCode = hashCode * -1521134295 + DatasetContextDatetime.GetHashCode();
            hashCode = hashCode * -1521134295 + DictionaryUtils.GetHashCode(ItemData);
            return hashCode;
        }
    }
}
