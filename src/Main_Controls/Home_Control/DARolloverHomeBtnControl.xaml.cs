/*
 * A WPF user control for one of four home-screen buttons (abandoned tracks, dupe tracks, missing
 * files, playlist dupes). Its button type picks the title, descriptive text, icon image and
 * destination screen. Counts and byte totals come from the static DADatabaseManager collections,
 * and nothing is counted until its LoadingState is Loaded. Hover and click are ignored before that
 * point. Once loaded, they add a shadow, notify the parent DAHomeControl and, on click, open the
 * matching screen. The second subtext line is cached after its first computation and cleared only
 * when the button is put back into the Loading state.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using DupeAway.Back_End;
using DupeAway.Common;
namespace DupeAway.Main_Controls.Home_Control
{
    public partial class DARolloverHomeBtnControl : UserControl
    {
        /// <summary>
        /// Drives the icon colour: Loading and HasDupes both map to the Blue image, NoDupes to the
        /// Gray one.
        /// </summary>
        public enum DARolloverButtonState
        {
            Loading = 0,
            NoDupes = 1,
            HasDupes = 2
        };
        public enum DARolloverBtnType
        {
            AbandonedTracks = 0,
            DupeTracks = 1,
            MissingFiles = 2,
            PlaylistDupes = 3
        };

        /// <summary>
        /// Receives this button's mouse enter, leave and click notifications so the home control
        /// can show its texts.
        /// </summary>
        public readonly DAHomeControl _parentHomeControl;
        public readonly DARolloverBtnType _rolloverBtnType;

        DARolloverButtonState _rolloverButtonState;
        /// <summary>
        /// Null means the second subtext must be recomputed on the next read; only
        /// UpdateRolloverImageState with Loading sets it back to null.
        /// </summary>
        string _cachedRolloverSubtext2;


        public DARolloverHomeBtnControl(DARolloverBtnType btnType, DAHomeControl parent)
            : base()
        {
            this._rolloverBtnType = btnType;
            this._parentHomeControl = parent;
            this.InitializeComponent();
            // Starting in Loading shows the Blue icon and clears the subtext cache; the image
            // itself is set later through the Dispatcher queue.
            this.UpdateRolloverImageState(DARolloverButtonState.Loading); 
        }

		//Properties
        public string RolloverText_Title
        {
            get
            {
                string res = null;
                // An enum value outside the four cases leaves the title null.
                switch (this._rolloverBtnType)
                {
                    case DARolloverBtnType.AbandonedTracks:
                        res = "Abandoned Files";
                        break;
                    case DARolloverBtnType.DupeTracks:
                        res = "Dupe Tracks";
                        break;
                    case DARolloverBtnType.MissingFiles:
                        res = "Missing Files";
                        break;
                    case DARolloverBtnType.PlaylistDupes:
                        res = "Playlist Dupes";
                        break;
                }
                return res;
            }
        }

        public string RolloverText_Subtext1
        {
            get
            {
                string res = null;
                switch (this._rolloverBtnType)
                {
                    case DARolloverBtnType.AbandonedTracks:
                        res = "Reveal files in your music directory that aren't in iTunes.";
                        break;
                    case DARolloverBtnType.DupeTracks:
                        res = "Free up your disk space by quickly finding and removing all the duplicate files from your iTunes library.";
                        break;
                    case DARolloverBtnType.MissingFiles:
                        res = "Clean out the track references you have in iTunes that are missing files.";
                        break;
                    case DARolloverBtnType.PlaylistDupes:
                        res = "Quickly identify and clean playlists that play the same song more then once.";
                        break;
                }
                return res;
            }
        }

        public string RolloverText_Subtext2
        {
            get
            {
                // The Loading text is returned without touching the cache, so the first read after
                // loading finishes still computes real counts.
                if (DADatabaseManager.LoadingState != DADatabaseManager.DADatabaseLoadingState.Loaded)
                {
                    return "Loading...";
                }
                // Once computed, the text stays fixed even if the database collections change,
                // until the state is reset to Loading.
                if (this._cachedRolloverSubtext2 == null){
                    int count = this.GetDupeCount();
                    int playlistCount = 0;
                    long totalBytes = 0;
                    string res = null;
                    switch (this._rolloverBtnType)
                    {
                        case DARolloverBtnType.AbandonedTracks:
                            // Sizes are summed as long and cast to ulong only for the
                            // readable-size formatter.
                            totalBytes = DADatabaseManager.AbandonedTracks.Sum((ti) => (long)ti.Size);
                            res = String.Format("{0} Abandoned Track{1} detected \n ({2})", count, (count == 1 ? "" : "s"), DAUtilities.ConvertByteSizeToReadableString((ulong)totalBytes));
                            break;
                        case DARolloverBtnType.DupeTracks:
                            // Bytes include only tracks auto-marked for deletion, while count
                            // covers every extra copy. A group of three with two auto-marked
                            // tracks adds only those two sizes.
                            totalBytes = DADatabaseManager.DupeTrackGroups.Sum((kvp) => kvp.Value.Sum((ti) => ti.IsAutoMarkedForDeletion ? (long)ti.Size : 0));
                            res = String.Format("{0} Dupe File{1} detected \n ({2})", count, (count == 1 ? "" : "s"), DAUtilities.ConvertByteSizeToReadableString((ulong)totalBytes));
                            break;
                        case DARolloverBtnType.MissingFiles:
                            res = String.Format("{0} Invalid File track{1} found in iTunes", count, (count == 1 ? "" : "s"));
                            break;
                        case DARolloverBtnType.PlaylistDupes:
                            // Counts playlists that have at least one dupe group, not the dupe
                            // groups themselves.
                            playlistCount = DADatabaseManager.UserPlaylists.Sum((pl) => pl.DupeGroups.Count > 0 ? 1 : 0);
                            res = String.Format("{0} Playlist Dupe{1} detected \n in {2} playlist{3}", count, (count == 1 ? "" : "s"), playlistCount, (playlistCount == 1 ? "" : "s"));
                            break;
                    }
                    // A zero count replaces whichever type-specific text was built, including the
                    // byte total.
                    if (count == 0)
                    {
                        res = "Hurray! \n No dupes were found";
                    }
                    
                    this._cachedRolloverSubtext2 = res;
                }
                return this._cachedRolloverSubtext2;
            }
        }

        public int GetDupeCount()
        {
            // Stays -1 while the database is not loaded, which callers treat as neither zero nor
            // positive.
            int res = -1;
                if (DADatabaseManager.LoadingState == DADatabaseManager.DADatabaseLoadingState.Loaded)
                {
                    switch (this._rolloverBtnType)
                    {
                        case DARolloverBtnType.AbandonedTracks:
                            res = DADatabaseManager.AbandonedTracks.Count;
                            break;
                        // For example, two groups holding 3 and 2 tracks give 5 - 2 = 3, since one
                        // copy per group is not counted as a dupe.
                        case DARolloverBtnType.DupeTracks:
                            // Need to subtract the group count to get the accurate number of dupes!
                            res = DADatabaseManager.DupeTrackGroups.Sum((kvp) => kvp.Value.Count) - DADatabaseManager.DupeTrackGroups.Count;
                            break;
                        case DARolloverBtnType.MissingFiles:
                            res = DADatabaseManager.MissingTracks.Count;
                            break;
                        // Group sizes and group counts are summed across all playlists. Playlist A
                        // with groups of 2 and 4 and playlist B with one group of 3 give 9 - 3 =
                        // 6.
                        case DARolloverBtnType.PlaylistDupes:
                            // Need to subtract the group count to get the accurate number of dupes!
                            res = DADatabaseManager.UserPlaylists.Sum((pl) => pl.DupeGroups.Sum((kvp) => kvp.Value.Count)) -
                                      DADatabaseManager.UserPlaylists.Sum((pl) => pl.DupeGroups.Count);
                            break;
                    }
                }
                return res;
        }


        /// <summary>
        /// Maps loading status and GetDupeCount to a button state: not loaded is Loading, a
        /// positive count is HasDupes, and zero is NoDupes.
        /// </summary>
        public DARolloverButtonState GetButtonStateFromDatabaseManager()
        {
            if (DADatabaseManager.LoadingState != DADatabaseManager.DADatabaseLoadingState.Loaded)
            {
                return DARolloverButtonState.Loading;
            }
            else
            {
                if (this.GetDupeCount() > 0)
                {
                    return DARolloverButtonState.HasDupes;
                }
                else
                {
                    return DARolloverButtonState.NoDupes;
                }
            }
        }

        /// <summary>
        /// The state field and cache reset happen at once on the calling thread. The icon swap is
        /// queued on the control's Dispatcher, so it takes effect later on the UI thread.
        /// </summary>
        private void UpdateRolloverImageState(DARolloverButtonState newState)
        {
            this._rolloverButtonState = newState;

            if (newState == DARolloverButtonState.Loading){
                this._cachedRolloverSubtext2 = null;
            }

            this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    string imageName = imagePathWithBtnTypeAndState(this._rolloverBtnType, newState);
                    img_controlIcon.Source = new BitmapImage(new Uri(imageName, UriKind.RelativeOrAbsolute));
                }));
        }
        /// <summary>
        /// Refreshes the icon from current database status. It clears the cached subtext only when
        /// the result is Loading, so a loaded-to-loaded refresh keeps the old text.
        /// </summary>
        public void UpdateRolloverImageStateWithCurrentDatabaseStatus()
        {

            this.UpdateRolloverImageState(this.GetButtonStateFromDatabaseManager());
        }

        /// <summary>
        /// Builds a pack-style resource path from the type and colour parts. For example,
        /// DupeTracks with NoDupes gives "/Dupe Away;component/images/dupeFilesBtn-Gray.png".
        /// </summary>
        private static string imagePathWithBtnTypeAndState(DARolloverBtnType btnType, DARolloverButtonState btnState)
        {
            string res = null;
            string colorFileNamePortion = null;
            string btnTypeFileNamePortion = null;


            switch (btnType)
            {
                case DARolloverBtnType.AbandonedTracks:
                    btnTypeFileNamePortion = "btnAbandonedTracks";
                    break;
                case DARolloverBtnType.DupeTracks:
                    btnTypeFileNamePortion = "dupeFilesBtn";
                    break;
                case DARolloverBtnType.MissingFiles:
                    btnTypeFileNamePortion = "missingFilesBtn";
                    break;
                case DARolloverBtnType.PlaylistDupes:
                    btnTypeFileNamePortion = "dupePlaylistsBtn";
                    break;
            }




            switch (btnState)
            {
                case DARolloverButtonState.Loading:
                    colorFileNamePortion = "Blue";
                    break;
                case DARolloverButtonState.HasDupes:
                    colorFileNamePortion = "Blue";

                    break;
                case DARolloverButtonState.NoDupes:
                    colorFileNamePortion = "Gray";
                    break;
            }
            // The path is relative, so the Uri is created with RelativeOrAbsolute and resolves
            // against the application's resources.
            res = String.Format(@"/Dupe Away;component/images/{0}-{1}.png", btnTypeFileNamePortion, colorFileNamePortion);

            return res;


        }

        /// <summary>
        /// Before loading completes the button has no hover feedback and the parent is not told.
        /// After that, a soft black shadow is cast straight down (270 degrees, depth 2, half
        /// opacity).
        /// </summary>
        private void Grid_MouseEnter_1(object sender, MouseEventArgs e)
        {
            if (DADatabaseManager.LoadingState == DADatabaseManager.DADatabaseLoadingState.Loaded)
            {
                DropShadowEffect tmpShadowEffectForImage = new DropShadowEffect();
                tmpShadowEffectForImage.Color = Colors.Black;
                tmpShadowEffectForImage.Direction = 270;
                tmpShadowEffectForImage.ShadowDepth = 2;
                tmpShadowEffectForImage.Opacity = .5;
                this.img_controlIcon.Effect = tmpShadowEffectForImage;

                this._parentHomeControl.UpdateRolloverTextForHomeButton_MouseEnter(this);
            }
        }

        /// <summary>
        /// Clears the hover shadow and lets the parent restore its texts, again only once the
        /// database is loaded.
        /// </summary>
        private void Grid_MouseLeave_1(object sender, MouseEventArgs e)
        {
            if (DADatabaseManager.LoadingState == DADatabaseManager.DADatabaseLoadingState.Loaded)
            {
                this.img_controlIcon.Effect = null;

                this._parentHomeControl.UpdateRolloverTextForHomeButton_MouseLeave(this);
            }
        }

        /// <summary>
        /// The parent is notified before the destination screen is shown. That screen has its
        /// content loaded inside GetAssociatedUserControlAndLoadContent before ShowUserControl
        /// receives it.
        /// </summary>
        private void Grid_MouseUp_1(object sender, MouseButtonEventArgs e)
        {
            if (DADatabaseManager.LoadingState == DADatabaseManager.DADatabaseLoadingState.Loaded)
            {
                this._parentHomeControl.DARolloverHomeBtn_Clicked(this);
                DAMainWindow.SharedInstance.ShowUserControl(this.GetAssociatedUserControlAndLoadContent(), true);
            }
        }

        /// <summary>
        /// Returns the main window's existing screen for this button type rather than creating one,
        /// and calls LoadContent on it through DAMainControlInterface. The cast requires each of
        /// those screens to implement that interface.
        /// </summary>
        public UserControl GetAssociatedUserControlAndLoadContent()
        {
            UserControl res = null;
            switch (this._rolloverBtnType)
            {
                case DARolloverBtnType.AbandonedTracks:
                    res = DAMainWindow.SharedInstance.UC_AbandonedTracks;
                    break;
                case DARolloverBtnType.DupeTracks:
                    res = DAMainWindow.SharedInstance.UC_DupeTracks;
                    break;
                case DARolloverBtnType.MissingFiles:
                    res = DAMainWindow.SharedInstance.UC_MissingFiles;
                    break;
                case DARolloverBtnType.PlaylistDupes:
                    res = DAMainWindow.SharedInstance.UC_PlaylistDupes;
                    break;
            }
            // An unmatched type leaves res null, so LoadContent is skipped and null is returned.
            if (res != null)
                ((DAMainControlInterface)res).LoadContent();
            return res;
        }
    }
}
