/*
 * Reads the iTunes library XML once and caches four result sets in static fields: the library's
 * file tracks, tracks whose files are missing, groups of duplicate tracks with one keeper each,
 * and audio files on disk that the library does not list. StartAnalyzing sets the Loading state
 * and builds these sets on a new thread in a fixed order, posting progress text to the home
 * control. It then switches to Loaded. The raw parsed library stays in a static field, which later
 * lookups and the user-playlist scan read. The user toggles tracks with setUpdateKeepTrack and
 * acts on them with deletetracks, which ends by discarding the caches and starting a fresh
 * analysis.
 */
using System;
using System.IO;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using DupeAway.Common;
using DupeAway.Main_Controls.Home_Control;


namespace DupeAway.Back_End
{
    public class DADatabaseManager
    {
        /// <summary>
        /// Parsed library dictionary. Its "Tracks" entry maps track ID strings to track
        /// dictionaries, and "Playlists" is an ArrayList of playlist dictionaries. Only
        /// GetAllFileTracks assigns it, so code that indexes it needs that load to have run first.
        /// </summary>
        static Dictionary<string, object> iTunesMusicLibrary;
        
        /// <summary>
        /// Each cache is null until built; the getters and the analysis thread fill them, and
        /// ReloadAlltracks nulls some of them again.
        /// </summary>
        private static List<DATrackItem> _allFileTracks = null;
        private static List<DATrackItem> _missingTracks = null;
        private static List<DATrackItem> _abandonedTracks = null;
        private static Dictionary<string, List<DATrackItem>> _dupeTrackGroups = null;
        private static List<DAPlaylistItem> _userPlaylists = null;
        
        /// <summary>
        /// NotLoaded until StartAnalyzing, Loading while its thread runs, and Loaded once every
        /// result set is built.
        /// </summary>
        public enum DADatabaseLoadingState { NotLoaded = 0, Loading, Loaded };
        /// <summary>
        /// Static, so every manager instance and every reader shares one state.
        /// </summary>
        private static DADatabaseLoadingState _loadingState = DADatabaseLoadingState.NotLoaded;
        
        #region Shared Data
        
        /// <summary>
        /// Home control that receives the progress text and the state-change notifications for this
        /// analysis run.
        /// </summary>
        private DAHomeControl ctrl_home;
        
        /// <summary>
        /// The first read on any thread does the whole XML parse and track build; later reads
        /// return the cached list.
        /// </summary>
        public static List<DATrackItem> AllFileTracks
        {
            get
            {
                if (_allFileTracks == null)
                {
                    _allFileTracks = GetAllFileTracks();
                }
                
                return _allFileTracks;
            }
        }
        
        /// <summary>
        /// Building the list also sets IsAutoMarkedForDeletion on every missing-file track it adds,
        /// the same way the analysis thread does.
        /// </summary>
        public static List<DATrackItem> MissingTracks
        {
            get
            {
                if (_missingTracks == null)
                {
                    var missingTracks = new List<DATrackItem>();
                    
                    foreach (var x in AllFileTracks)
                    {
                        if (x.IsMissingTrackFile)
                        {
                            x.IsAutoMarkedForDeletion = true;
                            missingTracks.Add(x);
                        }
                    }
                    
                    _missingTracks = missingTracks;
                }
                
                return _missingTracks;
            }
        }
        
        public static List<DATrackItem> AbandonedTracks
        {
            get
            {
                if (_abandonedTracks == null)
                {
                    _abandonedTracks =  GetAbandonedTracksList();
                }
                
                return _abandonedTracks;
            }
        }
        
        /// <summary>
        /// Building the groups also auto-marks the losers in each group, because
        /// GetDuplicateTrackGroups does that before returning.
        /// </summary>
        public static Dictionary<string, List<DATrackItem>> DupeTrackGroups
        {
            get
            {
                if (_dupeTrackGroups == null)
                {
                    _dupeTrackGroups = GetDuplicateTrackGroups(AllFileTracks);
                }
                return _dupeTrackGroups;
            }
        }
        /// <summary>
        /// Unlike the other getters, this one never builds the list. It stays null until the
        /// analysis reaches LoadUserPlaylistsAndDupes, and after ReloadAlltracks it is null again
        /// until that step runs.
        /// </summary>
        public static List<DAPlaylistItem> UserPlaylists
        {
            get { return _userPlaylists; }
        }
        
