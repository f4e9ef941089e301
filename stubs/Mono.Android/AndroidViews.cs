// Stand-in for the Android API: Android.Views(.InputMethods), Android.Text and Android.Graphics(.Drawables).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.StandIn;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum MotionEventActions { Down = 0, Up = 1, Mask = 255 }
    public enum WindowFeatures { NoTitle = 1 }
    public enum WindowManagerFlags { Fullscreen = 1024 }
    public enum StatusBarVisibility { Visible = 0 }
    public enum SystemUiFlags { LowProfile = 1, HideNavigation = 2, Fullscreen = 4, Immersive = 2048, ImmersiveSticky = 4096 }

    public class View : Java.Lang.Object
    {
        internal readonly Context context;
        public View(Context context) => this.context = context;

        public int Id { get; set; } = -1;
        public string IdName { get; internal set; }   // host: the name of android:id
        public string Label { get; internal set; }    // host: android:text of a view that is no TextView
        public ViewGroup Parent { get; internal set; }
        public ViewStates Visibility { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Selected { get; set; }
        public Color BackgroundColor { get; private set; }
        public Drawable Background { get; set; } = new Drawable();
        public StatusBarVisibility SystemUiVisibility { get; set; }
        /// <summary>
        /// Always null here; Android gives the token of the window the view is attached to.
        /// </summary>
        public IBinder WindowToken => null;

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetBackgroundColor(Color color) => BackgroundColor = color;
        public virtual bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
        /// <summary>
        /// Always reports success, while Android returns false when the view cannot take focus, for
        /// example when it is not focusable.
        /// </summary>
        public bool RequestFocus() { (context as Activity)?.Focus(this); return true; }
        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => Id == id ? this : null;
        internal void Focused(bool has) => FocusChange?.Invoke(this, new FocusChangeEventArgs(has));
        internal void RaiseTouch(MotionEventActions a) => Touch?.Invoke(this, new TouchEventArgs(true, new MotionEvent(a)));

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> Children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        /// <summary>
        /// A child that already has a parent is taken in silently here; Android throws
        /// IllegalStateException for it.
        /// </summary>
        public void AddView(View child) { Children.Add(child); child.Parent = this; }
        public void RemoveView(View view) { if (Children.Remove(view)) view.Parent = null; }
        public void RemoveAllViews() { Children.ForEach(c => c.Parent = null); Children.Clear(); }
        internal override View Find(int id) => base.Find(id) ?? Children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);
    }

    public class MotionEvent : Java.Lang.Object
    {
        internal MotionEvent(MotionEventActions action) => Action = action;
        public MotionEventActions Action { get; }
    }

    public class Window
    {
        internal Window(Context context) => DecorView = new View(context);
        public View DecorView { get; }
        public WindowManagerFlags Flags { get; private set; }
        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) => Flags = (Flags & ~mask) | (flags & mask);
    }

    public class LayoutInflater
    {
        readonly Context context;
        internal LayoutInflater(Context context) => this.context = context;
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        /// <summary>
        /// root is ignored: Android attaches the inflated views to a given root and returns that
        /// root, while here the inflated view is always returned unattached.
        /// </summary>
        public View Inflate(int resource, ViewGroup root) => AndroidHost.Inflate(context, resource);
    }

    public class MenuInflater
    {
        public void Inflate(int menuRes, IMenu menu) => AndroidHost.InflateMenu(menuRes, (OptionsMenu)menu);
    }

    public interface IMenu
    {
        IMenuItem FindItem(int id);
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        IMenuItem SetVisible(bool visible);
    }

    class OptionsMenu : IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
    }

    class MenuItem : IMenuItem
    {
        internal string IdName, Title;
        internal bool Visible = true;
        public int ItemId { get; internal set; }
        public IMenuItem SetVisible(bool visible) { Visible = visible; return this; }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction { Next = 5 }
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        public bool IsAcceptingText => AndroidHost.Top?.CurrentFocus is Android.Widget.EditText;
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;
        Color(uint argb) => this.argb = argb;
        public static Color Argb(int alpha, int red, int green, int blue) => new Color((uint)(alpha << 24 | red << 16 | green << 8 | blue));
        public static Color White => new Color(0xFFFFFFFF);
        public static Color Gray => new Color(0xFF808080);
        public static Color Orange => new Color(0xFFFFA500);
        public static Color Cyan => new Color(0xFF00FFFF);
        public override string ToString() => $"#{argb:X8}";
    }

    public class PorterDuff
    {
        public enum Mode { Multiply = 13 }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Color? ColorFilter { get; private set; }
        /// <summary>
        /// mode is ignored and only the color is kept; Android blends the color in by that mode
        /// when drawing.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
    }
}
