/*
 * Locates the iTunes music library XML file and drives the iTunes COM application to look up
 * playlists and delete tracks. One iTunes application object is created lazily and shared by the
 * static members through ITunesApplication. The library path is cached in a static field and
 * mirrored in the saved settings. The path search tries the saved setting, then the user's and the
 * shared Music folders, then asks iTunes itself; if all fail, it returns an empty path and queues
 * a dialog on the UI thread. Playlist lookup by name logs errors and returns null, which
 * DeleteTrackInPlaylist turns into an exception.
 */
using System;
using System.Linq;
using iTunesLib;
using DupeAway.Properties;
using System.Windows;
using System.IO;

namespace DupeAway.Common
{
    public class DAITunesUtilities
    {
        private static iTunesLib.iTunesApp _iTunesApplication;
        /// <summary>
        /// Last path resolved by GetITunesMusicLibraryXMLPath, or an empty string after a failed
        /// search.
        /// </summary>
        private static string _iTunesLibraryXmlPath;

        public static iTunesLib.iTunesApp ITunesApplication
        {
            get
            {
                // Creation is retried on every read while the field is null, so this getter can
                // still return null when iTunes cannot be started; callers must cope with that.
                if (_iTunesApplication == null)
                {
                    InitializeiTunesInterfaceIfNeeded();
                }
                return _iTunesApplication;
            }
        }

        public static string GetITunesMusicLibraryXMLPath()
        {
            // The cached path is reused only while its file still exists and the saved setting
            // still names it. An empty cache from a failed search makes every call search again.
            if (!string.IsNullOrEmpty(_iTunesLibraryXmlPath) && File.Exists(_iTunesLibraryXmlPath) && _iTunesLibraryXmlPath == Settings.Default.itunesXMLFilePath)
            { return _iTunesLibraryXmlPath; }
            string externalMusicLibraryPath = DupeAway.Properties.Settings.Default.itunesXMLFilePath;
            // A saved path is used as it stands when its file exists; otherwise the fallback
            // search below runs and, on success, replaces the setting.
            if (string.IsNullOrEmpty(externalMusicLibraryPath) || !File.Exists(externalMusicLibraryPath))
            {
                // Path.Combine joins this onto the Music folder, and Windows file calls accept the
                // forward slash as a separator, so File.Exists can test the result directly.
                string iTunesMusicLibraryFilename = "iTunes/iTunes Music Library.xml";
                externalMusicLibraryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), iTunesMusicLibraryFilename);
                bool pathValid = File.Exists(externalMusicLibraryPath);

