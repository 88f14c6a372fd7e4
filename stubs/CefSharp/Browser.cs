// Stand-in for CefSharp, which cannot be had here: the browser interfaces the client names.
using System;

namespace CefSharp
{
    public interface IWebBrowser
    {
    }

    public interface IBrowserHost
    {
        void SetAudioMuted(bool mute);
        void ShowDevTools();
    }

    public interface IBrowser
    {
        void CloseBrowser(bool forceClose);
    }

    public interface IFrame
    {
    }

    public interface IRequest
    {
        string Url { get; set; }
    }

    public interface IRequestCallback
    {
    }

    public enum CefReturnValue
    {
        Cancel = 0,
        Continue,
        ContinueAsync
    }

    public class BrowserSettings
    {
        public string SansSerifFontFamily { get; set; }
    }

    public class AddressChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Carries only the address; CefSharp's class also carries the browser whose address
        /// changed.
        /// </summary>
        public AddressChangedEventArgs(string address)
        {
            Address = address;
        }

        public string Address { get; }
    }

    public class LoadingStateChangedEventArgs : EventArgs
    {
        public LoadingStateChangedEventArgs(bool isLoading)
        {
            IsLoading = isLoading;
        }

        public bool IsLoading { get; }
    }
}
