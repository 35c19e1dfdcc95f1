/*
 * Shows the tracks in DADatabaseManager.MissingTracks in a shared track table, with a window title
 * that reports how many there are. The constructor sets the table up for the missing-files view
 * and makes this control its parent. LoadContent binds the table to the list and builds the title.
 * UpdateContent drops tracks whose action status is deleted from that list, then redraws the table
 * and the title.
 */
namespace DupeAway.Main_Controls
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using DupeAway.Common;
    using DupeAway.Back_End;
    using DupeAway.Main_Controls.Home_Control;
    /// <summary>
    /// Interaction logic for DAMissingFilesControl.xaml
    /// </summary>
    public partial class DAMissingFilesControl : UserControl, DAUserControlWithTitle, DAMainControlInterface
    {
        private string _windowDisplayTitle;

        #region Window Title Methods
        string DAUserControlWithTitle.WindowDisplayTitle()
        {
            // Stays null until UpdateCachedWindowTitle runs, which LoadContent does, so a title
            // read before loading gets the plain default.
            if (_windowDisplayTitle == null)
                return "Missing Files";
            else
                return _windowDisplayTitle;
        }

        public void UpdateCachedWindowTitle()
        {
            int count = DAMissingFilesControl.GetMissingFilesCount();
            // A count of 1 gives "Missing Files (1 Track)" and a count of 0 gives "Missing Files
            // (0 Tracks)".
            _windowDisplayTitle =
                String.Format("Missing Files ({0} Track{1})", count, count != 1 ? "s" : "");
        }
        #endregion Window Title Methods

        #region Init, Load, Update
        public DAMissingFilesControl()
        {
            InitializeComponent();
            trackTableControl.ShowColumnsAndCtxMenuForViewType(DARolloverHomeBtnControl.DARolloverBtnType.MissingFiles);
            trackTableControl.UpdateDeleteImportButtonText();
            trackTableControl.parentControl = this;
        }

        public void LoadContent()
        {
            // Clearing the source first makes the grid rebind even when the same collection is
            // assigned again.
            this.trackTableControl.dg_trackDataGrid.ItemsSource = null ;
            this.trackTableControl.dg_trackDataGrid.ItemsSource = DADatabaseManager.MissingTracks;
            UpdateCachedWindowTitle();
        }

        public static int GetMissingFilesCount()
        {
            return DADatabaseManager.MissingTracks.Count;
        }

        void DAMainControlInterface.UpdateContent()
        {
            // Deleted tracks are gathered first and removed in a second pass, since changing a
            // collection while a foreach walks it makes standard .NET collections throw.
            List<DATrackItem> deletedTracks = new List<DATrackItem>();
            foreach (DATrackItem ti in DADatabaseManager.MissingTracks)
            {
                if (ti.ActionStatus == DATrackItem.DA_ActionStatus.deleted)
                {
                    deletedTracks.Add(ti);
                }
            }
            foreach (DATrackItem ti in deletedTracks)
            {
                DADatabaseManager.MissingTracks.Remove(ti);
            }

            this.trackTableControl.dg_trackDataGrid.Items.Refresh();
            this.UpdateCachedWindowTitle();
        }
        #endregion Init, Load, Update
    }
}
