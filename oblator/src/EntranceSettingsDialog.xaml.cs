/*
 * Lets the user pick the default game entrance with two radio buttons whose Tag values are the
 * entrance values. On construction the button matching the stored default is checked, and checking
 * a button later saves its tag as the new default.
 */
using System.Windows;
using System.Windows.Controls;
using oblator.tools;

namespace oblator {
    /// <summary>
    /// EntranceSettingsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class EntranceSettingsDialog : Window
    {
        public EntranceSettingsDialog()
        {
            InitializeComponent();
            InitSettings();
        }

        private void InitSettings()
        {
            string entrance = GlobalSettings.GetDefaultEntranceValue();

            // Any stored value that does not equal rdQQMC's tag, including an unknown one, selects
            // rdQQNC.
            if (rdQQMC.Tag.Equals(entrance)) {
                rdQQMC.IsChecked = true;
                rdQQNC.IsChecked = false;
            } else {
                rdQQMC.IsChecked = false;
                rdQQNC.IsChecked = true;
            }

        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Entrance_Checked(object sender, RoutedEventArgs e) {

            string tag = (sender as RadioButton).Tag.ToString();

            // Saving only when the tag differs from the stored value avoids rewriting the setting
            // when the checked button already matches it.
            if (!string.IsNullOrEmpty(tag) && !tag.Equals(GlobalSettings.GetDefaultEntranceValue())) {
                GlobalSettings.SaveGameEntrance(tag);
            }
        }
    }
}