        public static DADatabaseLoadingState LoadingState
        {
            get { return _loadingState; }
        }
        #endregion
        
        
        private static DADatabaseManager _sharedInstance = null;
        /// <summary>
        /// Holds the most recently constructed manager, or null before any has been created.
        /// </summary>
        public static DADatabaseManager SharedInstance
        {
            get { return _sharedInstance; }
        }
        
        /// <summary>
        /// Resets the shared state to NotLoaded but leaves the cached lists as they are.
        /// </summary>
        public DADatabaseManager(DAHomeControl homeCtrl)
        {
            _sharedInstance = this;
            ctrl_home = homeCtrl;
            _loadingState = DADatabaseLoadingState.NotLoaded;
        }
        
        /// <summary>
        /// The state switches to Loading and the control is notified before the thread starts, so
        /// the UI shows loading first. The Thread is created with default settings, so it is a
        /// foreground thread.
        /// </summary>
        public void StartAnalyzing()
        {
            ctrl_home.UpdateLoadingText("Analyzing music library...");
            _loadingState = DADatabaseLoadingState.Loading;
            ctrl_home.databaseLoadingChanged();
            
            var analyzeThread = new System.Threading.Thread(StartAnalyzingThreadStart);
            analyzeThread.Start();
        }
        
        /// <summary>
        /// Uses the saved setting first. If that is empty, it falls back to the folder that holds
        /// the library XML and saves that folder for later calls; for example, a library at
        /// D:\Music\Library.xml gives D:\Music. A failed save is only written to the console and
        /// the path is still returned. With neither source available, the empty setting value is
        /// returned.
        /// </summary>
        public static string GetAbandonedTracksPath()
        {
            string path = DupeAway.Properties.Settings.Default.itunesAbandonedFilePath;
            
            if(string.IsNullOrEmpty(path))
            {
                string itunesMusicLibraryPath = DAITunesUtilities.GetITunesMusicLibraryXMLPath();
                
                if(string.IsNullOrEmpty(itunesMusicLibraryPath) == false)
                {
                    path = Path.GetDirectoryName(itunesMusicLibraryPath);
                    DupeAway.Properties.Settings.Default.itunesAbandonedFilePath = path;
                    
                    try
                    {
                        DupeAway.Properties.Settings.Default.Save();
                    }
                    catch(Exception ex)
                    {
                        System.Console.WriteLine(ex.ToString());
                    }
                }
            }
            
            return path;
        }
        
        /// <summary>
        /// Runs on the analysis thread. AllFileTracks must come first, because it loads the raw
        /// library that the playlist step reads and the track list that the abandoned-file search
        /// compares against.
        /// </summary>
        private void StartAnalyzingThreadStart()
        {
            ctrl_home.UpdateLoadingText("Loading iTunes Music Library.xml...");
            List<DATrackItem> allTracks = AllFileTracks;
            
            ctrl_home.UpdateLoadingText("Checking for tracks missing files...");
            // The missing list and the dupe groups are assigned directly rather than through their
            // getters. ReloadAlltracks does not null those two fields, so a reload still
            // recomputes them here.
            _missingTracks = new List<DATrackItem>();
            
            foreach (var x in allTracks)
            {
                if (x.IsMissingTrackFile)
                {
                    x.IsAutoMarkedForDeletion = true;
                    _missingTracks.Add(x);
                }
            }

            ctrl_home.UpdateLoadingText("Compiling duplicate tracks groups...");
            _dupeTrackGroups = GetDuplicateTrackGroups(allTracks);
            
            ctrl_home.UpdateLoadingText("Searching for Abandoned Tracks...");
            // The getter builds the list only when the field is null; otherwise this assignment
            // keeps the cached list.
            _abandonedTracks = AbandonedTracks;
            
            ctrl_home.UpdateLoadingText("Analyzing playlists...");
            LoadUserPlaylistsAndDupes();
            
            ctrl_home.UpdateLoadingText("Finalizing...");
            // Loaded is set before the notification is queued, so the handler sees the final
            // state. The handler runs on the control's dispatcher thread.
            _loadingState = DADatabaseLoadingState.Loaded;
            ctrl_home.Dispatcher.BeginInvoke((Action)(()=>
            {
                ctrl_home.databaseLoadingChanged();
            }));
        }
        
