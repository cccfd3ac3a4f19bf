/*
 * Compares and hashes dictionaries by their JSON text. Equal contents enumerated in a different
 * key order, such as a then b versus b then a, can therefore count as unequal.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Evritra.Udc.TelemetrySdk.utils
{
    class DictionaryUtils
    {
        public static bool Equals(Dictionary<string, object> dict1, Dictionary<string, object> dict2)
        {
            return JsonConvert.SerializeObject(dict1) == JsonConvert.SerializeObject(dict2);
        }
        public static int GetHashCode(Dictionary<string, object> dict)
        {
            return JsonConvert.SerializeObject(dict).GetHashCode();
        }
    }
}
