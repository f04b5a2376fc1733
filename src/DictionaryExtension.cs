/*
 * Looks up key in a possibly null dictionary and converts the string with Convert.ChangeType, e.g.
 * "42" to int 42; otherwise it returns defaultVal.
 */
using System;
using System.Collections.Generic;
namespace SecureAnyBox.PowerShell
{
	static class DictionaryExtension
	{
        public static T Get<T>(this Dictionary<string, string> dict, string key, T defaultVal) {
            string str;
            if(dict != null && dict.TryGetValue(key, out str))
				return (T) Convert.ChangeType(str,typeof(T));
            return defaultVal;
        }
	}
}
