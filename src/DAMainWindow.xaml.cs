/*
 * Shows one view at a time in the main content area and sets the window title from that view. The
 * home and register views are made with the window, while the four track views are made on first
 * access through their properties. On load, the home view is shown and then passed to a new
 * DADatabaseManager, which starts the analysis. SharedInstance lets other code reach the window. A
 * player can be placed in the player row, which then takes a fixed height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DupeAway.Back_End;
using DupeAway.Main_Controls;
using DupeAway.Main_Controls.Home_Control;
using DupeAway.Main_Controls.Player_Control;

namespace DupeAway
{
    /// <summary>
    /// Interaction logic for DAMainWindow.xaml
    /// </summary>
    public partial class DAMainWindow : Window
    {
        private const double PlayerRowHeight = 40;

        private DADupeTracksControl _dupeTracks;
        private DAMissingFilesControl _missingFiles;
        private DAAbandonedTracksControl _abandonedTracks;
        private DAPlaylistDupesControl _playlistDupes;

        /// <summary>
        /// Set in the constructor, so it holds the most recently made window.
        /// </summary>
        public static DAMainWindow SharedInstance { get; private set; }

        public DAHomeControl UC_Home { get; private set; }
        public DARegisterControl UC_Register { get; private set; }

        /// <summary>
        /// The track views are made on first use, after the analysis has loaded their data.
        /// </summary>
        public DADupeTracksControl UC_DupeTracks
        {
            // Created once on first access and reused after that, so a view is built only when
            // someone first asks for it.
            get { return _dupeTracks ?? (_dupeTracks = new DADupeTracksControl()); }
        }

        public DAMissingFilesControl UC_MissingFiles
        {
            get { return _missingFiles ?? (_missingFiles = new DAMissingFilesControl()); }
        }

        public DAAbandonedTracksControl UC_AbandonedTracks
        {
            get { return _abandonedTracks ?? (_abandonedTracks = new DAAbandonedTracksControl()); }
        }

        public DAPlaylistDupesControl UC_PlaylistDupes
        {
            get { return _playlistDupes ?? (_playlistDupes = new DAPlaylistDupesControl()); }
        }

        public DAMainWindow()
        {
            SharedInstance = this;
            InitializeComponent();
            UC_Home = new DAHomeControl();
            UC_Register = new DARegisterControl();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ShowUserControl(UC_Home, false);
            new DADatabaseManager(UC_Home).StartAnalyzing();
        }

        public void ShowUserControl(UserControl control, bool allowsNavigatingBack)
        {
            // The content is swapped before the cast below, so a control that lacks
            // DAUserControlWithTitle is still shown, and then the cast throws
            // InvalidCastException.
            cc_mainContent.Content = control;
            UpdateTitle(((DAUserControlWithTitle)control).WindowDisplayTitle());
        }

        /// <summary>
        /// May be called from a worker thread, so the title is set through the Dispatcher.
        /// </summary>
        public void UpdateTitle(string title)
        {
            Dispatcher.BeginInvoke(new Action(() => Title = title));
        }

        public void ShowPlayer(DAPlayer player)
        {
            // Clearing first keeps at most one player in the row.
            grid_Player.Children.Clear();
            grid_Player.Children.Add(player);
            grid_Player.Height = PlayerRowHeight;
        }

        private void menuPreferences_Click(object sender, RoutedEventArgs e)
        {
            // A new preferences view is made on each click, while the register view is reused.
            ShowUserControl(new DAPreferenceControl(), true);
        }

        private void menuReg_Click(object sender, RoutedEventArgs e)
        {
            ShowUserControl(UC_Register, true);
        }
    }
}
