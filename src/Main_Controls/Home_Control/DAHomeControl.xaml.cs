/*
 * Shows the home screen, replaces four placeholder images with rollover buttons and changes the
 * view as the database loads. Each button is created with a reference to this control.
 * databaseLoadingChanged refreshes every button and then switches between a loading view and a
 * loaded view. The loading view shows progress text and a blue ring; the loaded view shows the
 * logo. Once the database is loaded, mouse enter and leave fade the logo and three text blocks,
 * which are filled from the button's texts. While loading, those handlers do nothing, so
 * lblSubContent keeps the progress messages set by UpdateLoadingText.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using DupeAway.Back_End;

namespace DupeAway.Main_Controls.Home_Control
{
    /// <summary>
    /// Interaction logic for DAHomeControl.xaml
    /// </summary>
    public partial class DAHomeControl : UserControl, DAUserControlWithTitle
    {
        

        private readonly DARolloverHomeBtnControl _rolloverHomeBtn_AbandonedTracks;
        private readonly DARolloverHomeBtnControl _rolloverHomeBtn_DupeTracks;
        private readonly DARolloverHomeBtnControl _rolloverHomeBtn_MissingFiles;
        private readonly DARolloverHomeBtnControl _rolloverHomeBtn_PlaylistDupes;

        /// <summary>
        /// Holds the four buttons in a fixed order; it is used to add them to the grid and to
        /// refresh them all when the loading state changes.
        /// </summary>
        private readonly List<DARolloverHomeBtnControl> _rolloverButtonList;

        public DAHomeControl()
        {
            // The buttons are built before InitializeComponent but positioned only after it,
            // because the images whose margins they copy exist only once the markup has loaded.
            _rolloverHomeBtn_AbandonedTracks = new DARolloverHomeBtnControl(DARolloverHomeBtnControl.DARolloverBtnType.AbandonedTracks, this);
            _rolloverHomeBtn_DupeTracks = new DARolloverHomeBtnControl(DARolloverHomeBtnControl.DARolloverBtnType.DupeTracks, this);
            _rolloverHomeBtn_MissingFiles = new DARolloverHomeBtnControl(DARolloverHomeBtnControl.DARolloverBtnType.MissingFiles, this);
            _rolloverHomeBtn_PlaylistDupes = new DARolloverHomeBtnControl(DARolloverHomeBtnControl.DARolloverBtnType.PlaylistDupes, this);

            this._rolloverButtonList = new List<DARolloverHomeBtnControl>();
            this._rolloverButtonList.Add(_rolloverHomeBtn_AbandonedTracks);
            this._rolloverButtonList.Add(_rolloverHomeBtn_DupeTracks);
            this._rolloverButtonList.Add(_rolloverHomeBtn_MissingFiles);
            this._rolloverButtonList.Add(_rolloverHomeBtn_PlaylistDupes);

            InitializeComponent();

            _rolloverHomeBtn_AbandonedTracks.Margin = this.imgAbandoned.Margin;
            _rolloverHomeBtn_DupeTracks.Margin = this.imgTune.Margin;
            _rolloverHomeBtn_PlaylistDupes.Margin = this.imgpage.Margin;
            _rolloverHomeBtn_MissingFiles.Margin = this.imgQuestion.Margin;

            // The images serve only as layout markers: once their margins are copied, they are
            // removed and the buttons take their places in grid_mainArea.
            this.grid_mainArea.Children.Remove(this.imgAbandoned);
            this.grid_mainArea.Children.Remove(this.imgTune);
            this.grid_mainArea.Children.Remove(this.imgpage);
            this.grid_mainArea.Children.Remove(this.imgQuestion);

            foreach (var rb in _rolloverButtonList)
            {
                this.grid_mainArea.Children.Add(rb);
            }
        }

        #region DAUserControlWithTitle

        string DAUserControlWithTitle.WindowDisplayTitle()
        {
            return "Dupe Away";
        }

        #endregion

        #region Effects and Animations
        
        /// <summary>
        /// Without animation, opacity is set to 1 or 0 at once. With animation, a storyboard moves
        /// opacity from its current value to the target. The storyboard finds its target by Name
        /// within this control's name scope, so the element needs a Name from the markup.
        /// </summary>
        void showOrHideUIGridElement(Grid uiGrid, bool willShow, bool animate, double durationInSeconds)
        {
            if(animate==false)
            {
                uiGrid.Opacity = willShow ? 1 : 0;
                return;
            }

            double toOpacity = willShow ? 1.0 : 0.0;
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation(toOpacity, TimeSpan.FromSeconds(durationInSeconds));
            Storyboard.SetTargetName(animation, uiGrid.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(animation);
            storyboard.Begin(this);
        }

        /// <summary>
        /// Same steps as showOrHideUIGridElement, applied to an Image.
        /// </summary>
        void showOrHideImageElement(Image uiImage, bool willShow, bool animate, double durationInSeconds)
        {
            if (animate == false)
            {
                uiImage.Opacity = willShow ? 1 : 0;
                return;
            }

            double toOpacity = willShow ? 1.0 : 0.0;
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation(toOpacity, TimeSpan.FromSeconds(durationInSeconds));
            Storyboard.SetTargetName(animation, uiImage.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(animation);
            storyboard.Begin(this);
        }

        /// <summary>
        /// Same steps again, applied to a TextBlock.
        /// </summary>
        void showOrHideTextBlockElement(TextBlock uiTextBlock, bool willShow, bool animate, double durationInSeconds)
        {
            if (animate == false)
            {
                uiTextBlock.Opacity = willShow ? 1 : 0;
                return;
            }

            double toOpacity = willShow ? 1.0 : 0.0;
            Storyboard storyboard = new Storyboard();
            DoubleAnimation animation = new DoubleAnimation(toOpacity, TimeSpan.FromSeconds(durationInSeconds));
            Storyboard.SetTargetName(animation, uiTextBlock.Name);
            Storyboard.SetTargetProperty(animation, new PropertyPath(UIElement.OpacityProperty));
            storyboard.Children.Add(animation);
            storyboard.Begin(this);
        }

        /// <summary>
        /// When animated, the ring always fades over two seconds.
        /// </summary>
        void showOrHideBlueRing(bool willShow, bool animate)
        {
            showOrHideUIGridElement(this.grid_blueRing, willShow, animate, 2.0);
        }
        #endregion


        #region Home Control UIUpdate

            /// <summary>
            /// Called when the database loading state changes. The buttons are refreshed first,
            /// whatever the new state is.
            /// </summary>
            public void databaseLoadingChanged()
        {
            foreach (var rb in _rolloverButtonList)
            {
                rb.UpdateRolloverImageStateWithCurrentDatabaseStatus();
            }

            switch (DADatabaseManager.LoadingState)
            {
                // Loaded: the logo and progress text change at once, while the ring fades out over
                // two seconds.
                case DADatabaseManager.DADatabaseLoadingState.Loaded:
                    {
                        showOrHideImageElement(this.logoImg, true, false, 0.5);
                        
                        showOrHideTextBlockElement(lblSubContent, false, false, 0.5);

                        showOrHideBlueRing(false, true);
                        // Forces an immediate layout pass on the ring's grid.
                        this.grid_blueRing.UpdateLayout();
                    }
                    break;
                // Loading: the logo, title and main text are hidden at once, and lblSubContent is
                // shown for the progress messages from UpdateLoadingText. The ring appears without
                // fading.
                case DADatabaseManager.DADatabaseLoadingState.Loading:
                    {
                        showOrHideImageElement(this.logoImg, false, false, 0.5);
                        showOrHideTextBlockElement(lblContent, false, false, 0.5);
                        showOrHideTextBlockElement(lblSubContent, true, false, 0.5);
                        showOrHideTextBlockElement(lblTitle, false, false, 0.5);
                        showOrHideBlueRing(true, false);
                    }
                    break;
                // NotLoaded leaves the current view as it is.
                case DADatabaseManager.DADatabaseLoadingState.NotLoaded:
                    break;
                default:
                    break;
            }


        }


        /// <summary>
        /// Queues the change on the dispatcher, so it can be called from any thread. The text
        /// appears only when the UI thread runs the queued action.
        /// </summary>
        public void UpdateLoadingText(String msg)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                lblSubContent.Text = msg;
            }));
        }

        #endregion

        #region RolloverBtn Control Delegates

        /// <summary>
        /// Acts only once the database is Loaded, so rollover text never replaces the loading
        /// progress message. The logo fades out in 0.3 seconds while the texts fade in over 0.5
        /// seconds.
        /// </summary>
        public void UpdateRolloverTextForHomeButton_MouseEnter(DARolloverHomeBtnControl homeBtn)
        {
            if(DADatabaseManager.LoadingState == DADatabaseManager.DADatabaseLoadingState.Loaded)
            {
                showOrHideImageElement(this.logoImg, false , true, 0.3);
                showOrHideTextBlockElement(lblContent, true, true, 0.5);
                showOrHideTextBlockElement(lblSubContent, true, true, 0.5);
                showOrHideTextBlockElement(lblTitle, true, true, 0.5);
                this.lblTitle.Text = homeBtn.RolloverText_Title;
                this.lblContent.Text = homeBtn.RolloverText_Subtext1;
                this.lblSubContent.Text = homeBtn.RolloverText_Subtext2;
            }
        }

        /// <summary>
        /// Reverses the mouse-enter changes with the timings swapped. The text values stay in place
        /// and are only hidden.
        /// </summary>
        public void UpdateRolloverTextForHomeButton_MouseLeave(DARolloverHomeBtnControl homeBtn)
        {
            if (DADatabaseManager.LoadingState == DADatabaseManager.DADatabaseLoadingState.Loaded)
            {
                showOrHideImageElement(this.logoImg, true, true, 0.5);
                showOrHideTextBlockElement(lblContent, false, true, 0.3);
                showOrHideTextBlockElement(lblSubContent, false, true, 0.3);
                showOrHideTextBlockElement(lblTitle, false, true, 0.3);
            }
        }

        public void DARolloverHomeBtn_Clicked(DARolloverHomeBtnControl btn)
        {
        }

        #endregion
    }
}
