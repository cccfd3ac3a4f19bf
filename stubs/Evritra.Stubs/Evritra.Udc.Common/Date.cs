// Stand-in for the maker's UDC common library: a calendar day without a time.
using System;
using System.Globalization;

namespace Evritra.Udc.Common
{
    /// <summary>
    /// A date without a time of day; a class, so that it may be null.
    /// </summary>
    public class Date
    {
        private readonly DateTime _value;

        private Date(DateTime value)
        {
            _value = value.Date;
        }

        /// <summary>
        /// Reads a date such as "2020-03-04".
        /// </summary>
        public static Date Parse(string text)
        {
            return new Date(DateTime.Parse(text, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// The date as yyyy-MM-dd.
        /// </summary>
        public override string ToString()
        {
            return _value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }
    }
}
