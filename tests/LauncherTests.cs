/*
 * Exercises AppLauncher's HttpClient against a local HttpListener that answers a single request.
 * The download test checks that the served bytes land in the target file. The request test checks
 * that JsonData fields are posted as form text and that the answer bytes reach the callback. The
 * last test checks that an address which is not a URI throws. Callbacks arrive on other threads,
 * so each test waits on a ManualResetEventSlim with a time limit.
 */
using AppLauncher;
using LitJson;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

// GlobalSettings is one instance per process, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LauncherTests
    {
        /// <summary>
        /// Answers one request on a free port of 127.0.0.1; the address ends with "/".
        /// </summary>
        private static HttpListener ServeOnce(Action<HttpListenerContext> answer, out string prefix)
        {
            // Port 0 lets the system pick a free port, and the TcpListener is stopped right away
            // so that HttpListener can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            prefix = "http://127.0.0.1:" + port + "/";
            var server = new HttpListener();
            server.Prefixes.Add(prefix);
            server.Start();
            // Only one BeginGetContext is issued, so only the first request is answered.
            server.BeginGetContext(ar =>
            {
                HttpListenerContext context = server.EndGetContext(ar);
                answer(context);
                // Closing the response ends it, so the client receives the whole body that answer
                // wrote.
                context.Response.Close();
            }, null);
            return server;
        }

        [Fact]
        public void DownloadFilesSavesTheServedBytes()
        {
            // Values above 127 check that the bytes arrive unchanged and are not treated as text.
            byte[] served = { 1, 2, 3, 250, 251 };
            // Leaving the using block disposes the listener, which stops the server.
            using (ServeOnce(context => context.Response.OutputStream.Write(served, 0, served.Length), out string prefix))
            {
                string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(folder);
                string target = Path.Combine(folder, "version.txt");
                byte[] seen = null;
                var done = new ManualResetEventSlim();
                HttpClient.GetHttpClient().DownloadFiles(prefix + "files/version.txt?t=1", target, (s, e) =>
                {
                    // The file is read inside the callback, so the download must be fully written
                    // before the callback runs.
                    seen = File.ReadAllBytes(target);
                    done.Set();
                });

                // Wait returns false on timeout, which fails the assert instead of hanging the
                // run.
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal(served, seen);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SendHttpRequestPostsTheFieldsAndHandsTheAnswerToTheCallback()
        {
            string body = null;
            byte[] answer = Encoding.UTF8.GetBytes("ok");
            using (ServeOnce(context =>
            {
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.OutputStream.Write(answer, 0, answer.Length);
            }, out string prefix))
            {
                var data = new JsonData();
                data["uin"] = "10001";
                data["step"] = "start";
                byte[] result = null;
                var done = new ManualResetEventSlim();
                HttpClient.GetHttpClient().SendHttpRequest(prefix + "report", data, (s, e) =>
                {
                    result = e.Result;
                    done.Set();
                });

                Assert.True(done.Wait(TimeSpan.FromSeconds(10)));
                // The fields are posted as key=value pairs joined by "&", in the order they were
                // added to the JsonData.
                Assert.Equal("uin=10001&step=start", body);
                Assert.Equal(answer, result);
            }
        }

        [Fact]
        public void DownloadFilesRejectsAnAddressThatIsNoUri()
        {
            // Assert.Throws needs the exception to be raised inside this call itself, not later in
            // the callback.
            Assert.Throws<HttpListenerException>(() =>
                HttpClient.GetHttpClient().DownloadFiles("app/version.txt", Path.GetTempFileName(), (s, e) => { }));
        }
    }
}
