/*
 * Decides which of two duplicate tracks the user's ranked criteria favour. Preference builds, on
 * first read, a static list of nine criteria whose order comes from saved settings indices, and
 * caches it for all later reads. getPreferenceForDeleteTrack first favours a track whose file
 * exists. It then walks that cached list in order and lets the first criterion on which the tracks
 * differ decide, returning t2 when none does. The Local Vs iCloud criterion also reads a static
 * setting on the preference control.
 */
using DupeAway.Common;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using System.Collections.Generic;

namespace DupeAway
{
    public class DATrackPreferences
    {
        /// <summary>
        /// Cache for Preference; stays null until the first read, after which the same collection
        /// is returned every time.
        /// </summary>
        private static ObservableCollection<DATrackPreferences> _Preference;

        /// <summary>
        /// Rank of this criterion; lower values sort earlier and are checked first in
        /// getPreferenceForDeleteTrack.
        /// </summary>
        public int orderNumber { get; set; }
        public string Name { get; set; }
        
        /// <summary>
        /// Name holds one of these values. The switch in getPreferenceForDeleteTrack matches on
        /// them, so a Name outside this set matches no case and is skipped.
        /// </summary>
        public const string BestQuality             = "Best Quality";
        public const string MostRecentlyAdded       = "Most Recently Added";
        public const string MostRecentlyPlayed      = "Most Recently Played";
        public const string HighestPlayCount        = "Highest Play Count";
        public const string HighestStarRating       = "Highest Star Rating";
        public const string LargestFileSize         = "Largest File Size";
        public const string LongestDuration         = "Longest Duration";
        public const string ReferenceCountInPlaylists = "Playlist Reference Count";
        public const string LocalVsICloud = "Local Vs iCloud";

        public static ObservableCollection<DATrackPreferences> Preference
        {
            get
            {
                // Built only on this first read, so settings indices changed later are not picked
                // up by this getter.
                if (_Preference == null)
                {
                    ObservableCollection<DATrackPreferences> ts = new ObservableCollection<DATrackPreferences>();

                    List<DATrackPreferences> tempList = new List<DATrackPreferences>();
                    // Each criterion's position comes from its own saved settings index; the
                    // values are not checked for range or uniqueness.
                    tempList.Add(new DATrackPreferences { orderNumber = Properties.Settings.Default.PrefsIndexBestQuality, Name = DATrackPreferences.BestQuality });
                    tempList.Add(new DATrackPreferences { orderNumber = Properties.Settings.Default.PrefsIndexMostRecentlyAdded, Name = DATrackPreferences.MostRecentlyAdded});
                    tempList.Add(new DATrackPreferences { orderNumber = Properties.Settings.Default.PrefsIndexMostRecentlyPlayed, Name = DATrackPreferences.MostRecentlyPlayed });
                    tempList.Add(new DATrackPreferences { orderNumber = Properties.Settings.Default.PrefsIndexHighestPlayCount, Name = DATrackPreferences.HighestPlayCount });
                    tempList.Add(new DATrackPreferences { orderNumber = Properties.Settings.Default.PrefsIndexHighestStarRating, Name = DATrackPreferences.HighestStarRating });
                    tempList.Add(new DATrackPreferences { orderNumber = Properties.Settings.Default.PrefsIndexLargestFileSize, Name = DATrackPreferences.LargestFileSize });
                    tempList.Add(new DATrackPreferences { orderNumber = Properties.Settings.Default.PrefsIndexLongestDuration, Name = DATrackPreferences.LongestDuration });
                    tempList.Add(new DATrackPreferences { orderNumber = Properties.Settings.Default.PrefsIndexReferenceCount, Name = DATrackPreferences.ReferenceCountInPlaylists });
                    tempList.Add(new DATrackPreferences { orderNumber = Properties.Settings.Default.PrefsIndexLocalVsRemote, Name = DATrackPreferences.LocalVsICloud });

                    // sort it
                    tempList = tempList.OrderBy(a => a.orderNumber).ToList();
                    
                    // OrderBy is a stable sort, so criteria with equal saved indices keep the Add
                    // order above; for example two zeros put Best Quality ahead of Most Recently
                    // Added.
                    foreach (DATrackPreferences t in tempList)
                    {
                        ts.Add(t);
                    }

                    _Preference = ts;
                }

                return _Preference;
            }

        }

