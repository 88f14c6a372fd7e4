/*
 * Lists the saved accounts as ControlAccountOption controls, each wired to a click and a delete
 * handler. Clicking an account logs in through the owner window's controller and closes the
 * dialog. Deleting an account removes it from the cache and from the list. Closing in any other
 * way opens a normal tab, which needs Owner to be a MainWindowWinforms.
 */
using oblator.entities;
using oblator.tools;
using System;
using System.Collections.Generic;
using System.Windows;

namespace oblator
{
    /// <summary>
    /// QuickLoginDialog.xaml 的交互逻辑
    /// </summary>
    public partial class QuickLoginDialog : Window
    {
        /// <summary>
        /// 选择了保存的账号；没有选择就关闭时打开普通登录页签，因为没有页签时新增按钮是隐藏的
        /// </summary>
        private bool accountChosen;

        public QuickLoginDialog(List<UinAccount> accounts)
        {
            InitializeComponent();
            foreach (UinAccount account in accounts)
            {
                ControlAccountOption option = new ControlAccountOption(account);
                option.clickEvent += Account_Click;
                option.deleteEvent += Account_Delete;
                accountContainer.Children.Add(option);
            }
        }

        private WindowsLogicController WindowController
        {
            // Owner must be set to a MainWindowWinforms before any click or close, because this
            // cast gives null for any other owner.
            get { return (Owner as MainWindowWinforms).windowController; }
        }

        private void Account_Click(object sender, EventArgs e)
        {
            UinAccount account = (sender as ControlAccountOption).account;
            // Set before Close, because Close raises Window_Closed, which checks this flag.
            accountChosen = true;
            WindowController.ChooseAccountToLogin(account.openid, account.token, account.uin);
            Close();
        }

        private void Account_Delete(object sender, EventArgs e)
        {
            ControlAccountOption option = sender as ControlAccountOption;
            GlobalSettings.DeleteAccount(option.account.uin);
            // The handlers are unhooked before Dispose, so the removed option no longer calls back
            // into this dialog.
            option.clickEvent -= Account_Click;
            option.deleteEvent -= Account_Delete;
            accountContainer.Children.Remove(option);
            option.Dispose();
        }

        private void OtherAccount_Click(object sender, RoutedEventArgs e)
        {
            // accountChosen stays false, so Window_Closed opens the normal login tab.
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (!accountChosen)
            {
                WindowController.CreateTab();
            }
        }
    }
}
