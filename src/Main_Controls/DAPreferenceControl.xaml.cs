/*
 * Edits the application's saved settings: which tag fields form the duplicate key, file-size
 * matching, the library XML path, the abandoned-tracks folder, the iCloud-versus-local choice and
 * the ranked order of track preferences. The constructor fills the controls from Settings.Default
 * and binds the preference list, which the user reorders by drag and drop through a
 * ListViewDragDropManager. Saving writes the controls back to Settings.Default, records each
 * preference's list position in its own index setting, persists the settings and returns to the
 * home control. The static DupeKeyTemplateString and ICloudVsLocalPref expose the saved choices to
 * other code without needing an instance.
 */
namespace DupeAway.Main_Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using DupeAway.Properties;
    using DupeAway.Common;
    using DupeAway.Back_End;

    /// <summary>
    /// Interaction logic for DAPreferenceControl.xaml
    /// </summary>
    public partial class DAPreferenceControl : System.Windows.Controls.UserControl, DAUserControlWithTitle, DAMainControlInterface
    {
        /// <summary>
        /// The setting stores this as an int and is cast in both directions, so the declaration
        /// order fixes the saved numbers: 0 is KeepRemote, 1 is KeepLocal and 2 is KeepBoth.
        /// </summary>
        public enum DAICloudVsLocalPref { KeepRemote, KeepLocal, KeepBoth };
        /// <summary>
        /// Cache for DupeKeyTemplateString. An empty value means it has not been built yet.
        /// </summary>
        private static string _DupeKeyTemplateString = string.Empty;

        ListViewDragDropManager<DATrackPreferences> dragMgr;
        DAPreferenceControl _sharedInstance;

        #region Properties

        /// <summary>
        /// Creates another DAPreferenceControl on the first read and returns that same one on later
        /// reads of this instance.
        /// </summary>
        public DAPreferenceControl SharedInstance
        {
            get
            {
                if (_sharedInstance == null)
                    _sharedInstance = new DAPreferenceControl();
                return _sharedInstance;
            }
        }

        string DAUserControlWithTitle.WindowDisplayTitle()
        {
            return "Preferences";
        }

        public static string DupeKeyTemplateString
        {
            get
            {
                // Built from the saved settings and built again after SaveSettings clears it. If
                // all three flags are off, it stays empty and the build repeats on every read.
                if (string.IsNullOrEmpty(_DupeKeyTemplateString))
                {
                    // Components join in title, artist, album order; with title and album on and
                    // artist off, the result is "%title - %album".
                    AppendComponentToTemplateString("%title", ref _DupeKeyTemplateString, Settings.Default.PrefTitle);
                    AppendComponentToTemplateString("%artist", ref _DupeKeyTemplateString, Settings.Default.PrefArtist);
                    AppendComponentToTemplateString("%album", ref _DupeKeyTemplateString, Settings.Default.PrefAlbum);
                }
                return _DupeKeyTemplateString;
            }
        }

        public static DAICloudVsLocalPref ICloudVsLocalPref
        {
            get
            {
                // A stored number outside 0 to 2 casts to an unnamed value that matches no case of
                // the switch in Preferences_Shown, so that switch checks none of the three radio
                // buttons.
                return (DAICloudVsLocalPref)Settings.Default.ICloudVsLocalPref;
            }
        }
        #endregion Properties
        
        // constructor
        public DAPreferenceControl()
        {
            this.InitializeComponent();
            btnXMLSelect.MouseDown += new MouseButtonEventHandler(XMLSelect_Click);
            btnDirectorySelect.MouseDown += new MouseButtonEventHandler(DirectorySelect_Click);
            this.Preferences_Shown();
            this.LoadContent();
        }

        private static void AppendComponentToTemplateString(string component, ref string fullExistingStr, bool shouldAppend)
        {
            // The " - " separator goes only between components, so the first one appended gets
            // none.
            if (shouldAppend)
                fullExistingStr = fullExistingStr + (fullExistingStr.Length > 0 ? " - " : "") + component;
    
        }


        #region Display

        private void Preferences_Shown()
        {
            chkTitle.IsChecked = Settings.Default.PrefTitle;
            // The title box mirrors the setting but can't be changed, so SaveSettings writes back
            // the value it was loaded with.
            chkTitle.IsEnabled = false;
            chkArtist.IsChecked = Settings.Default.PrefArtist;
            chkAlbum.IsChecked = Settings.Default.PrefAlbum;
            chkFileExt.IsChecked = Settings.Default.PrefExtension;
            chkFileSize.IsChecked = Settings.Default.ChkFileSize;
            rbExactSize.IsChecked = Settings.Default.ChkFileSize;
            rbSimilarSize.IsChecked = Settings.Default.ChkFileSize;
            // These two lines settle the radio pair: exact size is checked when
            // prefFilterExactSize is true, and similar size is checked otherwise.
            rbExactSize.IsChecked = Settings.Default.prefFilterExactSize;
            rbSimilarSize.IsChecked = !Settings.Default.prefFilterExactSize;
            // The size radios are usable only while the file-size box is checked, and
            // chkFileSize_Click keeps them in step when the box is toggled; IsChecked.Value needs
            // the box to hold true or false, not null.
            rbExactSize.IsEnabled = chkFileSize.IsChecked.Value;
            rbSimilarSize.IsEnabled = chkFileSize.IsChecked.Value;
            txtxmlPath.Text = DAITunesUtilities.GetITunesMusicLibraryXMLPath();
            txtDirPath.Text = DADatabaseManager.GetAbandonedTracksPath();

            switch (ICloudVsLocalPref)
            {
                case DAPreferenceControl.DAICloudVsLocalPref.KeepRemote:
                    rbtn_keepRemote.IsChecked = true;
                    break;
                case DAPreferenceControl.DAICloudVsLocalPref.KeepLocal:
                    rbtn_keepLocal.IsChecked = true;
                    break;
                case DAPreferenceControl.DAICloudVsLocalPref.KeepBoth:
                    rbtn_keepBoth.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Left empty: the controls are filled once, when the control is built.
        /// </summary>
        void DAMainControlInterface.UpdateContent()
        {
        }

        public void LoadContent()
        {
            // SaveSettings casts ItemsSource to ObservableCollection<DATrackPreferences>, so this
            // source must be one.
            this.listViewPreference.ItemsSource = DATrackPreferences.Preference;
            dragMgr = new ListViewDragDropManager<DATrackPreferences>(listViewPreference);

            listViewPreference.DragEnter += OnListViewDragEnter;
            listViewPreference.Drop += OnListViewDrop;

            dragMgr.ListView = this.listViewPreference;
            dragMgr.ShowDragAdorner = true;
            dragMgr.DragAdornerOpacity = 0.7;
            listViewPreference.ItemContainerStyle = null;
            // ProcessDrop hands the rearranging of the list on a drop to dragMgr_ProcessDrop.
            dragMgr.ProcessDrop += dragMgr_ProcessDrop;
        }
        #endregion Display

        #region Navigation

        // Opens dialog box to select an XML file for programmatic access.
        // Default: The user's music library XML.
        private void XMLSelect_Click(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "iTunes Music Library (.xml)|*.xml";

            // ShowDialog returns a nullable bool, and only true means a file was chosen; the path
            // reaches Settings only when SaveSettings runs.
            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                string filename = dlg.FileName;
                this.txtxmlPath.Text = filename;
            }
        }

        private void DirectorySelect_Click(object sender, System.Windows.Input.MouseEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
            // Uses the Windows Forms folder browser, and only an OK result replaces the shown
            // path.
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();

            if (result == System.Windows.Forms.DialogResult.OK)
            {
                this.txtDirPath.Text = dialog.SelectedPath;
            }
        }

        private void chkFileSize_Click(object sender, RoutedEventArgs e)
        {
            rbExactSize.IsEnabled = chkFileSize.IsChecked.Value;
            rbSimilarSize.IsEnabled = chkFileSize.IsChecked.Value;
        }


        private void SaveSettings()
        {
            Settings.Default.PrefTitle = chkTitle.IsChecked.Value;
            Settings.Default.PrefArtist = chkArtist.IsChecked.Value;
            Settings.Default.PrefAlbum = chkAlbum.IsChecked.Value;
            // Clearing the cache makes the next read of DupeKeyTemplateString rebuild it from the
            // flags just set.
            _DupeKeyTemplateString = string.Empty;
            Settings.Default.PrefExtension = chkFileExt.IsChecked.Value;
            Settings.Default.ChkFileSize = chkFileSize.IsChecked.Value;
            Settings.Default.prefFilterExactSize = rbExactSize.IsChecked.Value;
            Settings.Default.itunesXMLFilePath = txtxmlPath.Text;
            if (Settings.Default.itunesAbandonedFilePath != txtDirPath.Text)
            {
                Settings.Default.itunesAbandonedFilePath = txtDirPath.Text;
            }
            // Each preference's position in the list becomes its index setting, matched on the
            // name with spaces removed: an order of Most Recently Played, Best Quality stores
            // PrefsIndexMostRecentlyPlayed = 0 and PrefsIndexBestQuality = 1. A name that matches
            // no case still advances i.
            ObservableCollection<DATrackPreferences> preferences = (ObservableCollection<DATrackPreferences>)this.listViewPreference.ItemsSource;
            int i = 0;
            foreach (DATrackPreferences dp in preferences)
            {
                switch (dp.Name.Replace(" ", ""))
                {
                    case "BestQuality":
                        Settings.Default.PrefsIndexBestQuality = i;
                        break;
                    case "MostRecentlyAdded":
                        Settings.Default.PrefsIndexMostRecentlyAdded = i;
                        break;
                    case "MostRecentlyPlayed":
                        Settings.Default.PrefsIndexMostRecentlyPlayed = i;
                        break;
                    case "HighestPlayCount":
                        Settings.Default.PrefsIndexHighestPlayCount = i;
                        break;
                    case "HighestStarRating":
                        Settings.Default.PrefsIndexHighestStarRating = i;
                        break;
                    case "LargestFileSize":
                        Settings.Default.PrefsIndexLargestFileSize = i;
                        break;
                    case "LongestDuration":
                        Settings.Default.PrefsIndexLongestDuration = i;
                        break;
                    case "LocalVsiCloud":
                        Settings.Default.PrefsIndexLocalVsRemote = i;
                        break;
                    case "PlaylistReferenceCount":
                        Settings.Default.PrefsIndexReferenceCount = i;
                        break;
                }
                i++;
            }

            DAICloudVsLocalPref iCloudPref;

            // When neither keep-remote nor keep-local is checked, KeepBoth is stored.
            if (rbtn_keepRemote.IsChecked.Value)
            {
                iCloudPref = DAICloudVsLocalPref.KeepRemote;
            }
            else
            {
                iCloudPref = rbtn_keepLocal.IsChecked.Value ? DAICloudVsLocalPref.KeepLocal : DAICloudVsLocalPref.KeepBoth;
            }

            Settings.Default.ICloudVsLocalPref = (int)iCloudPref;
            // Settings are persisted before the view switches back to the home control.
            Settings.Default.Save();
            DAMainWindow.SharedInstance.ShowUserControl(DAMainWindow.SharedInstance.UC_Home, true);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveSettings();
        }

        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            DAMainWindow.SharedInstance.Show();
        }

        #endregion Navigation

        #region ListView Override

        private void dragMgr_ProcessDrop(object sender, ProcessDropEventArgs<DATrackPreferences> e)
        {
            // Orders the two indices so that the moves below work from the lower index to the
            // higher one.
            int iNew = Math.Max(e.OldIndex, e.NewIndex);
            int iOld = Math.Min(e.OldIndex, e.NewIndex);

            // A negative index means the item has no old position in the list, so it is inserted
            // at the other index.
            if (iOld < 0)
            {
                e.ItemsSource.Insert(iNew, e.DataItem);
            }
            else
            {
                if (e.ItemsSource[iOld] == null || e.ItemsSource[iNew] == null)
                {
                    return;
                }
                // The two moves swap the items rather than shift them: for [A, B, C, D] with
                // indices 0 and 3, Move(0, 3) gives [B, C, D, A] and Move(2, 0) then gives [D, B,
                // C, A].
                e.ItemsSource.Move(iOld, iNew);
                e.ItemsSource.Move(iNew - 1, iOld);
            }
            e.Effects = DragDropEffects.Move;
        }
        #endregion ListView Override

        private void OnListViewDragEnter(object sender, DragEventArgs e)
        {
            // Marks a drag over the list as a move.
            e.Effects = DragDropEffects.Move;
        }

        private void OnListViewDrop(object sender, DragEventArgs e)
        {
            if (e.Effects == DragDropEffects.None)
            {
                return;
            }

            // Removes the dragged preference from the bound collection; if the drag data holds no
            // DATrackPreferences, the cast gives null and Remove finds nothing to take out.
            DATrackPreferences droppedPreference = e.Data.GetData(typeof(DATrackPreferences)) as DATrackPreferences;
            (listViewPreference.ItemsSource as ObservableCollection<DATrackPreferences>).Remove(droppedPreference);

        }

    }
}
