/*
 * Shows three remote QR/icon images when loaded and opens the forum address in the default handler
 * when the forum button is clicked.
 */
using oblator.tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace oblator
{
    /// <summary>
    /// ContactUsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ContactUsDialog : Window
    {
        public ContactUsDialog()
        {
            InitializeComponent();
            this.Loaded += ContactUsDialog_Loaded;
        }

        private void ContactUsDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes the images load only on the first Loaded event.
            this.Loaded -= ContactUsDialog_Loaded;
            // The same timestamp is appended as a query value to every image URL, so each opening
            // requests new addresses rather than reusing cached copies.
            string _now = Utils.GetDateTimeLongString();
            BitmapImage bi1 = new BitmapImage();
            bi1.BeginInit();
            // The address constants must form absolute URIs, or the Uri constructor throws inside
            // this handler.
            bi1.UriSource = new Uri(GlobalSettings.GAME_HOME_SW_QR_ADDRESS+ "?v=" + _now, UriKind.Absolute);
            bi1.EndInit();
            imgGZH.Source = bi1;

            bi1 = new BitmapImage();
            bi1.BeginInit();
            bi1.UriSource = new Uri(GlobalSettings.GAME_HOME_QQ_QR_ADDRESS + "?v=" + _now, UriKind.Absolute);
            bi1.EndInit();
            imgQQ.Source = bi1;

            bi1 = new BitmapImage();
            bi1.BeginInit();
            bi1.UriSource = new Uri(GlobalSettings.GAME_FORUM_ICON + "?v=" + _now, UriKind.Absolute);
            bi1.EndInit();
            imgForum.Source = bi1;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ForumButton_Click(object sender, RoutedEventArgs e)
        {
            // Any failure to start the forum address is swallowed, so nothing happens and no error
            // is shown.
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GlobalSettings.GAME_FORUM_ADDRESS));
            }
            catch (Exception)
            {

            }
        }

        private void RichTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            
        }
    }
}
