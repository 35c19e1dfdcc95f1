/*
 * Lists music files that no library track points at, reading them from
 * DADatabaseManager.AbandonedTracks. LoadContent binds the grid to that list and caches a title
 * that includes the count. UpdateContent removes files whose action has finished, then refreshes
 * the grid and the title. Until LoadContent has run, the title has no count.
 */
namespace DupeAway.Main_Controls
{
    using System;
    using System.Windows.Controls;
    using DupeAway.Common;
    using DupeAway.Back_End;
    using DupeAway.Main_Controls.Home_Control;
    /// <summary>
    /// Interaction logic for DAAbandonedTracksControl.xaml
    /// </summary>
    public partial class DAAbandonedTracksControl : UserControl, DAUserControlWithTitle, DAMainControlInterface
    {
        private string _windowDisplayTitle;

        #region Window Title Methods
        string DAUserControlWithTitle.WindowDisplayTitle()
        {
            if (_windowDisplayTitle == null)
                return "Abandoned Files";
            else
                return _windowDisplayTitle;
        }

        public void UpdateCachedWindowTitle()
        {
            int count = DADatabaseManager.AbandonedTracks.Count;
            // For example, a count of 1 gives "Abandoned Files (1 File)", and 0 or 3 gives
            // "Files".
            _windowDisplayTitle =
                String.Format("Abandoned Files ({0} File{1})", count, count != 1 ? "s" : "");
        }
        #endregion Window Title Methods

        #region Init, Load, Update
        public DAAbandonedTracksControl()
        {
            InitializeComponent();
            trackTableControl.ShowColumnsAndCtxMenuForViewType(DARolloverHomeBtnControl.DARolloverBtnType.AbandonedTracks);
            trackTableControl.parentControl = this;
        }

        public void LoadContent()
        {
            // Setting the source to null first makes the grid read the list again, even when the
            // same list object is bound once more.
            this.trackTableControl.dg_trackDataGrid.ItemsSource = null;
            this.trackTableControl.dg_trackDataGrid.ItemsSource = DADatabaseManager.AbandonedTracks;
            trackTableControl.UpdateDeleteImportButtonText();
            UpdateCachedWindowTitle();
        }

        void DAMainControlInterface.UpdateContent()
        {
            // Deleted and imported files both end as deleted: they leave the list.
            DADatabaseManager.AbandonedTracks.RemoveAll(ti => ti.ActionStatus == DATrackItem.DA_ActionStatus.deleted);

            // RemoveAll on the plain list sends no change notice, so the grid must be refreshed by
            // hand to drop the removed rows.
            this.trackTableControl.dg_trackDataGrid.Items.Refresh();
            this.UpdateCachedWindowTitle();
        }
        #endregion Init, Load, Update
    }
}
