// Stand-in for the Android API: Android.Content(.PM), Android.OS, Android.Net, Android.Runtime, Android.Util,
// Android.Support.V4, Android.Manifest, Android.Resource and Java.Lang/Java.IO.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;

namespace Android.Content
{
    public enum FileCreationMode { Private = 0 }
    public enum ActivityFlags { GrantReadUriPermission = 1 }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        public Context ApplicationContext => AndroidHost.App;
        public PackageManager PackageManager => new PackageManager();
        public string PackageName => AndroidHost.PackageName;
        public ContentResolver ContentResolver => new ContentResolver();
        public Java.IO.File CacheDir => new Java.IO.File(AndroidHost.Home("cache"));
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Prefs.Get(name);
        public void StartActivity(Intent intent) => AndroidHost.Outside(intent, null, 0);
        public void StartActivity(Type type) => AndroidHost.Start(type, new Intent(), null, 0);

        public object GetSystemService(string name) => name switch
        {
            NotificationService => new NotificationManager(),
            InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
            _ => null
        };
    }

    public interface ISharedPreferences
    {
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        bool Commit();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;
        public int Which { get; }
    }

    public class ContentResolver : Java.Lang.Object
    {
        public const string SchemeContent = "content";
        public const string SchemeFile = "file";
        internal ContentResolver() { }
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(AndroidHost.PathOf(uri));
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        internal const string ExtraTitle = "android.intent.extra.TITLE";

        internal readonly Dictionary<string, object> Extras = new();
        internal readonly List<string> Categories = new();
        internal Activity requester;
        internal int requestCode;

        public Intent() { }
        public Intent(string action) => Action = action;
        public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;

        public string Action { get; set; }
        public string Type { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ActivityFlags Flags { get; set; }

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetType(string type) { Type = type; return this; }
        public Intent AddCategory(string category) { Categories.Add(category); return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        Intent Put(string name, object value) { Extras[name] = value; return this; }
        internal object Extra(string name) => Extras.TryGetValue(name, out var v) ? v : null;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extra(name) is bool b ? b : defaultValue;
        public string GetStringExtra(string name) => Extra(name) as string;
        public Java.Lang.Object GetParcelableExtra(string name) => Extra(name) as Java.Lang.Object;

        public static Intent CreateChooser(Intent target, string title) =>
            new Intent("android.intent.action.CHOOSER").Put(ExtraIntent, target).Put(ExtraTitle, title);
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Landscape = 0, Portrait = 1 }
    public enum Permission { Denied = -1, Granted = 0 }
    public enum PackageInfoFlags { MatchDefaultOnly = 65536 }

    public class PackageInfo : Java.Lang.Object
    {
        public string VersionName { get; internal set; }
    }

    public class ResolveInfo : Java.Lang.Object { }

    public class PackageManager : Java.Lang.Object
    {
        internal PackageManager() { }
        /// <summary>
        /// The package name and flags are ignored here, whereas Android throws for a package that
        /// isn't installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) => new PackageInfo { VersionName = AndroidHost.VersionName };
        // Every intent finds one handler: "another app" takes it (see AndroidHost.OutsideIntents).
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) => new List<ResolveInfo> { new ResolveInfo() };
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
    public interface IBinder { }
    public interface IParcelable { }
    public enum BuildVersionCodes { O = 26 }

    public static class Build
    {
        /// <summary>
        /// These fixed strings stand where Android reports the device's real model, brand and
        /// maker.
        /// </summary>
        public static string Model => "StandIn";
        public static string Brand => "StandIn";
        public static string Manufacturer => "StandIn";

        public static class VERSION
        {
            /// <summary>
            /// The level is always O here, whereas Android reports the device's actual SDK level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.O;
            public static string Release => "8.0";
        }
    }

    public class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
    }

    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// The looper is ignored in this stub, and Post always returns true; Android queues the
        /// action on that looper and returns false if it cannot.
        /// </summary>
        public Handler(Looper looper) { }
        public bool Post(Action action) { AndroidHost.Enqueue(action); return true; }
    }

    public static class Environment
    {
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(AndroidHost.Home("sdcard"));
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, IParcelable
    {
        readonly string s;
        Uri(string s) => this.s = s;
        public static Uri Parse(string uriString) => new Uri(uriString);
        public override string ToString() => s;
        public string Scheme => Regex.Match(s, "^([^:/?#]+):").Groups[1] is var g && g.Success ? g.Value : null;
        /// <summary>
        /// Without "//" after the scheme, Authority and Path give null here, whereas Android still
        /// returns the path of a hierarchical URI such as file:/x.
        /// </summary>
        public string Authority => Regex.Match(s, "^[^:/?#]+://([^/?#]*)").Groups[1] is var g && g.Success ? g.Value : null;
        public string Path => Regex.Match(s, "^[^:/?#]+://[^/?#]*([^?#]*)").Groups[1] is var g && g.Success ? System.Uri.UnescapeDataString(g.Value) : null;
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// These write to standard error and return 0, whereas Android logs to logcat and returns
        /// the number of bytes written.
        /// </summary>
        public static int Info(string tag, string msg) { Console.Error.WriteLine($"I/{tag}: {msg}"); return 0; }
        public static int Error(string tag, string msg) { Console.Error.WriteLine($"E/{tag}: {msg}"); return 0; }
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Android.Content.Context context, string permission) =>
            AndroidHost.HasPermission(permission) ? Permission.Granted : Permission.Denied;
    }

    public static class FileProvider
    {
        // content://<authority>/<path below $HOME>, e.g. content://com.briravio.carlogbook/cache/x.csv
        public static Android.Net.Uri GetUriForFile(Android.Content.Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse($"content://{authority}/" + string.Join("/", System.IO.Path.GetRelativePath(AndroidHost.Home(""), file.AbsolutePath).Split('/', '\\').Select(System.Uri.EscapeDataString)));
    }
}

namespace Android.Support.V4.App
{
    public static class ActivityCompat
    {
        /// <summary>
        /// Nothing is requested here and no result callback follows, whereas Android asks the user
        /// and then reports the outcome to the activity.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) { }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Style
        {
            public const int SelectDialogItemMaterial = 0x01030112;
        }
    }
}

namespace Java.Lang
{
    public class Object : IDisposable
    {
        /// <summary>
        /// The empty body frees nothing, whereas Xamarin releases the Java peer here.
        /// </summary>
        public void Dispose() { }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) => AbsolutePath = System.IO.Path.GetFullPath(path);
        public string AbsolutePath { get; }
        /// <summary>
        /// The file is left unchanged and true is always returned, whereas Java sets the permission
        /// and returns false when that fails.
        /// </summary>
        public bool SetReadable(bool readable, bool ownerOnly) => true;
    }
}
