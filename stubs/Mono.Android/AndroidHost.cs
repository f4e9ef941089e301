// Stand-in for the Android API: the host that runs the app (activity stack, UI queue, resources,
// preferences, recorded dialogs/toasts/notifications/outside intents) and the test/example driver.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using OxyPlot.Xamarin.Android;

namespace Android.StandIn
{
    public static class AndroidHost
    {
        static readonly List<Activity> stack = new List<Activity>();
        internal static readonly List<Dialog> dialogs = new List<Dialog>();
        internal static readonly Application App = new Application();
        public static List<string> Toasts { get; } = new List<string>();
        public static Dictionary<int, Notification> Notifications { get; } = new Dictionary<int, Notification>();
        public static Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();
        public static List<Intent> OutsideIntents { get; } = new List<Intent>();
        static int toastsSeen, outsideSeen;

        public static Activity Top => stack.LastOrDefault();
        public static IReadOnlyList<Activity> Activities => stack.AsReadOnly();
        public static Dialog OpenDialog => dialogs.LastOrDefault(d => d.Showing && (d.Owner == null || d.Owner == Top));

        public static void Reset(string home)
        {
            Directory.CreateDirectory(home);
            // HOME is also the app's own folder (GetFolderPath(Personal)), as Android gives each app one.
            System.Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(home));
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.GetFullPath(home));
            stack.Clear(); dialogs.Clear(); Toasts.Clear(); Notifications.Clear(); Channels.Clear(); OutsideIntents.Clear();
            toastsSeen = outsideSeen = 0;
            Prefs.Clear();
            while (queue.TryDequeue(out _)) { }
            ops = 0;
            Enter();
        }

        public static T Launch<T>(Intent intent = null) where T : Activity => (T)Launch(typeof(T), intent);

        public static Activity Launch(System.Type activityType, Intent intent = null)
        {
            Enter();
            if (appAssembly != activityType.Assembly) { appAssembly = activityType.Assembly; manifest = null; consts.Clear(); }
            var a = Start(activityType, intent ?? new Intent(Intent.ActionMain), null, 0);
            RunPending();
            return a;
        }

        /// <summary>
        /// The new activity is built and its Create runs at once, inside the caller, while
        /// Android's startActivity returns first and creates the activity later.
        /// </summary>
        internal static Activity Start(System.Type type, Intent intent, Activity opener, int code)
        {
            var a = (Activity)Activator.CreateInstance(type);
            a.Intent = intent; a.opener = opener; a.requestCode = code;
            stack.Add(a);
            a.Create();
            return a;
        }

        internal static void Closed(Activity a) => stack.Remove(a);

        // An intent that names no activity of the app goes to "another app": it is only recorded.
        internal static void Outside(Intent i, Activity requester, int code)
        {
            i.requester = requester; i.requestCode = code;
            OutsideIntents.Add(i);
        }

        public static void AnswerOutside(Result result, Intent data)
        {
            Enter();
            var i = OutsideIntents.LastOrDefault(x => x.requester != null) ?? throw new InvalidOperationException("no outside intent waits for a result");
            var r = i.requester;
            i.requester = null;
            r.ActivityResult(i.requestCode, result, data);
            RunPending();
        }

        // ---- driving the app as a person would ----

        public static View Find(string idName, int n = 0)
        {
            var roots = new[] { OpenDialog?.Content, Top?.Content }.Where(v => v != null);
            return roots.SelectMany(Tree).Where(v => v.IdName == idName).Skip(n).FirstOrDefault();
        }

        static View Usable(string idName, int n)
        {
            var v = Find(idName, n) ?? throw new InvalidOperationException($"no view '{idName}'" + (n > 0 ? $" #{n}" : ""));
            for (var p = v; p != null; p = p.Parent)
                if (p.Visibility != ViewStates.Visible || !p.Enabled) throw new InvalidOperationException($"'{idName}' is hidden or disabled");
            return v;
        }

        public static void Tap(string idName, int n = 0)
        {
            Enter();
            var v = Usable(idName, n);
            if (v is EditText) v.RequestFocus();
            v.RaiseTouch(MotionEventActions.Down);
            v.RaiseTouch(MotionEventActions.Up);
            // The click follows even though the Touch handler's args come marked Handled, whereas
            // on Android a touch listener that consumes the event keeps the click from happening.
            v.PerformClick();
            RunPending();
        }

        public static void Type(string idName, string text)
        {
            Enter();
            var v = Usable(idName, 0) as TextView ?? throw new InvalidOperationException($"'{idName}' takes no text");
            v.RequestFocus();
            // The whole text is set in one step, so AfterTextChanged fires once, where typing on
            // Android raises it for each key.
            v.Text = text;
            RunPending();
        }

        public static void Item(string listIdName, int position)
        {
            Enter();
            var l = Usable(listIdName, 0) as ListView ?? throw new InvalidOperationException($"'{listIdName}' is no list");
            if (position < 0 || position >= (l.Adapter?.Count ?? 0)) throw new InvalidOperationException($"'{listIdName}' has no row {position}");
            l.ClickItem(position);
            RunPending();
        }

        public static void Menu(string idName)
        {
            Enter();
            var a = Top ?? throw new InvalidOperationException("no activity");
            var item = a.Menu.Items.FirstOrDefault(i => i.IdName == idName && i.Visible) ?? throw new InvalidOperationException($"no menu item '{idName}'");
            a.OnOptionsItemSelected(item);
            RunPending();
        }

        // Back closes an open dialog first, as on a phone; else the top activity handles it.
        public static void Back()
        {
            Enter();
            if (OpenDialog is Dialog d) d.Dismiss();
            else Top?.OnBackPressed();
            RunPending();
        }

        // ---- the UI thread: a queue of posted work, pumped by the host ----

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => d(state);
            public override void OperationStarted() => Interlocked.Increment(ref ops);
            public override void OperationCompleted() => Interlocked.Decrement(ref ops);
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly UiContext ui = new UiContext();
        static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        static readonly AutoResetEvent posted = new AutoResetEvent(false);
        static int ops;
        static Thread uiThread;

        static void Enter()
        {
            uiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(ui);
        }

        internal static void Enqueue(Action a) { queue.Enqueue(a); posted.Set(); }
        internal static void RunOnUi(Action a) { if (Thread.CurrentThread == uiThread) a(); else Enqueue(a); }

        // Runs posted work until no async handler is pending and the queue stayed empty for 50 ms (at most 10 s).
        public static void RunPending()
        {
            Enter();
            var end = DateTime.UtcNow.AddSeconds(10);
            var idle = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                if (queue.TryDequeue(out var a)) { a(); idle = DateTime.UtcNow; }
                else if (Volatile.Read(ref ops) <= 0 && (DateTime.UtcNow - idle).TotalMilliseconds > 50) return;
                else posted.WaitOne(10);
            }
        }

        // ---- the app's resources: Resource constants, layout/menu XML and AndroidManifest.xml ----

        static Assembly appAssembly;
        static XElement manifest;
        static readonly Dictionary<string, Dictionary<string, int>> consts = new Dictionary<string, Dictionary<string, int>>();

        static Assembly AppAssembly => appAssembly ??= AppDomain.CurrentDomain.GetAssemblies()
            .First(a => !a.IsDynamic && a.GetManifestResourceNames().Contains("AndroidManifest.xml"));

        static Stream Res(string name)
        {
            var n = AppAssembly.GetManifestResourceNames().FirstOrDefault(x => x.Replace('\\', '/').Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? throw new FileNotFoundException("no resource " + name);
            return AppAssembly.GetManifestResourceStream(n);
        }

        static Dictionary<string, int> Consts(string kind)
        {
            lock (consts)
            {
                if (consts.TryGetValue(kind, out var d)) return d;
                var t = AppAssembly.GetTypes().First(x => x.Name == "Resource" && x.GetNestedType("Id") != null).GetNestedType(kind);
                return consts[kind] = t == null ? new Dictionary<string, int>()
                    : t.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null));
            }
        }

        static string NameOf(string kind, int value) =>
            Consts(kind).FirstOrDefault(kv => kv.Value == value).Key ?? throw new ArgumentException($"no {kind} resource {value}");

        static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        static string IdName(XElement e) => Attr(e, "id") is string id ? id.Substring(id.IndexOf('/') + 1) : null;

        static int IdValue(string name) => name != null && Consts("Id").TryGetValue(name, out var v) ? v : -1;

        static XElement Manifest
        {
            get { if (manifest == null) using (var s = Res("AndroidManifest.xml")) manifest = XDocument.Load(s).Root; return manifest; }
        }

        internal static string PackageName => Attr(Manifest, "package");
        internal static string VersionName => Attr(Manifest, "versionName");
        internal static bool HasPermission(string p) => Manifest.Elements().Any(e => e.Name.LocalName == "uses-permission" && Attr(e, "name") == p);

        internal static View Inflate(Context context, int layout)
        {
            using var s = Res("layout/" + NameOf("Layout", layout) + ".xml");
            return Build(context, XDocument.Load(s).Root);
        }

        static View Build(Context c, XElement e)
        {
            var tag = e.Name.LocalName;
            // Tags not in this list become a plain ViewGroup or View, while Android's inflater
            // builds the named class and fails on one it cannot find.
            View v = tag.Substring(tag.LastIndexOf('.') + 1) switch
            {
                "LinearLayout" => new LinearLayout(c),
                "RadioGroup" => new RadioGroup(c),
                "ListView" => new ListView(c),
                "TextView" => new TextView(c),
                "Button" => new Button(c),
                "ImageButton" => new ImageButton(c),
                "EditText" => new EditText(c),
                "AutoCompleteTextView" => new AutoCompleteTextView(c),
                "CheckBox" => new CheckBox(c),
                "RadioButton" => new RadioButton(c),
                "ToggleButton" => new ToggleButton(c),
                "ProgressBar" => new ProgressBar(c),
                "Toolbar" => new Toolbar(c),
                "PlotView" => new PlotView(c),
                _ => e.HasElements ? new ViewGroup(c) : new View(c)
            };
            // Only id, text and checked are read from the XML; attributes such as visibility or
            // enabled, which Android applies, stay at their defaults.
            v.IdName = IdName(e);
            v.Id = IdValue(v.IdName);
            if (v is TextView t) t.text = Attr(e, "text") ?? ""; else v.Label = Attr(e, "text");
            if (v is CompoundButton b) b.isChecked = Attr(e, "checked") == "true";
            if (v is ViewGroup g) foreach (var ce in e.Elements()) g.AddView(Build(c, ce));
            return v;
        }

        internal static void InflateMenu(int menu, OptionsMenu m)
        {
            using var s = Res("menu/" + NameOf("Menu", menu) + ".xml");
            foreach (var e in XDocument.Load(s).Root.Descendants().Where(x => x.Name.LocalName == "item"))
                m.Items.Add(new Android.Views.MenuItem { IdName = IdName(e), ItemId = IdValue(IdName(e)), Title = Attr(e, "title") });
        }

        // ---- files: folders under $HOME, and what file:// and the FileProvider's content:// URIs name ----

        internal static string Home(string sub)
        {
            var d = Path.Combine(System.Environment.GetEnvironmentVariable("HOME") ?? ".", sub);
            Directory.CreateDirectory(d);
            return d;
        }

        internal static string PathOf(Android.Net.Uri uri) => uri.Scheme switch
        {
            "file" => uri.Path,
            "content" when uri.Authority == PackageName => Path.Combine(Home(""), uri.Path.TrimStart('/')),
            _ => throw new FileNotFoundException("cannot open " + uri)
        };

        // ---- the printed screen ----

        // A view and everything under it; a ListView holds its adapter's rows.
        internal static IEnumerable<View> Tree(View v) => new[] { v }.Concat(Children(v).SelectMany(Tree));

        static IEnumerable<View> Children(View v) =>
            v is ListView l ? Enumerable.Range(0, l.Adapter?.Count ?? 0).Select(i => l.Adapter.GetView(i, null, l))
            : v is ViewGroup g ? g.Children.ToList() : Enumerable.Empty<View>();

        public static string Screen()
        {
            Enter();
            var sb = new StringBuilder();
            var a = Top;
            if (a == null) sb.AppendLine("== no activity ==");
            else
            {
                var label = a.GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
                sb.AppendLine($"== {a.GetType().Name}{(label != null ? $" ({label})" : "")} ==");
                Print(sb, a.Content, "");
                var items = a.Menu.Items.Where(i => i.Visible).Select(i => i.IdName).ToList();
                if (items.Count > 0) sb.AppendLine("menu: " + string.Join(", ", items));
            }
            if (OpenDialog is Dialog d)
            {
                sb.AppendLine($"-- {d.GetType().Name}{(d.Title != null ? ": " + d.Title : "")} --");
                if (d.Message != null) sb.AppendLine(d.Message);
                if (d is DatePickerDialog dp) sb.AppendLine($"date: {dp.Date:yyyy-MM-dd}");
                if (d is TimePickerDialog tp) sb.AppendLine($"time: {tp.Hour:00}:{tp.Minute:00}");
                if (d.Buttons.Count > 0) sb.AppendLine(string.Join(" ", d.Buttons.Select(b => $"[{b.Text}]")));
                Print(sb, d.Content, "");
            }
            for (; toastsSeen < Toasts.Count; toastsSeen++) sb.AppendLine("toast: " + Toasts[toastsSeen]);
            foreach (var n in Notifications) sb.AppendLine($"notification {n.Key}: {n.Value.Title} - {n.Value.Text}");
            // Outside intents: the new ones, and those whose "other app" still waits to answer.
            for (int i = 0; i < OutsideIntents.Count; i++)
                if (i >= outsideSeen || OutsideIntents[i].requester != null) sb.AppendLine("outside: " + Describe(OutsideIntents[i]));
            outsideSeen = OutsideIntents.Count;
            return sb.ToString();
        }

        static void Print(StringBuilder sb, View v, string indent)
        {
            if (v == null || v.Visibility != ViewStates.Visible) return;
            if (Line(v) is string line) sb.Append(indent).AppendLine(line);
            if (v is ListView)
            {
                int i = 0;
                foreach (var row in Children(v))
                {
                    var rs = new StringBuilder();
                    Print(rs, row, "");
                    sb.Append(indent).Append($"  [{i++}] ").AppendLine(string.Join(" | ", rs.ToString().Split(System.Environment.NewLine, StringSplitOptions.RemoveEmptyEntries)));
                }
            }
            else foreach (var c in Children(v)) Print(sb, c, indent);
        }

        static string Line(View v)
        {
            var text = v is PlotView p ? Plot(p.Model) : v is TextView t ? t.Text : v.Label;
            if (v is CompoundButton b) text = (b.Checked ? "[x] " : "[ ] ") + text;
            if (v is ListView) text = $"{((ListView)v).Adapter?.Count ?? 0} rows";
            text = text?.Replace("\n", " ");
            if (v is ViewGroup && !(v is ListView) && text == null) return null;
            if (v.IdName == null) return string.IsNullOrEmpty(text) ? null : text;
            return v.IdName + (text == null ? "" : ": " + text);
        }

        static string Plot(OxyPlot.PlotModel m) => m == null ? "(no plot)" : $"plot \"{m.Title}\", points per series: " + string.Join(", ",
            m.Series.Select(s => s is OxyPlot.Series.PieSeries ps ? ps.Slices.Count : s is OxyPlot.Series.DataPointSeries dp ? dp.Points.Count : 0));

        static string Describe(Intent i)
        {
            if (i.Extra(Intent.ExtraIntent) is Intent inner) return $"chooser \"{i.GetStringExtra(Intent.ExtraTitle)}\" -> {Describe(inner)}";
            var s = i.Action + (i.Data != null ? " " + i.Data : "") + (i.Type != null ? " type=" + i.Type : "");
            foreach (var (key, name) in new[] { (Intent.ExtraSubject, "subject"), (Intent.ExtraText, "text"), (Intent.ExtraStream, "stream") })
                if (i.Extra(key) is object o)
                {
                    var text = string.Join(" ", o.ToString().Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                    s += $" {name}=\"{(text.Length > 100 ? text.Substring(0, 100) + "..." : text)}\"";
                }
            return s + (i.requester != null ? " (waits for a result)" : "");
        }
    }

    // SharedPreferences: one JSON file per name under $HOME/.prefs, read again whenever HOME changes.
    class Prefs : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, Prefs> open = new Dictionary<string, Prefs>();
        readonly string path;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal static void Clear() { lock (open) open.Clear(); }

        internal static Prefs Get(string name)
        {
            var path = Path.Combine(AndroidHost.Home(".prefs"), name + ".json");
            lock (open) return open.TryGetValue(path, out var p) ? p : open[path] = new Prefs(path);
        }

        Prefs(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path)))
                values[kv.Key] = kv.Value.ValueKind switch
                {
                    JsonValueKind.String => kv.Value.GetString(),
                    JsonValueKind.Number => kv.Value.GetInt32(),
                    _ => (object)kv.Value.GetBoolean()
                };
        }

        /// <summary>
        /// A stored value of another type gives the default here, while Android's getters throw
        /// ClassCastException for it.
        /// </summary>
        T Value<T>(string key, T def) { lock (values) return values.TryGetValue(key, out var v) && v is T t ? t : def; }
        public string GetString(string key, string defValue) => Value(key, defValue);
        public int GetInt(string key, int defValue) => Value(key, defValue);
        public bool GetBoolean(string key, bool defValue) => Value(key, defValue);
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Commit(Dictionary<string, object> changes)
        {
            lock (values)
            {
                foreach (var kv in changes)
                    if (kv.Value == null) values.Remove(kv.Key); else values[kv.Key] = kv.Value;
                File.WriteAllText(path, JsonSerializer.Serialize(values));
            }
        }

        class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly Prefs p;
            readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            public Editor(Prefs p) => this.p = p;
            public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { changes[key] = value; return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { changes[key] = value; return this; }
            public bool Commit() { p.Commit(changes); changes.Clear(); return true; }
        }
    }
}
