/*
 * Describes an application with six string fields and gives it value equality. Two instances with
 * the same field values therefore compare and hash as equal, for example when used as dictionary
 * keys.
 */
using System.Collections.Generic;

namespace Evritra.Udc.TelemetrySdk.datasets
{
    public class AppInfo
    {
        public string AppId { get; set; }
        public string AppName { get; set; }
        public string AppVersion { get; set; }
        public string AppDatetime { get; set; }
        public string AppChannel { get; set; }
        public string AppKey { get; set; }

        public override bool Equals(object obj)
        {
            var data = obj as AppInfo;
            return data != null &&
                   AppId == data.AppId &&
                   AppName == data.AppName &&
                   AppVersion == data.AppVersion &&
                   AppDatetime == data.AppDatetime &&
                   AppChannel == data.AppChannel &&
                   AppKey == data.AppKey;
        }

        /// <summary>
        /// Folds each field's hash into the running value, in the same order that Equals checks the
        /// fields. Null fields hash as 0 through the default comparer, and overflow wraps because
        /// the arithmetic is unchecked by default.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 320976579;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AppId);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AppName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AppVersion);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AppDatetime);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AppChannel);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(AppKey);
            return hashCode;
        }
    }
}