        /// <summary>
        /// Counts, per track ID, the entries in every playlist that has items and is neither the
        /// master nor a built-in one. Smart and folder playlists are counted too. A track listed
        /// twice in one playlist counts twice: twice in one playlist plus once in another gives 3.
        /// The raw library must already be loaded.
        /// </summary>
        private static Dictionary<int, int> GetPlaylistReferenceCounts()
        {
            var referenceDict = new Dictionary<int, int>();
            
            var playlists = iTunesMusicLibrary["Playlists"] as ArrayList;
            if(playlists != null)
            {
                foreach (Dictionary<string, object> p in playlists)
                {
                    if (p.ContainsKey("Playlist Items") && p.ContainsKey("Distinguished Kind") == false && p.ContainsKey("Master") == false)
                    {
                        var itemArray = p["Playlist Items"] as ArrayList;
                        if(itemArray != null)
                        {
                            foreach(Dictionary<string, object> trackItems in itemArray)
                            {
                                // Convert.ToInt32 accepts whatever boxed numeric or string type
                                // the parser stored for the ID.
                                int itemID = Convert.ToInt32(trackItems["Track ID"]);
                                
                                if(referenceDict.Keys.Contains(itemID))
                                {
                                    referenceDict[itemID] += 1;
                                }
                                else
                                {
                                    referenceDict.Add(itemID, 1);
                                }
                            }   
                        }
                    }
                }
            }
            
            return referenceDict;
        }
        
        /// <summary>
        /// Returns an empty list, without touching the raw library field, when the XML path is
        /// unknown or the file does not exist. Reference counts are computed before the items so
        /// that each item can take its count. Tracks in no counted playlist keep whatever default
        /// DATrackItem sets.
        /// </summary>
        private static List<DATrackItem> GetAllFileTracks()
        {
            var allTracks = new List<DATrackItem>();
            
            string locationOfMusicLibrary = DAITunesUtilities.GetITunesMusicLibraryXMLPath();
            
            if(string.IsNullOrEmpty(locationOfMusicLibrary) || File.Exists(locationOfMusicLibrary) == false)
            {
                return allTracks;
            }
            
            iTunesMusicLibrary = DupeAway.Common.iTuneXMLParser.loadITunesMusicLibrary(locationOfMusicLibrary);

            var referenceDict = GetPlaylistReferenceCounts();
            
            var trackList =  (Dictionary<string, object>)iTunesMusicLibrary["Tracks"];
            
            foreach(var rawTrack in trackList.Values)
            {
                var item = new DATrackItem((Dictionary<string, object>)rawTrack);
                if(referenceDict.ContainsKey(item.trackID))
                {
                    item.playlistReferenceCount = referenceDict[item.trackID];
                }

                allTracks.Add(item);
            }    

            return allTracks;
        }
        
        /// <summary>
        /// Single pass over the group. The first track starts as the keeper and every later track
        /// is compared only with the current keeper. For [A, B, C] where B beats A and then beats
        /// C, A and C end up marked and only B is unmarked. An empty group changes nothing.
        /// </summary>
        private static void AutomarkTracksInDupeGroupForDeletion(List<DATrackItem> dg)
        {
            DATrackItem currentKeepItem = null;
            
            foreach(DATrackItem t1 in dg)
            {
                if(currentKeepItem == null)                        
                {
                    currentKeepItem = t1;
                    t1.IsAutoMarkedForDeletion = false;
                }
                else
                {
                    // The track the preference returns becomes or stays the keeper.
                    DATrackItem trackToKeep = DATrackPreferences.getPreferenceForDeleteTrack(currentKeepItem, t1);
                    
                    if(currentKeepItem == trackToKeep)
                    {
                        t1.IsAutoMarkedForDeletion = true;
                    }
                    else
                    {
                        trackToKeep.IsAutoMarkedForDeletion = false;
                        currentKeepItem.IsAutoMarkedForDeletion = true;
                        currentKeepItem = trackToKeep;
                    }
                }
            }
        }
        
