/*
 * Runs the launcher's startup screen. Once the window loads, it waits one second, resets the log
 * and starts a LauncherProgress, which reports back through two callbacks. The label callback
 * stores the latest message, and the progress callback appends a percentage to that stored
 * message, so each progress value reads against the last label. Both callbacks set the text on the
 * UI thread through Dispatcher.Invoke.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace AppLauncher
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        private LauncherProgress lp;
        /// <summary>
        /// Holds the last message from the label callback, which is the prefix for progress text.
        /// </summary>
        private string TextContent;

        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            await Task.Delay(1000);
            Utils.ResetLog();

            lp = new LauncherProgress(this, OnLabelUpdateHandler, OnProgressBarUpdateHandler);
            lp.Start();
        }

        private void OnLabelUpdateHandler(string msg, int type)
        {
            TextContent = msg;
            this.Dispatcher.Invoke(new Action(() =>
            {
                TextUpdateInfo.Text = msg;
            }));
        }

        private void OnProgressBarUpdateHandler(int value)
        {
            Console.WriteLine("------ val:" + value);
            this.Dispatcher.Invoke(new Action(() =>
            {
                    // With a stored message of "Checking" and a value of 40, this shows
                    // "Checking...40%".
                    TextUpdateInfo.Text = string.Format("{0}...{1}%", TextContent, value);
            }));
        }

        /// <summary>
        /// 更新版本号
        /// </summary>
        /// <param name="v"></param>
        internal void UpdateVersion(string v)
        {
            TextVersion.Text = v;
        }

        internal void ShowMessageBox(MessageDialogWindow.MessageWindowType type, MessageDialogWindow.MessageWindowInfo title, string msg, Action confirmCallback = null, Action cancelCallback = null, Action closeCallback = null, string[] btnContents = null)
        {
            // Dispatcher.Invoke is synchronous, and ShowDialog blocks, so the caller waits until
            // the dialog closes.
            Dispatcher.Invoke(new Action(() =>
            {
                new MessageDialogWindow(type, title, msg, confirmCallback, cancelCallback, closeCallback, btnContents)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
            }));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process with exit code 0.
            Environment.Exit(0);
        }
    }
}
