/*
 * Builds test library files by string concatenation: Track and Playlist return XML fragments, and
 * Write wraps them in a plist root under the Tracks and Playlists keys and saves it in a folder
 * from NewFolder. MusicFile writes the audio files that the tracks point at. The assembly
 * attribute runs tests one at a time, so tests that share settings, the registry and the player do
 * not interleave. Values go into the XML unescaped, so names and paths must not hold XML special
 * characters.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DupeAway.Tests
{
    /// <summary>
    /// Writes small library files in the plist XML form the player exports, in a folder of their
    /// own.
    /// </summary>
    internal static class LibraryXml
    {
        public static string NewFolder()
        {
            // A GUID subfolder under the temp directory keeps each call's files apart from every
            // other run.
            string folder = Path.Combine(Path.GetTempPath(), "DupeAwayTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string MusicFile(string folder, string name, int size)
        {
            string path = Path.Combine(folder, name);
            // The file is zero-filled; only its length matters, and it should match the Size given
            // to Track.
            File.WriteAllBytes(path, new byte[size]);
            return path;
        }

        public static string FileURL(string path)
        {
            return "file://localhost" + path.Replace(" ", "%20");
        }

        /// <summary>
        /// A track dictionary; location is a local path or null (an iCloud copy has none).
        /// </summary>
        public static string Track(int id, string name, string type, string location, int size)
        {
            // Every track gets the same artist, album, length, dates and rating; Play Count is set
            // to the ID, so tracks can be told apart by it.
            return "<key>" + id + "</key><dict>"
                + "<key>Track ID</key><integer>" + id + "</integer>"
                + "<key>Name</key><string>" + name + "</string>"
                + "<key>Artist</key><string>The Band</string>"
                + "<key>Album</key><string>First</string>"
                + "<key>Size</key><integer>" + size + "</integer>"
                + "<key>Total Time</key><integer>201000</integer>"
                + "<key>Date Added</key><date>2020-01-02T03:04:05Z</date>"
                + "<key>Play Date UTC</key><date>2021-06-07T08:09:10Z</date>"
                + "<key>Play Count</key><integer>" + id + "</integer>"
                + "<key>Rating</key><integer>80</integer>"
                + "<key>Track Type</key><string>" + type + "</string>"
                + (location == null ? "" : "<key>Location</key><string>" + FileURL(location) + "</string>")
                + "</dict>";
        }

        public static string Playlist(string name, string extraKeys, params int[] trackIDs)
        {
            // extraKeys is inserted raw after the name, for example the Master flag of the library
            // playlist; each listed ID becomes one item, repeats included.
            return "<dict><key>Name</key><string>" + name + "</string>" + extraKeys
                + "<key>Playlist Persistent ID</key><string>0000000A0000000B</string>"
                + "<key>Playlist Items</key><array>"
                + string.Concat(trackIDs.Select(id => "<dict><key>Track ID</key><integer>" + id + "</integer></dict>"))
                + "</array></dict>";
        }

        public static string Write(string folder, string tracks, params string[] playlists)
        {
            // The file name is fixed, so a folder holds one library and a second Write overwrites
            // the first.
            string path = Path.Combine(folder, "iTunes Music Library.xml");
            File.WriteAllText(path,
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n"
                + "<plist version=\"1.0\"><dict>"
                + "<key>Major Version</key><integer>1</integer>"
                + "<key>Tracks</key><dict>" + tracks + "</dict>"
                + "<key>Playlists</key><array>" + string.Concat(playlists) + "</array>"
                + "</dict></plist>\n");
            return path;
        }
    }
}
