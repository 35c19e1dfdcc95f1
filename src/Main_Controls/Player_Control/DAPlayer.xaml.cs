using System;
using System.Windows.Controls;
using System.Windows.Media;
using DupeAway.Common;

namespace DupeAway.Main_Controls.Player_Control
{
    /// <summary>
    /// Plays a preview of one track and shows its name.
    /// </summary>
    public partial class DAPlayer : UserControl
    {
        private readonly MediaPlayer _mediaPlayer = new MediaPlayer();

        public DAPlayer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing plays without a track, or for a track with no local file (an iCloud copy).
        /// </summary>
        public void LoadTrack(DATrackItem track)
        {
            if (track == null || string.IsNullOrEmpty(track.Location))
                return;

            lbl_TrackName.Text = track.Name;
            _mediaPlayer.Open(new Uri(track.Location));
            _mediaPlayer.Play();
        }

        public void StopSong()
        {
            _mediaPlayer.Stop();
        }
    }
}
