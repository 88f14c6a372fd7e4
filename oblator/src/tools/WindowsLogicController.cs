/*
 * Manages a multi-tab browser window: each tab owns a CefSharp browser with its own on-disk
 * session partition, and only the selected tab's browser sits in the hosted WinForms panel.
 * Address changes are marshalled to the UI thread, where they either clear a tab's login data or
 * start a one-second timer. The timer reads the tab's cookies until uin, openid and token appear,
 * and the account is then saved and the tab relabelled. Closed tabs leave null slots in
 * tabContentList and free their partition bit. InitWindow registers the global hotkeys, and
 * Dispose releases every browser before shutting CEF down.
 */
using CefSharp;
using CefSharp.WinForms;
using LitJson;
using oblator.entities;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace oblator.tools
{
    /**
     * 各Tab的索引，从1起始
     */
    internal class WindowsLogicController
    {
        //热键常数
        private const int MOD_ALT = 0x1;
        /// <summary>
        /// Modifier flags for RegisterHotKey; they are ORed together, so Ctrl+Shift is 0x2 | 0x4 =
        /// 0x6.
        /// </summary>
        private const int MOD_CONTROL = 0x2;
        private const int MOD_SHIFT = 0x4;
        /// <summary>
        /// Window message posted for a registered hotkey; its wParam carries the id that was passed
        /// to RegisterHotKey.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        /// <summary>
        /// Tab limit; it matches the eight entries of SESSION_PARTITION_CODES and the eight bits of
        /// sessionPartitionsInUse.
        /// </summary>
        internal readonly static int MAX_TAB_COUNT = 8;
        /// <summary>
        /// Entry i is eight ones with bit 7 - i cleared, so ANDing it into sessionPartitionsInUse
        /// takes partition i + 1; for i = 0 the mask 0b0111_1111 clears the top bit.
        /// </summary>
        private static readonly int[] SESSION_PARTITION_CODES = new int[] { 0b0111_1111, 0b1011_1111, 0b1101_1111, 0b1110_1111, 0b1111_0111, 0b1111_1011, 0b1111_1101, 0b1111_1110 };
        /// <summary>
        /// Ids under which the two global hotkeys are registered and then recognised in WM_HOTKEY.
        /// </summary>
        private static readonly int BOSS_HOTKEY_ID = 10001;
        private static readonly int BROWSER_DEV_TOOL_HOTKEY_ID = 10002;
        /// <summary>
        /// 1-based index of the shown tab, so its entry is tabContentList[currentTabIndex - 1]; 0
        /// means no tab is shown.
        /// </summary>
        private int currentTabIndex = 0;
        /// <summary>
        /// Created once on first need and reused; it ticks every second while any tab is waiting
        /// for its cookies.
        /// </summary>
        private DispatcherTimer timer;
        private MainWindowWinforms window;
        /// <summary>
        /// WinForms panel inside the WPF host; it holds only the selected tab's browser at any
        /// time.
        /// </summary>
        private System.Windows.Forms.Panel browserContainer;

        /// <summary>
        /// Win32 calls that bind a system-wide key combination to this window's handle under an id,
        /// and release it again.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, int fsModifiers, int vk);

        [DllImport("user32.dll")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// A set bit marks a free session partition: bit 7 is partition 1 and bit 0 is partition 8,
        /// so the starting value 0b11111111 means all eight are free.
        /// </summary>
        private int sessionPartitionsInUse = 0b11111111;

        /// <summary>
        /// Slot tabIndex - 1 holds each tab. Closing a tab stores null rather than removing the
        /// slot, so later tabs keep their positions and new tabs always append.
        /// </summary>
        private List<EntityTabContent> tabContentList = new List<EntityTabContent>();

        /// <summary>
        /// Looks up the WPF host named windowsFormsHost once and keeps its WinForms panel, into
        /// which SelectTab later places browsers.
        /// </summary>
        public WindowsLogicController(MainWindowWinforms mainWindow)
        {
            window = mainWindow;
            browserContainer = (window.FindName("windowsFormsHost") as System.Windows.Forms.Integration.WindowsFormsHost).Child as System.Windows.Forms.Panel;
        }

        /// <summary>
        /// Sets up the UI state and hotkeys. Each hotkey id is unregistered before it is registered
        /// again, and the message filter subscribed here is removed in Dispose.
        /// </summary>
        internal void InitWindow()
        {
            Utils.WriteLog("window Logic Controller Init Window");
            window.browserMask.Visibility = Visibility.Hidden;
            window.btnAddTab.Visibility = Visibility.Hidden;
            window.SelectDefaultEntrance(GlobalSettings.GetDefaultEntranceValue());

            // Clears the boss hotkey first, so that with the setting disabled no combination stays
            // registered under its id.
            UnregisterHotKey(new WindowInteropHelper(window).Handle, BOSS_HOTKEY_ID);
            // The sound button's template holds an Image named img, whose source is set to match
            // the saved sound state.
            if (GlobalSettings.IsSoundOn())
            {
                ((window.btnSound.Template.FindName("img", window.btnSound) as Image).Source) = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/styles/btn_soundon.png"));
            }
            else
            {
                ((window.btnSound.Template.FindName("img", window.btnSound) as Image).Source) = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/styles/btn_soundoff.png"));
            }
            // The boss hotkey setting has an enable flag, where only the string "1" turns it on,
            // and a keys string in the " + "-joined form that SetBossKey parses.
            JsonData jd = GlobalSettings.GetBossHotKey();
            if ("1".Equals(jd["enable"].ToString()))
            {
                string keys = jd["keys"].ToString();
                SetBossKey(keys);
            }
            UnregisterHotKey(new WindowInteropHelper(window).Handle, BROWSER_DEV_TOOL_HOTKEY_ID);
            // Ctrl+Shift+F12 is registered regardless of settings and opens dev tools for the
            // current tab.
            RegisterHotKey(new WindowInteropHelper(window).Handle, BROWSER_DEV_TOOL_HOTKEY_ID, MOD_CONTROL | MOD_SHIFT, KeyInterop.VirtualKeyFromKey(Key.F12));
            // Every message the dispatcher takes from this thread's queue passes through this
            // filter, which is where WM_HOTKEY is picked up.
            System.Windows.Interop.ComponentDispatcher.ThreadFilterMessage +=
                new System.Windows.Interop.ThreadMessageEventHandler(this.ComponentDispatcher_ThreadFilterMessage);
        }

        /// <summary>
        /// Marks only the boss hotkey as handled; the dev tools case leaves handled false, so that
        /// message continues through normal processing.
        /// </summary>
        private void ComponentDispatcher_ThreadFilterMessage(ref MSG msg, ref Boolean handled)
        {
            if (msg.message == WM_HOTKEY)
            {
                if ((int)msg.wParam == BOSS_HOTKEY_ID)
                {
                    // Hidden and Collapsed both count as not shown, so the key shows the window
                    // from either state and hides it otherwise.
                    if ((window.Visibility == Visibility.Collapsed) || (window.Visibility == Visibility.Hidden))
                    {
                        window.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        window.Hide();
                    }
                    handled = true;
                }
                else if ((int)msg.wParam == BROWSER_DEV_TOOL_HOTKEY_ID)
                {
                    // Bounds check on the 1-based index; the slot itself can still be null if that
                    // tab was closed.
                    if (currentTabIndex > 0 && currentTabIndex <= tabContentList.Count)
                    {
                        EntityTabContent itemContent = tabContentList[currentTabIndex - 1];
                        if (itemContent != null)
                        {
                            itemContent.browser.GetBrowserHost().ShowDevTools();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// async void lets a load handler call this without awaiting it; the one-second delay
        /// passes before the dialog or the first tab appears.
        /// </summary>
        internal async void MainWindowLoaded()
        {
            await Task.Delay(1000);
            ShowQuickLoginDialog();
        }

        /// <summary>
        /// Creating the timer only once keeps a single Tick subscription, so repeated starts never
        /// make Timer_Tick run twice per second.
        /// </summary>
        private void StartTimer()
        {
            if (timer == null)
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += Timer_Tick;
            }

            if (!timer.IsEnabled)
            {
                timer.Start();
            }
        }

        private void StopTimer()
        {
            if (timer != null && timer.IsEnabled)
            {
                timer.Stop();
            }
        }

        /// <summary>
        /// Each second, every tab with no uin and a positive fetchCookieTimes uses one attempt and
        /// starts a cookie read, so a tab set to 30 is read at most 30 times. When no tab
        /// qualifies, the timer stops until an address change restarts it.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            try
            {
                bool fetched = false;
                foreach (EntityTabContent item in tabContentList)
                {
                    if (item != null)
                    {
                        if (item.IsWaitingForUinFetched())
                        {
                            // Decrementing before the read bounds the attempts even when reads
                            // fail or return no uin.
                            item.fetchCookieTimes--;
                            fetched = true;
                            // Not awaited: the read runs on the thread pool while the loop moves
                            // on to the other tabs.
                            VisitAllCookiesAsync(item);
                        }
                    }
                }
                if (!fetched)
                {
                    StopTimer();
                }
            }
            catch (Exception ec)
            {
                Utils.WriteLog("--------Error:Timer_Tick." + ec.Message + "\n" + ec.StackTrace);
            }
        }

        /// <summary>
        /// Reads the tab's cookies on the thread pool and copies each matching non-empty value into
        /// the tab; a cookie named by none of the four keys, or with an empty value, leaves the
        /// fields unchanged. Once the account is complete it is saved, and the tab label, a UI
        /// element, is set through the window's dispatcher.
        /// </summary>
        private void VisitAllCookiesAsync(EntityTabContent item)
        {
            Task.Run(async () =>
            {
                try
                {
                    var cookies = await item.browser.GetCookieManager().VisitAllCookiesAsync();
                    foreach (var cookie in cookies)
                    {
                        if (GlobalSettings.UIN_KEY.Equals(cookie.Name) && !string.IsNullOrEmpty(cookie.Value))
                        {
                            Utils.WriteLog("--------uin:" + cookie.Value);
                            item.uin = cookie.Value;
                        }
                        else if (GlobalSettings.OPENID_KEY.Equals(cookie.Name) && !string.IsNullOrEmpty(cookie.Value))
                        {
                            Utils.WriteLog("--------open id:" + cookie.Value);
                            item.openId = cookie.Value;
                        }
                        else if (GlobalSettings.TOKEN_KEY.Equals(cookie.Name) && !string.IsNullOrEmpty(cookie.Value))
                        {
                            Utils.WriteLog("--------token fetched");
                            item.token = cookie.Value;
                        }
                        else if (GlobalSettings.NICKNAME_KEY.Equals(cookie.Name) && !string.IsNullOrEmpty(cookie.Value))
                        {
                            item.gameNickname = cookie.Value;
                        }
                    }
                    // IsAccountInfoComplete fills gameNickname from uin when it is empty, so the
                    // check only needs openId, token and uin to be present.
                    if (item.IsAccountInfoComplete())
                    {
                        GlobalSettings.SaveUinAccount(item.uin, item.openId, item.token);
                        // Invoke blocks this pool thread until the label has been set on the UI
                        // thread.
                        window.Dispatcher.Invoke(() =>
                        {
                            if (string.IsNullOrEmpty(item.gameNickname))
                            {
                                item.tab.UpdateTabLabel(item.uin);
                            }
                            else
                            {
                                item.tab.UpdateTabLabel(item.gameNickname);
                            }
                        });
                    }
                }
                catch (Exception ec)
                {
                    Utils.WriteLog("--------Error:VisitAllCookiesAsync." + ec.Message + "\n" + ec.StackTrace);
                }
            });
        }

        /// <summary>
        /// Opens a new tab with its own session partition. With openid, token and uin it logs in
        /// straight to the saved account. Without all three, it opens the login page. A customUrl
        /// is opened instead of either.
        /// </summary>
        internal void CreateTab(string openid = null, string token = null, string uin = null, string customUrl = null)
        {
            // The container holds the tabs plus one trailing child, so eight open tabs give a
            // count of 9 and the call returns without creating a tab.
            if (window.tabContainer.Children.Count > MAX_TAB_COUNT)
            {
                return;
            }

            // Slots are never removed, so the new index follows every earlier tab, closed or not;
            // after tabs 1 to 3 with tab 2 closed, the next index is still 4.
            int tabIndex = tabContentList.Count + 1;

            string sessionPartitionPath = null;
            int usedSessionPartitionIndex = 0;
            // Scans the mask as an 8-character binary string from the left; the first '1' at
            // position i picks partition i + 1 and clears that bit. Example: with partition 1
            // taken the string is "01111111", so i = 1 gives session_partition_2 and the mask
            // becomes 0b0011_1111 (63). With no bit set, the path stays null and the index stays
            // 0.
            var binary = Convert.ToString(sessionPartitionsInUse, 2).PadLeft(8, '0');
            char[] array = binary.ToCharArray();
            for (int i = 0; i < array.Length; i++)
            {
                char item = array[i];
                if (item.Equals('1'))
                {
                    usedSessionPartitionIndex = i + 1;
                    sessionPartitionPath = Path.Combine(GlobalSettings.CEF_CACHE_PATH, "session_partition_" + usedSessionPartitionIndex);
                    sessionPartitionsInUse &= SESSION_PARTITION_CODES[i];
                    break;
                }
            }
            Console.WriteLine("tab:" + tabIndex + "   session partitions:" + sessionPartitionsInUse);

            // True only when the container holds nothing but its trailing child, which is the case
            // for the first tab.
            bool showCloseBtn = window.tabContainer.Children.Count == 1;
            ControlTab newTab = new ControlTab(tabIndex, showCloseBtn);

            newTab.clickEvent += Tab_Click;
            newTab.closeEvent += Tab_Close;
            // Inserting at Count - 1 keeps the trailing child last.
            window.tabContainer.Children.Insert(window.tabContainer.Children.Count - 1, newTab);
            // The mask covers the browser area until the new page has started loading; the init
            // handler hides it again.
            window.browserMask.Visibility = Visibility.Visible;

            // Each tab's request context points at its own partition folder, so cookies and cache
            // are kept apart between tabs.
            var requestContextSettings = new RequestContextSettings();
            requestContextSettings.CachePath = sessionPartitionPath;
            var rc = new RequestContext(requestContextSettings);
            // The browser starts with an empty address; the real page is loaded in the
            // IsBrowserInitializedChanged handler once the browser exists.
            ChromiumWebBrowser browser = new ChromiumWebBrowser("", rc);
            browser.RequestHandler = new CustomRequestHandler();
            browser.BrowserSettings.SansSerifFontFamily = "SimSun";
            // CEF preferences have to be set on CEF's own UI thread, so the call is queued there.
            Cef.UIThreadTaskFactory.StartNew(() =>
            {
                string error;
                rc.SetPreference("profile.default_content_setting_values.plugins", 1, out error);
            });

            EntityTabContent tabContent = new EntityTabContent(tabIndex, newTab, browser);
            tabContent.sessionPartitionIndex = usedSessionPartitionIndex;
            // The tab is listed before its handlers are attached, so address changes can find it
            // by comparing browsers.
            tabContentList.Add(tabContent);

            browser.AddressChanged += BrowserAddress_Changed;
            browser.LoadingStateChanged += Browser_LoadingStateChanged;
            // Runs once the underlying browser exists. It sets the mute state and deletes the
            // partition's stored cookies, so a tab starts without a previous session, then loads
            // one of three addresses.
            browser.IsBrowserInitializedChanged += async (sender, e) =>
            {
                if (browser.IsDisposed)
                {
                    return;
                }
                bool soundOn = GlobalSettings.IsSoundOn();
                browser.GetBrowserHost().SetAudioMuted(!soundOn);
                browser.GetCookieManager().DeleteCookies();
                string date = Utils.GetDateTimeLongString();
                // customUrl takes priority. Otherwise openid, token and uin must all be non-empty
                // for the direct login address, and any missing one falls back to the entrance
                // page formatted with "login" and the date.
                if (customUrl != null)
                {
                    browser.Load(customUrl);
                }
                else if (string.IsNullOrEmpty(openid) || string.IsNullOrEmpty(token) || string.IsNullOrEmpty(uin))
                {
                    string url = GlobalSettings.GetGameEntrance();
                    browser.Load(string.Format(url, "login", date));
                }
                else
                {
                    string url = GlobalSettings.GetGameEntrance();
                    string loginAddress = GlobalSettings.GAME_LOGIN_ADDRESS;
                    // The login address template takes the date, openid, token, uin and, as an
                    // escaped parameter, the entrance URL formatted with "callback".
                    browser.Load(string.Format(loginAddress, date, openid, token, uin, Uri.EscapeDataString(string.Format(url, "callback", date))));
                }

                // The mask stays up 500 ms after loading starts and is hidden through the
                // dispatcher because it is a UI element.
                await Task.Delay(500);
                window.Dispatcher.Invoke(() =>
                {
                    window.browserMask.Visibility = Visibility.Hidden;
                });
            };

            // Selecting the new tab puts its browser into the panel right away, before
            // initialization finishes.
            SelectTab(tabIndex);
        }

        private void Browser_LoadingStateChanged(object sender, LoadingStateChangedEventArgs args)
        {
        }

        private void BrowserAddress_Changed(object sender, AddressChangedEventArgs e)
        {
            string newUrl = e.Address;
            // The event comes on the browser engine's thread; the tab list and the timer belong to the UI thread.
            window.Dispatcher.BeginInvoke(new Action(() => ReadCookiesByUrlChanged(newUrl, sender)));
        }

        /// <summary>
        /// Finds the tab whose browser is the event sender, then acts on the URL. An auto-login
        /// page or a jump page starts a 30-attempt cookie read, and a login jump wipes the tab's
        /// account fields and cookies. A URL containing the entrance address before its '?' starts
        /// the read unless it has type=login, and in either case sets two cookies.
        /// </summary>
        private void ReadCookiesByUrlChanged(string newUrl, object sender)
        {
            try
            {
                // Substring tests, so each name matches anywhere in the URL, query string
                // included.
                if (newUrl.IndexOf("soldaroautologin.html") != -1)
                {
                    EntityTabContent item = null;
                    foreach (EntityTabContent tabContent in tabContentList)
                    {
                        if (tabContent != null)
                        {
                            if (tabContent.browser == sender)
                            {
                                item = tabContent;
                                break;
                            }
                        }

                    }
                    if (item != null)
                    {
                        // At one attempt per tick, 30 attempts give about 30 seconds to find the
                        // uin.
                        item.fetchCookieTimes = 30;
                        StartTimer();
                    }
                }
                else if (newUrl.IndexOf("loginjump_qc.html") != -1)
                {
                    if (newUrl.IndexOf("type=login") != -1)
                    {
                        EntityTabContent item = null;
                        foreach (EntityTabContent tabContent in tabContentList)
                        {
                            if (tabContent != null)
                            {
                                if (tabContent.browser == sender)
                                {
                                    item = tabContent;
                                    break;
                                }
                            }
                        }
                        if (item != null)
                        {
                            // Clearing the fields and the cookie store makes the next login start
                            // from an empty account.
                            item.uin = null;
                            item.openId = null;
                            item.token = null;
                            item.gameNickname = null;
                            item.browser.GetCookieManager().DeleteCookies();
                        }
                    }
                    else if (newUrl.IndexOf("type=jump") != -1)
                    {
                        EntityTabContent item = null;
                        foreach (EntityTabContent tabContent in tabContentList)
                        {
                            if (tabContent != null)
                            {
                                if (tabContent.browser == sender)
                                {
                                    item = tabContent;
                                    break;
                                }
                            }
                        }
                        if (item != null)
                        {
                            item.fetchCookieTimes = 30;
                            StartTimer();
                        }
                    }
                }
                else
                {
                    // Only the part before '?' is compared, so any query string on the entrance
                    // address still matches.
                    string gameEntrance = GlobalSettings.GetGameEntrance();
                    string[] entranceParts = gameEntrance.Split('?');
                    string target = entranceParts[0];
                    if (newUrl.IndexOf(target) != -1)
                    {
                        EntityTabContent item = null;
                        foreach (EntityTabContent tabContent in tabContentList)
                        {
                            if (tabContent != null)
                            {
                                if (tabContent.browser == sender)
                                {
                                    item = tabContent;
                                    break;
                                }
                            }
                        }
                        if (item != null)
                        {
                            // A type=login entrance page does not start a cookie read, but it
                            // still gets the two cookies below.
                            if (newUrl.IndexOf("type=login") == -1)
                            {
                                item.fetchCookieTimes = 30;
                                StartTimer();
                            }
                            // The cookies are set on every matching address change, so a cleared
                            // cookie store gets them back on the next entrance page.
                            SetCookie(item.browser.GetCookieManager(), "qcdldplus", "1", "qq.com");
                            SetCookie(item.browser.GetCookieManager(), "qcdldplus_platform", GlobalSettings.RUNNING_LOGIN_TYPE, "qq.com");
                        }
                    }
                }
            }
            catch (Exception ec)
            {
                Utils.WriteLog("---------Error:ReadCookiesByUrlChanged.\n" + ec.Message + "\n" + ec.StackTrace);
            }
        }

        /// <summary>
        /// Builds a non-HttpOnly cookie for path / that expires a year from now and sets it without
        /// waiting; the continuation only writes the result to the console. The URL passed to
        /// SetCookieAsync is fixed, while the cookie's domain comes from the argument.
        /// </summary>
        public void SetCookie(ICookieManager cookieManager, string key, string value, string domain = "qq.com")
        {
            var cookie = new Cookie()
            {
                Domain = domain,
                Name = key,
                Value = value,
                Path = "/",
                HttpOnly = false,
                Expires = DateTime.Now.AddDays(365)
            };
#pragma warning disable 4014
            cookieManager.SetCookieAsync("https://qq.com", cookie)
                .ContinueWith(task =>
                {
                    if (task.Result)
                    {
                        Console.WriteLine("Cookie set successfully!");
                    }
                    else
                    {
                        Console.WriteLine("Failed to set cookie.");
                    }
                });
#pragma warning restore 4014

        }

        /// <summary>
        /// Opens a new tab on the given address, labelled with the title.
        /// </summary>
        internal void OpenCustomUrl(string url, string title)
        {
            // Comparing counts tells whether CreateTab added a slot, since it returns early at the
            // tab limit. The new tab then sits at position tabCount: with 3 slots, it is
            // tabContentList[3] with tabIndex 4.
            int tabCount = tabContentList.Count;
            CreateTab(customUrl: url);
            if (tabContentList.Count > tabCount)
            {
                tabContentList[tabCount].tab.UpdateTabLabel(title);
            }
        }

        /// <summary>
        /// All three values must be non-empty for the direct login; if any is missing, CreateTab
        /// opens the login page instead.
        /// </summary>
        internal void ChooseAccountToLogin(string openid, string token, string uin)
        {
            Console.WriteLine("choose account login:" + openid + "      uin:" + uin);
            CreateTab(openid, token, uin);
        }

        /// <summary>
        /// Mutes the outgoing tab and shows the chosen one. The mute is skipped when sound is off
        /// because every browser is already muted in that state.
        /// </summary>
        private void SelectTab(int tabIndex)
        {
            if (currentTabIndex > 0 && GlobalSettings.IsSoundOn())
            {
                // The slot is null when the outgoing tab is closing, since Tab_Close clears it
                // before calling here.
                EntityTabContent preEntityTab = tabContentList[currentTabIndex - 1];
                if (preEntityTab != null)
                {
                    preEntityTab.browser.GetBrowserHost().SetAudioMuted(true);
                }
            }
            // Only the upper bound is checked, so callers must pass a tabIndex of 1 or more.
            if (tabContentList.Count >= tabIndex)
            {
                EntityTabContent entityTab = tabContentList[tabIndex - 1];
                if (entityTab != null)
                {
                    if (entityTab.browser != null)
                    {
                        currentTabIndex = tabIndex;
                        // The panel holds one browser at a time; clearing it removes the previous
                        // tab's browser from view without disposing it.
                        browserContainer.Controls.Clear();
                        browserContainer.Controls.Add(entityTab.browser);
                        // A browser that is not yet initialized gets its mute state from the
                        // CreateTab init handler instead.
                        if (entityTab.browser.IsBrowserInitialized)
                        {
                            entityTab.browser.GetBrowserHost().SetAudioMuted(!(GlobalSettings.IsSoundOn()));
                        }
                    }
                }
                CheckTabStatus();
            }
        }

        /// <summary>
        /// Shows the add button only for one to seven tabs, which is a container count of 2 to 8
        /// with the trailing child. Live tabs are then counted in order: the current tab gets true
        /// as the first flag and the first live tab gets true as the second, so after tab 1 closes,
        /// tab 2 takes that role.
        /// </summary>
        private void CheckTabStatus()
        {
            if (window.tabContainer.Children.Count > MAX_TAB_COUNT || window.tabContainer.Children.Count == 1)
            {
                window.btnAddTab.Visibility = Visibility.Hidden;
            }
            else
            {
                window.btnAddTab.Visibility = Visibility.Visible;
            }
            int visibleTabCount = 0;
            for (int i = 1; i <= tabContentList.Count; i++)
            {
                EntityTabContent entityTab = tabContentList[i - 1];
                if (entityTab != null)
                {
                    if (entityTab.tab != null)
                    {
                        visibleTabCount++;
                        if (i == currentTabIndex)
                        {
                            if (visibleTabCount == 1)
                            {
                                entityTab.tab.UpdateTabStates(true, true);
                            }
                            else
                            {
                                entityTab.tab.UpdateTabStates(true);
                            }
                        }
                        else
                        {
                            if (visibleTabCount == 1)
                            {
                                entityTab.tab.UpdateTabStates(false, true);
                            }
                            else
                            {
                                entityTab.tab.UpdateTabStates(false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: the slot is cleared first so SelectTab skips muting the closing browser.
        /// Another tab is then selected, so the panel drops the closing browser, and only after
        /// that is the browser disposed.
        /// </summary>
        private void Tab_Close(object sender, EventArgs e)
        {
            int tabIndex = (sender as ControlTab).tabIndex;

            EntityTabContent removeItem = tabContentList[tabIndex - 1];
            tabContentList[removeItem.tabIndex - 1] = null;
            window.tabContainer.Children.Remove(removeItem.tab);

            int partitionIndex = removeItem.sessionPartitionIndex;
            // Puts the partition's bit back: partition p is bit 8 - p, so partition 1 adds 2^7 =
            // 128 and partition 8 adds 1.
            sessionPartitionsInUse += (int)(Math.Pow(2, (MAX_TAB_COUNT - partitionIndex)));
            Utils.WriteLog(string.Format(" tab release:{0},  session partition index: {1} ,  session partitions: {2}", tabIndex, partitionIndex, sessionPartitionsInUse));
            if (currentTabIndex == removeItem.tabIndex)
            {
                if (window.tabContainer.Children.Count > 1)
                {
                    // After the removal, Count - 1 is the trailing child, so Count - 2 is the
                    // right-most remaining tab.
                    ControlTab cTab = window.tabContainer.Children[window.tabContainer.Children.Count - 2] as ControlTab;
                    SelectTab(cTab.tabIndex);
                }
                else
                {
                    // No tab is left, so the index resets to 0 and the panel is emptied.
                    currentTabIndex = 0;
                    browserContainer.Controls.Clear();
                }
            }
            DisposeTabContent(removeItem);
            CheckTabStatus();
        }

        private void Tab_Click(object sender, EventArgs e)
        {
            // Clicking the tab that is already shown does nothing.
            int tabIndex = (sender as ControlTab).tabIndex;
            if (tabIndex != currentTabIndex)
            {
                SelectTab(tabIndex);
            }
        }

        /// <summary>
        /// With saved accounts it shows a modal dialog built from them; with none it opens a login
        /// tab directly.
        /// </summary>
        internal void ShowQuickLoginDialog()
        {
            List<UinAccount> uinAccountList = GlobalSettings.GetUinAccountList();
            if (uinAccountList.Count > 0)
            {
                QuickLoginDialog dialog = new QuickLoginDialog(uinAccountList);
                dialog.Owner = window;
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                dialog.ShowDialog();
            }
            else
            {
                CreateTab();
            }
        }

        /// <summary>
        /// Detaches the click, close and address handlers so the tab no longer calls back into the
        /// controller, then releases the browser and its request context through
        /// EntityTabContent.Dispose.
        /// </summary>
        private void DisposeTabContent(EntityTabContent tabContent)
        {
            tabContent.tab.clickEvent -= Tab_Click;
            tabContent.tab.closeEvent -= Tab_Close;
            tabContent.browser.AddressChanged -= BrowserAddress_Changed;
            tabContent.Dispose();
        }

        internal void RefreshBrowser()
        {
            // Does nothing when no tab is shown or the index is past the end of the list.
            if (currentTabIndex <= 0 || currentTabIndex > tabContentList.Count)
            {
                return;
            }
            EntityTabContent item = tabContentList[currentTabIndex - 1];
            if (item != null)
            {
                if (item.browser != null)
                {
                    item.browser.Reload();
                }
            }
        }

        /// <summary>
        /// Logs the shown tab out of its session by clearing the cookies, the HTTP auth credentials
        /// and the scheme handler factories of its request context, then reloads while bypassing
        /// the cache.
        /// </summary>
        internal void CleanBrowser()
        {
            if (currentTabIndex <= 0 || currentTabIndex > tabContentList.Count)
            {
                return;
            }
            EntityTabContent item = tabContentList[currentTabIndex - 1];
            if (item != null)
            {
                if (item.browser != null)
                {
                    var cookieManager = item.browser.GetCookieManager();
                    var request = item.browser.RequestContext;
                    // Cookies are deleted before the reload, so the page does not keep the old session.
                    cookieManager.DeleteCookies();
                    request.ClearHttpAuthCredentials();
                    request.ClearSchemeHandlerFactories();
                    item.browser.Reload(ignoreCache: true);
                }
            }
        }

        /// <summary>
        /// Like the other dialogs below, it is modal, owned by the main window and centred on it.
        /// </summary>
        internal void OpenBossKeySettingsWindow()
        {
            BossKeySettingsDialog dialog = new BossKeySettingsDialog();
            dialog.Owner = window;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        internal void OpenContactUsWindow()
        {
            ContactUsDialog dialog = new ContactUsDialog();
            dialog.Owner = window;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        internal void OpenDownloadMobileWindow()
        {
            DownloadMobileDialog dialog = new DownloadMobileDialog();
            dialog.Owner = window;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        internal void OpenConfirmDialog()
        {
            ConfirmDialog dialog = new ConfirmDialog();
            dialog.Owner = window;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.ShowDialog();
        }

        /// <summary>
        /// SwitchSoundSettings flips the stored setting and returns the new value. The icon and
        /// every initialized browser follow it, and browsers not yet initialized get it from their
        /// init handler.
        /// </summary>
        internal void SetSound()
        {
            bool soundOn = GlobalSettings.SwitchSoundSettings();
            if (soundOn)
            {
                ((window.btnSound.Template.FindName("img", window.btnSound) as Image).Source) = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/styles/btn_soundon.png"));
            }
            else
            {
                ((window.btnSound.Template.FindName("img", window.btnSound) as Image).Source) = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/styles/btn_soundoff.png"));
            }

            foreach (EntityTabContent tabContent in tabContentList)
            {
                if (tabContent != null)
                {
                    if (tabContent.browser != null)
                    {
                        if (tabContent.browser.IsBrowserInitialized)
                        {
                            tabContent.browser.GetBrowserHost().SetAudioMuted(!(soundOn));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses tokens joined by " + ", for example "Ctrl + Alt + B": Ctrl, Shift and Alt are
        /// ORed into the modifiers (0x2 | 0x1 = 0x3 here), and any other token is parsed as a Key
        /// name and registered with the modifiers gathered so far. Returns false for an empty
        /// string, or when a token is not a Key name, because Enum.Parse then throws.
        /// </summary>
        internal bool SetBossKey(string bossKeyString)
        {
            if (string.IsNullOrEmpty(bossKeyString))
            {
                return false;
            }
            try
            {
                string[] keys = bossKeyString.Split(new string[] { " + " }, StringSplitOptions.None);
                int fsModifiers = 0;
                foreach (string item in keys)
                {
                    if ("Ctrl".Equals(item))
                    {
                        fsModifiers |= MOD_CONTROL;
                    }
                    else if ("Shift".Equals(item))
                    {
                        fsModifiers |= MOD_SHIFT;
                    }
                    else if ("Alt".Equals(item))
                    {
                        fsModifiers |= MOD_ALT;
                    }
                    else
                    {
                        // Registration happens at the first non-modifier token, so modifiers have
                        // to come before the key to be included.
                        Key vk = (Key)Enum.Parse(typeof(Key), item);
                        UnregisterHotKey(new WindowInteropHelper(window).Handle, BOSS_HOTKEY_ID);
                        RegisterHotKey(new WindowInteropHelper(window).Handle, BOSS_HOTKEY_ID, fsModifiers, KeyInterop.VirtualKeyFromKey(vk));
                    }
                }
            }
            catch (Exception e)
            {
                Utils.WriteLog("Error:" + e.Message + "\n" + e.StackTrace);
                return false;
            }
            return true;
        }

        /// <summary>
        /// On Windows 10 or later it opens the screen-clip URI; otherwise it starts the
        /// screen-capture executable from a path chosen by process bitness. If the first attempt
        /// throws, the executable path is tried once more, and a second failure is only logged.
        /// </summary>
        internal void TakeSnapshot()
        {
            try
            {
                if (Utils.CheckOSIsWin10Up())
                {
                    Utils.WriteLog("ms-screenclip:");
                    Process.Start("ms-screenclip:");
                }
                else
                {
                    if (Environment.Is64BitProcess)
                    {
                        Utils.WriteLog("C:\\Windows\\Sysnative\\SnippingTool.exe");
                        Process.Start("C:\\Windows\\Sysnative\\SnippingTool.exe");
                    }
                    else
                    {
                        Utils.WriteLog("C:\\Windows\\System32\\SnippingTool.exe");
                        Process.Start("C:\\Windows\\System32\\SnippingTool.exe");
                    }
                }
            }
            catch
            {
                try
                {
                    if (Environment.Is64BitProcess)
                    {
                        // The leading 2 in the log text marks the retry attempt.
                        Utils.WriteLog("2C:\\Windows\\Sysnative\\SnippingTool.exe");
                        Process.Start("C:\\Windows\\Sysnative\\SnippingTool.exe");
                    }
                    else
                    {
                        Utils.WriteLog("2C:\\Windows\\System32\\SnippingTool.exe");
                        Process.Start("C:\\Windows\\System32\\SnippingTool.exe");
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog("Error launching Snipping Tool: " + ex.Message + "  \n " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Saves only a non-empty value that differs from the current default, so choosing the same
        /// entrance again writes nothing.
        /// </summary>
        internal void ChangeDefaultEntrance(string selectedValue)
        {
            if (!string.IsNullOrEmpty(selectedValue) && !selectedValue.Equals(GlobalSettings.GetDefaultEntranceValue()))
            {
                GlobalSettings.SaveGameEntrance(selectedValue);
            }
        }

        /// <summary>
        /// Tabs are disposed before Cef.Shutdown because CEF expects its browsers closed before
        /// shutdown. Failures in either step are swallowed, so the timer, the hotkeys and the
        /// message filter are still released.
        /// </summary>
        internal void Dispose()
        {
            try
            {
                if (tabContentList != null && tabContentList.Count > 0)
                {
                    foreach (EntityTabContent item in tabContentList)
                    {
                        if (item != null)
                        {
                            DisposeTabContent(item);
                        }
                    }
                }
            }
            catch
            {
            }
            try
            {
                Cef.Shutdown();
            }
            catch
            {
            }
            tabContentList.Clear();
            StopTimer();
            UnregisterHotKey(new WindowInteropHelper(window).Handle, BOSS_HOTKEY_ID);
            UnregisterHotKey(new WindowInteropHelper(window).Handle, BROWSER_DEV_TOOL_HOTKEY_ID);
            // A new delegate for the same instance method compares equal to the subscribed one, so
            // this removes the filter added in InitWindow.
            System.Windows.Interop.ComponentDispatcher.ThreadFilterMessage -=
                new System.Windows.Interop.ThreadMessageEventHandler(ComponentDispatcher_ThreadFilterMessage);
        }
    }

}