        /// <summary>
        /// Every group is marked independently; a group's result depends only on its own members
        /// and their order.
        /// </summary>
        private static void AutomarkTracksInAllDupeGroupsForDeletion(Dictionary<string, List<DATrackItem>> allGroups)
        {
            foreach (var kvp in allGroups)
            {
                AutomarkTracksInDupeGroupForDeletion(kvp.Value);
            }
        }
        
        /// <summary>
        /// Builds groups of tracks whose duplicate keys are equal and that IsDuplicateTrack
        /// accepts, then auto-marks them. Tracks whose status is deleted are left out of every
        /// pair. A list with fewer than two tracks gives an empty dictionary.
        /// </summary>
        public static Dictionary<string, List<DATrackItem>> GetDuplicateTrackGroups(List<DATrackItem> trackList)
        {            
            Dictionary<string, List<DATrackItem>> dupeTrackGroups = new Dictionary<string, List<DATrackItem>>();
            
            // The second OrderBy becomes the main sort, but LINQ's OrderBy is stable, so tracks
            // with equal keys stay in ascending Size order. This puts equal keys next to each
            // other, in size order.
            var sortedTrackList = trackList.OrderBy(t => t.Size)
                                            .OrderBy(t=> t.DuplicateKeyString)
                                            .ToList();
            
            // Only neighbours are compared. For sorted [A, B, C] sharing a key, with A~B and B~C
            // matching, the first pair creates [A, B] and the second adds C. If A~B fails but B~C
            // matches, the group is just [B, C].
            for(int i = 1; i < sortedTrackList.Count; i++)
            {
                DATrackItem t1 = sortedTrackList[i-1];
                DATrackItem t2 = sortedTrackList[i];
                
                if(t1.ActionStatus != DATrackItem.DA_ActionStatus.deleted && t2.ActionStatus != DATrackItem.DA_ActionStatus.deleted
                    && t1.DuplicateKeyString == t2.DuplicateKeyString
                   && DATrackItem.IsDuplicateTrack(t1, t2))
                {
                    // Once a key has a group, t2 is appended, and t1 too when the pair before it
                    // did not match.
                    if(dupeTrackGroups.ContainsKey(t1.DuplicateKeyString))
                    {
                        t1.HasPlaylistDupe = true;
                        t2.HasPlaylistDupe = true;
                        if(dupeTrackGroups[t1.DuplicateKeyString].Contains(t1) == false)
                            dupeTrackGroups[t1.DuplicateKeyString].Add(t1);
                        // t2 needs no Contains check: a track is t2 in only one pair, and after
                        // that it can only reach the group as t1, which is checked.
                        dupeTrackGroups[t1.DuplicateKeyString].Add(t2);
                    }
                    else
                    {
                        t1.HasPlaylistDupe = true;
                        t2.HasPlaylistDupe = true;

                        var l1 = new List<DATrackItem>();
                        l1.Add(t1);
                        l1.Add(t2);
                        
                        dupeTrackGroups.Add(t1.DuplicateKeyString, l1);
                        
                    }
                }
            }
            
            AutomarkTracksInAllDupeGroupsForDeletion(dupeTrackGroups);
            
            return dupeTrackGroups;
        }
        
        /// <summary>
        /// Recursively collects .mp3 and .m4p files under the abandoned-tracks folder and keeps
        /// those whose location matches no library track. Reading AllFileTracks here may trigger
        /// the library load. Every file is compared against every track.
        /// </summary>
        public static List<DATrackItem> GetAbandonedTracksList()
        {
            var res = new List<DATrackItem>();
            var path = DADatabaseManager.GetAbandonedTracksPath();
            // With no known or existing folder there is no scan, and the list is empty.
            if(Directory.Exists(path))
            {
                var dirinfo = new DirectoryInfo(path); 
                var itemsInPath = new[]{"*.mp3", "*.m4p"}
                                .SelectMany(i => dirinfo.GetFiles(i, SearchOption.AllDirectories))
                                .Distinct().ToArray();

                foreach(var fi in itemsInPath)
                {
                    if (DADatabaseManager.AllFileTracks.Where(t => t.LocationIsSameAsFileInfo(fi) == true).Count() == 0)
                    {
                        res.Add(new DATrackItem(fi));
                    }
                }
                return res;
            }
            return new List<DATrackItem>();
        }
        
