/*
 * Appends timestamped log lines to a text file in a CarLogbook folder under the documents folder,
 * and also sends each message to the Android log and the console. The static constructor builds
 * the path and creates the folder and file before any member is used. getLogText reads the whole
 * file back as one string. If creating the folder or file fails, that is reported only to the
 * Android log.
 */
using System;
using System.IO;
using Android.Support.V4.Content;
using Android.Support.V4.App;
using Android.Content;
using Android.Net;
namespace CarLogbook
{
    public class RLog
    {
         public enum LogType
        {
            Error = 0, Info = 1
        }
        /// <summary>
        /// Full path of log.txt, set once by the static constructor and shared by every call.
        /// </summary>
        private static readonly string logfile;
        static RLog()
        {
            //Setup logfile
            string loc = System.Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            loc = Path.Combine(loc, "CarLogbook");
            logfile = Path.Combine(loc, "log.txt");

            try
            {
                if (!Directory.Exists(loc))
                {
                    Directory.CreateDirectory(loc);
                }
            
                if (!File.Exists(logfile))
                {
                    // The first line uses the default DateTime text form, which differs from the
                    // fixed format that Log writes.
                    File.WriteAllText(logfile, string.Format("{0}\t{1}\tCreated file\n", DateTime.Now, LogType.Info));
                }
            }catch (Exception)
            {
                //ON ANDROID
                Android.Util.Log.Error("carlog", "Could not create logfile");

            }

        }


        public static string getLogText()
        {
            return File.ReadAllText(logfile);
        }


        /// <summary>
        /// Defaults to Error when no type is given. Locking on the shared logfile string makes
        /// concurrent calls append one at a time, and each call opens the file in append mode and
        /// then closes it.
        /// </summary>
        public static void Log(string message, LogType logType = LogType.Error)
        {
            //On Android, log to console too
            if(logType == LogType.Info)
            {
                Android.Util.Log.Info("carlog", message);
            }else if(logType == LogType.Error)
            {
                Android.Util.Log.Error("carlog", message);
            }

            //Output to console
            Console.WriteLine(message);

            //output to file
            lock(logfile)
            using (var sw = new StreamWriter(logfile, true))
            {
                        
                        // Writes the tab-separated time as year-month-day hour:minute:second, the
                        // type name (Error or Info), then the message.
                        sw.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}", DateTime.Now, logType, message));
            }
        }
    }
}
