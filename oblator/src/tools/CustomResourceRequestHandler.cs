/*
 * Rewrites the URL of each resource request routed through this handler, just before it loads,
 * swapping selected production host names for test hosts. OnBeforeResourceLoad is the CefSharp
 * hook. It reads the shared static GlobalSettings.END_CLIENT_ADDRESS_TYPE, and when that is above
 * zero it passes the parsed URL to ModifyUrl. ModifyUrl picks a host table by type and returns
 * either a rewritten URL or the unchanged absolute URI. The request always continues; only its Url
 * may differ, and a change to the type affects requests issued after it.
 */
using System;
using CefSharp;
using CefSharp.Handler;

namespace oblator.tools
{
    /// <summary>
    /// Only OnBeforeResourceLoad is overridden; every other callback keeps the base
    /// ResourceRequestHandler behavior.
    /// </summary>
    internal class CustomResourceRequestHandler : ResourceRequestHandler
    {
        /// <summary>
        /// Returning Continue lets the load proceed straight away with whatever Url is now set on
        /// the request; the callback is not used.
        /// </summary>
        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            //将请求的旧URL，修改为新URL
            if (GlobalSettings.END_CLIENT_ADDRESS_TYPE > 0)
            {
                // Parsing into a Uri gives ModifyUrl the separate Host and PathAndQuery parts to
                // match on.
                Uri uri = new Uri(request.Url);
                // Assigning Url back is what redirects the load. When no rule matches, ModifyUrl
                // returns AbsoluteUri, which is the parsed form of the original string rather than
                // the exact input text.
                request.Url = ModifyUrl(uri, GlobalSettings.END_CLIENT_ADDRESS_TYPE);
            }

            return CefReturnValue.Continue;
        }

        /// <summary>
        /// 修改URL地址
        /// </summary>
        /// <param name="originalUri"></param>
        /// <returns></returns>
        private String ModifyUrl(Uri originalUri, int type)
        {
            //简体H5渠道
            if (type == 1)
            {
                // Type 1 rules: hosts are compared by exact string equality, so a host not written
                // exactly as listed falls through to the unchanged URL at the end.
                if (originalUri.Host.Equals("nc.qzone.qq.com"))
                {
                    // Replace runs over the whole AbsoluteUri string, so every occurrence of the
                    // host text changes, including one repeated inside the path or query.
                    return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-nc.qzone.qq.com");
                }
                if (originalUri.Host.Equals("farm.qzone.qq.com"))
                {
                    return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-nc.qzone.qq.com");
                }
                if (originalUri.Host.Equals("test.farm.qzone.qq.com"))
                {
                    return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-nc.qzone.qq.com");
                }
                if (originalUri.Host.Equals("test.farm.hydra.qzone.qq.com"))
                {
                    return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-nc.qzone.qq.com");
                }
                if (originalUri.Host.Equals("appbase.qzone.qq.com"))
                {
                    // This host goes to a different test host from the other four in this group.
                    return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.farm.hydra.qzone.qq.com");
                }
            }
            else if (type == 2)//简体FLASH渠道
            {
                // Types 2 and 3 leave any URL whose path or query contains either fragment
                // untouched, whatever its host; only URLs containing neither fragment reach the
                // host checks.
                if (originalUri.PathAndQuery.IndexOf("/happyfarm/unity/web/qc_") == -1 &&
                    originalUri.PathAndQuery.IndexOf("/happyfarm/qc_login/") == -1)
                {
                    // Eight image hosts (the plain and prefixed forms, each unnumbered or numbered
                    // 1 to 3) all collapse onto one test image host.
                    if (originalUri.Host.Equals("appimg.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("appimg1.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("appimg2.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("appimg3.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("ctc.appimg.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("ctc.appimg1.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("ctc.appimg2.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("ctc.appimg3.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    // These game-host rules repeat type 1. Since each host equals at most one
                    // listed name, the order of the checks does not change the result.
                    if (originalUri.Host.Equals("farm.qzone.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-nc.qzone.qq.com");
                    }
                    if (originalUri.Host.Equals("nc.qzone.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-nc.qzone.qq.com");
                    }
                    if (originalUri.Host.Equals("test.farm.qzone.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-nc.qzone.qq.com");
                    }
                    if (originalUri.Host.Equals("test.farm.hydra.qzone.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-nc.qzone.qq.com");
                    }
                    if (originalUri.Host.Equals("appbase.qzone.qq.com"))
                    {
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.farm.hydra.qzone.qq.com");
                    }
                }
            }
            else if (type == 3)//繁体FLASH渠道
            {
                // Type 3 uses the same path exclusion and image table as type 2, but sends game
                // hosts to a different test host and adds two more source hosts.
                if (originalUri.PathAndQuery.IndexOf("/happyfarm/unity/web/qc_") == -1 &&
                    originalUri.PathAndQuery.IndexOf("/happyfarm/qc_login/") == -1)
                {
                    if (originalUri.Host.Equals("appimg.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("appimg1.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("appimg2.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("appimg3.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("ctc.appimg.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("ctc.appimg1.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("ctc.appimg2.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("ctc.appimg3.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.appimg.qq.com");
                    }
                    if (originalUri.Host.Equals("farm.qzone.qq.com")){
                        // Every game host in type 3, including the one type 1 and 2 send
                        // elsewhere, maps to this single test host.
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-mc.qzone.qq.com");
                    }
                    if (originalUri.Host.Equals("mc.qzone.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-mc.qzone.qq.com");
                    }
                    if (originalUri.Host.Equals("nc.qzone.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-mc.qzone.qq.com");
                    }
                    if (originalUri.Host.Equals("test.farm.qzone.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-mc.qzone.qq.com");
                    }
                    if (originalUri.Host.Equals("test.farm.hydra.qzone.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test-mc.qzone.qq.com");
                    }
                    if (originalUri.Host.Equals("appbase.qzone.qq.com")){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.farm.hydra.qzone.qq.com");
                    }
                    // This host is rewritten only when the path and query contain neither script
                    // name, so those two scripts still load from the original host.
                    if (originalUri.Host.Equals("mcbase.qzone.qq.com") &&
                        originalUri.PathAndQuery.IndexOf("js/conf.js") == -1 &&
                        originalUri.PathAndQuery.IndexOf("qzfl_for_qzone.js") == -1){
                        return originalUri.AbsoluteUri.Replace(originalUri.Host, "test.farm.hydra.qzone.qq.com");
                    }
                }
            }

            // Reached for type values above 3, for unlisted hosts, and for paths excluded by the
            // fragment checks.
            return originalUri.AbsoluteUri;
        }
    }
}
