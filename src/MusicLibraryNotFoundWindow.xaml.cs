/*
 * Shows a dialog whose OK button closes it without setting a DialogResult.
 */
using System.Windows;

namespace DupeAway
{
    /// <summary>
    /// Interaction logic for MusicLibraryNotFoundWindow.xaml
    /// </summary>
    public partial class MusicLibraryNotFoundWindow : Window
    {
        public MusicLibraryNotFoundWindow()
        {
            InitializeComponent();
        }

        private void btn_OK_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
