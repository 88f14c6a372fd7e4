/*
 * Tab header with a label, a close button and four looks: selected or not, and first tab or not. A
 * new tab starts selected, and UpdateTabStates later switches styles, stacking order and a width
 * animation. Clicking the tab raises clickEvent, while the close button and a double-click both
 * raise closeEvent, and listeners receive the tab itself as sender.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace oblator
{
    /// <summary>
    /// ControlTab.xaml 的交互逻辑
    /// </summary>
    public partial class ControlTab : UserControl
    {
        /// <summary>
        /// Styles are looked up once in the constructor. FindResource throws if any of these keys
        /// is missing from the resources.
        /// </summary>
        Style tabButtonStyle;
        Style tabSelectedButtonStyle;
        Style firstTabButtonStyle;
        Style firstTabSelectedButtonStyle;
        Style tabCloseButtonStyle;
        Style tabSelectedCloseButtonStyle;
        TextBlock tbk;

        /// <summary>
        /// Used in the default label and as the z-index while the tab is unselected.
        /// </summary>
        internal int tabIndex
        {
            get; set;
        }

        //
        // 摘要:
        //     点击切换按钮事件
        public event BtnTab_ClickHandler clickEvent;
        //
        // 摘要:
        //     点击关闭切换按钮事件
        public event BtnTabClose_ClickHandler closeEvent;

        private bool selected
        {
            get;set;
        }

        private bool isFirstTab
        {
            get; set;
        }

        /// <summary>
        /// InitializeComponent must run before UpdateTabLabel and the style lookups, because btnTab
        /// and the resources only exist afterwards.
        /// </summary>
        public ControlTab(int tabIndex, bool isFirstTab)
        {
            this.tabIndex = tabIndex;
            this.isFirstTab = isFirstTab;
            this.InitializeComponent();
            // The label has leading spaces, for example "    Tab 3" for index 3.
            UpdateTabLabel("    Tab " + tabIndex);
            tabButtonStyle = this.FindResource("TabButtonStyle") as Style;
            tabSelectedButtonStyle = this.FindResource("TabSelectedButtonStyle") as Style;
            firstTabButtonStyle = this.FindResource("FirstTabButtonStyle") as Style;
            firstTabSelectedButtonStyle = this.FindResource("FirstTabSelectedButtonStyle") as Style;
            tabCloseButtonStyle = this.FindResource("TabCloseButtonStyle") as Style;
            tabSelectedCloseButtonStyle = this.FindResource("TabSelectedCloseButtonStyle") as Style;
            if (isFirstTab)
            {
                btnTab.Style = firstTabSelectedButtonStyle;
                btnTab.Width = 138;
            }
            else
            {
                // A non-first tab keeps its XAML style here. It only gets a code-set style on its
                // first UpdateTabStates call.
                btnTab.Width = 118;
            }
            btnClose.Style = tabSelectedCloseButtonStyle;
            // A z-index of 999 lifts the selected tab above the others, whose z-index equals their
            // tabIndex.
            System.Windows.Controls.Panel.SetZIndex(this, 999);
            this.selected = true;
        }

        private void BtnTab_Click(object sender, RoutedEventArgs e)
        {
            clickEvent?.Invoke(this, e);
        }

        private void BtnTabClose_Click(object sender, RoutedEventArgs e)
        {
            closeEvent?.Invoke(this, e);
        }

        internal void UpdateTabStates(bool selected, bool isFirstTab = false)
        {
            // A call with the current states returns at once, so styles and animations are not
            // re-applied. Right after construction, UpdateTabStates(true, isFirstTab) does
            // nothing.
            if (selected == this.selected && isFirstTab == this.isFirstTab) return;
            this.selected = selected;
            this.isFirstTab = isFirstTab;
            if (selected)
            {
                if (isFirstTab)
                {
                    btnTab.Style = firstTabSelectedButtonStyle;
                }
                else
                {
                    btnTab.Style = tabSelectedButtonStyle;
                }
                btnClose.Style = tabSelectedCloseButtonStyle;
                System.Windows.Controls.Panel.SetZIndex(this, 999);
                // The select animation runs only while the button is narrower than 150. The
                // starting widths of 138 and 118 both qualify.
                if(btnTab.Width<150)
                {
                    string animationKey = isFirstTab ? "SelectFirstAnimation" : "SelectAnimation";
                    (this.Resources[animationKey] as Storyboard).Begin(btnTab);
                }
            }
            else
            {
                if(isFirstTab)
                {
                    btnTab.Style = firstTabButtonStyle;
                }
                else
                {
                    btnTab.Style = tabButtonStyle;
                }
                btnClose.Style = tabCloseButtonStyle;
                // Unselected tabs stack by index, so a higher-index tab draws over a lower one
                // where they overlap.
                System.Windows.Controls.Panel.SetZIndex(this, tabIndex);
                string animationKey = isFirstTab ? "UnSelectFirstAnimation" : "UnSelectAnimation";
                (this.Resources[animationKey] as Storyboard).Begin(btnTab);
            }
        }

        internal void UpdateTabLabel(string label)
        {
            btnTab.Content = label;
        }

        /// <summary>
        /// A double-click on the tab closes it, the same as pressing the close button.
        /// </summary>
        private void btnTab_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            closeEvent?.Invoke(this, e);
        }
    }
}
