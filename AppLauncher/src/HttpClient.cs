/*
 * Wraps one WebClient per instance to start asynchronous file downloads and form-encoded POST
 * requests. Results come back only through the event handlers the caller passes in. GetHttpClient
 * builds a new instance on every call, so handlers attached for one request stay on that request's
 * client.
 */
using LitJson;
using System;
using System.ComponentModel;
using System.Net;
using System.Text;

namespace AppLauncher
{
    class HttpClient
    {
        /// <summary>
        /// A null basePath leaves BaseAddress unset, so request URLs are used exactly as given.
        /// </summary>
        private HttpClient(string basePath = null) 
        {
            _client = new WebClient();
            if (basePath != null)
                _client.BaseAddress = basePath;
        }

        public static HttpClient GetHttpClient(string basePath=null) 
        {
            return new HttpClient(basePath);
        }

		/// <summary>
		/// Handlers are attached before the download starts, so no completion or progress event is
		/// missed. Only errors thrown while starting the download reach the catch. A failed or
		/// cancelled transfer is reported through the completed handler's event arguments instead.
		/// </summary>
		public void DownloadFiles(string url, string fileName, AsyncCompletedEventHandler client_DownloadFileCompleted, DownloadProgressChangedEventHandler client_DownloadProgressChanged = null)
        {
            try
            {
                _client.DownloadFileCompleted += client_DownloadFileCompleted;
                if (client_DownloadProgressChanged != null)
                    _client.DownloadProgressChanged += client_DownloadProgressChanged;
                _client.DownloadFileAsync(new Uri(url), fileName);
            }
            catch (Exception e) 
            {
                Utils.WriteLog("下载文件失败：" + url + "  " + e.StackTrace);
                throw new HttpListenerException(0, "下载文件失败");
            }
        }

        public void SendHttpRequest(string url, JsonData data, UploadDataCompletedEventHandler callback)
        {
            if (_client == null)
                return;
            _client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            _client.Encoding = Encoding.UTF8;
            _client.UploadDataCompleted += new UploadDataCompletedEventHandler(callback);
            _client.UploadDataAsync(new Uri(url), "POST", Encoding.UTF8.GetBytes(JsonData2String(data)));
        }

        private void UploadCompletedCallback(object sender, UploadDataCompletedEventArgs e)
        {
             
        }

        /// <summary>
        /// Builds an application/x-www-form-urlencoded body by percent-escaping each key and value
        /// and joining the key=value pairs with '&amp;'. Example: keys a="1" and b="x y" give
        /// "a=1&amp;b=x%20y". Null data or data with no keys yields an empty string.
        /// </summary>
        public static string JsonData2String(JsonData data)
        {
            string dataString = "";
            if (data != null)
            {
                foreach (string key in data.Keys)
                {
                    dataString += Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(Convert.ToString(data[key])) + "&";
                }
                // Drops the trailing '&' appended after the last pair.
                if (dataString.Length > 1)
                    dataString = dataString.Substring(0, dataString.Length - 1);
            }
            return dataString;
        }
        private WebClient _client;
    }
}
