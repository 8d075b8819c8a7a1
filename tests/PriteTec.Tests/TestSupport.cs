using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using Newtonsoft.Json.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;
using PriteTec.Server;
using Xunit;

// The server opens its LiteDB file on each call, and LiteDB refuses a second open of one file at
// the same moment, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PriteTec.Tests
{
    /// <summary>
    /// Keeps every log line of the program in memory, so tests can see where a job stopped.
    /// </summary>
    public static class TestLog
    {
        private static readonly MemoryTarget target = new MemoryTarget { Layout = "${logger} ${message}" };

        static TestLog()
        {
            var config = new LoggingConfiguration();
            config.AddRule(LogLevel.Debug, LogLevel.Fatal, target);
            LogManager.Configuration = config;
        }

        public static void Clear()
        {
            target.Logs.Clear();
        }

        public static bool WaitFor(string text, int seconds)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                if (target.Logs.ToArray().Any(line => line.Contains(text)))
                {
                    return true;
                }
                Thread.Sleep(200);
            }
            return false;
        }

        public static int Count(string text)
        {
            return target.Logs.ToArray().Count(line => line.Contains(text));
        }
    }

    /// <summary>
    /// Starts the server as the service does, beside the licence service stand-in, and stops it
    /// at the end.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public ServerFixture()
        {
            TestLog.Clear();
            new Thread(() =>
            {
                try
                {
                    LicenseService.Program.Main(new string[0]);
                }
                catch (HttpListenerException)
                {
                    // One is running already.
                }
            }) { IsBackground = true }.Start();
            Assert.True(MonitorServerManager.GetInstance().Start());
        }

        public void Dispose()
        {
            Assert.True(MonitorServerManager.GetInstance().Stop());
        }

        public static JObject Call(string method, string path, string body = null)
        {
            using (var client = new WebClient())
            {
                string url = "http://127.0.0.1:8667" + path;
                return JObject.Parse(method == "GET" ? client.DownloadString(url) : client.UploadString(url, method, body ?? string.Empty));
            }
        }

        public static string NewVid()
        {
            return "vid_" + Guid.NewGuid().ToString("N");
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
