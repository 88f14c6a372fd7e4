using AppLauncher;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// GlobalSettings is one instance per process, so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class LauncherTests
    {
        [Fact]
        public void DownloadFilesSavesTheServedBytes()
        {
            byte[] served = { 1, 2, 3, 250, 251 };
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string prefix = "http://127.0.0.1:" + port + "/";
            using (var server = new HttpListener())
            {
                server.Prefixes.Add(prefix);
                server.Start();
                server.BeginGetContext(ar =>
                {
                    HttpListenerContext context = server.EndGetContext(ar);
                    context.Response.OutputStream.Write(served, 0, served.Length);
                    context.Response.Close();
                }, null);

                string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(folder);
                string target = Path.Combine(folder, "version.txt");
                byte[] seen = null;
                var done = new ManualResetEventSlim();
                HttpClient.GetHttpClient().DownloadFiles(prefix + "files/version.txt?t=1", target, (s, e) =>
                {
                    seen = File.ReadAllBytes(target);
                    done.Set();
                });

                Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
                Assert.Equal(served, seen);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void DownloadFilesRejectsAnAddressThatIsNoUri()
        {
            Assert.Throws<HttpListenerException>(() =>
                HttpClient.GetHttpClient().DownloadFiles("app/version.txt", Path.GetTempFileName(), (s, e) => { }));
        }
    }
}
