using CalnoNia.Metrics.CoreTypes;
using System.Collections.Generic;


namespace CalnoNia.Metrics.Services.ConversionManager
{
    /// <summary>
    /// Turns numeric ids from conversion tables into readable text, falling back to UnknownValue
    /// for ids it cannot resolve.
    /// </summary>
    interface IConversionManager
    {
        /// <summary>
        /// Converts id to string using conversion table
        /// </summary>
        /// <returns>string or as "UNKNOWN"</returns>
        string IdToString(string tableName, int id);

        /// <summary>
        /// Uses evar.conv conversion table and eVarElement input to format eVars to strings
        /// </summary>
        List<string> EvarstoString(string tableName, eVarElement[] eVars);

        /// <summary>
        /// True if Conversion file and Categories found and pass validation
        /// </summary>
        bool ConversionFileLoaded
        {
            // When false, the conversion calls cannot use table data and return the unknown value
            // instead.
            get;
        }

        /// <summary>
        /// String used to replace unknown eVars 
        /// </summary>
        string UnknownValue
        {
            // Callers can compare results against this to find ids that were not converted.
            get;
        }

    }
}
