// Stand-in for the Android API: Android.App (activities, dialogs, notifications, toasts' owner types).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label, RoundIcon;
        public bool MainLauncher;
        public ScreenOrientation ScreenOrientation;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
        public string[] Categories;
        public string DataScheme, DataHost, DataMimeType, DataPathPattern;
    }

    public enum Result { Canceled = 0, Ok = -1 }

    public class Application : Context
    {
        internal Application() { }
        public static Context Context => AndroidHost.App;
    }

    public class Activity : Context
    {
        internal Activity opener;
        internal int requestCode;
        internal bool finished;
        internal View Content;
        internal readonly OptionsMenu Menu = new OptionsMenu();
        Result result = Result.Canceled;
        Intent resultData;

        public Activity() => Window = new Window(this);
        public Intent Intent { get; set; }
        public Application Application => AndroidHost.App;
        public View CurrentFocus { get; private set; }
        public Window Window { get; }
        public Android.Widget.Toolbar ActionBar { get; private set; }
        public LayoutInflater LayoutInflater => new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        internal void Create() { OnCreate(null); OnCreateOptionsMenu(Menu); }
        internal void ActivityResult(int code, Result r, Intent data) => OnActivityResult(code, r, data);

        internal void Focus(View v)
        {
            var old = CurrentFocus;
            if (old == v) return;
            CurrentFocus = v;
            old?.Focused(false);
            v.Focused(true);
        }

        public void SetContentView(int layoutResID) => Content = AndroidHost.Inflate(this, layoutResID);
        public T FindViewById<T>(int id) where T : View => (T)Content?.Find(id);
        public bool RequestWindowFeature(WindowFeatures featureId) => true;
        public void SetActionBar(Android.Widget.Toolbar toolbar) => ActionBar = toolbar;
        public void RunOnUiThread(Action action) => AndroidHost.RunOnUi(action);
        public void StartActivityForResult(Type activityType, int requestCode) => AndroidHost.Start(activityType, new Intent(), this, requestCode);
        public void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.Outside(intent, this, requestCode);
        public void SetResult(Result resultCode) => result = resultCode;
        public void SetResult(Result resultCode, Intent data) { result = resultCode; resultData = data; }

        public void Finish()
        {
            if (finished) return;
            finished = true;
            AndroidHost.Closed(this);
            // In this stub the opener's OnActivityResult runs at once, inside Finish, whereas
            // Android delivers the result later, when the opener resumes.
            opener?.OnActivityResult(requestCode, result, resultData);
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal readonly Context context;
        internal View Content;
        internal bool Showing;
        internal readonly List<(string Text, int Which, EventHandler<DialogClickEventArgs> Handler)> Buttons = new();

        public Dialog(Context context) => this.context = context;
        /// <summary>
        /// The theme id is ignored here, whereas Android styles the dialog with it.
        /// </summary>
        public Dialog(Context context, int themeResId) : this(context) { }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        internal Activity Owner => context as Activity;

        public void SetTitle(string title) => Title = title;
        public void SetContentView(int layoutResID) => Content = AndroidHost.Inflate(context, layoutResID);
        public T FindViewById<T>(int id) where T : View => (T)Content?.Find(id);
        public void Show() { AndroidHost.dialogs.Remove(this); AndroidHost.dialogs.Add(this); Showing = true; }
        public void Dismiss() => Showing = false;

        // Host: press the button with that text (its handler runs, then the dialog closes).
        public void PressButton(string text)
        {
            var b = Buttons.FirstOrDefault(x => x.Text == text);
            if (b.Text == null) throw new InvalidOperationException($"no button '{text}' in the dialog");
            b.Handler?.Invoke(this, new DialogClickEventArgs(b.Which));
            Dismiss();
            AndroidHost.RunPending();
        }

        public virtual void SetDate(DateTime date) => throw new InvalidOperationException("the dialog is no date picker");
        public virtual void SetTime(int hour, int minute) => throw new InvalidOperationException("the dialog is no time picker");
    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Context context) : base(context) { }
        public void SetMessage(string message) => Message = message;

        public class Builder
        {
            readonly AlertDialog d;
            public Builder(Context context) => d = new AlertDialog(context);
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetView(View view) { d.Content = view; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.Buttons.Add((text, -1, handler)); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.Buttons.Add((text, -2, handler)); return this; }
            public AlertDialog Show() { d.Show(); return d; }
        }
    }

    public class DatePickerDialog : AlertDialog
    {
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            Date = new DateTime(year, monthOfYear + 1, dayOfMonth);
            Buttons.Add(("OK", -1, (s, e) => callBack?.Invoke(this, new DateSetEventArgs(Date))));
            Buttons.Add(("Cancel", -2, null));
        }

        public DateTime Date { get; private set; }
        public override void SetDate(DateTime date) { Date = date.Date; PressButton("OK"); }

        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date) => Date = date;
            public DateTime Date { get; }
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        /// <summary>
        /// is24HourView is ignored in this stub, whereas Android uses it to choose a 12-hour or
        /// 24-hour clock.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            Hour = hourOfDay;
            Minute = minute;
            Buttons.Add(("OK", -1, (s, e) => callBack?.Invoke(this, new TimeSetEventArgs(Hour, Minute))));
            Buttons.Add(("Cancel", -2, null));
        }

        public int Hour { get; private set; }
        public int Minute { get; private set; }
        public override void SetTime(int hour, int minute) { Hour = hour; Minute = minute; PressButton("OK"); }

        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }

    public enum NotificationImportance { High = 4 }
    public enum NotificationVisibility { Public = 1 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        /// <summary>
        /// This does nothing here, whereas Android turns on vibration for the channel's
        /// notifications.
        /// </summary>
        public void EnableVibration(bool vibration) { }
    }

    public class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Text { get; private set; }
        public string ChannelId { get; private set; }

        public class Builder
        {
            readonly Notification n = new Notification();
            public Builder(Context context, string channelId) => n.ChannelId = channelId;
            public Builder(Context context) { }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            /// <summary>
            /// The icon is dropped here, whereas Android needs a valid small icon to post a
            /// notification.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;
            public Notification Build() => n;
        }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal NotificationManager() { }
        public void CreateNotificationChannel(NotificationChannel channel) => AndroidHost.Channels[channel.Id] = channel;
        /// <summary>
        /// The notification is only recorded under its id, whereas Android displays it.
        /// </summary>
        public void Notify(int id, Notification notification) => AndroidHost.Notifications[id] = notification;
    }
}
