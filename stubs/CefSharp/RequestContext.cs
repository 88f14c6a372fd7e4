// Stand-in for CefSharp, which cannot be had here: request contexts keep their preferences and cookies in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CefSharp
{
    public class Cookie
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public bool HttpOnly { get; set; }
        public DateTime? Expires { get; set; }
    }

    public interface ICookieManager
    {
        Task<bool> SetCookieAsync(string url, Cookie cookie);
        bool DeleteCookies(string url = null, string name = null);
        Task<List<Cookie>> VisitAllCookiesAsync();
    }

    public interface IRequestContext : IDisposable
    {
        bool SetPreference(string name, object value, out string error);
        void ClearHttpAuthCredentials();
        bool ClearSchemeHandlerFactories();
    }

    public class RequestContextSettings
    {
        public string CachePath { get; set; }
    }

    public class RequestContext : IRequestContext
    {
        private readonly Dictionary<string, object> preferences = new Dictionary<string, object>();

        /// <summary>
        /// Nothing is written to disk, so the settings' cache path is not used.
        /// </summary>
        public RequestContext(RequestContextSettings settings)
        {
        }

        /// <summary>
        /// The cookies of every browser that shares this context.
        /// </summary>
        internal CookieManager CookieManager { get; } = new CookieManager();

        public bool SetPreference(string name, object value, out string error)
        {
            error = null;
            lock (preferences)
            {
                preferences[name] = value;
            }
            return true;
        }

        /// <summary>
        /// No authentication is ever kept here, so there is nothing to clear.
        /// </summary>
        public void ClearHttpAuthCredentials()
        {
        }

        /// <summary>
        /// No scheme handler can be registered here, so there is nothing to clear.
        /// </summary>
        public bool ClearSchemeHandlerFactories()
        {
            return true;
        }

        public void Dispose()
        {
            CookieManager.DeleteCookies();
        }
    }

    internal class CookieManager : ICookieManager
    {
        private readonly List<Cookie> cookies = new List<Cookie>();

        /// <summary>
        /// A cookie replaces the one with the same name, domain and path.
        /// </summary>
        public Task<bool> SetCookieAsync(string url, Cookie cookie)
        {
            lock (cookies)
            {
                cookies.RemoveAll(c => c.Name == cookie.Name && c.Domain == cookie.Domain && c.Path == cookie.Path);
                cookies.Add(cookie);
            }
            return Task.FromResult(true);
        }

        /// <summary>
        /// Deletes every cookie, or with a url only those of its host, and with a name only those of that name.
        /// </summary>
        public bool DeleteCookies(string url = null, string name = null)
        {
            string host = url == null ? null : new Uri(url).Host;
            lock (cookies)
            {
                cookies.RemoveAll(c => (host == null || host.EndsWith(c.Domain.TrimStart('.'))) && (name == null || c.Name == name));
            }
            return true;
        }

        public Task<List<Cookie>> VisitAllCookiesAsync()
        {
            lock (cookies)
            {
                return Task.FromResult(cookies.ToList());
            }
        }
    }
}
