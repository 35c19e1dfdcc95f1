/*
 * Runs track actions against the player through iTunesLib. The fixture writes a two-track library
 * and sets ITUNES_LIBRARY_XML to its path before any test reaches the player. Each test then
 * builds a DATrackItem by hand, calls ExecuteAction, and checks the player's library and playlists
 * and the disk. ExecuteAction returns whether the action succeeded, and only on success does the
 * mark change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DupeAway.Common;
using iTunesLib;
using Xunit;

namespace DupeAway.Tests
{
    /// <summary>
    /// The library the iTunes stand-in serves. The player is reached once per process, so the
    /// tests that change its library share this one and each uses tracks of its own.
    /// </summary>
    public class PlayerLibraryFixture
    {
        public readonly string Folder = LibraryXml.NewFolder();
        public readonly string DupePath;
        public readonly string PlaylistSongPath;

        public PlayerLibraryFixture()
        {
            DupePath = LibraryXml.MusicFile(Folder, "Dupe.mp3", 100);
            PlaylistSongPath = LibraryXml.MusicFile(Folder, "Listed Twice.mp3", 100);
            string xmlPath = LibraryXml.Write(Folder,
                LibraryXml.Track(10, "Dupe", "File", DupePath, 100)
                + LibraryXml.Track(11, "Listed Twice", "File", PlaylistSongPath, 100),
                LibraryXml.Playlist("Library", "<key>Master</key><true/>", 10, 11),
                LibraryXml.Playlist("Mix", "", 11, 10, 11));
            // Set in the constructor so the path is in place before the first test in the class
            // reaches the player.
            Environment.SetEnvironmentVariable("ITUNES_LIBRARY_XML", xmlPath);
        }

        public static List<int> TrackIDs(IITPlaylist playlist)
        {
            // OfType keeps only IITTrack entries and yields their database IDs in playlist order,
            // with repeats kept.
            return playlist.Tracks.OfType<IITTrack>().Select(t => t.TrackDatabaseID).ToList();
        }

        public static List<int> LibraryTrackIDs()
        {
            return TrackIDs(DAITunesUtilities.ITunesApplication.LibraryPlaylist);
        }
    }

    public class TrackActionTests : IClassFixture<PlayerLibraryFixture>
    {
        private readonly PlayerLibraryFixture _player;

        public TrackActionTests(PlayerLibraryFixture player)
        {
            _player = player;
        }

        private static DATrackItem LibraryTrack(int id, string path)
        {
            // Only ID, type and file URL are given, which is enough for these actions.
            return new DATrackItem(new Dictionary<string, object>
            {
                { "Track ID", id }, { "Track Type", "File" }, { "Location", LibraryXml.FileURL(path) }
            });
        }

        private DATrackItem AbandonedFile(string name, DATrackItem.DA_ActionStatus mark)
        {
            // Built from a FileInfo rather than a library dictionary, so it stands for a file that
            // no track points at; a 10-byte file is written first.
            return new DATrackItem(new FileInfo(LibraryXml.MusicFile(_player.Folder, name, 10))) { ActionStatus = mark };
        }

        [Fact]
        public void MarkedDupeLeavesTheLibraryAndTheDisk()
        {
            var dupe = LibraryTrack(10, _player.DupePath);
            dupe.ActionStatus = DATrackItem.DA_ActionStatus.willDelete;

            Assert.True(dupe.ExecuteAction());

            // A successful delete moves the mark to deleted, takes the track out of the library
            // and removes its file from the disk.
            Assert.Equal(DATrackItem.DA_ActionStatus.deleted, dupe.ActionStatus);
            Assert.DoesNotContain(10, PlayerLibraryFixture.LibraryTrackIDs());
            Assert.False(File.Exists(_player.DupePath));
        }

        [Fact]
        public void MarkedPlaylistEntryLeavesOnlyItsPlaylist()
        {
            var entry = LibraryTrack(11, _player.PlaylistSongPath);
            entry.PlaylistTitle = "Mix";
            entry.ActionStatus = DATrackItem.DA_ActionStatus.willDelete;

            Assert.True(entry.ExecuteAction());

            // Mix lists track 11 twice; removing the entry leaves exactly one, while the track
            // stays in the library and on disk.
            Assert.Equal(1, PlayerLibraryFixture.TrackIDs(DAITunesUtilities.GetIITPlaylistWithName("Mix")).Count(id => id == 11));
            Assert.Contains(11, PlayerLibraryFixture.LibraryTrackIDs());
            Assert.True(File.Exists(_player.PlaylistSongPath));
        }

        [Fact]
        public void AbandonedFileMarkedForDeletionLeavesTheDisk()
        {
            var file = AbandonedFile("Abandoned.mp3", DATrackItem.DA_ActionStatus.willDelete);

            Assert.True(file.ExecuteAction());

            Assert.False(File.Exists(file.Location));
        }

        [Fact]
        public void AbandonedFileMarkedForImportJoinsTheLibrary()
        {
            var file = AbandonedFile("Imported.mp3", DATrackItem.DA_ActionStatus.willImport);
            // The count is taken before the import so the assertion does not depend on what other
            // tests removed or added.
            int tracksBefore = PlayerLibraryFixture.LibraryTrackIDs().Count;

            Assert.True(file.ExecuteAction());

            Assert.Equal(tracksBefore + 1, PlayerLibraryFixture.LibraryTrackIDs().Count);
            // A completed import also ends marked deleted, while the file stays where it was.
            Assert.Equal(DATrackItem.DA_ActionStatus.deleted, file.ActionStatus);
            Assert.True(File.Exists(file.Location));
        }

        [Fact]
        public void FailedActionKeepsItsMark()
        {
            var file = AbandonedFile("Already Gone.mp3", DATrackItem.DA_ActionStatus.willDelete);
            // Removing the file first makes the delete fail, so ExecuteAction returns false and
            // the mark stays willDelete.
            File.Delete(file.Location);

            Assert.False(file.ExecuteAction());
            Assert.Equal(DATrackItem.DA_ActionStatus.willDelete, file.ActionStatus);

            // An unchanged mark has no action to carry out, so ExecuteAction returns false.
            file.ActionStatus = DATrackItem.DA_ActionStatus.unchanged;
            Assert.False(file.ExecuteAction());

            var entry = LibraryTrack(11, _player.PlaylistSongPath);
            // A playlist name the player does not have makes the entry removal fail and leaves the
            // mark at willDelete.
            entry.PlaylistTitle = "No Such Playlist";
            entry.ActionStatus = DATrackItem.DA_ActionStatus.willDelete;
            Assert.False(entry.ExecuteAction());
            Assert.Equal(DATrackItem.DA_ActionStatus.willDelete, entry.ActionStatus);
        }
    }
}
