/*
 * One account row: its button shows the account's uin, and clicks on it or on the delete button
 * are re-raised as clickEvent and deleteEvent. This control is the sender, so listeners can read
 * account from it.
 */
using oblator.entities;
using oblator.tools;
using System.Windows;
using System.Windows.Controls;

namespace oblator
{
    /// <summary>
    /// ControlAccountOption.xaml 的交互逻辑
    /// </summary>
    public partial class ControlAccountOption : UserControl
    {

        //
        // 摘要:
        //     点击号码按钮事件
        internal event BtnAccount_ClickHandler clickEvent;
        internal event BtnDelete_ClickHandler deleteEvent;
        internal UinAccount account;

        public ControlAccountOption(UinAccount account)
        {
            InitializeComponent();
            this.account = account;
            this.btnAccount.Content = account.uin;
        }

        private void BtnAccount_Click(object sender, RoutedEventArgs e)
        {
            clickEvent?.Invoke(this, e);
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            deleteEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Only drops the account reference. Subscribers to clickEvent and deleteEvent stay
        /// attached.
        /// </summary>
        internal void Dispose()
        {
            this.account = null;
        }
    }
}
