// The host's part: the stand-in for Android launching the app, then one command a line from stdin
// (tap ID [N], type ID TEXT, item LISTID N, button TEXT, date YYYY-MM-DD, time HH:MM, menu ID, back, wait SECONDS).
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Android.App;
using Android.Content;
using Android.StandIn;

// The host's home folder comes from CARLOG_EXAMPLE_HOME when that variable is set; otherwise it is
// .example-home under the working directory.
var home = Environment.GetEnvironmentVariable("CARLOG_EXAMPLE_HOME") ?? Path.Combine(Directory.GetCurrentDirectory(), ".example-home");
AndroidHost.Reset(home);
Intent intent = null;
if (args.Length > 0)
    intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("file://" + Path.GetFullPath(args[0]))) { Type = "application/carlog" };
AndroidHost.Launch<CarLogbook.MainActivity>(intent);
Console.Write(AndroidHost.Screen());

// The button, date and time commands act on the open dialog and fail with this message when there
// is none.
Dialog Open() => AndroidHost.OpenDialog ?? throw new InvalidOperationException("no dialog is open");
string line;
while ((line = Console.ReadLine()) != null)
{
    var p = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    if (p.Length == 0) continue;
    var rest = p.Length > 1 ? p[1].Trim() : "";
    // The rest of the line is split once more, so r[0] is the ID and r[1] keeps its spaces; for
    // example, "type note Full tank" types "Full tank" into note.
    var r = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (p[0])
        {
            case "tap": AndroidHost.Tap(r[0], r.Length > 1 ? int.Parse(r[1]) : 0); break;
            case "type": AndroidHost.Type(r[0], r.Length > 1 ? r[1] : ""); break;
            case "item": AndroidHost.Item(r[0], int.Parse(r[1])); break;
            case "button": Open().PressButton(rest); break;
            case "date": Open().SetDate(DateTime.ParseExact(rest, "yyyy-MM-dd", CultureInfo.InvariantCulture)); break;
            // With the format h:mm, "7:05" is read as 7 hours and 5 minutes; a malformed time
            // throws and is reported below.
            case "time": var t = TimeSpan.ParseExact(rest, "h\\:mm", CultureInfo.InvariantCulture); Open().SetTime(t.Hours, t.Minutes); break;
            case "menu": AndroidHost.Menu(rest); break;
            case "back": AndroidHost.Back(); break;
            case "wait":
                var end = DateTime.UtcNow.AddSeconds(double.Parse(rest, CultureInfo.InvariantCulture));
                // Sleeping in 50 ms steps while draining pending work lets queued callbacks run
                // during the wait.
                while (DateTime.UtcNow < end) { AndroidHost.RunPending(); Thread.Sleep(50); }
                break;
            default: throw new InvalidOperationException("unknown command: " + p[0]);
        }
    }
    catch (Exception e)
    {
        // Any failure, including an index error from missing arguments, prints one error line and
        // skips the screen redraw for that command.
        Console.WriteLine("error: " + e.Message);
        continue;
    }
    // Pending work runs before the redraw, so the printed screen shows what the command's queued
    // actions did.
    AndroidHost.RunPending();
    Console.Write(AndroidHost.Screen());
}
// Exit ends the process when input runs out, even if other threads are still running.
Environment.Exit(0);
