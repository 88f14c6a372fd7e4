/*
 * Hosts the launcher's main window. One second after loading, it starts a LauncherProgress and
 * passes two callbacks, one for status text and one for a percentage, and each callback updates
 * the status label through Dispatcher.Invoke. The text callback stores the latest message in
 * TextContent, so each later percentage is appended to that message. ShowMessageBox opens a modal
 * dialog centred on this window on the UI thread, and the close button ends the process.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AppLauncher
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // 窗口加载完成后执行初始化
            this.Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Because this is async void, an exception thrown after the await goes to the dispatcher
        /// and not back to any caller; lp is null until it runs.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // 启动延迟
            await Task.Delay(1000);

            // 创建启动器实例
            lp = new LauncherProgress(
                this,
                OnLabelUpdateHandler,
                OnProgressBarUpdateHandler
            );

            // 启动进度更新
            lp.Start();
        }

        private void OnLabelUpdateHandler(string msg, int type)
        {
			// TextContent is stored first so that later progress callbacks can rebuild the label
			// from it.
			TextContent = msg;

            // 更新状态标签
            this.Dispatcher.Invoke(() => {
                TextUpdateInfo.Text = msg;
            });
        }     

        private void OnProgressBarUpdateHandler(int value)
        {
            Console.WriteLine($"------ val:{value}");
            // 更新进度百分比
            this.Dispatcher.Invoke(() => {
                // For example, after the message "Downloading", a value of 40 shows
                // "Downloading...40%".
                TextUpdateInfo.Text = $"{TextContent}...{value}%";
            });
        }

        internal void UpdateVersion(string v)
        {
            TextVersion.Text = v;
        }


        internal void ShowMessageBox(MessageDialogWindow.MessageWindowType type, MessageDialogWindow.MessageWindowInfo title, string msg,
            Action confirmCallback = null, Action cancelCallback = null, Action closeCallback = null, string[] btnContents = null)
        {
            // Invoke waits until the modal ShowDialog returns, so a caller on another thread is
            // blocked until the dialog closes.
            this.Dispatcher.Invoke(() =>
            {
                var modalDialog = new MessageDialogWindow(type, title, msg, confirmCallback, cancelCallback, closeCallback, btnContents)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                modalDialog.ShowDialog();
            });
        }

        private LauncherProgress lp; // 启动器实例
        private string TextContent;

        // 关闭窗口事件处理
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // This ends the process directly and does not go through Application.Shutdown.
            Environment.Exit(0);
        }
    }
}
