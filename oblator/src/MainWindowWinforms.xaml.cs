/*
 * Main window of the client. It builds a WindowsLogicController on itself and, before the window
 * is shown, restores the test address selector, the saved size and the maximized state. Every
 * button and selection event is forwarded to that controller or to GlobalSettings. Closing saves
 * the size and maximized state, and the later Closed event disposes the controller.
 */
using LitJson;
using oblator.tools;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace oblator
{
    /// <summary>
    /// MainWindowWinforms.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindowWinforms : Window
    {
        /// <summary>
        /// Created in the constructor and reached by dialogs owned by this window through their
        /// Owner, as QuickLoginDialog does.
        /// </summary>
        internal WindowsLogicController windowController;

        public MainWindowWinforms()
        {
            InitializeComponent();
            windowController = new WindowsLogicController(this);
            // 测试版才显示请求地址切换
            cbxEndClientAddress.SelectedIndex = GlobalSettings.END_CLIENT_ADDRESS_TYPE;
            // Only the exact string "1" counts as a test build; any other value, null included,
            // collapses the selector.
            cbxEndClientAddress.Visibility = "1".Equals(GlobalSettings.IS_TEST) ? Visibility.Visible : Visibility.Collapsed;

            // w 和 h 都为 0 表示没有保存过窗口大小
            JsonData size = GlobalSettings.GetWindowSize();
            // The casts need w and h to hold integer values in the saved JSON.
            int width = (int)size["w"];
            int height = (int)size["h"];
            // If either side is 0 or less, the XAML size is kept; for example a saved 1024 x 0 is
            // ignored as a whole.
            if (width > 0 && height > 0)
            {
                Width = width;
                Height = height;
            }
            // Maximizing after the size is set means that restoring the window returns it to the
            // saved size.
            if (GlobalSettings.GetWindowMaxSettings())
            {
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// 选中保存的默认入口，"qqmc" 以外的值都选中 "qqnc"
        /// </summary>
        internal void SelectDefaultEntrance(string entrance)
        {
            // The index follows the item order of cbxEntrance, with qqnc first and qqmc second.
            cbxEntrance.SelectedIndex = "qqmc".Equals(entrance) ? 1 : 0;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            windowController.InitWindow();
            windowController.MainWindowLoaded();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Saved during Closing, while WindowState still reflects what the user left.
            GlobalSettings.SaveWindowMaxSettings(WindowState == WindowState.Maximized);
            // RestoreBounds gives the normal-state size even when the window is maximized, so a
            // maximized window saves the size it will restore to, not the screen size.
            GlobalSettings.SaveWindowSize((int)RestoreBounds.Width, (int)RestoreBounds.Height);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closed follows Closing, so the size is already saved when the controller is
            // disposed.
            windowController.Dispose();
        }

        private void Entrance_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The item's Tag holds the entrance value that is passed on.
            windowController.ChangeDefaultEntrance((cbxEntrance.SelectedItem as ComboBoxItem).Tag.ToString());
        }

        private void EndClientAddress_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selected index itself is stored as the address type, so the item order of
            // cbxEndClientAddress must match the type numbers (RequestHandlerTests uses 0 to 3).
            GlobalSettings.SetEndClientAddressType(cbxEndClientAddress.SelectedIndex);
        }

        private void AddTab_Click(object sender, RoutedEventArgs e)
        {
            windowController.CreateTab();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            windowController.RefreshBrowser();
        }

        private void Clean_Click(object sender, RoutedEventArgs e)
        {
            windowController.CleanBrowser();
        }

        private void Sound_Click(object sender, RoutedEventArgs e)
        {
            windowController.SetSound();
        }

        private void Snapshot_Click(object sender, RoutedEventArgs e)
        {
            windowController.TakeSnapshot();
        }

        private void BossKey_Click(object sender, RoutedEventArgs e)
        {
            windowController.OpenBossKeySettingsWindow();
        }

        private void DownloadMobile_Click(object sender, RoutedEventArgs e)
        {
            windowController.OpenDownloadMobileWindow();
        }

        private void ContactUs_Click(object sender, RoutedEventArgs e)
        {
            windowController.OpenContactUsWindow();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            windowController.OpenConfirmDialog();
        }
    }
}
