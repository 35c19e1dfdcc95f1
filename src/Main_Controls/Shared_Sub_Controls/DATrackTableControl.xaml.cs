/*
 * Shows one table of tracks for one of four views: abandoned tracks, dupe tracks, missing files or
 * playlist dupes. The view type set by ShowColumnsAndCtxMenuForViewType picks the visible columns,
 * the context-menu labels, which DADatabaseManager collection is counted and listed, and the
 * wording of every dialog. UpdateDeleteImportButtonText caches how many tracks are marked for
 * deletion or import, and the action button's click handler reads those cached counts. When the
 * user confirms and registration passes, DeleteAndImportTracksThreadStart runs the marked actions
 * on a separate thread. That thread reaches the UI only through Dispatcher calls in the progress
 * helpers, and it talks to the UI thread through two shared flags that handle cancel and the
 * button's double role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using System.IO;
using DupeAway.Common;
using DupeAway.Main_Controls.Home_Control;
using System.Windows.Media.Animation;
using DupeAway.Back_End;
using System.Threading;
using DupeAway.Main_Controls.Player_Control;
using System.Windows.Threading;

namespace DupeAway.Main_Controls.Shared_Sub_Controls
{
    /// <summary>
    /// Interaction logic for DATrackTableControl.xaml
	/// </summary>
	public partial class DATrackTableControl : UserControl
    {
        /// <summary>
        /// The worker thread casts this to DAMainControlInterface and DAUserControlWithTitle and
        /// calls UpdateContent and WindowDisplayTitle on it, so it must be set before a
        /// delete/import run starts.
        /// </summary>
        public System.Windows.Controls.UserControl parentControl;
        /// <summary>
        /// Set only by ShowColumnsAndCtxMenuForViewType. Every switch in this class branches on it
        /// to choose the track collection, counts and message text.
        /// </summary>
        DARolloverHomeBtnControl.DARolloverBtnType controlViewType;
        /// <summary>
        /// Cached by UpdateDeleteImportButtonText. The click handler and the confirmation dialog
        /// read these stored values rather than recounting.
        /// </summary>
        int deleteTrackCount;
        int importTrackCount;

        public DATrackTableControl()
        {
            this.InitializeComponent();

            //initialize RoutedCommands
            cmd_MarkForDeletion.InputGestures.Add(new KeyGesture(Key.D, ModifierKeys.Control));
            cmd_MarkForImport.InputGestures.Add(new KeyGesture(Key.I, ModifierKeys.Control));
            cmd_MarkForKeeping.InputGestures.Add(new KeyGesture(Key.K, ModifierKeys.Control));
            // Space has no modifier, so pressing it while the grid has focus previews the selected
            // track in any view.
            cmd_PreviewSelected.InputGestures.Add(new KeyGesture(Key.Space));
            cmd_RevealInWinExplorer.InputGestures.Add(new KeyGesture(Key.R, ModifierKeys.Control));
            cmd_SelectAll.InputGestures.Add(new KeyGesture(Key.A, ModifierKeys.Control));

            // _progressBarIsVisible starts true, so this call is not skipped. It queues the bottom
            // bar to collapse to 60 without animation.
            ShowProgressBarArea(false, false);
        }

        /// <summary>
        /// Records the view type for the later switches, then toggles column and menu visibility. A
        /// column not named in a case keeps its current visibility; for example, only the abandoned
        /// view touches col_trackStatusIcon, and only the others touch col_ActionStatus.
        /// </summary>
        public void ShowColumnsAndCtxMenuForViewType(DARolloverHomeBtnControl.DARolloverBtnType viewType)
        {
            controlViewType = viewType;
            switch (viewType)
            {
                case DARolloverHomeBtnControl.DARolloverBtnType.AbandonedTracks:
                    this.col_PlaylistIndex.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_PlaylistRefCount.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_trackStatusIcon.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_Album.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_Artist.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_ICloudStatus.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_Rating.Visibility = System.Windows.Visibility.Collapsed;

                    this.mi_MarkForImport.Visibility = System.Windows.Visibility.Visible;
                    // Only the label changes here; cmd_MarkForKeeping still sets the keep status
                    // in this view.
                    this.mi_MarkForKeeping.Header = "Mark for Ignoring";

                    break;

                case DARolloverHomeBtnControl.DARolloverBtnType.DupeTracks:

                    this.col_PlaylistIndex.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_PlaylistRefCount.Visibility = System.Windows.Visibility.Visible;
                    this.col_ActionStatus.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_Album.Visibility = System.Windows.Visibility.Visible;
                    this.col_Artist.Visibility = System.Windows.Visibility.Visible;
                    this.col_ICloudStatus.Visibility = System.Windows.Visibility.Visible;
                    this.col_Rating.Visibility = System.Windows.Visibility.Visible;

                    
                    this.mi_MarkForImport.Visibility = System.Windows.Visibility.Collapsed;
                    this.mi_MarkForKeeping.Header = "Mark for Keeping";

                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.MissingFiles:

                    this.col_PlaylistIndex.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_PlaylistRefCount.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_ActionStatus.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_Album.Visibility = System.Windows.Visibility.Visible;
                    this.col_Artist.Visibility = System.Windows.Visibility.Visible;
                    this.col_ICloudStatus.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_Rating.Visibility = System.Windows.Visibility.Visible;
                    
                    this.mi_MarkForImport.Visibility = System.Windows.Visibility.Collapsed;
                    this.mi_MarkForKeeping.Header = "Mark for Keeping";
                    
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.PlaylistDupes:
                    this.col_PlaylistRefCount.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_PlaylistIndex.Visibility = System.Windows.Visibility.Visible;
                    this.col_ActionStatus.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_Album.Visibility = System.Windows.Visibility.Visible;
                    this.col_Artist.Visibility = System.Windows.Visibility.Visible;
                    this.col_ICloudStatus.Visibility = System.Windows.Visibility.Collapsed;
                    this.col_Rating.Visibility = System.Windows.Visibility.Visible;
                    
                    this.mi_MarkForImport.Visibility = System.Windows.Visibility.Collapsed;
                    this.mi_MarkForKeeping.Header = "Mark for Keeping";

                    break;
            }
        }

        /// <summary>
        /// Recounts the marked tracks from the current view's collection, then builds the button
        /// label with singular/plural endings. For example, 1 delete and 3 imports gives "Delete 1
        /// Track &amp; Import 3 Tracks", and 0 of each falls through to "Delete 0 Tracks".
        /// </summary>
        public void UpdateDeleteImportButtonText()
        {
            switch (controlViewType)
            {
                case DARolloverHomeBtnControl.DARolloverBtnType.DupeTracks:
                    // Counts the WillDelete tracks in each dupe group and adds them up; groups
                    // with 1 and 2 marked tracks give 3.
                    deleteTrackCount = DADatabaseManager.DupeTrackGroups.Sum((kvp) => kvp.Value.Where((dt) => dt.WillDelete).Count());
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.PlaylistDupes:
                    // With no playlist selected, nothing counts as marked.
                    deleteTrackCount = 0;
                    // Reads the selected row of the playlist grid on another control, so this must
                    // run on the UI thread; the worker calls this method through Dispatcher.Invoke
                    // for that reason.
                    if (DAMainWindow.SharedInstance.UC_PlaylistDupes.dg_playlistsGrid.SelectedItem != null)
                    {
                        DAPlaylistItem playlist = DAMainWindow.SharedInstance.UC_PlaylistDupes.dg_playlistsGrid.SelectedItem as DAPlaylistItem;
                        deleteTrackCount = playlist.TrackItemList.Where((dt) => dt.WillDelete).Count();
                    }
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.MissingFiles:
                    deleteTrackCount = DADatabaseManager.MissingTracks.Where((dt) => dt.WillDelete).Count();
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.AbandonedTracks:
                    deleteTrackCount = DADatabaseManager.AbandonedTracks.Where((dt) => dt.WillDelete).Count();
                    // Imports are counted by comparing ActionStatus with willImport, while deletes
                    // use the WillDelete property.
                    importTrackCount = DADatabaseManager.AbandonedTracks.Where((dt) => dt.ActionStatus == DATrackItem.DA_ActionStatus.willImport).Count();
                    break;
            }

            // The import-only text is used only when deletes are zero; every other case, including
            // both zero, shows the delete text.
            if (importTrackCount > 0 && deleteTrackCount > 0)
                btn_DeleteImportTracksLabel.Content = String.Format("Delete {0} Track{1} & Import {2} Track{3}", deleteTrackCount, deleteTrackCount == 1 ? "" : "s", importTrackCount, importTrackCount == 1 ? "" : "s");
            else if (importTrackCount > 0 && deleteTrackCount == 0)
                btn_DeleteImportTracksLabel.Content = String.Format("Import {0} Track{1}", importTrackCount, importTrackCount == 1 ? "" : "s");
            else
                btn_DeleteImportTracksLabel.Content = String.Format("Delete {0} Track{1}", deleteTrackCount, deleteTrackCount == 1 ? "" : "s");
        }

        /// <summary>
        /// Set when a run starts and cleared by btn_Home_Click, so the database is reanalyzed once
        /// on the next return home.
        /// </summary>
        public bool b_WillReAnalyzeDatabaseOnHomeClick;

        /// <summary>
        /// Hides the player by setting its grid height to zero, shows the home control, and starts
        /// reanalysis only if a run has happened since the last visit.
        /// </summary>
        private void btn_Home_Click(object sender, RoutedEventArgs e)
        {
            DAMainWindow.SharedInstance.grid_Player.Height = 0.0;
            DAMainWindow.SharedInstance.ShowUserControl(DAMainWindow.SharedInstance.UC_Home, true);

            if (b_WillReAnalyzeDatabaseOnHomeClick)
            {
                b_WillReAnalyzeDatabaseOnHomeClick = false;
                DADatabaseManager.SharedInstance.StartAnalyzing();
            }
        }

        /// <summary>
        /// Created on first preview by StartPlayer and reused for later previews.
        /// </summary>
        DAPlayer _player = null;

        /// <summary>
        /// Called from the worker thread. For dupes it returns a new flattened list. For missing
        /// and abandoned views it returns the shared DADatabaseManager list itself. For playlists
        /// it returns the selected playlist's own list, or null when no playlist is selected.
        /// </summary>
        private List<DATrackItem> GetCurrentTrackList()
        {
            List<DATrackItem> rtn = null;
            switch (controlViewType)
            {
                case DARolloverHomeBtnControl.DARolloverBtnType.DupeTracks:
                    {
                        rtn = new List<DATrackItem>();

                        //flatten the group dictionary into a list of tracks
                        foreach (List<DATrackItem> tracks in DADatabaseManager.DupeTrackGroups.Values)
                            rtn.AddRange(tracks);
                    }
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.PlaylistDupes:
                    {
                        // Invoke is synchronous, so rtn has been assigned on the UI thread before
                        // the return below reads it.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            if (DAMainWindow.SharedInstance.UC_PlaylistDupes.dg_playlistsGrid.SelectedItem != null)
                            {
                                DAPlaylistItem playlist = DAMainWindow.SharedInstance.UC_PlaylistDupes.dg_playlistsGrid.SelectedItem as DAPlaylistItem;
                                rtn = playlist.TrackItemList;
                            }
                        }));
                    }
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.MissingFiles:
                    {
                        rtn = DADatabaseManager.MissingTracks;
                    }
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.AbandonedTracks:
                    {
                        rtn = DADatabaseManager.AbandonedTracks;
                    }
                    break;
            }

            return rtn;
        }

        /// <summary>
        /// Builds the completion text from the real success counts. In the abandoned view an unused
        /// clause is null, which String.Format writes as empty; for example, 2 deleted and 0
        /// imported gives "...finished deleting 2 files!".
        /// </summary>
        private void ShowTransferCompleteDialog(int totalDeletedCount, int totalImportedCount)
        {
            String finishedMessage = null;
            switch (controlViewType)
            {
                case DARolloverHomeBtnControl.DARolloverBtnType.AbandonedTracks:
                    String deleteMsg = totalDeletedCount > 0 ? String.Format("deleting {0} file{1}", totalDeletedCount, totalDeletedCount != 1 ? "s" : "") : null;
                    String importMsg = totalImportedCount > 0 ? String.Format("importing {0} file{1} to iTunes", totalImportedCount, totalImportedCount != 1 ? "s" : "") : null;
                    String middleMsg = (totalDeletedCount > 0 && totalImportedCount > 0) ? " and " : "";
                    finishedMessage = String.Format("Dupe Away successfully finished {0}{1}{2}!", deleteMsg, middleMsg, importMsg);
                    break;

                case DARolloverHomeBtnControl.DARolloverBtnType.DupeTracks:
                    finishedMessage = String.Format("Dupe Away successfully finished deleting {0} dupe{1}.", totalDeletedCount, (totalDeletedCount != 1 ? "s" : ""));
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.MissingFiles:
                    finishedMessage = String.Format("Dupe Away successfully finished removing {0} track{1}.", totalDeletedCount, (totalDeletedCount != 1 ? "s" : ""));
                    break;
                case DARolloverHomeBtnControl.DARolloverBtnType.PlaylistDupes:
                    finishedMessage = String.Format("Dupe Away successfully finished removing {0} track reference{1}.", totalDeletedCount, (totalDeletedCount != 1 ? "s" : ""));
                    break;
            }

            // Called on the worker thread; Show blocks until the user closes the box, so the UI
            // reset that follows waits for the user.
            MessageBox.Show(finishedMessage, "Finished Cleaning!", MessageBoxButton.OK);
        }

        /// <summary>
        /// Worker thread body. It first collects the marked tracks into a separate list, so the
        /// progress maximum is known before any action runs. It then executes the actions one by
        /// one while posting status and progress, and finally resets the UI and asks the parent to
        /// reload its content.
        /// </summary>
        private void DeleteAndImportTracksThreadStart()
        {
            List<DATrackItem> currentTrackList = GetCurrentTrackList();
            List<DATrackItem> willActionTrackList = new List<DATrackItem>();

            foreach (DATrackItem dt in currentTrackList)
            {
                // A track qualifies if it is marked for deletion or has the willImport status;
                // unmarked tracks are never passed to ExecuteAction.
                if (dt.WillDelete || (dt.ActionStatus == DATrackItem.DA_ActionStatus.willImport))
                    willActionTrackList.Add(dt);
            }

            SetCurrentProgress(0);
            SetMaximumProgress(willActionTrackList.Count);

            int totalDeletedTracksCount = 0;
            int totalImportedTracksCount = 0;
            int actionCount = 0;
            foreach (DATrackItem dt in willActionTrackList)
            {
                // Cancel is checked only between tracks, so an action already started is allowed
                // to finish.
                if (b_cancelPressed)
                    break;

                // Progress shows the track's index before its action and index + 1 after it. With
                // 4 tracks the third shows 2, then 3, and after the last the bar reaches the
                // maximum of 4.
                SetCurrentProgress(actionCount++);

                // Decided before ExecuteAction runs, so the counter incremented matches the verb
                // shown in the status text; a non-deleting track here is in the list because it is
                // marked willImport.
                bool action_isDeleting = dt.WillDelete;
                String actionName = action_isDeleting ? "Deleting" : "Importing";
                String actionMsg = String.Format("{0} {1}...", actionName, dt.Name);
                UpdateBusyStatus(actionMsg);

                // Only actions reported as successful are counted; a failed one still advances the
                // progress bar.
                if (dt.ExecuteAction())
                {
                    if (action_isDeleting)
                        ++totalDeletedTracksCount;
                    else
                        ++totalImportedTracksCount;
                }

                SetCurrentProgress(actionCount);
            }

            // Posted to the UI and then cleared just below. When cancelled there is no dialog in
            // between, so "Done!" is replaced almost at once.
            UpdateBusyStatus("Done!");

            //show a little finished dialog if not canceled
            if (false == b_cancelPressed)
                ShowTransferCompleteDialog(totalDeletedTracksCount, totalImportedTracksCount);

            UpdateBusyStatus(null);
            // Cleared before the label is restored, so the next button click starts a new run
            // instead of setting the cancel flag.
            b_deletingOrImportingIsActive = false;

            // Hides the progress area with animation; this is the only place the bar is hidden
            // after a confirmed, registered run.
            ShowProgressBarArea(false, true);

            //run selectors and reload data
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Recounting restores the button label from "Cancel" to the new counts; Home was
                // disabled for the whole run and is re-enabled here.
                UpdateDeleteImportButtonText();
                this.btn_Home.IsEnabled = true;
            }));


            // Reloads the parent's content on its own dispatcher, then refreshes the window title
            // from the parent's display title.
            DAMainControlInterface mci = parentControl as DAMainControlInterface;

            parentControl.Dispatcher.Invoke(new Action(() =>
            {
                mci.UpdateContent();
            }));

            DAUserControlWithTitle dat = parentControl as DAUserControlWithTitle;
            DAMainWindow.SharedInstance.UpdateTitle(dat.WindowDisplayTitle());
        }

        /// <summary>
        /// Written by the UI thread's click handler and read by the worker between tracks. Reset
        /// only when a new run starts.
        /// </summary>
        bool b_cancelPressed = false;
        /// <summary>
        /// True from the moment a run starts until the worker finishes; while true, the action
        /// button acts as Cancel.
        /// </summary>
        bool b_deletingOrImportingIsActive = false;

        /// <summary>
        /// Builds the warning from the cached counts and returns true only for OK. In the abandoned
        /// view with 3 deletes and 0 imports it reads "Are you sure you want to delete 3 files?
        /// This action cannot be undone."; an empty clause comes from a null argument.
        /// </summary>
        bool ConfirmDeleteImportActionWithUserDialog()
        {
            String deleteWarningMsg = null;
            switch (controlViewType)
            {
                case DARolloverHomeBtnControl.DARolloverBtnType.AbandonedTracks:
                    String deleteMsg = deleteTrackCount > 0 ? String.Format("delete {0} file{1}", deleteTrackCount, deleteTrackCount != 1 ? "s" : "") : null;
                    String importMsg = importTrackCount > 0 ? String.Format("import {0} file{1} to iTunes", importTrackCount, importTrackCount != 1 ? "s" : "") : null;
                    String middleMsg = (deleteTrackCount > 0 && importTrackCount > 0) ? " and " : "";
                    deleteWarningMsg = String.Format("Are you sure you want to {0}{1}{2}?  This action cannot be undone.", deleteMsg, middleMsg, importMsg);
                    break;

                case DARolloverHomeBtnControl.DARolloverBtnType.DupeTracks:
                    deleteWarningMsg = String.Format("Are you sure you want to delete {0} dupe{1}?  This action cannot be undone.", deleteTrackCount, (deleteTrackCount != 1 ? "s" : ""));
                    break;

                case DARolloverHomeBtnControl.DARolloverBtnType.MissingFiles:
                    deleteWarningMsg = String.Format("Are you sure you want to remove {0} track{1}?", deleteTrackCount, (deleteTrackCount != 1 ? "s" : ""));
                    break;

                case DARolloverHomeBtnControl.DARolloverBtnType.PlaylistDupes:
                    deleteWarningMsg = String.Format("Are you sure you want to remove {0} track reference{1} from this playlist?", deleteTrackCount, (deleteTrackCount != 1 ? "s" : ""));
                    break;
            }

            return (MessageBox.Show(deleteWarningMsg, "Confirm Action", MessageBoxButton.OKCancel) == MessageBoxResult.OK);
        }

        /// <summary>
        /// The button has two roles. During a run it only requests cancellation. Otherwise it
        /// checks the cached counts, asks for confirmation, checks registration and starts the
        /// worker.
        /// </summary>
        private void btn_DeleteImportTracks_Click(object sender, RoutedEventArgs e)
        {
            //if we're processing, cancel it
            if (b_deletingOrImportingIsActive)
            {
                b_cancelPressed = true;
            }
            else
            {
                // if there are NO Tracks marked for deleting OR importing...
                if (((deleteTrackCount + importTrackCount)) <= 0)
                {
                    // Both cached counts are zero, so nothing would run; the progress area is not
                    // opened in this case.
                    MessageBox.Show("There are no tracks marked for deleting or importing.");
                    return;
                }

                // The progress area opens with a "Confirm Action" status before the dialog. Each
                // branch below that does not start the worker hides it again; a started run has
                // the worker hide it.
                UpdateBusyStatus("Confirm Action");
                SetCurrentProgress(0);

                ShowProgressBarArea(true, true);

                if (ConfirmDeleteImportActionWithUserDialog())
                {
                    // Any key type other than Invalid lets the run go ahead. Otherwise the
                    // register control is shown and the main menu bar is collapsed.
                    if (DARegistrationHandler.IsRegistrationKeyValid(DARegistrationHandler.ReadRegistryRegKey()) != DARegistrationHandler.DARegistrationKeyType.Invalid)
                    {
                        // Set before the worker starts, so returning home after any run triggers
                        // reanalysis.
                        this.b_WillReAnalyzeDatabaseOnHomeClick = true;

                        // These three lines switch the button to its Cancel role and lock Home;
                        // the worker restores all of them when it finishes.
                        btn_DeleteImportTracksLabel.Content = "Cancel";
                        b_deletingOrImportingIsActive = true;
                        btn_Home.IsEnabled = false;

                        //Start deleting on new thread
                        b_cancelPressed = false;

                        // The worker touches the UI only through Dispatcher calls, the blocking
                        // dialog and the parent casts in DeleteAndImportTracksThreadStart.
                        Thread thread = new Thread(DeleteAndImportTracksThreadStart);
                        thread.Start();
                    }
                    else
                    {
                        ShowProgressBarArea(false, true);
                        DAMainWindow.SharedInstance.ShowUserControl(DAMainWindow.SharedInstance.UC_Register, true);
                        DAMainWindow.SharedInstance.menu_MainMenuBar.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    ShowProgressBarArea(false, true);
                }
            }
        }

        #region Event Handlers
        /// <summary>
        /// Toggles a row between keep and willDelete. A track that is not WillDelete, for example
        /// one marked willImport, becomes willDelete; the label is then recounted.
        /// </summary>
        private void btnKeepDelete_Click(object sender, RoutedEventArgs e)
        {
            DATrackItem dt = ((Button)sender).DataContext as DATrackItem;
            if (dt.WillDelete)
                dt.ActionStatus = DATrackItem.DA_ActionStatus.keep;
            else
                dt.ActionStatus = DATrackItem.DA_ActionStatus.willDelete;

            UpdateDeleteImportButtonText();
        }

        /// <summary>
        /// Each of the three combo-item handlers takes the track from the item's DataContext, sets
        /// one status, and recounts so the button label stays in step.
        /// </summary>
        private void cbi_Ignore_Selected(object sender, RoutedEventArgs e)
        {
            DATrackItem dt = ((ComboBoxItem)sender).DataContext as DATrackItem;
            dt.ActionStatus = DATrackItem.DA_ActionStatus.unchanged;

            UpdateDeleteImportButtonText();
        }

        private void cbi_Delete_Selected(object sender, RoutedEventArgs e)
        {
            DATrackItem dt = ((ComboBoxItem)sender).DataContext as DATrackItem;
            dt.ActionStatus = DATrackItem.DA_ActionStatus.willDelete;

            UpdateDeleteImportButtonText();
        }

        private void cbi_Import_Selected(object sender, RoutedEventArgs e)
        {
            DATrackItem dt = ((ComboBoxItem)sender).DataContext as DATrackItem;
            dt.ActionStatus = DATrackItem.DA_ActionStatus.willImport;

            UpdateDeleteImportButtonText();
        }

        /// <summary>
        /// Double-click previews only in the dupe view, while the Space command previews in every
        /// view.
        /// </summary>
        private void dg_trackDataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (controlViewType == DARolloverHomeBtnControl.DARolloverBtnType.DupeTracks)
                StartPlayer();
        }

        /// <summary>
        /// Reuses one player for the control, stopping the current song before loading the selected
        /// track and showing the player in the main window.
        /// </summary>
        public void StartPlayer()
        {
            DATrackItem dt = this.dg_trackDataGrid.SelectedItem as DATrackItem;
            if (_player == null)
                _player = new DAPlayer();
            else
                _player.StopSong();

            _player.LoadTrack(dt);

            DAMainWindow.SharedInstance.ShowPlayer(_player);
        }

        /// <summary>
        /// Builds the path to explorer.exe from the windir variable, falling back to C:\Windows\
        /// when it is blank and adding a trailing backslash; "C:\Windows" becomes
        /// "C:\Windows\explorer.exe". The /select argument opens the folder with the file
        /// highlighted, and the path is quoted so spaces survive.
        /// </summary>
        private void RevealFileLocationInWindowsExplorer(String Path)
        {
            String winDir = Environment.GetEnvironmentVariable(@"windir");

            if (String.IsNullOrEmpty(winDir.Trim()))
                winDir = @"C:\Windows\";

            if (false == winDir.EndsWith(@"\"))
                winDir = winDir + @"\";

            System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo(winDir + "explorer.exe");
            info.Arguments = "/select, \"" + Path + "\"";
            info.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            info.WorkingDirectory = winDir;
            System.Diagnostics.Process.Start(info);
        }

        /// <summary>
        /// The commands are static and shared by every instance of this control; the constructor
        /// adds their key gestures.
        /// </summary>
        public static RoutedCommand cmd_PreviewSelected = new RoutedCommand();
        private void cmd_PreviewSelected_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            StartPlayer();
        }
        public static RoutedCommand cmd_RevealInWinExplorer = new RoutedCommand();
        private void cmd_RevealInWinExplorer_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            DATrackItem dt = this.dg_trackDataGrid.SelectedItem as DATrackItem;
            // Skips the reveal when nothing is selected or the track has no stored location.
            if (dt != null && !String.IsNullOrEmpty(dt.Location))
                RevealFileLocationInWindowsExplorer(dt.Location);
        }
        public static RoutedCommand cmd_MarkForImport = new RoutedCommand();
        private void cmd_MarkForImport_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Marks every selected row, then recounts once after the loop rather than once per
            // track.
            foreach (DATrackItem dt in dg_trackDataGrid.SelectedItems)
                if (dt != null)
                    dt.ActionStatus = DATrackItem.DA_ActionStatus.willImport;

            UpdateDeleteImportButtonText();
        }
        public static RoutedCommand cmd_MarkForDeletion = new RoutedCommand();
        private void cmd_MarkForDeletion_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (DATrackItem dt in dg_trackDataGrid.SelectedItems)
                if (dt != null)
                    dt.ActionStatus = DATrackItem.DA_ActionStatus.willDelete;

            UpdateDeleteImportButtonText();
        }
        public static RoutedCommand cmd_MarkForKeeping = new RoutedCommand();
        private void cmd_MarkForKeeping_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (DATrackItem dt in dg_trackDataGrid.SelectedItems)
                if (dt != null)
                    dt.ActionStatus = DATrackItem.DA_ActionStatus.keep;

            UpdateDeleteImportButtonText();
        }
        public static RoutedCommand cmd_SelectAll = new RoutedCommand();
        private void cmd_SelectAll_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            dg_trackDataGrid.SelectAll();
        }
        #endregion

        #region Progress Bar Methods

        /// <summary>
        /// Starts true so the constructor's hide request passes the equality check in
        /// ShowProgressBarArea.
        /// </summary>
        bool _progressBarIsVisible = true;

        /// <summary>
        /// Returns early when the requested state already holds, so repeated calls do not restart
        /// the animation. The height is 85 when shown and 60 when hidden, and it is applied through
        /// BeginInvoke so the worker can call this. The flag changes at once, before the queued
        /// height change runs.
        /// </summary>
        private void ShowProgressBarArea(bool willShow, bool animate)
        {
            if (willShow == _progressBarIsVisible)
                return;

            double newHeight = willShow ? 85 : 60;

            _progressBarIsVisible = willShow;

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (animate)
                {
                    Storyboard borderHeightStoryboard = new Storyboard();
                    // Animates the bottom bar's height to the target over half a second;
                    // Begin(this) looks up grid_bottomBar by name in this control's name scope.
                    DoubleAnimation heightAnimation = new DoubleAnimation(newHeight, TimeSpan.FromSeconds(0.5));
                    borderHeightStoryboard.Children.Add(heightAnimation);
                    Storyboard.SetTargetName(heightAnimation, grid_bottomBar.Name);
                    Storyboard.SetTargetProperty(heightAnimation, new PropertyPath(HeightProperty));
                    borderHeightStoryboard.Begin(this);
                }
                else
                    grid_bottomBar.Height = newHeight;
            }));
        }

        /// <summary>
        /// A null status becomes an empty string, so passing null clears the text.
        /// </summary>
        private void UpdateBusyStatus(String newBusyStatus)
        {
            if (newBusyStatus == null)
                newBusyStatus = "";

            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.tb_busyStatus.Text = newBusyStatus;
            }));
        }

        /// <summary>
        /// BeginInvoke does not wait, so the worker is not held up by the UI. Queued updates of the
        /// same priority run in the order they were posted.
        /// </summary>
        private void SetMaximumProgress(double maxProgress)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.pb_deletionProgress.Maximum = maxProgress;
            }));
        }

        /// <summary>
        /// Posted without waiting, like the other helpers, so the worker can call this directly for
        /// each track.
        /// </summary>
        private void SetCurrentProgress(double p)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.pb_deletionProgress.Value = p;
            }));
        }

        #endregion
    }
}
