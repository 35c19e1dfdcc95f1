// Stand-in for the iTunes COM type library (iTunesLib). iTunes is a host program this machine
// lacks, so this holds only the members the program calls. The library is read once per process
// from the plist XML named by the environment variable ITUNES_LIBRARY_XML, else from
// iTunes/iTunes Music Library.xml under the user's music folder; every iTunesApp sees that one
// library, and changes to it stay in memory.

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Claunia.PropertyList;

namespace iTunesLib
{
    public interface IITTrack
    {
        int TrackDatabaseID { get; }
        void Delete();
    }

    public interface IITFileOrCDTrack : IITTrack
    {
    }

    public interface IITPlaylist
    {
        /// <summary>
        /// A snapshot, so tracks can be deleted while it is walked.
        /// </summary>
        IEnumerable Tracks { get; }
    }

    public interface IITPlaylistCollection
    {
        IITPlaylist this[string name] { get; }
        IITPlaylist get_ItemByPersistentID(int highID, int lowID);
    }

    public class iTunesApp
    {
        public bool ForceToForegroundOnDialog { get; set; }

        public string LibraryXMLPath
        {
            get { return ITLibrary.XMLPath; }
        }

        public ITSource LibrarySource
        {
            get { return ITLibrary.Source; }
        }

        public ITLibraryPlaylist LibraryPlaylist
        {
            get { return ITLibrary.LibraryPlaylist; }
        }
    }

    public class ITSource
    {
        internal ITSource(IITPlaylistCollection playlists)
        {
            Playlists = playlists;
        }

        public IITPlaylistCollection Playlists { get; private set; }
    }

    public class ITPlaylist : IITPlaylist
    {
        internal readonly List<IITTrack> Entries = new List<IITTrack>();

        internal ITPlaylist(string name, string persistentID)
        {
            Name = name;
            PersistentID = persistentID;
        }

        internal string Name { get; private set; }
        internal string PersistentID { get; private set; }

        public IEnumerable Tracks
        {
            get { return Entries.ToArray(); }
        }

        internal virtual void Remove(ITTrack track)
        {
            Entries.Remove(track);
        }
    }

    public class ITLibraryPlaylist : ITPlaylist
    {
        internal ITLibraryPlaylist() : base("Library", null)
        {
        }

        public void AddFile(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("No file to add.", path);

            int newID = Entries.Count == 0 ? 1 : Entries.Max(t => t.TrackDatabaseID) + 1;
            Entries.Add(new ITFileOrCDTrack(newID, this));
        }

        /// <summary>
        /// A track that leaves the library leaves every playlist too.
        /// </summary>
        internal override void Remove(ITTrack track)
        {
            base.Remove(track);
            foreach (var playlist in ITLibrary.Playlists)
                playlist.Entries.RemoveAll(t => t.TrackDatabaseID == track.TrackDatabaseID);
        }
    }

    internal class ITTrack : IITTrack
    {
        private readonly ITPlaylist _playlist;

        internal ITTrack(int trackDatabaseID, ITPlaylist playlist)
        {
            TrackDatabaseID = trackDatabaseID;
            _playlist = playlist;
        }

        public int TrackDatabaseID { get; private set; }

        public void Delete()
        {
            _playlist.Remove(this);
        }
    }

    internal class ITFileOrCDTrack : ITTrack, IITFileOrCDTrack
    {
        internal ITFileOrCDTrack(int trackDatabaseID, ITPlaylist playlist) : base(trackDatabaseID, playlist)
        {
        }
    }

    internal class ITPlaylistCollection : IITPlaylistCollection
    {
        public IITPlaylist this[string name]
        {
            get { return ITLibrary.Playlists.FirstOrDefault(p => p.Name == name); }
        }

        /// <summary>
        /// The persistent ID is 16 hex digits: the high half, then the low half.
        /// </summary>
        public IITPlaylist get_ItemByPersistentID(int highID, int lowID)
        {
            string persistentID = highID.ToString("X8") + lowID.ToString("X8");
            return ITLibrary.Playlists.FirstOrDefault(p => string.Equals(p.PersistentID, persistentID, StringComparison.OrdinalIgnoreCase));
        }
    }

    internal static class ITLibrary
    {
        internal static readonly string XMLPath;
        internal static readonly ITLibraryPlaylist LibraryPlaylist = new ITLibraryPlaylist();
        internal static readonly List<ITPlaylist> Playlists = new List<ITPlaylist>();
        internal static readonly ITSource Source = new ITSource(new ITPlaylistCollection());

        static ITLibrary()
        {
            XMLPath = Environment.GetEnvironmentVariable("ITUNES_LIBRARY_XML");
            if (string.IsNullOrEmpty(XMLPath))
                XMLPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "iTunes/iTunes Music Library.xml");

            // Without a library file the library is empty, as a new one is.
            if (!File.Exists(XMLPath))
                return;

            var root = (NSDictionary)PropertyListParser.Parse(XMLPath);
            foreach (NSDictionary track in ((NSDictionary)root["Tracks"]).Values)
            {
                int id = ((NSNumber)track["Track ID"]).ToInt();
                bool isFileTrack = track.ContainsKey("Track Type") && ((NSString)track["Track Type"]).Content == "File";
                LibraryPlaylist.Entries.Add(isFileTrack ? new ITFileOrCDTrack(id, LibraryPlaylist) : new ITTrack(id, LibraryPlaylist));
            }

            foreach (NSDictionary rawPlaylist in (NSArray)root["Playlists"])
            {
                var persistentID = rawPlaylist.ContainsKey("Playlist Persistent ID") ? ((NSString)rawPlaylist["Playlist Persistent ID"]).Content : null;
                var playlist = new ITPlaylist(((NSString)rawPlaylist["Name"]).Content, persistentID);
                if (rawPlaylist.ContainsKey("Playlist Items"))
                {
                    foreach (NSDictionary entry in (NSArray)rawPlaylist["Playlist Items"])
                        playlist.Entries.Add(new ITTrack(((NSNumber)entry["Track ID"]).ToInt(), playlist));
                }
                Playlists.Add(playlist);
            }
        }
    }
}
