/*
 * Checks two output paths: RequestUtil.MakeRequest must deliver its path and query values to a
 * one-shot loopback HTTP server and must not throw when nothing listens, and Logging.Log must
 * print to the console and tempout.txt only at or below Logging.Level.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Web;
using FFXIVHook.Utilities;
using Xunit;

namespace FFXIVHook.Tests
{
    public class OutputTests
    {
        /// <summary>
        /// Port 0 makes the OS pick an unused port; stopping the probe frees it for the
        /// HttpListener, or leaves it with nothing listening.
        /// </summary>
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public async Task RequestReachesTheReaderAndFailuresAreSwallowed()
        {
            var port = FreePort();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{port}/");
            listener.Start();
            var served = Task.Run(async () => {
                var context = await listener.GetContextAsync();
                using (var writer = new StreamWriter(context.Response.OutputStream)) writer.Write("ok");
                return context.Request.Url;
            });

            // The '&' and Japanese text come back unchanged only if MakeRequest percent-encodes
            // the values.
            RequestUtil.MakeRequest($"http://localhost:{port}/new-text",
                new Dictionary<string, string> { ["text"] = "こんにちは & またね", ["trans"] = "Hello & bye" });
            var url = await served;
            listener.Stop();

            Assert.Equal("/new-text", url.AbsolutePath);
            var query = HttpUtility.ParseQueryString(url.Query);
            Assert.Equal("こんにちは & またね", query["text"]);
            Assert.Equal("Hello & bye", query["trans"]);

            // Nothing listens on this port, so the test passes only if MakeRequest swallows the
            // failure.
            RequestUtil.MakeRequest($"http://localhost:{FreePort()}/new-text", new Dictionary<string, string> { ["text"] = "x" });
        }

        [Fact]
        public void LogWritesOnlyAtOrBelowLevel()
        {
            var console = Console.Out;
            var printed = new StringWriter();
            // The file is deleted first so that only this test's lines are read back.
            File.Delete("tempout.txt");
            Logging.Level = 1;
            try {
                Console.SetOut(printed);
                Logging.Log("shown", 1);
                Logging.Log("hidden", 2);
            } finally {
                Console.SetOut(console);
                // Level is static, so it is put back to 2 for the other tests.
                Logging.Level = 2;
            }
            Assert.Equal("shown" + Environment.NewLine, printed.ToString());
            Assert.Equal(new[] { "shown" }, File.ReadAllLines("tempout.txt"));
        }
    }
}
