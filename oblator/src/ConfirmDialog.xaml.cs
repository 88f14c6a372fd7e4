/*
 * Confirmation window: Exit shuts down the whole application, while Cancel only closes this
 * dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace oblator
{
    /// <summary>
    /// ConfirmDialog.xaml 的交互逻辑
    /// </summary>
    public partial class ConfirmDialog : Window
    {
        public ConfirmDialog()
        {
            InitializeComponent();
        }

        private void Exit_Click(object sender, EventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
