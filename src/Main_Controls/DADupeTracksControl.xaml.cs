/*
 * Shows the library's duplicate groups from DADatabaseManager.DupeTrackGroups as one flat grid,
 * group by group. The title caches the dupe count, and each group keeps one copy. UpdateContent
 * removes deleted tracks from the shared groups in place. It then drops groups that can no longer
 * hold a dupe, rebuilds the grid's list and updates the title.
 */
namespace DupeAway.Main_Controls
{
    using System;
    using System.Linq;
    using System.Windows.Controls;
    using DupeAway.Common;
    using DupeAway.Back_End;
    using DupeAway.Main_Controls.Home_Control;
    /// <summary>
    /// Interaction logic for DADupeTracksControl.xaml
    /// </summary>
    public partial class DADupeTracksControl : UserControl, DAUserControlWithTitle, DAMainControlInterface
    {
        private string _windowDisplayTitle;

        #region Window Title Methods
        string DAUserControlWithTitle.WindowDisplayTitle()
        {
            if (_windowDisplayTitle == null)
                return "Dupe Tracks";
            else
                return _windowDisplayTitle;
        }

        public void UpdateCachedWindowTitle()
        {
            // For example, groups of 3 and 2 tracks give 5 - 2 = 3, so the title reads "Dupe
            // Tracks (3 Dupes)".
            int count = DADupeTracksControl.GetDupeTracksCount();
            _windowDisplayTitle =
                String.Format("Dupe Tracks ({0} Dupe{1})", count, count != 1 ? "s" : "");
        }
        #endregion Window Title Methods

        #region Init, Load, Update
        public DADupeTracksControl()
        {
            InitializeComponent();
            trackTableControl.ShowColumnsAndCtxMenuForViewType(DARolloverHomeBtnControl.DARolloverBtnType.DupeTracks);
            trackTableControl.parentControl = this;
        }

        public void LoadContent()
        {
            ShowDupeTrackGroups();
            trackTableControl.UpdateDeleteImportButtonText();
        }

        /// <summary>
        /// One copy per group is kept, so each group of n tracks holds n - 1 dupes.
        /// </summary>
        public static int GetDupeTracksCount()
        {
            // With no groups, this is 0 - 0 = 0.
            return DADatabaseManager.DupeTrackGroups.Sum(kvp => kvp.Value.Count) - DADatabaseManager.DupeTrackGroups.Count;
        }

        /// <summary>
        /// The grid lists the tracks of every group, group by group.
        /// </summary>
        private void ShowDupeTrackGroups()
        {
            // ToList takes a new snapshot on each call, so later changes to the groups show only
            // when this runs again.
            this.trackTableControl.dg_trackDataGrid.ItemsSource = DADatabaseManager.DupeTrackGroups.Values.SelectMany(g => g).ToList();
            UpdateCachedWindowTitle();
        }

        void DAMainControlInterface.UpdateContent()
        {
            var groups = DADatabaseManager.DupeTrackGroups;
            foreach (var group in groups.Values)
            {
                // This changes the shared group lists in DADatabaseManager, not a copy.
                group.RemoveAll(ti => ti.ActionStatus == DATrackItem.DA_ActionStatus.deleted);
            }

            // A group left with one track has no dupes any more.
            foreach (var key in groups.Where(kvp => kvp.Value.Count < 2).Select(kvp => kvp.Key).ToList())
            {
                // The keys were copied with ToList first, because removing from the dictionary
                // while enumerating it throws. A group left with no tracks is removed here too.
                groups.Remove(key);
            }

            ShowDupeTrackGroups();
        }
        #endregion Init, Load, Update
    }
}
