/*
 * Holds three user identifier strings and compares instances by the ordinal value of all three,
 * with a matching hash.
 */
using System.Collections.Generic;

namespace Evritra.Udc.TelemetrySdk.datasets
{
	public class UserInfo
	{
        public string UserUid { get; set; }
        public string UserLid { get; set; }
        public string UserSid { get; set; }

        public override bool Equals(object obj)
        {
            var info = obj as UserInfo;
            return info != null &&
                   UserUid == info.UserUid &&
                   UserLid == info.UserLid &&
                   UserSid == info.UserSid;
        }

        /// <summary>
        /// Null identifiers add 0, so an instance with all three null hashes to the seed times the
        /// multiplier cubed, wrapped to int.
        /// </summary>
        public override int GetHashCode()
        {
            var hashCode = 1226443789;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UserUid);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UserLid);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(UserSid);
            return hashCode;
        }
    }
}