        /// <summary>
        /// Built once; later calls keep the existing list until ReloadAlltracks clears it. Master,
        /// built-in, smart and folder playlists are skipped, so only user-made playlists are
        /// checked for duplicates.
        /// </summary>
        private static void LoadUserPlaylistsAndDupes()
        {
            if(_userPlaylists == null)
            {
                _userPlaylists = new List<DAPlaylistItem>();
                
                // With no library loaded the list stays empty but non-null, so later calls return
                // it unchanged until ReloadAlltracks clears it.
                if(iTunesMusicLibrary == null)
                {
                    return;
                }
                
                var playlists = (ArrayList)iTunesMusicLibrary["Playlists"];
                
                foreach(Dictionary<string, object> p in playlists)
                {
                    if(p.ContainsKey("Master") == false && p.ContainsKey("Distinguished Kind") == false && p.ContainsKey("Smart Info") == false && p.ContainsKey("Folder") == false)
                    {
                        string pName = (string)p["Name"];
                        var plItem = new DAPlaylistItem(pName, p);
                        // Each playlist computes its own duplicate groups as it is added.
                        plItem.LoadDupeGroups();
                        _userPlaylists.Add(plItem);
                    }
                }
            }
        }
        /// <summary>
        /// Looks up the raw track dictionary by its string key and returns null when the ID is
        /// absent. The raw library must already be loaded.
        /// </summary>
        public static Dictionary<string, object> getTrackRawDictForTrackID(string trackID)
        {
            var trackList = (Dictionary<string, object>)iTunesMusicLibrary["Tracks"];
            if(trackList.ContainsKey(trackID))
            {
                return (Dictionary<string, object>)trackList[trackID];
            }
            
            return null;
        }
        
