/*
 * Makes a new CustomResourceRequestHandler for each request and reads none of the arguments, so
 * navigations, downloads and subresources alike go through its rewrite.
 */
using CefSharp;
using CefSharp.Handler;

namespace oblator.tools
{
    /// <summary>
    /// 每个页签的浏览器都用它，把资源请求交给 CustomResourceRequestHandler 改写地址
    /// </summary>
    internal class CustomRequestHandler : RequestHandler
    {
        protected override IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
        {
            return new CustomResourceRequestHandler();
        }
    }
}
