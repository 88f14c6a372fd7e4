using CefSharp;
using CefSharp.WinForms;
using oblator.tools;
using System.Windows;

namespace oblator.entities
{
    internal class EntityTabContent
    {
        internal ChromiumWebBrowser browser { get; set; }
        internal ControlTab tab { get; set; }
        internal int tabIndex { get; set; }
        internal int sessionPartitionIndex { get; set; }
        internal string openId { get; set; }
        internal string token { get; set; }
        internal string uin { get; set; }
        internal string gameNickname { get; set; }

        internal int fetchCookieTimes;

        public EntityTabContent(int tabIndex, ControlTab tab, ChromiumWebBrowser browser)
        {
            this.tabIndex = tabIndex;
            this.tab = tab;
            this.browser = browser;
        }

        /// <summary>
        /// Side effect: when gameNickname is empty it is set to uin, so the nickname check passes
        /// whenever uin is present.
        /// </summary>
        internal bool IsAccountInfoComplete()
        {
            if (string.IsNullOrEmpty(gameNickname))
            {
                gameNickname = uin;
            }
            return !string.IsNullOrEmpty(openId) && !string.IsNullOrEmpty(token) && !string.IsNullOrEmpty(uin) && !string.IsNullOrEmpty(gameNickname);
        }

        internal bool IsAccountInfoNecessaryComplete()
        {
            return !string.IsNullOrEmpty(openId) && !string.IsNullOrEmpty(token);
        }

        /// <summary>
        /// True while the uin cookie is not yet known and tries remain.
        /// </summary>
        internal bool IsWaitingForUinFetched()
        {
            return string.IsNullOrEmpty(uin) && fetchCookieTimes > 0;
        }

        /// <summary>
        /// Closes dev tools and the browser, once it is initialized, before disposing it. Setting
        /// browser to null makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (browser != null)
            {
                ChromiumWebBrowser b = browser;
                if (b.RequestContext != null)
                {
                    b.RequestContext.Dispose();
                }
                if (b.IsBrowserInitialized)
                {
                    b.CloseDevTools();
                    b.GetBrowser().CloseBrowser(true);
                }
                b.Dispose();
                browser = null;
            }
            tab = null;
        }

    }
}
