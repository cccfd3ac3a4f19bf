/*
 * Holds one item's context record with value equality: source and dataset identifiers, the item's
 * identifiers, its name and time, and an untyped data map. Guid properties, including the nullable
 * ItemContextId, serialize through utils.GuidConverter for Newtonsoft. The map's equality and hash
 * come from DictionaryUtils. Equals and GetHashCode cover the same eight properties in the same
 * order.
 */
using Evritra.Udc.TelemetrySdk.utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Evritra.Udc.TelemetrySdk.datasets
{
	public class ItemContext
	{
        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid Source { get; set; }
        public string SourceComponent { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid DatasetId { get; set; }

        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid ItemId { get; set; }

        /// <summary>
        /// May be unset. == on two Guid? values is true when both lack a value and false when only
        /// one does.
        /// </summary>
        [JsonConverter(typeof(utils.GuidConverter))]
        public Guid? ItemContextId { get; set; }
        public string ItemName { get; set; }
        public DateTime ItemTime { get; set; }
        public Dictionary<string, Object> ItemData { get; set; }

        public override bool Equals(object obj)
        {
            var context = obj as ItemContext;
            return context != null &&
                   Source.Equals(context.Source) &&
                   SourceComponent == context.SourceComponent &&
                   DatasetId.Equals(context.DatasetId) &&
                   ItemId.Equals(context.ItemId) &&
                   ItemContextId == context.ItemContextId &&
                   ItemName == context.ItemName &&
                   ItemTime == context.ItemTime &&
                   DictionaryUtils.Equals(ItemData, context.ItemData);
        }

        public override int GetHashCode()
        {
            var hashCode = -231620066;
            hashCode = hashCode * -1521134295 + Source.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(SourceComponent);
            hashCode = hashCode * -1521134295 + DatasetId.GetHashCode();
            hashCode = hashCode * -1521134295 + ItemId.GetHashCode();
            // Guid?.GetHashCode returns 0 when no value is set, so an unset ItemContextId still
            // feeds the hash without throwing.
            hashCode = hashCode * -1521134295 + ItemContextId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(ItemName);
            hashCode = hashCode * -1521134295 + ItemTime.GetHashCode();
            hashCode = hashCode * -1521134295 + DictionaryUtils.GetHashCode(ItemData);
            return hashCode;
        }
    }
}
