/*
 * Lists the user's playlists in one grid and shows the tracks of the selected playlist in a shared
 * track table, with a window title that counts duplicate tracks across all playlists. Selecting a
 * row in the playlists grid raises SelectionChanged, which loads that playlist's TrackItemList
 * into the table. LoadContent binds the playlists and preselects the first one to start this
 * chain. UpdateContent takes tracks marked deleted out of the selected playlist and rebuilds its
 * dupe groups, then refreshes both grids and the title, so it needs a playlist to be selected.
 */
namespace DupeAway.Main_Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DupeAway.Common;
    using DupeAway.Back_End;
    using DupeAway.Main_Controls.Home_Control;
    using DupeAway.Main_Controls.Shared_Sub_Controls;
    /// <summary>
    /// Interaction logic for DAPlaylistDupesControl.xaml
    /// </summary>
    public partial class DAPlaylistDupesControl : UserControl, DAUserControlWithTitle, DAMainControlInterface
    {
        private string _windowDisplayTitle;

        #region Window Title Methods
        string DAUserControlWithTitle.WindowDisplayTitle()
        {
            if (_windowDisplayTitle == null)
                return "Playlist Dupes";
            else
                return _windowDisplayTitle;
        }

        public void UpdateCachedWindowDisplayTitle()
        {
            int count = GetTotalPlaylistDupeCount();
            int plCnt = GetPlaylistsWithDupesCount();
            
            _windowDisplayTitle =
                String.Format("Playlist Dupes ({0} Dupe{1} in {2} Playlist{3})", count, count != 1 ? "s" : "", plCnt, plCnt != 1 ? "s" : "");
        }
        #endregion Window Title Methods

        #region Init, Load, Update
        public DAPlaylistDupesControl()
        {
            InitializeComponent();
            // The track table's bottom bar is taken out of the table's own dock panel before it is
            // inserted as the first child of this control's dock panel, since a WPF element can
            // have only one parent at a time.
            trackTableControl.mainDockPanel.Children.Remove(trackTableControl.grid_bottomBar);
            mainDockPanel.Children.Insert(0, trackTableControl.grid_bottomBar);
            dg_playlistsGrid.SelectionChanged += new SelectionChangedEventHandler(dg_playlistsGrid_SelectionChanged);
            trackTableControl.ShowColumnsAndCtxMenuForViewType(DARolloverHomeBtnControl.DARolloverBtnType.PlaylistDupes);
            trackTableControl.parentControl = this;
        }

        void dg_playlistsGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The as cast gives null when the selection is cleared or the item is not a playlist.
            LoadTracksForPlaylist(dg_playlistsGrid.SelectedItem as DAPlaylistItem);
        }

        public void LoadTracksForPlaylist(DAPlaylistItem pi)
        {
            // A null selection, such as a cleared one, leaves the track table on the tracks it
            // last showed, and the delete button counts none of them.
            if (pi != null)
            {
                this.trackTableControl.dg_trackDataGrid.ItemsSource = pi.TrackItemList;
            }
            this.trackTableControl.UpdateDeleteImportButtonText();
        }

        public void LoadContent()
        {
            // set the itemsource for the datagrid to the Playlists list in memory
            this.dg_playlistsGrid.ItemsSource = DADatabaseManager.UserPlaylists;
            this.UpdateCachedWindowDisplayTitle();

            // preselect the first playlist if none is selected yet
            if (this.dg_playlistsGrid.Items.Count > 0 && this.dg_playlistsGrid.SelectedItem == null)
            {
                // Setting SelectedItem raises SelectionChanged, so this also loads the first
                // playlist's tracks.
                this.dg_playlistsGrid.SelectedItem = this.dg_playlistsGrid.Items[0];
            }
        }

        public static int GetTotalPlaylistDupeCount()
        {
            // Each dupe group counts as its size minus one, since one copy per group is not a
            // dupe: groups of 3 and 2 tracks give 5 - 2 = 3 dupes.
            return DADatabaseManager.UserPlaylists.Sum(pl =>
                pl.DupeGroups.Sum(kvp => kvp.Value.Count)) -
                    DADatabaseManager.UserPlaylists.Sum(pl => pl.DupeGroups.Count);
        }

        public static int GetPlaylistsWithDupesCount()
        {
            // Counts the playlists that have at least one dupe group.
            return DADatabaseManager.UserPlaylists.Sum(pl =>
                pl.DupeGroups.Count > 0 ? 1 : 0);
        }

        void DAMainControlInterface.UpdateContent()
        {
            List<DATrackItem> deletedTracks = new List<DATrackItem>();
            DAPlaylistItem pli = this.dg_playlistsGrid.SelectedItem as DAPlaylistItem;

            foreach (DATrackItem ti in pli.TrackItemList)
            {
                if (ti.ActionStatus == DATrackItem.DA_ActionStatus.deleted)
                {
                    deletedTracks.Add(ti);
                }
            }
            foreach (DATrackItem ti in deletedTracks)
            {
                pli.TrackItemList.Remove(ti);
            }

            // Dupe groups are rebuilt after the removals so that the counts used by the title and
            // the playlists grid reflect them.
            pli.LoadDupeGroups();

            this.trackTableControl.dg_trackDataGrid.Items.Refresh();
            this.dg_playlistsGrid.Items.Refresh();

            this.UpdateCachedWindowDisplayTitle();
        }
        #endregion Init, Load, Update
    }
}
