/*
 * Lets the user type a registration key, formats it into dashed groups as they type, and checks it
 * on a background thread once it reaches 20 characters. txtLicenseKey_TextChanged reformats the
 * text and reports how many characters remain. When that count reaches zero it stores the key in
 * _currentKey and starts validateKey on a new thread. validateKey reads that shared field, saves a
 * valid key through DARegistrationHandler and posts every UI change back to the dispatcher. The
 * Buy and Home buttons open the purchase page and return to the home screen.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DupeAway.Common;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using DupeAway.Back_End;
using System.Diagnostics;
using Microsoft.Win32;


namespace DupeAway.Main_Controls
{
    /// <summary>
    /// Interaction logic for DARegisterControl.xaml
    /// </summary>
    public partial class DARegisterControl : UserControl, DAUserControlWithTitle
    {
        /// <summary>
        /// Dashed key captured by the text handler when 20 characters are entered, then read by
        /// validateKey on its worker thread.
        /// </summary>
        private string _currentKey;

        /// <summary>
        /// Set while the handler rewrites txt_RegKey.Text, because that assignment raises
        /// TextChanged again; the nested call sees true and does nothing.
        /// </summary>
        private bool isUpdatingRegKeyText;

        public string URL_BUY = "http://sites.fastspring.com/selmelin/product/dupeaway-options" + DAUtilities.UTMString;

        
        public DARegisterControl()
        {
            InitializeComponent();

        }
        #region DAUserControlWithTitle
        String DAUserControlWithTitle.WindowDisplayTitle()
        {
            return "Register Dupe Away";
        }
        #endregion


        // Navigation Button Clicks

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            DAMainWindow.SharedInstance.ShowUserControl(DAMainWindow.SharedInstance.UC_Home, allowsNavigatingBack: true);


            DAMainWindow.SharedInstance.menu_MainMenuBar.Visibility = Visibility.Visible;
        }

        private void Buy_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(URL_BUY);
        }

        /// <summary>
        /// At most one validation runs at a time, because each new complete key aborts the previous
        /// thread before a new one starts.
        /// </summary>
        Thread _validationThread;

        /// <summary>
        /// Runs off the UI thread, so it touches controls only through Dispatcher.BeginInvoke. It
        /// waits two seconds before checking. Any result other than Invalid saves the key and locks
        /// the form; the status label is set in both cases.
        /// </summary>
        void validateKey()
        {
            Thread.Sleep(2000);
            var keyValidationState = DARegistrationHandler.IsRegistrationKeyValid(_currentKey);
            string statusStr;
            Brush txtClr;

            if (keyValidationState != DARegistrationHandler.DARegistrationKeyType.Invalid)
            {
                DARegistrationHandler.SetRegistryRegKey(_currentKey);
                statusStr = String.Format("Thank you for registering Dupe Away!");
                txtClr = Brushes.Black ;

                this.Dispatcher.BeginInvoke(new Action(() => 
                {
                    this.btn_BuyCode.IsEnabled = false;
                    this.txt_RegKey.IsEnabled = false;
                    this.btn_Close.Focus();
                    this.btn_Close.Content = "Complete";
                    img_greenCheck.Visibility = Visibility.Visible;

                    DAMainWindow.SharedInstance.menuReg.Visibility = Visibility.Hidden;
                }));
            }
            else
            {
                statusStr = "The key you entered appears to be invalid.";
                txtClr = Brushes.DarkRed;
            }
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.lbl_keyStatus.Content= statusStr;
                this.lbl_keyStatus.Foreground = txtClr;
            }));
        }


        private void txtLicenseKey_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (isUpdatingRegKeyText == false)
            {
                isUpdatingRegKeyText = true;

                // format entered text into License Key form using dashes after every 5th char.

                string txtVal = this.txt_RegKey.Text;
                int oldCaretIndex = this.txt_RegKey.CaretIndex;
                bool wasAtEnd = txtVal.Length == oldCaretIndex;
                                
                // Dashes are stripped and letters uppercased, so formatting always starts again
                // from the raw characters.
                txtVal = txtVal.Replace("-", "").ToUpper();

                int getLen = txtVal.Length;

                // At most three dashes are added, giving four groups of five characters.
                int dashes = Math.Min(getLen / 5, 3);

                for (int i = 0; i < dashes; i++)
                {
                    // Each dash already inserted shifts later positions by one, hence the + i. For
                    // example, 12 characters give 2 dashes, inserted at 5 and then 11, producing
                    // ABCDE-FGHIJ-KL.
                    txtVal = txtVal.Insert((i+1) * 5 + i, "-");
                }

                this.txt_RegKey.Text = txtVal;

                // When typing at the end, the caret follows the last character even as dashes are
                // added; otherwise the old index is reused unchanged.
                if (wasAtEnd)
                {
                    this.txt_RegKey.CaretIndex = txtVal.Length;
                }
                else
                {
                    this.txt_RegKey.CaretIndex = oldCaretIndex;
                }
                

                // Counts raw characters without dashes; entering 23 gives -3, which shows in red.
                int validLen = 20 - getLen;

                if (validLen != 0)
                {
                    this.lbl_keyStatus.Content = String.Format("{0} characters remaining.", validLen);
                    this.lbl_keyStatus.Foreground = validLen > 0 ? Brushes.Black : Brushes.Red;
                }
                else
                {
                    this.lbl_keyStatus.Content = String.Format("Validating...");
                    // The stored key keeps its dashes, so it is 23 characters long for 20 entered.
                    _currentKey = txtVal;


                    if (_validationThread != null && _validationThread.IsAlive)
                    {
                        _validationThread.Abort();
                    }

                    _validationThread = new Thread(new ThreadStart(validateKey));
                    _validationThread.Start();
                }

                isUpdatingRegKeyText = false;

            }
        }




    }
}
