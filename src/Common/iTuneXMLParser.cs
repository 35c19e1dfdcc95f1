using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Claunia.PropertyList;

namespace DupeAway.Common
{
    /// <summary>
    /// Reads the library's plist XML into plain .NET values: a dict becomes a
    /// Dictionary&lt;string, object&gt;, an array an ArrayList, and every other value what plist-cil
    /// gives for it (string, integer, real, bool, DateTime, byte[]).
    /// </summary>
    public class iTuneXMLParser
    {
        public static Dictionary<string, object> loadITunesMusicLibrary(string path)
        {
            return (Dictionary<string, object>)ToPlainValue(PropertyListParser.Parse(path));
        }

        private static object ToPlainValue(NSObject value)
        {
            var dict = value as NSDictionary;
            if (dict != null)
            {
                return dict.ToDictionary(kvp => kvp.Key, kvp => ToPlainValue(kvp.Value));
            }

            var array = value as NSArray;
            if (array != null)
            {
                return new ArrayList(array.Select(ToPlainValue).ToArray());
            }

            return value.ToObject();
        }
    }
}
