/*
 * Records a region, country and language by name and code, with the time they were captured, and
 * compares instances by value across all six properties. GetHashCode folds the same six properties
 * in the same order, and null strings add 0.
 */
using Evritra.Udc.TelemetrySdk.utils;
using System;
using System.Collections.Generic;

namespace Evritra.Udc.TelemetrySdk.datasets
{
	public class RegionInfo
	{
        public string RegionName { get; set; }
        public string CountryName { get; set; }
        public string CountryCode { get; set; }
        public string LanguageName { get; set; }
        public string LanguageCode { get; set; }
        /// <summary>
        /// Part of equality, so two captures of identical region data taken one tick apart are
        /// unequal. == compares ticks and ignores DateTimeKind.
        /// </summary>
        public DateTime RegionInfoDatetime { get; set; }

        public override bool Equals(object obj)
        {
            // Names and codes compare by ordinal, case-sensitive value, so "US" and "us" differ.
            var info = obj as RegionInfo;
            return info != null &&
                   RegionName == info.RegionName &&
                   CountryName == info.CountryName &&
                   CountryCode == info.CountryCode &&
                   LanguageName == info.LanguageName &&
                   LanguageCode == info.LanguageCode &&
                   RegionInfoDatetime == info.RegionInfoDatetime;
        }

        public override int GetHashCode()
        {
            var hashCode = 1741350618;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(RegionName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CountryName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CountryCode);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LanguageName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LanguageCode);
            hashCode = hashCode * -1521134295 + RegionInfoDatetime.GetHashCode();
            return hashCode;
        }
    }
}