        /// <summary>
        /// Neither argument is checked for null. When both files are missing, t1 is returned
        /// because t2 is tested first.
        /// </summary>
        public static DATrackItem getPreferenceForDeleteTrack(DATrackItem t1, DATrackItem t2)
        {
            // Returned when every criterion ties or none applies, so ties favour the second
            // argument.
            DATrackItem ret = t2;
            
            // These checks run before the user's ranking, so no criterion can keep a copy whose
            // file is missing over one whose file exists.
            if (t2.IsMissingTrackFile)
                return t1;
            // Reached only when t2's file exists, so a missing t1 always loses to it.
            if (t1.IsMissingTrackFile)
                return t2;
           
            // Criteria are visited in ranked order and the first one that selects a track ends the
            // loop. A ranked criterion selects as soon as the two tracks differ on it, picking the one
            // with the larger value; on equal values it falls through to the next one.
            foreach (DATrackPreferences p in DATrackPreferences.Preference)
            {
                switch (p.Name)
                { 
                    // Each case compares one field; for example playlist reference counts of 4 and
                    // 2 pick t1 at once, and lower-ranked criteria are never consulted.
                    case DATrackPreferences.ReferenceCountInPlaylists:
                        if (t1.playlistReferenceCount != t2.playlistReferenceCount)
                        {
                            ret = t1.playlistReferenceCount > t2.playlistReferenceCount ? t1 : t2;
                            return ret;
                        }
                        break;

                    // Best Quality compares Size, the same field as Largest File Size, so
                    // whichever of the two ranks higher decides and the lower one can only tie
                    // again.
                    case DATrackPreferences.BestQuality:
                        if (t1.Size != t2.Size)
                        {
                            ret = t1.Size > t2.Size ? t1 : t2;
                            return ret;
                        }
                        break;

                    case DATrackPreferences.MostRecentlyAdded:
                        // A later DateAdded wins; equal dates fall through to the next ranked
                        // criterion.
                        if (t1.DateAdded != t2.DateAdded)
                        {
                            ret = t1.DateAdded > t2.DateAdded ? t1 : t2;
                            return ret;
                        }
                        break;

                    case DATrackPreferences.MostRecentlyPlayed:
                        // The later last-played date wins, with the same fall-through on equal
                        // values.
                        if (t1.PlayedDate != t2.PlayedDate)
                        {
                            ret = t1.PlayedDate > t2.PlayedDate ? t1 : t2;
                            return ret;
                        }
                        break;

                    case DATrackPreferences.HighestPlayCount:
                        if (t1.PlayedCount != t2.PlayedCount)
                        {
                            ret = t1.PlayedCount > t2.PlayedCount ? t1 : t2;
                            return ret;
                        }
                        break;
                    
                    case DATrackPreferences.HighestStarRating:
                        if (t1.Rating != t2.Rating)
                        {
                            ret = t1.Rating > t2.Rating ? t1 : t2;
                            return ret;
                        }
                        break;

                    case DATrackPreferences.LongestDuration:
                        if (t1.Duration != t2.Duration)
                        {
                            ret = t1.Duration > t2.Duration ? t1 : t2;
                            return ret;
                        }
                        break;

                    // Same comparison as Best Quality; it decides only when ranked above it.
                    case DATrackPreferences.LargestFileSize:
                        if (t1.Size != t2.Size)
                        {
                            ret = t1.Size > t2.Size ? t1 : t2;
                            return ret;
                        }
                        break;

                    case DATrackPreferences.LocalVsICloud:
                        // Applies only to one Remote and one File track; two of the same type, or
                        // any other type, fall through to the next criterion.
                        if (t1.TrackType == DATrackItem.ITTrackType.Remote && t2.TrackType == DATrackItem.ITTrackType.File
                            || t2.TrackType == DATrackItem.ITTrackType.Remote && t1.TrackType == DATrackItem.ITTrackType.File
                            )
                        {
                            
                            // The user's Keep Local or Keep Remote choice picks the File or Remote
                            // track; any other value leaves this switch and the outer break moves
                            // on to the next criterion.
                            switch(DupeAway.Main_Controls.DAPreferenceControl.ICloudVsLocalPref)
                            {
                                case DupeAway.Main_Controls.DAPreferenceControl.DAICloudVsLocalPref.KeepLocal:
                                    if (t1.TrackType == DATrackItem.ITTrackType.File)
                                        ret = t1;
                                    else
                                        ret = t2;
                                    return ret;

                                case DupeAway.Main_Controls.DAPreferenceControl.DAICloudVsLocalPref.KeepRemote:
                                    if (t1.TrackType == DATrackItem.ITTrackType.Remote)
                                        ret = t1;
                                    else
                                        ret = t2;
                                    return ret;

                            }
                        }

                        break;

                }
            }
            // Reached when the loop finds no difference, returning the default t2.
            return ret;
        }

       
    }
}