        /// <summary>
        /// Flips keep to willDelete and willDelete to keep on every item with this numeric ID in
        /// the list for the given view; other statuses are left alone. In the playlist view,
        /// matching items in every user playlist are flipped. Abandoned tracks and other views fall
        /// to the default branch, which does nothing. A non-numeric trackID makes Convert.ToInt32
        /// throw FormatException.
        /// </summary>
        public static void setUpdateKeepTrack(string trackID, DARolloverHomeBtnControl.DARolloverBtnType controlViewType)
        {
            
            switch(controlViewType)
            {
                case DARolloverHomeBtnControl.DARolloverBtnType.DupeTracks:
                        
                        foreach (var kvp in _dupeTrackGroups)
                        {
                            var dg = kvp.Value;
                            dg.Where(atk => atk.trackID == Convert.ToInt32(trackID))
                                .ToList()
                                .ForEach(ti => {
                                        
                                        if(ti.ActionStatus == DATrackItem.DA_ActionStatus.willDelete || ti.ActionStatus == DATrackItem.DA_ActionStatus.keep)
                                        {
                                            ti.ActionStatus = (ti.ActionStatus == DATrackItem.DA_ActionStatus.keep)?DATrackItem.DA_ActionStatus.willDelete:DATrackItem.DA_ActionStatus.keep;
                                        }                                   
                                });
                        }
                    
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.PlaylistDupes:
                        
                        foreach(var  playlist in _userPlaylists)
                        {
                            var trackItemList = playlist.TrackItemList;
                            
                            trackItemList.Where(atk => atk.trackID == Convert.ToInt32(trackID))
                                .ToList()
                                .ForEach(ti => {
                                        
                                        if(ti.ActionStatus == DATrackItem.DA_ActionStatus.willDelete || ti.ActionStatus == DATrackItem.DA_ActionStatus.keep)
                                        {
                                            ti.ActionStatus = (ti.ActionStatus == DATrackItem.DA_ActionStatus.keep)? DATrackItem.DA_ActionStatus.willDelete: DATrackItem.DA_ActionStatus.keep;
                                        }                                   
                                });
                            
                        }
                    
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.MissingFiles:
                   
                        
                        
                        _missingTracks
                            .Where(atk => atk.trackID == Convert.ToInt32(trackID))
                            .ToList()
                            .ForEach(ti =>{
                                        
                                        if(ti.ActionStatus == DATrackItem.DA_ActionStatus.willDelete || ti.ActionStatus == DATrackItem.DA_ActionStatus.keep)
                                        {
                                            ti.ActionStatus = (ti.ActionStatus == DATrackItem.DA_ActionStatus.keep)? DATrackItem.DA_ActionStatus.willDelete: DATrackItem.DA_ActionStatus.keep;
                                        }

                            });
                    break;
                    
                default:
                 
                    break;
            }
        }
        /// <summary>
        /// Acts on the items marked willDelete in the list for the given view, then always reloads,
        /// even for the default branch. Dupe and missing tracks are removed from the library by ID.
        /// Playlist dupes are removed only from the playlist selected in the playlist-dupes grid,
        /// and nothing happens when none is selected.
        /// </summary>
        public static void deletetracks(DARolloverHomeBtnControl.DARolloverBtnType controlViewType)
        {
            switch(controlViewType)
            {
                case DARolloverHomeBtnControl.DARolloverBtnType.DupeTracks:
                        
                        foreach (var kvp in _dupeTrackGroups)
                        {
                            // ToList copies the matches before deleting, so the group list is not
                            // enumerated while deletions run.
                            kvp.Value.Where(dti=> dti.ActionStatus== DATrackItem.DA_ActionStatus.willDelete)
                                .ToList()
                                .ForEach((ti) =>  {
                                    DAITunesUtilities.DeleteTracksWithTrackIDFromITunesLibrary(ti.trackID);

                                });
                        }
                    
                    break;
                    
                case DARolloverHomeBtnControl.DARolloverBtnType.PlaylistDupes:
                    var playlist = (DAMainWindow.SharedInstance.UC_PlaylistDupes.dg_playlistsGrid.SelectedItem as DAPlaylistItem);
                    if(playlist!=null){
                        playlist.TrackItemList
                            .Where(mf=> mf.ActionStatus== DATrackItem.DA_ActionStatus.willDelete)
                             .ToList()
                            .ForEach((ti) =>  {
                                  DAITunesUtilities.DeleteTrackInPlaylist(ti, playlist.PlaylistTitle);
                              });
                    }
                    break;
                
                case DARolloverHomeBtnControl.DARolloverBtnType.MissingFiles:
                    _missingTracks.Where(mf=> mf.ActionStatus== DATrackItem.DA_ActionStatus.willDelete)
                        .ToList()
                        .ForEach(ti =>{
                                DAITunesUtilities.DeleteTracksWithTrackIDFromITunesLibrary(ti.trackID);
                              });
                              
                    break;
                
                case DARolloverHomeBtnControl.DARolloverBtnType.AbandonedTracks:
                    // Abandoned files marked willDelete are deleted from disk, and those marked
                    // willImport are added to the library. Both queries read the cached list built
                    // before this call.
                    AbandonedTracks.Where(ti => ti.ActionStatus == DATrackItem.DA_ActionStatus.willDelete)
                                    .ToList()
                                    .ForEach(ti =>
                                        ti.DeleteAbandonedTrackFromLocation()
                                    );
                                    
                    AbandonedTracks.Where(ti => ti.ActionStatus == DATrackItem.DA_ActionStatus.willImport)
                                    .ToList()
                                    .ForEach(ti =>
                                        ti.ImportAbandonedTrackToItunes()
                                    );
                                    
                    break;
                    
                default:
                 break;
            }
            
            ReloadAlltracks();
        }
        
        /// <summary>
        /// The track, abandoned-file and playlist caches are cleared here, so the analysis reads
        /// them anew. The new manager replaces SharedInstance and restarts analysis.
        /// </summary>
        public static void ReloadAlltracks()
        {
            _allFileTracks = null;
            _abandonedTracks = null;
            _userPlaylists = null;
            // A new home control is built for the new manager and shown right after analysis
            // starts, so it shows the loading progress.
            DAHomeControl ctrl_home = new DAHomeControl();
            var database = new DADatabaseManager(ctrl_home);
            database.StartAnalyzing();

            DAMainWindow.SharedInstance.ShowUserControl(ctrl_home, true);
        }
    }
}
