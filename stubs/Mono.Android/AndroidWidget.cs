// Stand-in for the Android API: Android.Widget and OxyPlot.Xamarin.Android.PlotView.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.StandIn;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;

#pragma warning disable CS0067 // EditorAction: the host has no keyboard actions

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) => this.text = text;
        /// <summary>
        /// context and duration are ignored, and Show only records the text in the host's Toasts
        /// list instead of showing it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => AndroidHost.Toasts.Add(text);
    }

    public class TextView : View
    {
        internal string text = "";
        public TextView(Context context) : base(context) { }
        public Color TextColor { get; private set; }
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        public string Text
        {
            get => text;
            set { text = value ?? ""; AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs()); }
        }

        public void SetTextColor(Color color) => TextColor = color;

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(ImeAction actionId) => ActionId = actionId;
            public ImeAction ActionId { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public IListAdapter Adapter { get; set; }
        public bool DropDownShown { get; private set; }
        public void ShowDropDown() => DropDownShown = true;
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
    }

    public class ImageButton : View
    {
        public ImageButton(Context context) : base(context) { }
    }

    public class CompoundButton : Button
    {
        internal bool isChecked;
        public CompoundButton(Context context) : base(context) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                Changed();
            }
        }

        public override bool PerformClick() { Toggle(); return base.PerformClick(); }
        internal virtual void Toggle() => Checked = !Checked;
        internal virtual void Changed() { }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) => IsChecked = isChecked;
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        internal override void Toggle() => Checked = true;

        // A checked radio button unchecks the others of its RadioGroup, which then raises CheckedChange.
        internal override void Changed()
        {
            var g = Parent;
            while (g != null && !(g is RadioGroup)) g = g.Parent;
            if (!Checked || g == null) return;
            // Every radio button anywhere under the group is unchecked, while Android's RadioGroup
            // only keeps its direct children exclusive.
            foreach (var r in AndroidHost.Tree(g).OfType<RadioButton>().Where(r => r != this)) r.Checked = false;
            ((RadioGroup)g).Raise(Id);
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }

    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        internal void Raise(int id) => CheckedChange?.Invoke(this, new CheckedChangeEventArgs(id));

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) => CheckedId = checkedId;
            public int CheckedId { get; }
        }
    }

    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
    }

    public class AdapterView : ViewGroup
    {
        public AdapterView(Context context) : base(context) { }
        public event EventHandler<ItemClickEventArgs> ItemClick;
        internal void ClickItem(int position) => ItemClick?.Invoke(this, new ItemClickEventArgs(position));

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position) => Position = position;
            public int Position { get; }
        }
    }

    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public IListAdapter Adapter { get; set; }
    }

    public interface IListAdapter
    {
        int Count { get; }
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        /// <summary>
        /// Empty here, where Android tells registered observers; the host reads the adapter afresh
        /// each time it walks a list.
        /// </summary>
        public void NotifyDataSetChanged() { }
    }

    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly IList<T> items;
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.context = context; items = objects; }
        public override int Count => items.Count;
        /// <summary>
        /// Gives null, while Android's ArrayAdapter returns the item at that position.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) => null;
        public override long GetItemId(int position) => position;
        /// <summary>
        /// A new TextView every time, ignoring convertView and the resource id, which Android uses
        /// for the row layout.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(context) { text = items[position]?.ToString() ?? "" };
    }
}

namespace OxyPlot.Xamarin.Android
{
    public class PlotView : global::Android.Views.View
    {
        public PlotView(global::Android.Content.Context context) : base(context) { }
        public PlotModel Model { get; set; }
    }
}
