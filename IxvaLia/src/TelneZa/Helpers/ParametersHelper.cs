/*
 * Reads optional values from a string-keyed dictionary: either the raw object, or a Guid or int
 * parsed from its ToString text. A missing key, a null value and text that does not parse all give
 * null.
 */
using System;
using System.Collections.Generic;

namespace IxvaLia.TelneZa.Helpers
{
    public static class ParametersHelper
    {
        public static object GetParameter(IDictionary<string, object> values, string paramName)
	    {
            object paramValue;
	        if(!values.TryGetValue(paramName, out paramValue))
            {
                return null;
            }
            return paramValue;
	    }

        public static Guid? GetGuidParameter(IDictionary<string, object> values, string paramName)
        {
            var paramValue = GetParameter(values, paramName);
            Guid result = System.Guid.Empty;
            // Parsing goes through ToString, so both a stored Guid and its string form work.
            if(paramValue == null || !System.Guid.TryParse(paramValue.ToString(), out result))
            {
                return null;
            }
            return result;
        }

        public static int? GetIntParameter(IDictionary<string, object> values, string paramName)
        {
            var paramValue = GetParameter(values, paramName);
            int result = 0;
            // A value like "12.0", or one beyond the int range, fails TryParse and gives null.
            if (paramValue == null || !int.TryParse(paramValue.ToString(), out result))
            {
                return null;
            }
            return result;
        }
    }
}
