/*
 * Zips two parallel arrays into a dictionary of log parameters, pairing each key with the value at
 * the same index.
 */
using System.Collections.Generic;
using System.Web;

namespace DORDANOR.Selridex.API
{
    public class LoggerDictionary
    {
        public static Dictionary<string, object> Add(string[] keys, object[] values)
        {
            var parameters = new Dictionary<string, object>();

            for (int i = 0; i < keys.Length; i++)
            {
                // Add throws on a duplicate key, and a values array shorter than keys throws an
                // IndexOutOfRangeException.
                parameters.Add(keys[i], values[i]);
            }

            return parameters;
        }
    }
}
