/*
 * Writes a small library file, parses it with iTuneXMLParser, and checks the parsed values, the
 * DATrackItem built from them, its file checks and delete marks, and the duplicate and ranking
 * rules that follow Settings.Default. xUnit builds a new instance for every test, so each test
 * gets a fresh folder and library, and deleting a file in one test leaves the others alone. Tests
 * that change settings call Reload at their end so later tests see the saved values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DupeAway.Common;
using DupeAway.Properties;
using Xunit;

namespace DupeAway.Tests
{
    public class LibraryAnalysisTests
    {
        private readonly string _folder = LibraryXml.NewFolder();
        private readonly string _songPath;
        private readonly Dictionary<string, object> _library;

        /// <summary>
        /// Two copies of one song, an iCloud copy of it, and a track whose file is absent; the
        /// playlist Mix lists the first copy twice.
        /// </summary>
        public LibraryAnalysisTests()
        {
            // The two copies differ in size, 1000 against 1050 bytes, matching the Size each track
            // declares.
            _songPath = LibraryXml.MusicFile(_folder, "A Song.mp3", 1000);
            string copyPath = LibraryXml.MusicFile(_folder, "A Song 1.mp3", 1050);
            // Gone.mp3 is never written, so track 4 is the one whose file is absent; track 3 is
            // Remote with no Location.
            string xmlPath = LibraryXml.Write(_folder,
                LibraryXml.Track(1, "A Song", "File", _songPath, 1000)
                + LibraryXml.Track(2, "A Song", "File", copyPath, 1050)
                + LibraryXml.Track(3, "A Song", "Remote", null, 1000)
                + LibraryXml.Track(4, "Gone", "File", Path.Combine(_folder, "Gone.mp3"), 900),
                LibraryXml.Playlist("Library", "<key>Master</key><true/>", 1, 2, 3, 4),
                LibraryXml.Playlist("Mix", "", 1, 1, 4));
            _library = iTuneXMLParser.loadITunesMusicLibrary(xmlPath);
        }

        private DATrackItem TrackItem(string id)
        {
            // Tracks are keyed by their ID as a string, so callers pass "1" rather than 1.
            return new DATrackItem((Dictionary<string, object>)((Dictionary<string, object>)_library["Tracks"])[id]);
        }

        [Fact]
        public void ParserGivesPlainDictionariesListsAndValues()
        {
            var tracks = (Dictionary<string, object>)_library["Tracks"];
            // Track keys come back as strings and are sorted here because dictionary order is not
            // something to rely on.
            Assert.Equal(new[] { "1", "2", "3", "4" }, tracks.Keys.OrderBy(k => k));
            var song = (Dictionary<string, object>)tracks["1"];
            // Size is read through Convert so the check holds whatever integer type the parser
            // uses.
            Assert.Equal(1000, Convert.ToInt32(song["Size"]));
            Assert.Equal("A Song", song["Name"]);
            // Dates parse to DateTime; comparing in UTC keeps the test independent of the
            // machine's time zone.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), ((DateTime)song["Date Added"]).ToUniversalTime());

            var playlists = (ArrayList)_library["Playlists"];
            // The empty true element becomes the boolean true.
            Assert.Equal(true, ((Dictionary<string, object>)playlists[0])["Master"]);
            var mixItems = (ArrayList)((Dictionary<string, object>)playlists[1])["Playlist Items"];
            // Repeated entries survive parsing: track 1 stays listed twice, in order, followed by
            // 4.
            Assert.Equal(new[] { 1, 1, 4 }, mixItems.Cast<Dictionary<string, object>>().Select(i => Convert.ToInt32(i["Track ID"])));
        }

        [Fact]
        public void TrackTakesTheLibraryValuesAndTheLocalPathOfItsFile()
        {
            var track = TrackItem("1");

            Assert.Equal(1, track.trackID);
            Assert.Equal("A Song", track.Name);
            Assert.Equal("The Band", track.Artist);
            Assert.Equal("First", track.Album);
            Assert.Equal(1000, track.Size);
            Assert.Equal(201000, track.Duration);
            Assert.Equal(new DateTime(2021, 6, 7, 8, 9, 10, DateTimeKind.Utc), track.PlayedDate.ToUniversalTime());
            // The written Play Count equals the track ID, so track 1 has 1.
            Assert.Equal(1, track.PlayedCount);
            Assert.Equal(80, track.Rating);
            Assert.Equal(DATrackItem.ITTrackType.File, track.TrackType);
            // Location is the plain local path, not the file URL with %20 that the library file
            // stores.
            Assert.Equal(_songPath, track.Location);
            // A newly built track starts marked keep.
            Assert.Equal(DATrackItem.DA_ActionStatus.keep, track.ActionStatus);
        }

        [Fact]
        public void OnlyAFileTrackWithoutItsFileIsMissing()
        {
            var song = TrackItem("1");
            var iCloudCopy = TrackItem("3");

            Assert.False(song.IsMissingTrackFile);
            Assert.True(TrackItem("4").IsMissingTrackFile);
            Assert.Equal(DATrackItem.ITTrackType.Remote, iCloudCopy.TrackType);
            // The iCloud copy has a Remote type and no Location, and is not reported as absent.
            Assert.False(iCloudCopy.IsMissingTrackFile);

            // Deleting the file after the track was built flips the result, so the check looks at
            // the disk when it is called.
            File.Delete(_songPath);
            Assert.True(song.IsMissingTrackFile);
            song.ActionStatus = DATrackItem.DA_ActionStatus.deleted;
            // A track already marked deleted no longer reports its file as absent.
            Assert.False(song.IsMissingTrackFile);
        }

        [Fact]
        public void AbandonedFileIsMatchedByTheTrackThatPointsAtIt()
        {
            var song = TrackItem("1");

            // The upper-cased path still matches, so the comparison ignores case.
            Assert.True(song.LocationIsSameAsFileInfo(new FileInfo(_songPath.ToUpperInvariant())));
            Assert.False(song.LocationIsSameAsFileInfo(new FileInfo(Path.Combine(_folder, "A Song 1.mp3"))));
            // A Remote track has no location, so it matches no file.
            Assert.False(TrackItem("3").LocationIsSameAsFileInfo(new FileInfo(_songPath)));
        }

        [Fact]
        public void AutoMarkAgreesWithTheDeleteMarkAndLeavesADeletedTrackDeleted()
        {
            var track = TrackItem("2");

            track.IsAutoMarkedForDeletion = true;
            // Setting the auto mark turns on WillDelete.
            Assert.True(track.WillDelete);
            track.IsAutoMarkedForDeletion = false;
            // Clearing the auto mark puts the status back to keep.
            Assert.Equal(DATrackItem.DA_ActionStatus.keep, track.ActionStatus);

            track.ActionStatus = DATrackItem.DA_ActionStatus.deleted;
            track.IsAutoMarkedForDeletion = true;
            // Once a track is deleted, setting the auto mark leaves it at deleted.
            Assert.Equal(DATrackItem.DA_ActionStatus.deleted, track.ActionStatus);
        }

        private static DATrackItem FileTrack(string fileName, int size)
        {
            // Gives just a size and a file URL, enough for the duplicate check.
            return new DATrackItem(new Dictionary<string, object> { { "Size", size }, { "Location", "file://localhost/music/" + fileName } });
        }

        [Fact]
        public void DuplicatesFollowTheExtensionAndSizeSettings()
        {
            Settings.Default.PrefExtension = false;
            Settings.Default.ChkFileSize = false;
            // With both checks off, different extensions and sizes still count as duplicates.
            Assert.True(DATrackItem.IsDuplicateTrack(FileTrack("a.mp3", 1000), FileTrack("a.m4a", 5000)));

            Settings.Default.PrefExtension = true;
            // The extension check compares extensions without regard to case: mp3 and MP3 agree,
            // mp3 and m4a do not.
            Assert.False(DATrackItem.IsDuplicateTrack(FileTrack("a.mp3", 1000), FileTrack("a.m4a", 1000)));
            Assert.True(DATrackItem.IsDuplicateTrack(FileTrack("a.mp3", 1000), FileTrack("b.MP3", 1000)));

            Settings.Default.ChkFileSize = true;
            Settings.Default.prefFilterExactSize = true;
            // Exact-size mode rejects a one-byte difference.
            Assert.False(DATrackItem.IsDuplicateTrack(FileTrack("a.mp3", 1000), FileTrack("b.mp3", 1001)));

            Settings.Default.prefFilterExactSize = false;
            // With exact size off, a 100-byte gap with the second track larger is accepted, but a
            // 200-byte gap with the first track larger is not.
            Assert.True(DATrackItem.IsDuplicateTrack(FileTrack("a.mp3", 1000), FileTrack("b.mp3", 1100)));
            Assert.False(DATrackItem.IsDuplicateTrack(FileTrack("a.mp3", 1200), FileTrack("b.mp3", 1000)));

            // Reload drops the unsaved changes so later tests see the stored settings.
            Settings.Default.Reload();
        }

        [Fact]
        public void KeepCriteriaAreRankedByTheSavedIndexes()
        {
            // A lower saved index ranks earlier: 0 puts local-versus-iCloud first and 8 puts best
            // quality last.
            Settings.Default.PrefsIndexLocalVsRemote = 0;
            Settings.Default.PrefsIndexBestQuality = 8;

            var ranking = DATrackPreferences.Preference.Select(p => p.Name).ToList();

            Assert.Equal(DATrackPreferences.LocalVsICloud, ranking.First());
            Assert.Equal(DATrackPreferences.MostRecentlyAdded, ranking[1]);
            Assert.Equal(DATrackPreferences.BestQuality, ranking.Last());
            Settings.Default.Reload();
        }
    }
}
