/*
 * Checks that a tab's request handler rewrites request addresses to the test host of the chosen
 * end client address type and lets the request continue. The address type lives in shared
 * GlobalSettings, so each row restores it to 0 afterwards.
 */
using CefSharp;
using oblator.tools;
using Xunit;

namespace Tests
{
    public class RequestHandlerTests
    {
        /// <summary>
        /// A minimal IRequest, so the handler can run without a browser; only Url is needed.
        /// </summary>
        private class Request : IRequest
        {
            public string Url { get; set; }
        }

        /// <summary>
        /// Per these rows, type 1 maps nc.qzone to test-nc, type 2 maps appimg2 to test.appimg but
        /// leaves a qc_login path untouched, type 3 maps farm.qzone to test-mc, and type 0 leaves
        /// the address as it is.
        /// </summary>
        [Theory]
        [InlineData(1, "https://nc.qzone.qq.com/happyfarm/index.html?a=1", "https://test-nc.qzone.qq.com/happyfarm/index.html?a=1")]
        [InlineData(2, "https://appimg2.qq.com/happyfarm/img/a.png", "https://test.appimg.qq.com/happyfarm/img/a.png")]
        [InlineData(3, "https://farm.qzone.qq.com/cgi-bin/x", "https://test-mc.qzone.qq.com/cgi-bin/x")]
        [InlineData(2, "https://appimg.qq.com/happyfarm/qc_login/a.js", "https://appimg.qq.com/happyfarm/qc_login/a.js")]
        [InlineData(0, "https://nc.qzone.qq.com/happyfarm/index.html", "https://nc.qzone.qq.com/happyfarm/index.html")]
        public void TabRequestsGoToTheTestHostOfTheChosenType(int type, string url, string expected)
        {
            IRequestHandler tabHandler = new CustomRequestHandler();
            var request = new Request { Url = url };
            bool disableDefaultHandling = false;
            GlobalSettings.SetEndClientAddressType(type);
            try
            {
                // CustomRequestHandler reads none of these arguments, so nulls are passed for the
                // browser objects.
                IResourceRequestHandler handler = tabHandler.GetResourceRequestHandler(null, null, null, request, true, false, null, ref disableDefaultHandling);

                Assert.Equal(CefReturnValue.Continue, handler.OnBeforeResourceLoad(null, null, null, request, null));
                // The rewrite is written into the request object itself, while the return value
                // stays Continue.
                Assert.Equal(expected, request.Url);
            }
            finally
            {
                // Restored in finally, so a failing row does not leave a test address type behind
                // for later tests.
                GlobalSettings.SetEndClientAddressType(0);
            }
        }
    }
}
