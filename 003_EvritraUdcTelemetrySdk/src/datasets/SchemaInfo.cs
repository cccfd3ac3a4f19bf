/*
 * Pairs a dataset schema version with a string-to-string extension map and compares both by value.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evritra.Udc.TelemetrySdk.datasets
{
	public class SchemaInfo
	{
        public string DatasetSchemaVersion { get; set; }
        /// <summary>
        /// Compared as an ordered sequence of pairs. The same reference or both null match, and
        /// null never matches empty. Identical entries that enumerate in a different order make two
        /// instances unequal.
        /// </summary>
        public Dictionary<string, string> ExtensionKeyvalue { get; set; }

        public override bool Equals(object obj)
        {
            var info = obj as SchemaInfo;
            return info != null &&
                   DatasetSchemaVersion == info.DatasetSchemaVersion &&
                   (ExtensionKeyvalue == info.ExtensionKeyvalue ||
                    (ExtensionKeyvalue != null && info.ExtensionKeyvalue != null &&
                     ExtensionKeyvalue.SequenceEqual(info.ExtensionKeyvalue)));
        }

        /// <summary>
        /// The map adds its entries' hashes in enumeration order, as Equals compares them.
        /// </summary>
        public override int GetHashCode()
        {
            // Null and empty maps both add 0, so they share a hash while Equals separates them.
            var hashCode = -1195198266;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(DatasetSchemaVersion);
            hashCode = hashCode * -1521134295 + (ExtensionKeyvalue?.Aggregate(0, (h, p) => h * -1521134295 + p.GetHashCode()) ?? 0);
            return hashCode;
        }
    }
}
