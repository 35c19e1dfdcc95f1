/*
 * Formats byte counts as short size strings and builds a tracking query string that ends with the
 * running assembly's version.
 */
using System;
using DupeAway.Common;
namespace DupeAway.Common
{
    public class DAUtilities
    {

        static internal string ConvertByteSizeToReadableString(ulong fileLength)
        {
            int order = 0;
            string[] sizes = { "B", "KB", "MB", "GB" };
            double len = fileLength;
            // Divides by 1024 until the value drops below 1024, stopping at GB; for example 1536
            // gives "1.5 KB", while 2 TB stays as "2048 GB".
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                len /= 1024;
            }
            return String.Format("{0:0.##} {1}", len, sizes[order]);
        }

        // UTM Source Campaign - Media
        static public string UTMString
        {
            get
            {
                return "?utm_source=Dupe+Away%28PC%29&utm_medium=desktop+app&utm_campaign=Dupe+Away%28PC%29+" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

    }
}
