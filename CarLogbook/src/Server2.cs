/*
 * Keeps the logbook in step with a remote server on a background thread started by the
 * constructor. After a ten-second delay, each pass checks the user's subscription. It then
 * compares the server's last update date with the logbook's latest modification and uploads an
 * export when the server is behind. Between passes it waits up to sixty seconds, checking once a
 * second, and stops early when other code such as the vehicle editor sets HasNewData. Network
 * errors in the loop are logged at most once every eight hours, while CheckCode is a separate
 * synchronous call that lets its exceptions through.
 */
using System;
using System.Net;
using System.Threading;

namespace CarLogbook
{
    public class Server2
    {
        /// <summary>
        /// Cleared by the loop after each pass and polled once a second while it waits; setting it
        /// true ends the wait early.
        /// </summary>
        public bool HasNewData = true;

        private readonly string ServerUrl;
        private readonly CarLogbook logbook;
        private readonly Thread thread;

        /// <summary>
        /// Shared by the three error handlers, so a logged failure in one also silences the others'
        /// connection messages for eight hours.
        /// </summary>
        private DateTime lastErrorLogged = DateTime.MinValue;

        public Server2(CarLogbook obj)
        {
            this.logbook = obj;
            this.thread = new Thread(DoUpdates);
            this.thread.Start();
            ServerUrl = Environment.GetEnvironmentVariable("CARLOG_SERVER_URL") ?? "https://carlog.example";
        }

        void DoUpdates()
        {
            Thread.Sleep(10 * 1000);
            while (true)
            {
                // Check if we are still subscribed
                CheckIfStillSubscribed();

                var sdate = GetLastServerDate();
                var date = GetLastLocalDate();
                // Uploads only when the server date is strictly older; equal dates skip the
                // upload.
                if (sdate < date)
                {
                    // Upload data, server is out dated
                    SendDataToServer();
                }

                HasNewData = false;

                var n = DateTime.Now;
                // Example: if HasNewData becomes true 5 seconds into the wait, the loop exits
                // within about a second and the next pass begins; otherwise it ends after 60
                // seconds.
                while (!HasNewData && (DateTime.Now - n).TotalSeconds < 60)
                {
                    Thread.Sleep(1000);
                }
            }
        }

        private void CheckIfStillSubscribed()
        {
            // Non-subscribers make no request at all.
            if (!MainActivity.IsSubscribed())
            {
                return;
            }

            var w = $"{ServerUrl}/api/Status?sourceUserId={MainActivity.UserId}";
            try
            {
                using (WebClient myWebClient = new WebClient())
                {
                    var retdata = myWebClient.DownloadString(w);
                    // Only the exact body "false" unsubscribes the user; any other reply leaves
                    // the state unchanged.
                    if (retdata == "false")
                    {
                        MainActivity.MakeUnsubscribed();
                    }
                }
            }
            catch (WebException ex)
            {
                if ((DateTime.Now - lastErrorLogged).TotalHours > 8)
                {
                    RLog.Log("No Internet connection. " + ex.Message, RLog.LogType.Error);
                    lastErrorLogged = DateTime.Now;
                }
            }
        }

        private void SendDataToServer()
        {
            var w = $"{ServerUrl}/api/UpdateWithCarlog?sourceUserId={MainActivity.UserId}";
            try
            {
                using (WebClient myWebClient = new WebClient())
                {
                    // The export covers the widest possible date range and is sent as the request
                    // body.
                    var d = logbook.exporttocarlog(true, true, true, DateTime.MinValue, DateTime.MaxValue, true);
                    myWebClient.UploadString(w, d);
                }
            }
            catch (WebException ex)
            {
                if ((DateTime.Now - lastErrorLogged).TotalHours > 8)
                {
                    RLog.Log("No Internet connection. " + ex.Message, RLog.LogType.Error);
                    lastErrorLogged = DateTime.Now;
                }
            }
            catch (Exception)
            {
                RLog.Log("Request sync server2 Error", RLog.LogType.Error);
            }
        }

        private DateTime GetLastLocalDate()
        {
            return this.logbook.GetLastModifiedDate();
        }

        private DateTime GetLastServerDate()
        {
            var w = $"{ServerUrl}/api/LastUpdateForUser?sourceUserId={MainActivity.UserId}";
            try
            {
                using (WebClient myWebClient = new WebClient())
                {
                    var retdata = myWebClient.DownloadString(w);
                    if (DateTime.TryParse(retdata, out DateTime en))
                    {
                        return en;
                    }
                    else
                    {
                        RLog.Log("Incorrect Updated Date:"+ retdata, RLog.LogType.Error);
                    }
                }
            }
            catch (WebException ex)
            {
                if ((DateTime.Now - lastErrorLogged).TotalHours > 8)
                {
                    RLog.Log("No Internet connection. or could not connect to server. " + ex.Message, RLog.LogType.Error);
                    lastErrorLogged = DateTime.Now;
                }
            }
            catch (Exception)
            {
                RLog.Log("Request sync server2 Error", RLog.LogType.Error);
            }
            // Reached on a network error, another exception or an unparseable reply, so the caller
            // gets the current local time instead of an exception.
            return DateTime.Now;
        }

        internal string CheckCode(string text)
        {
            // The code is escaped for the query string, and null is sent as empty.
            var w = $"{ServerUrl}/api/AcceptInvite?sourceUserId={MainActivity.UserId}&key={Uri.EscapeDataString(text ?? "")}";
            using (WebClient myWebClient = new WebClient())
            {
                // Returns the raw response body; WebException and any other exception propagate to
                // the caller.
                return myWebClient.DownloadString(w);
            }
        }
    }
}
