using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace LannoLix.Tests.Support
{
    /// <summary>
    /// The guide server stand-in (stubs/ForumServer) run for a test on a free port of 127.0.0.1,
    /// over a copy of its data folder that the test may change. The app's requests reach it
    /// through the process's default proxy, as the launcher's --server option does.
    /// </summary>
    public sealed class GuideServer : IDisposable
    {
        /// <summary>
        /// One proxy for the whole test run: the app's HttpClient takes the default proxy once, so
        /// each server points this one at itself.
        /// </summary>
        static readonly WebProxy proxy = new WebProxy();

        static readonly WebProxy Proxy = new WebProxy();

        Process process;

        public int Port { get; }

        public string DataFolder { get; }

        public string BaseUrl => $"http://127.0.0.1:{Port}/";

        GuideServer()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            DataFolder = Path.Combine(Path.GetTempPath(), "lannolix-server-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            foreach (var file in Directory.GetFiles(Path.Combine(Root, "stubs", "ForumServer", "data"), "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(DataFolder, Path.GetRelativePath(Path.Combine(Root, "stubs", "ForumServer", "data"), file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
        }

        /// <summary>Starts a server and points the app's requests at it.</summary>
        public static GuideServer Start()
        {
            var server = new GuideServer();
            server.Restart();
            proxy.Address = new Uri(server.BaseUrl);
            HttpClient.DefaultProxy = proxy;
            return server;
        }

        internal static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "LannoLix.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <summary>Starts the server again after <see cref="Stop"/>, and waits until it answers.</summary>
        public void Restart()
        {
            var output = new DirectoryInfo(AppContext.BaseDirectory);
            var dll = Path.Combine(Root, "stubs", "ForumServer", "bin", output.Parent.Name, output.Name, "ForumServer.dll");
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {Port} \"{DataFolder}\"")
            {
                RedirectStandardOutput = true,
                UseShellExecute = false,
            });
            process.OutputDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            using (var client = new HttpClient(new HttpClientHandler { UseProxy = false }))
            {
                for (var i = 0; i < 100; i++)
                {
                    try
                    {
                        client.GetAsync(BaseUrl + "api/Client/GetStaticPages").Wait();
                        return;
                    }
                    catch (AggregateException)
                    {
                        Thread.Sleep(100);
                    }
                }
            }
            throw new InvalidOperationException("The guide server did not start");
        }

        /// <summary>Stops the server: the app's requests are then refused.</summary>
        public void Stop()
        {
            if (process != null && !process.HasExited)
            {
                process.Kill(true);
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }
    }
}
