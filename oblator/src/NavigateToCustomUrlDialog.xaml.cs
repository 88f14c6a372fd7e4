/*
 * Validates a URL typed by the user and asks the owning window's controller to open it under a
 * shorter title. Key handlers are attached once the window has loaded, and every subscription is
 * removed when it closes. Invalid input keeps the dialog open and shows an error message instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace oblator {
    
    /// <summary>
    /// NavigateToCustomUrlDialog.xaml 的交互逻辑
    /// </summary>
    public partial class NavigateToCustomUrlDialog : Window
    {
        /// <summary>
        /// 构造方法。
        /// </summary>
        public NavigateToCustomUrlDialog() {
            InitializeComponent();

            this.Loaded += OnLoaded;
            this.Closed += OnClosed;
        }

        #region 事件处理程序

        private void OnLoaded(object sender, EventArgs e) {
            this.DataContext = this;
            this.KeyDown += OnThis_KeyDown;
            this.KeyUp += OnThis_KeyUp;
        }

        private void OnClosed(object sender, EventArgs e) {
            // Detaching every handler here means the window keeps no references to its own
            // handlers after closing.
            this.Loaded -= OnLoaded;
            this.Closed -= OnClosed;
            this.KeyDown -= OnThis_KeyDown;
            this.KeyUp -= OnThis_KeyUp;
        }

        private void OnThis_KeyDown(object sender, KeyEventArgs e) {
        }

        private void OnThis_KeyUp(object sender, KeyEventArgs e) {
        }
        #endregion

        #region 控件点击事件
        private void ConfirmButton_Click(object sender, EventArgs e) {
            string customUrl = tbxUrl.Text.Trim();

            // Accepts an optional http, https or ftp scheme, dot-separated host labels, a final
            // label of 2 to 4 letters or digits, and an optional path, so "example.com/a" matches
            // but "localhost" does not.
            Regex regex = new Regex(@"^((https?|ftp)://)?([a-z0-9-]+\.)+[a-z0-9]{2,4}(/.*)?$", RegexOptions.IgnoreCase);
            if (regex.IsMatch(customUrl)) {
                txtError.Text = "";
                string customTitle = customUrl.Replace("https://", "").Replace("http://", "").Replace("www.", "");
                // The dialog must be shown with a MainWindowWinforms set as its Owner, since
                // windowController is reached through it.
                MainWindowWinforms owner = this.Owner as MainWindowWinforms;
                owner.windowController.OpenCustomUrl(customUrl, customTitle);
                Close();

            } else {
                txtError.Text = "输入的网址格式错误！";
            }

        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        #endregion

    }
}
