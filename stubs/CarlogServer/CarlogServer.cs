// A small working replacement for the app's sync server, on this machine's loopback address.
// It keeps each user's last uploaded .carlog text in a file and answers when it came; as a
// licence server's stand-in its subscription and invite checks always refuse.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace CarlogServer
{
    public static class Server
    {
        public static void Main(string[] args)
        {
            var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5077/";
            var folder = args.Length > 1 ? args[1] : "carlog-server-data";
            Start(prefix, folder);
            Console.WriteLine("Listening on " + prefix + ", keeping uploads in " + Path.GetFullPath(folder));
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }

        public static HttpListener Start(string prefix, string folder)
        {
            Directory.CreateDirectory(folder);
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            new System.Threading.Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext(), folder);
                    }
                    // Stop closes the listener before IsListening turns false, so a waiting
                    // GetContext can fail with HttpListenerException while it still reads true.
                    catch (Exception ex) when (!listener.IsListening || ex is HttpListenerException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        static void Answer(HttpListenerContext context, string folder)
        {
            var user = context.Request.QueryString["sourceUserId"];
            var file = Path.Combine(folder, (Guid.TryParse(user, out var id) ? id.ToString() : "unknown") + ".carlog");
            string reply;
            switch (context.Request.Url.AbsolutePath)
            {
                case "/api/UpdateWithCarlog":
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        File.WriteAllText(file, reader.ReadToEnd());
                    }
                    Console.WriteLine("Upload from " + user);
                    reply = "true";
                    break;
                case "/api/LastUpdateForUser":
                    var last = File.Exists(file) ? File.GetLastWriteTimeUtc(file) : new DateTime(2000, 1, 1);
                    reply = last.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "/api/Status":
                case "/api/AcceptInvite":
                    reply = "false";
                    break;
                default:
                    context.Response.StatusCode = 404;
                    reply = "";
                    break;
            }
            var bytes = Encoding.UTF8.GetBytes(reply);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
