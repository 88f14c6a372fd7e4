/*
 * Lets the user record a boss-key hotkey by pressing keys, shows it as text through ShortcutText,
 * and saves it with an on/off flag. On load the saved hotkey JSON (fields "keys" and "enable") is
 * read and becomes the baseline. KeyDown collects modifier names and one main key, UpdateShortcut
 * turns them into text such as "Ctrl + Shift + F5", and KeyUp ends the capture and reverts
 * incomplete combinations. CheckHasUpdated compares the text and checkbox with the baseline and
 * enables the confirm button only when they differ. Confirm registers the hotkey through the owner
 * window's controller first, and saves the JSON only if that succeeds.
 */
using LitJson;
using oblator.tools;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace oblator
{
    /// <summary>
    /// BossKeySettingsDialog.xaml 的交互逻辑
    /// </summary>
    public partial class BossKeySettingsDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Keys pressed since the last release, or null between presses. It holds up to four
        /// entries: "Ctrl", "Shift", "Alt" and one main key stored with a "Z_" prefix.
        /// </summary>
        List<string> bossKeyGroup;
        /// <summary>
        /// Set once a main key has been captured and cleared when a new press starts; if it is
        /// unset on key release, the text reverts to the saved hotkey.
        /// </summary>
        bool perfectKeyGroup;
        /// <summary>
        /// Saved hotkey JSON, read on load. Confirm updates it in place, so it becomes the new
        /// baseline for comparisons. It is cleared on close.
        /// </summary>
        JsonData oldBosskey;
        private string shortcutText;

        public string ShortcutText
        {
            get { return this.shortcutText; }
            set { this.shortcutText = value; this.OnPropertyChanged("ShortcutText"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public BossKeySettingsDialog()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
            this.Closed += OnClosed;
        }

        /// <summary>
        /// The confirm button stays disabled until something differs from the saved values. The key
        /// handlers are attached only after oldBosskey is loaded, because KeyUp and UpdateShortcut
        /// read it.
        /// </summary>
        private void OnLoaded(object sender, EventArgs e)
        {
            btnConfirm.IsEnabled = false;
            // With the window as its own DataContext, bindings resolve against ShortcutText, and
            // PropertyChanged refreshes them.
            this.DataContext = this;
            oldBosskey = GlobalSettings.GetBossHotKey();
            this.KeyDown += this.OnThis_KeyDown;
            this.KeyUp += this.OnThis_KeyUp;
            this.ShowDefaultHotKey();
        }

        /// <summary>
        /// Detaches every handler attached in the constructor and in OnLoaded.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            this.Loaded -= OnLoaded;
            this.Closed -= OnClosed;
            this.KeyDown -= this.OnThis_KeyDown;
            this.KeyUp -= this.OnThis_KeyUp;
            oldBosskey = null;            
        }

        private void OnThis_KeyDown(object sender, KeyEventArgs e)
        {
            // While the checkbox is unchecked, keys are neither captured nor marked handled. An
            // indeterminate (null) state still captures.
            if (this.chkEnable.IsChecked == false) return;
            Console.WriteLine(e.Key.ToString() + ", key int:" + (int)e.Key);
            // Marking the key handled keeps it from reaching the window's other controls while it
            // is being recorded.
            e.Handled = true;
            var bossKeyGroup = this.bossKeyGroup;
            if (bossKeyGroup == null)
            {
                bossKeyGroup = new List<string>();
                this.bossKeyGroup = bossKeyGroup;
                perfectKeyGroup = false;
            }
            else if (bossKeyGroup.Count >= 4)
            {
                return;
            }
            // Alt comes in as Key.System; a modifier that is already held (key repeat) falls
            // through and adds nothing.
            if (!bossKeyGroup.Contains("Ctrl") && (Key.LeftCtrl == e.Key || Key.RightCtrl == e.Key))
            {
                bossKeyGroup.Add("Ctrl");
            }
            else if (!bossKeyGroup.Contains("Shift") && (Key.LeftShift == e.Key || Key.RightShift == e.Key))
            {
                bossKeyGroup.Add("Shift");
            }
            else if (!bossKeyGroup.Contains("Alt") && (Key.System == e.Key || Key.LeftAlt == e.Key || Key.RightAlt == e.Key) && bossKeyGroup.Contains("Ctrl"))
            {
                bossKeyGroup.Add("Alt");
            }
            else if (!(Key.LeftCtrl == e.Key || Key.RightCtrl == e.Key || Key.LeftShift == e.Key || Key.RightShift == e.Key || Key.System == e.Key || Key.LeftAlt == e.Key || Key.RightAlt == e.Key))
            {
                bool noMainKey = true;
                foreach (var item in bossKeyGroup)
                {
                    if (item.StartsWith("Z_"))
                    {
                        noMainKey = false;
                        break;
                    }
                }                
                if (noMainKey)
                {
                    bossKeyGroup.Add("Z_" + e.Key.ToString());
                }                              
            }

            // Runs even when nothing was added, so the text always reflects the current group.
            this.UpdateShortcut();
        }

        /// <summary>
        /// Releasing any key ends the capture, even a modifier released before a main key was
        /// pressed. The group is reset so the next press starts over.
        /// </summary>
        private void OnThis_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.chkEnable.IsChecked == false) return;
            // An incomplete group, or the exact text "Ctrl + Shift + F12", is replaced by the
            // saved hotkey text.
            if (!perfectKeyGroup || "Ctrl + Shift + F12".Equals(this.ShortcutText))
            {
                this.ShortcutText = oldBosskey["keys"].ToString();
                perfectKeyGroup = false;
            }
            this.bossKeyGroup = null;
            CheckHasUpdated();
        }

        private void UpdateShortcut()
        {
            var bossKeyGroup = this.bossKeyGroup;
            if (bossKeyGroup!=null)
            {
                List<string> keys = new List<string>();
                // Sorting gives a fixed order no matter the press order. For example, pressing
                // Shift, Ctrl, F5 gives [Ctrl, Shift, Z_F5], shown as "Ctrl + Shift + F5". Alt
                // sorts first, as in "Alt + Ctrl + X".
                bossKeyGroup = bossKeyGroup.OrderBy(s => s).ToList();
                for(int i=0;i<bossKeyGroup.Count;i++)
                {
                    string item = bossKeyGroup[i];
                    if(item.StartsWith("Z_"))
                    {
                        // A captured main key marks the group complete, so KeyUp keeps the text
                        // instead of reverting it.
                        perfectKeyGroup = true;
                        keys.Add(item.Substring(2, item.Length-2));
                    }
                    else
                    {
                        keys.Add(item);
                    }
                }
                var hotKey = string.Join(" + ", keys);
                
                this.ShortcutText = hotKey;
            }           
            else
            {
                this.ShortcutText = oldBosskey["keys"].ToString();
            }
        }

        private void ShowDefaultHotKey()
        {
            this.ShortcutText = oldBosskey["keys"].ToString();
            // The enable flag is stored as the string "1" for on. Any other value shows the box
            // unchecked.
            if ("1".Equals(oldBosskey["enable"].ToString()))
            {
                this.chkEnable.IsChecked = true;
            }
            else
            {
                this.chkEnable.IsChecked = false;
            }
        }

        /// <summary>
        /// Steps run in order: register the new hotkey through the owner's controller, then on
        /// success write both fields into oldBosskey and persist it. The result shown comes from
        /// the save step when registration succeeded.
        /// </summary>
        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            if (!CheckHasUpdated())
            {
                return;
            }
            bool result = (this.Owner as MainWindowWinforms).windowController.SetBossKey(ShortcutText);
            if (result)
            {
                oldBosskey["enable"] = chkEnable.IsChecked == true ? "1" : "0";
                oldBosskey["keys"] = ShortcutText;
                result = GlobalSettings.SaveBossKey(oldBosskey);
            }
            // Once oldBosskey matches the form again, this disables confirm. It must run before
            // the result text is set, because it clears tbResult.
            CheckHasUpdated();
            if (result)
            {
                var brush = (Color)ColorConverter.ConvertFromString("#820805");
                this.tbResult.Foreground = new SolidColorBrush(brush);
                this.tbResult.Text = "设置成功";
            }
            else
            {
                var brush = (Color)ColorConverter.ConvertFromString("#FFFE1200");
                this.tbResult.Foreground = new SolidColorBrush(brush);
                this.tbResult.Text = "设置失败";
            }            
        }        

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            CheckHasUpdated();
        }
        /// <summary>
        /// Unchecking throws away any unsaved key text and restores the saved combination.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ShortcutText = oldBosskey["keys"].ToString();
            CheckHasUpdated();
        }

        /// <summary>
        /// Returns false without touching the button when oldBosskey is null, which is before load
        /// or after close. Example: saved {"keys":"Ctrl + F5","enable":"1"}, box checked, text
        /// "Ctrl + F6" gives true and enables confirm. Every call also clears the result message.
        /// </summary>
        private bool CheckHasUpdated()
        {
            bool hasUpdated = false;
            if (oldBosskey == null)
            {
                return hasUpdated;
            }
            if (!(chkEnable.IsChecked == true ? "1" : "0").Equals(oldBosskey["enable"].ToString()))
            {
                hasUpdated = true;
            }
            if (!ShortcutText.Equals(oldBosskey["keys"].ToString()))
            {
                hasUpdated = true;
            }

            if (hasUpdated)
            {
                btnConfirm.IsEnabled = true;
            }
            else
            {
                btnConfirm.IsEnabled = false;
            }
            this.tbResult.Text = "";
            return hasUpdated;
        }
    }
}
