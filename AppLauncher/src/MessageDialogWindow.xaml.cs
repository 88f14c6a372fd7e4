/*
 * Shows a message window with a title chosen by MessageWindowInfo, a message and one or two
 * buttons. It runs the caller's callback for whichever button closes it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AppLauncher
{
	/// <summary>
	/// MessageDialogWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MessageDialogWindow : Window
	{
		public enum MessageWindowType
		{
			Confirm,
			ConfirmAndCancel
		}
		public enum MessageWindowInfo
		{
			Info,
			Warning,
			Error
		}

		private Action _confirmCallback;

		private Action _cancelCallback;

		private Action _closeCallback;

		/// <summary>
		/// Warning and Error each map to their own title, and anything else maps to the Info title.
		/// With no btnContents, default labels are used. Confirm hides the cancel button and reads
		/// only the first label, while ConfirmAndCancel needs at least two labels.
		/// </summary>
		public MessageDialogWindow(MessageWindowType type, MessageWindowInfo title, string msg, Action confirmCallback = null, Action cancelCallback = null, Action	 closeCallback = null, string[] btnContents = null)
		{
			InitializeComponent();
			string titleMsg;
			switch (title)
			{
				case MessageWindowInfo.Warning:
					titleMsg = "注意";
					break;
				case MessageWindowInfo.Error:
					titleMsg = "错误";
					break;
				default:
					titleMsg = "提示";
					break;
			}
			TextMsg.Text = msg;
			TextTitle.Text = titleMsg;
			if (btnContents == null)
			{
				btnContents = new string[] { "确 定", "取 消" };
			}
			if (type == MessageWindowType.Confirm)
			{
				BtnCancel.Visibility = Visibility.Hidden;
				BtnConfirm.Content = btnContents[0];
			}
			else
			{
				BtnConfirm.Content = btnContents[0];
				BtnCancel.Content = btnContents[1];
			}
			this._confirmCallback = confirmCallback;
			this._cancelCallback = cancelCallback;
			this._closeCallback = closeCallback;
		}

		/// <summary>
		/// Each button handler runs its callback at most once, clears it and then closes the
		/// window.
		/// </summary>
		private void ConfirmButton_Click(object sender, RoutedEventArgs e)
		{
			if (_confirmCallback != null)
				_confirmCallback();
			_confirmCallback = null;
			this.Close();
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			if (_cancelCallback != null)
				_cancelCallback();
			_cancelCallback = null;
			this.Close();
		}

		private void CloseButton_Click(object sender, RoutedEventArgs e)
		{
			if (_closeCallback != null)
				_closeCallback();
			_closeCallback = null;
			this.Close();
		}
	}
}
