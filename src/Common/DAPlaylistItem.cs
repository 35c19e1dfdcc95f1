using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DupeAway.Back_End;

namespace DupeAway.Common
{
    /// <summary>
    /// One user playlist of the library with its entries and their duplicate groups.
    /// </summary>
    public class DAPlaylistItem
    {
        public string PlaylistTitle { get; private set; }
        public List<DATrackItem> TrackItemList { get; private set; }
        public Dictionary<string, List<DATrackItem>> DupeGroups { get; private set; }

        /// <summary>
        /// One copy per group stays, so each group of n entries holds n - 1 dupes.
        /// </summary>
        public int DupeCount
        {
            get { return DupeGroups.Sum(kvp => kvp.Value.Count) - DupeGroups.Count; }
        }

        /// <summary>
        /// Each entry gets its own track item, so the same track listed twice can be marked once.
        /// An entry whose track the library lacks is left out. Needs the library to be loaded.
        /// </summary>
        public DAPlaylistItem(string name, Dictionary<string, object> rawPlaylist)
        {
            PlaylistTitle = name;
            TrackItemList = new List<DATrackItem>();
            DupeGroups = new Dictionary<string, List<DATrackItem>>();

            var entries = rawPlaylist.ContainsKey("Playlist Items") ? (ArrayList)rawPlaylist["Playlist Items"] : new ArrayList();
            int position = 0;
            foreach (Dictionary<string, object> entry in entries)
            {
                position++;
                var rawTrack = DADatabaseManager.getTrackRawDictForTrackID(Convert.ToInt32(entry["Track ID"]).ToString());
                if (rawTrack != null)
                {
                    TrackItemList.Add(new DATrackItem(rawTrack) { PlaylistIndex = position, PlaylistTitle = name });
                }
            }
        }

        /// <summary>
        /// Groups and auto-marks the entries as the library's duplicates are.
        /// </summary>
        public void LoadDupeGroups()
        {
            DupeGroups = DADatabaseManager.GetDuplicateTrackGroups(TrackItemList);
        }
    }
}
