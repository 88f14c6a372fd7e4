// Stand-in for CefSharp.WinForms, which cannot be had here: the browser control keeps its address and cookies but renders nothing.
using System;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
    public class CefSettings : CefSettingsBase
    {
    }

    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private readonly Browser browser = new Browser();

        public ChromiumWebBrowser(string address, IRequestContext requestContext = null)
        {
            Address = address;
            RequestContext = requestContext ?? new RequestContext(new RequestContextSettings());
        }

        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<LoadingStateChangedEventArgs> LoadingStateChanged;
        public event EventHandler IsBrowserInitializedChanged;

        public string Address { get; private set; }
        public BrowserSettings BrowserSettings { get; } = new BrowserSettings();
        public IRequestContext RequestContext { get; }
        public IRequestHandler RequestHandler { get; set; }
        public bool IsBrowserInitialized { get; private set; }

        /// <summary>
        /// The browser counts as initialized once the control has a window handle.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            IsBrowserInitialized = true;
            IsBrowserInitializedChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Load(string url)
        {
            if (url != Address)
            {
                Address = url;
                AddressChanged?.Invoke(this, new AddressChangedEventArgs(url));
            }
            Reload();
        }

        public void Reload(bool ignoreCache = false)
        {
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(true));
            LoadingStateChanged?.Invoke(this, new LoadingStateChangedEventArgs(false));
        }

        public IBrowser GetBrowser()
        {
            return browser;
        }

        public IBrowserHost GetBrowserHost()
        {
            return browser;
        }

        public ICookieManager GetCookieManager()
        {
            return ((RequestContext)RequestContext).CookieManager;
        }

        /// <summary>
        /// No page is rendered, so there are no dev tools to close.
        /// </summary>
        public void CloseDevTools()
        {
        }

        /// <summary>
        /// No page is rendered or played, so muting, dev tools and closing have nothing to act on.
        /// </summary>
        private class Browser : IBrowser, IBrowserHost
        {
            public void SetAudioMuted(bool mute)
            {
            }

            public void ShowDevTools()
            {
            }

            public void CloseBrowser(bool forceClose)
            {
            }
        }
    }
}
