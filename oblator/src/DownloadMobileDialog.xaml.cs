/*
 * Shows a remote mobile-download QR image when loaded and opens the configured phone/PC address in
 * the default handler on click.
 */
using oblator.tools;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace oblator
{
    /// <summary>
    /// DownloadMobileDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadMobileDialog : Window
    {
        public DownloadMobileDialog()
        {
            InitializeComponent();
            this.Loaded += DownloadMobileDialog_Loaded;
        }

        private void DownloadMobileDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching keeps the image from being reloaded on later Loaded events.
            this.Loaded -= DownloadMobileDialog_Loaded;
            // The timestamp query value changes the URL each time the dialog opens, so a cached
            // image is not reused.
            string _now = Utils.GetDateTimeLongString();
            BitmapImage bi1 = new BitmapImage();
            bi1.BeginInit();
            bi1.UriSource = new Uri(GlobalSettings.GAME_MOBILE_QR_ADDRESS + "?v=" + _now, UriKind.Absolute);
            bi1.EndInit();
            imgMobileQR.Source = bi1;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void GotoPhonePC_Click(object sender, RoutedEventArgs e)
        {
            // Failures to launch the address are swallowed, so the click silently does nothing.
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(GlobalSettings.GAME_PHONE_PC));
            }
            catch (Exception)
            {

            }
        }
    }
}
