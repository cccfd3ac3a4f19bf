/*
 * Represents one item event: an item's identifiers, name, time and data, together with a schema
 * version, a dataset name, and optional device, dataset and item context ids. Guid properties
 * serialize through utils.GuidConverter for Newtonsoft. ItemData's equality and hash come from
 * DictionaryUtils. Equals and GetHashCode cover the same twelve properties in the same order.
 */
using Evritra.Udc.TelemetrySdk.utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Evritra.Udc.TelemetrySdk.datasets
{
	public class ItemEvent
	{
        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid Source { get; set; }
        public string SourceComponent { get; set; }
        public string SchemaVer { get; set; }

        /// <summary>
        /// The three nullable context ids may be unset independently. Nullable.Equals counts two
        /// unset ids as equal and one unset id as a mismatch.
        /// </summary>
        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid? DeviceContextId { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid DatasetId { get; set; }
        public string DatasetName { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid? DatasetContextId { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid ItemId { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid? ItemContextId { get; set; }
        public string ItemName { get; set; }
        public DateTime ItemTime { get; set; }
        /// <summary>
        /// Values are untyped objects, so whether two events' maps match, and how they hash, is
        /// decided entirely by DictionaryUtils.
        /// </summary>
        public Dictionary<string, Object> ItemData { get; set; }

        public override bool Equals(object obj)
        {
            // The @ prefix is needed because event is a C# keyword.
            var @event = obj as ItemEvent;
            return @event != null &&
                   Source.Equals(@event.Source) &&
                   SourceComponent == @event.SourceComponent &&
                   SchemaVer == @event.SchemaVer && 
                   Nullable.Equals(DeviceContextId, @event.DeviceContextId) &&
                   DatasetId.Equals(@event.DatasetId) &&
                   DatasetName == @event.DatasetName &&
                   Nullable.Equals(DatasetContextId, @event.DatasetContextId) &&
                   ItemId.Equals(@event.ItemId) &&
                   Nullable.Equals(ItemContextId, @event.ItemContextId) &&
                   ItemName == @event.ItemName &&
                   ItemTime == @event.ItemTime &&
                   DictionaryUtils.Equals(ItemData, @event.ItemData);
        }

        public override int GetHashCode()
        {
            var hashCode = -35334869;
            hashCode = hashCode * -1521134295 + Source.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SourceComponent);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SchemaVer);
            // An unset nullable id adds 0 here, in line with Nullable.Equals treating all unset
            // ids alike.
            hashCode = hashCode * -1521134295 + DeviceContextId.GetHashCode();
            hashCode = hashCode * -1521134295 + DatasetId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DatasetName);
            hashCode = hashCode * -1521134295 + DatasetContextId.GetHashCode();
            hashCode = hashCode * -1521134295 + ItemId.GetHashCode();
            hashCode = hashCode * -1521134295 + ItemContextId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ItemName);
            hashCode = hashCode * -1521134295 + ItemTime.GetHashCode();
            hashCode = hashCode * -1521134295 + DictionaryUtils.GetHashCode(ItemData);
            return hashCode;
        }
	}
}
