using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using DupeAway.Main_Controls;
using DupeAway.Properties;

namespace DupeAway.Common
{
    /// <summary>
    /// One track of the library, one entry of a playlist, or one music file on disk that no track
    /// points at (an abandoned file), with what is to be done with it.
    /// </summary>
    public class DATrackItem : INotifyPropertyChanged
    {
        public enum DA_ActionStatus { keep, willDelete, deleted, willImport, unchanged }

        /// <summary>
        /// The values the library's "Track Type" takes; Remote is an iCloud copy.
        /// </summary>
        public enum ITTrackType { File, URL, Remote }

        /// <summary>
        /// Sizes within this share of the larger one count as similar.
        /// </summary>
        private const double SimilarSizeTolerance = 0.1;

        private const string FileURLPrefix = "file://localhost";

        private readonly bool _isAbandonedFile;
        private DA_ActionStatus _actionStatus = DA_ActionStatus.keep;

        public event PropertyChangedEventHandler PropertyChanged;

        public int trackID { get; private set; }
        public string Name { get; private set; }
        public string Artist { get; private set; }
        public string Album { get; private set; }
        public int Size { get; private set; }
        public int Duration { get; private set; }
        public DateTime DateAdded { get; private set; }
        public DateTime PlayedDate { get; private set; }
        public int PlayedCount { get; private set; }
        public int Rating { get; private set; }
        public ITTrackType TrackType { get; private set; }
        public string Location { get; private set; }

        public int playlistReferenceCount { get; set; }
        public bool HasPlaylistDupe { get; set; }

        /// <summary>
        /// For a playlist entry: its 1-based position and its playlist's title (null otherwise).
        /// </summary>
        public int PlaylistIndex { get; set; }
        public string PlaylistTitle { get; set; }

        /// <summary>
        /// A key the track lacks leaves the default value.
        /// </summary>
        public DATrackItem(Dictionary<string, object> rawTrack)
        {
            trackID = Convert.ToInt32(RawValue(rawTrack, "Track ID"));
            Name = (string)RawValue(rawTrack, "Name");
            Artist = (string)RawValue(rawTrack, "Artist");
            Album = (string)RawValue(rawTrack, "Album");
            Size = Convert.ToInt32(RawValue(rawTrack, "Size"));
            Duration = Convert.ToInt32(RawValue(rawTrack, "Total Time"));
            DateAdded = Convert.ToDateTime(RawValue(rawTrack, "Date Added"));
            PlayedDate = Convert.ToDateTime(RawValue(rawTrack, "Play Date UTC"));
            PlayedCount = Convert.ToInt32(RawValue(rawTrack, "Play Count"));
            Rating = Convert.ToInt32(RawValue(rawTrack, "Rating"));

            var trackType = (string)RawValue(rawTrack, "Track Type");
            if (trackType != null)
                TrackType = (ITTrackType)Enum.Parse(typeof(ITTrackType), trackType);

            var location = (string)RawValue(rawTrack, "Location");
            if (location != null)
                Location = LocalPathFromFileURL(location);
        }

        /// <summary>
        /// An abandoned file starts unchanged, which the view shows as Ignore.
        /// </summary>
        public DATrackItem(FileInfo file)
        {
            _isAbandonedFile = true;
            Name = file.Name;
            Location = file.FullName;
            Size = (int)file.Length;
            _actionStatus = DA_ActionStatus.unchanged;
        }

        private static object RawValue(Dictionary<string, object> rawTrack, string key)
        {
            object value;
            rawTrack.TryGetValue(key, out value);
            return value;
        }

        /// <summary>
        /// "file://localhost/C:/Music/A%20B.mp3" names C:\Music\A B.mp3 on Windows; without a drive
        /// letter, "file://localhost/music/B.mp3" names /music/B.mp3.
        /// </summary>
        private static string LocalPathFromFileURL(string url)
        {
            string path = Uri.UnescapeDataString(url.StartsWith(FileURLPrefix) ? url.Substring(FileURLPrefix.Length) : url);
            if (path.Length > 2 && path[0] == '/' && path[2] == ':')
                path = path.Substring(1);
            return path.Replace('/', Path.DirectorySeparatorChar);
        }

        public DA_ActionStatus ActionStatus
        {
            get { return _actionStatus; }
            set
            {
                _actionStatus = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ActionStatus"));
            }
        }

        public bool WillDelete
        {
            get { return ActionStatus == DA_ActionStatus.willDelete; }
        }

        /// <summary>
        /// The same mark as WillDelete. A deleted track stays deleted.
        /// </summary>
        public bool IsAutoMarkedForDeletion
        {
            get { return WillDelete; }
            set
            {
                if (ActionStatus != DA_ActionStatus.deleted)
                    ActionStatus = value ? DA_ActionStatus.willDelete : DA_ActionStatus.keep;
            }
        }

        public bool IsMissingTrackFile
        {
            get { return TrackType == ITTrackType.File && ActionStatus != DA_ActionStatus.deleted && !File.Exists(Location); }
        }

        public string DuplicateKeyString
        {
            get
            {
                return DAPreferenceControl.DupeKeyTemplateString
                    .Replace("%title", Name)
                    .Replace("%artist", Artist)
                    .Replace("%album", Album);
            }
        }

        /// <summary>
        /// The caller has matched the keys already; this applies the saved extension and size
        /// rules.
        /// </summary>
        public static bool IsDuplicateTrack(DATrackItem t1, DATrackItem t2)
        {
            if (Settings.Default.PrefExtension
                && !string.Equals(Path.GetExtension(t1.Location), Path.GetExtension(t2.Location), StringComparison.OrdinalIgnoreCase))
                return false;

            if (Settings.Default.ChkFileSize)
            {
                if (Settings.Default.prefFilterExactSize)
                    return t1.Size == t2.Size;

                return Math.Abs(t1.Size - t2.Size) <= Math.Max(t1.Size, t2.Size) * SimilarSizeTolerance;
            }

            return true;
        }

        public bool LocationIsSameAsFileInfo(FileInfo file)
        {
            return string.Equals(Location, file.FullName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Carries out the track's mark. On success the track is deleted from its list; on failure
        /// it keeps its mark.
        /// </summary>
        public bool ExecuteAction()
        {
            try
            {
                switch (ActionStatus)
                {
                    case DA_ActionStatus.willImport:
                        ImportAbandonedTrackToItunes();
                        break;

                    case DA_ActionStatus.willDelete:
                        if (_isAbandonedFile)
                        {
                            DeleteAbandonedTrackFromLocation();
                        }
                        else if (PlaylistTitle != null)
                        {
                            // The entry leaves its playlist; the track stays in the library.
                            DAITunesUtilities.DeleteTrackInPlaylist(this, PlaylistTitle);
                        }
                        else
                        {
                            DAITunesUtilities.DeleteTracksWithTrackIDFromITunesLibrary(trackID);
                            if (File.Exists(Location))
                                File.Delete(Location);
                        }
                        break;

                    default:
                        return false;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return false;
            }

            ActionStatus = DA_ActionStatus.deleted;
            return true;
        }

        public void DeleteAbandonedTrackFromLocation()
        {
            // File.Delete passes over a missing file; a file already gone was not deleted here.
            if (!File.Exists(Location))
                throw new FileNotFoundException("The file to delete is gone.", Location);

            File.Delete(Location);
        }

        public void ImportAbandonedTrackToItunes()
        {
            DAITunesUtilities.ITunesApplication.LibraryPlaylist.AddFile(Location);
        }
    }
}
