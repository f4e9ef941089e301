/*
 * Runs the app against a local logbook server and checks that the logbook file is uploaded at
 * start, not when only the new-data flag is set, and again after an expense is added. A settings
 * code is then entered and must not subscribe the user. Uploads are detected by polling the file's
 * write time.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.StandIn;
using Xunit;

namespace CarLogbook.Tests
{
    public class SyncTests : AppTest
    {
        /// <summary>
        /// Checks every 100 ms for seconds times ten rounds and returns the file text once it was
        /// written after the given time, or null on timeout.
        /// </summary>
        static string WaitForUpload(string file, DateTime after, int seconds)
        {
            for (var i = 0; i < seconds * 10; i++)
            {
                if (File.Exists(file) && File.GetLastWriteTimeUtc(file) > after)
                    return File.ReadAllText(file);
                Thread.Sleep(100);
            }
            return null;
        }

        [Fact]
        public void TheLogbookIsUploadedAtStartAndAfterNewDataAndCodesAreRefused()
        {
            // Port 0 lets the system pick a free port; the listener is stopped again so the server
            // can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            var folder = Path.Combine(Home, "server");
            var server = CarlogServer.Server.Start(url, folder);
            try
            {
                // The app reads this variable, given without the trailing slash.
                Environment.SetEnvironmentVariable("CARLOG_SERVER_URL", url.TrimEnd('/'));
                Start();
                var file = Path.Combine(folder, MainActivity.UserId + ".carlog");
                // DateTime.MinValue accepts any existing file as the first upload.
                var first = WaitForUpload(file, DateTime.MinValue, 20);
                Assert.StartsWith("Car Logbook data", first);
                Assert.Contains("My Car", first);

                var uploaded = File.GetLastWriteTimeUtc(file);
                MainActivity.server2.HasNewData = true;
                Assert.Null(WaitForUpload(file, uploaded, 3));

                AddExpense("Parking", "Airport", "100", "12");
                Assert.Contains("Parking\tAirport", WaitForUpload(file, uploaded, 5));

                Tap("imageButtonSettings");
                Type("tCode", "INVITE");
                AndroidHost.Back();
                Assert.False(MainActivity.IsSubscribed());
            }
            finally
            {
                // Runs in finally so the server is stopped even when an assertion fails.
                server.Stop();
            }
        }
    }
}