                if (!pathValid)
                {
                    externalMusicLibraryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonMusic), iTunesMusicLibraryFilename);
                    pathValid = File.Exists(externalMusicLibraryPath);
                }

                if (!pathValid)
                {
                    try
                    {
                        // Asking iTunes starts the COM application; if it cannot be created the
                        // property returns null, this access throws, and the catch shows a message
                        // box before the dialog below is also queued.
                        externalMusicLibraryPath = ITunesApplication.LibraryXMLPath;
                        pathValid = File.Exists(externalMusicLibraryPath);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                        MessageBox.Show("Unable to locate your iTunes Music Library.xml file.  Please ensure that iTunes is properly installed and set this file location manually from the preferences menu.");
                    }
                }

                if (pathValid)
                {
                    // Persisting the found path lets the next call's cache check succeed without
                    // searching again.
                    DupeAway.Properties.Settings.Default.itunesXMLFilePath = externalMusicLibraryPath;
                    DupeAway.Properties.Settings.Default.Save();
                }
                else
                {
                    externalMusicLibraryPath = "";

                    // BeginInvoke queues the dialog on the UI dispatcher and returns at once, so
                    // this method returns the empty path without waiting for the user, even when
                    // called off the UI thread.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // Use the current windows as the owner of the modal dialog box
                        var missingLibraryWindow = new MusicLibraryNotFoundWindow()
                        {
                            Owner = System.Windows.Application.Current.MainWindow
                        };

                        missingLibraryWindow.ShowDialog();
                    }));
                }

            }
            _iTunesLibraryXmlPath = externalMusicLibraryPath;
            return _iTunesLibraryXmlPath;
        }

        private static bool InitializeiTunesInterfaceIfNeeded()
        {
            bool firstTimeOpening = false;
            // Creation is tried once per call. A failure is written to the console and leaves the
            // object null, so the caller's own error handling runs.
            if (_iTunesApplication == null)
            {
                try
                {
                    _iTunesApplication = new iTunesApp();
                    _iTunesApplication.ForceToForegroundOnDialog = true;
                    firstTimeOpening = true;
                }
                catch (Exception x)
                {
                    Console.WriteLine(x.ToString());
                }
            }

            // True only when this call created the object; false both when it already existed and
            // when creation failed.
            return firstTimeOpening;
        }

        public static iTunesLib.IITPlaylist GetIITPlaylistWithName(string playlistName)
        {
            try
            {
                // Any failure here, including a null application, is logged and turned into null
                // for the caller.
                return ITunesApplication.LibrarySource.Playlists[playlistName];
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return null;
        }


        private IITPlaylist GetTargetIITPlaylistByPersistentID(string playlistPID)
        {
            var iTunesApp = new iTunesLib.iTunesApp();
            if (playlistPID == null)
            {
                return null;
            }

            if (string.IsNullOrEmpty(playlistPID) == true)
            {
                return null;
            }

            // The persistent ID is read as 16 hex digits split into two 32-bit halves:
            // "0000000A0000001F" gives high 10 and low 31. Halves above 7FFFFFFF parse as negative
            // ints, so FFFFFFFF becomes -1. Strings shorter than 16 characters make Substring
            // throw before the try below is reached.
            int playlistIDHigh = int.Parse(playlistPID.Substring(0, 8), System.Globalization.NumberStyles.HexNumber);
            int playlistIDLow = int.Parse(playlistPID.Substring(8, 8), System.Globalization.NumberStyles.HexNumber);
            IITPlaylistCollection playlists = iTunesApp.LibrarySource.Playlists;
            IITPlaylist playlist = null;
            try
            {
                playlist = playlists.get_ItemByPersistentID(playlistIDHigh, playlistIDLow);
            }
            catch (System.Exception)
            {
                playlist = null;
            }
            if (playlist == null)
            {
                return null;
            }

            return playlist;
        }

        public static void DeleteTracksWithTrackIDFromITunesLibrary(long trackID)
        {
            var iTunesTracks = ITunesApplication.LibraryPlaylist.Tracks;

            // OfType keeps only file or CD tracks, so other track kinds with the same database ID
            // are left alone; every matching entry in the library playlist is deleted, and errors
            // are not caught here.
            var tracksToDelete = from track in iTunesTracks.OfType<IITFileOrCDTrack>() where track.TrackDatabaseID == trackID select track;

            foreach (var t in tracksToDelete)
            {
                t.Delete();
            }
        }

        public static void DeleteTrackInPlaylist(DATrackItem ti, string playlistName)
        {
            var targetPlaylist = GetIITPlaylistWithName(playlistName);
            if (targetPlaylist == null)
            {
                // Unlike the lookup, a missing playlist is treated here as an error for the caller
                // rather than as nothing to delete.
                throw new InvalidOperationException("No playlist named " + playlistName + " was found.");
            }
            var itunesPlaylistTracks = targetPlaylist.Tracks;

            // Tracks are matched by database ID within the named playlist only. Entries of one
            // track are alike, so one marked entry removes one of them.
            var tracksToDelete = (from track in itunesPlaylistTracks.OfType<IITTrack>() where track.TrackDatabaseID == ti.trackID select track).Take(1);

            foreach (var t in tracksToDelete)
            {
                t.Delete();
            }
        }

    }

}
