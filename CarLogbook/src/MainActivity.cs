/*
 * Runs the logbook's main Android screen. At launch it reads unit and filter settings from shared
 * preferences, creates or upgrades the SQLite file and opens the shared static logbookObject,
 * merges any logbook file it was opened with, then shows the fuel list. GotoView swaps the holder
 * between the fuel, expense, journey and car lists, each fed by a nested adapter that reads from
 * logbookObject. Graph, Settings and the record editors run as child activities, and
 * OnActivityResult turns their results into a refresh or a view change. Static helpers gate adding
 * records on stored pro or subscription keys and post expense reminder notifications, using the
 * static unit fields.
 */
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using BriraVio.CarLogbook.Shared;
using Android.Content;
using Android.Content.PM;
using Java.Lang;
using System.Threading.Tasks;
using System.Text;
using BriraVio.Extensions;
using System.IO;
using Android.Net;
using System.Globalization;
using Exception = System.Exception;
using File = System.IO.File;
using Android.Graphics;

namespace CarLogbook
{
    /// <summary>
    /// The activity is the launcher entry and also the target for viewing logbook files. One filter
    /// matches content URIs by their MIME type, the other matches file URIs whose path ends in
    /// ".carlog". In either case OnCreate reads the file and merges it into the logbook.
    /// </summary>
    [Activity(MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, RoundIcon = "@drawable/IconRound")]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault },
        DataScheme = ContentResolver.SchemeContent,
        DataHost = "*",
        DataMimeType = "application/carlog")]
    [IntentFilter(new[] { Intent.ActionView },
        Categories = new[] { Intent.CategoryDefault },
        DataScheme = ContentResolver.SchemeFile,
        DataHost = "*",
        DataPathPattern = ".*\\\\.carlog")]
    public class MainActivity : Activity
    {
        // Shared logbook read by every adapter, stats method and static helper. loadFile replaces
        // it with a new instance, so code should read this field each time rather than keep its
        // own reference to the old object.
        public static CarLogbook logbookObject = null;

        // LoadSettings fills the unit labels and the consumption mode from preferences. They are
        // static so the nested adapters and static helpers can format text without holding an
        // activity reference.
        public static string quantityunit;
        public static string distanceunit;
        public static string currencyunit;
        public static int consumptiontype; //0=norm 1=liters per 100
        // Name of the car last shown. SaveLastCar writes it, and OnCreate and the car-editor
        // result use it to reopen that car.
        public static string lastcar;
        public static string Version;

        // Stays empty until LoadSettings either parses a stored id or creates and stores a new
        // one.
        public static Guid UserId = Guid.Empty;
        public static Server2 server2 = null;
        
        // Static handle that the static reminder methods use as the Context for notifications.
        // OnCreate sets it before anything else runs.
        public static MainActivity mainActivity = null;
        // Static, so the previous view outlives this activity instance. GotoView maps
        // ViewEnum.UnDefined to this value.
        public static int _lastView = (int)ViewEnum.Fuel;
        // Starts at -1, a value no view has, so the first GotoView call in OnCreate is not skipped
        // by the same-view check.
        int _currentView = -1;
        // Keeps the view that was previous when Graph or Settings opened, so the history can be
        // restored when they close.
        int _viewBeforeScreen = (int)ViewEnum.Fuel;
        Button cButtonExpenses;
        Button cButtonFuel;
        Button cButtonJourneys;
        Button cButtonCar;
        // Number of records one list (fuel, expenses, journeys or cars) may hold before addRecord
        // sends a user who is neither pro nor subscribed to the upgrade screen.
        static readonly int DEMOMAX = 15;
        ImageButton cImageButtonGraph;
        ImageButton cImageButtonAdd;
        LinearLayout cHolder;

        // Startup order matters. LoadSettings runs first because lastcar and the units are needed
        // later. loadFile must create logbookObject before LoadDateSettings, which throws
        // otherwise. RefreshNotifications and the file import both use that object. The window
        // feature must be requested before SetContentView.
        protected override void OnCreate(Bundle bundle)
        {
            // Set first so the static notification helpers called below already have a Context.
            mainActivity = this;
            base.OnCreate(bundle);

            Version = ApplicationContext.PackageManager.GetPackageInfo(ApplicationContext.PackageName, 0).VersionName;
            RLog.Log("Starting version " + Version, RLog.LogType.Info);

            LoadSettings();
            loadFile();
            LoadDateSettings();

            RefreshNotifications();

            // Get the intent, verify the action and get the file/database
            var intent = Intent;
            var action = intent.Action;
            var type = intent.Type;
            // A launcher start arrives with action MAIN, so only an intent delivered through the
            // file filters takes this import branch.
            if (Intent.ActionView.Equals(action) && !string.IsNullOrEmpty(type))
            {
                var uri = intent.Data;
                using (var streamContent = new StreamReader(ContentResolver.OpenInputStream(uri)))
                {
                    var content = streamContent.ReadToEnd();
                    // The file's text is merged and saved at once on the UI thread, before the
                    // last car is reopened, so the merged data appears on the first display.
                    logbookObject.importMerge(content);
                    logbookObject.Save();
                }
            }

            // Must come before SetContentView, because Android refuses window features requested
            // after content is set.
            RequestWindowFeature(WindowFeatures.NoTitle);
            // Reopens the car remembered from the last session. lastcar is "" on a first run.
            logbookObject.LoadCarWithName(lastcar);
            server2 = new Server2(logbookObject);
            SetContentView(Resource.Layout.Main);
            cButtonFuel = FindViewById<Button>(Resource.Id.buttonFuel);
            cButtonExpenses = FindViewById<Button>(Resource.Id.buttonExpenses);
            cButtonJourneys = FindViewById<Button>(Resource.Id.buttonJourneys);
            cHolder = FindViewById<LinearLayout>(Resource.Id.linearLayoutMainHolder);
            cImageButtonAdd = FindViewById<ImageButton>(Resource.Id.imageButtonAdd);
            cImageButtonGraph = FindViewById<ImageButton>(Resource.Id.imageButtonGraphs);
            cButtonCar = FindViewById<Button>(Resource.Id.buttonCar);
            // Needs the button fields found above, because GotoView recolours them before it
            // inflates the fuel layout.
            GotoView((int)ViewEnum.Fuel);

            UpdateCarName();

            var listLeft = FindViewById<ImageButton>(Resource.Id.imageButtonLeft);
            // The left arrow steps to the previous car. If the car list is open, it first returns
            // to the last list view. UpdateView then recomputes stats for the new car.
            listLeft.Click += (a, b) =>
            {
                logbookObject.previousCar();
                UpdateCarName();
                if (_currentView == (int)ViewEnum.Car)
                {
                    GotoView((int)ViewEnum.UnDefined);
                }
                UpdateView();
            };

            cButtonFuel.Click += (a, b) =>
            {
                GotoView((int)ViewEnum.Fuel);
            };

            cButtonExpenses.Click += (a, b) =>
            {
                GotoView((int)ViewEnum.Expenses);
            };

            cButtonJourneys.Click += (a, b) =>
            {
                GotoView((int)ViewEnum.Journeys);
            };

            cImageButtonAdd.Click += (a, b) =>
            {
                addRecord();
            };

            cImageButtonGraph.Click += (a, b) =>
            {
                GotoView((int)ViewEnum.Graph);
            };

            var settingsButton = FindViewById<ImageButton>(Resource.Id.imageButtonSettings);
            settingsButton.Click += (a, b) =>
            {
                GotoView((int)ViewEnum.Settings);
            };

            // The car button toggles. From any other view it opens the car list; from the car list
            // it goes back through UnDefined to the view held in _lastView.
            cButtonCar.Click += (a, b) =>
            {
                if (_currentView != (int)ViewEnum.Car)
                {
                    GotoView((int)ViewEnum.Car);
                }
                else
                {
                    GotoView((int)ViewEnum.UnDefined);
                }
            };

            // SaveCount raises procount before AskToRate reads it, so the launch that brings the
            // count to 10 is the one that can show the rating dialog.
            SaveCount();
            AskToRate();
        }

        // Needs API 26 and mainActivity. It is called only from RefreshNotifications, inside that
        // method's API check. CheckOdometerReminders posts on the same "channelExpense" id, so on
        // newer systems it relies on this channel already existing.
        static void createNotificationChannel()
        {
            string CHANNEL_ID = "channelExpense";
            string name = "Expense Notifications";
            string description = "Expense Notifications";
            var importance = NotificationImportance.High;
            NotificationChannel channel = new NotificationChannel(CHANNEL_ID, name, importance);
            channel.Description = description;
            channel.EnableVibration(true);
            channel.LockscreenVisibility = NotificationVisibility.Public;
            // Register the channel with the system; you can't change the importance
            // or other notification behaviors after this
            NotificationManager notificationManager = (NotificationManager)mainActivity.GetSystemService(Context.NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        // Posts a notification for each expense whose odometer reminder has been passed by a
        // reading of the same car, then clears that reminder so it fires only once. A reading
        // equal to the reminder does not count: with a reminder at 50,000, a reading of 50,000
        // does nothing and 50,001 fires.
        public static void CheckOdometerReminders()
        {
            var expenses = logbookObject.GetAllExpenseDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Where(s => s.ReminderOdometer > 0);
            // Returns early when no expense has a positive reminder, so Min below never runs on an
            // empty sequence, which would throw.
            if (expenses.Count() == 0)
                return;

            var minReminderOdometer = expenses.Min(s => s.ReminderOdometer);

            // Odometer readings from expenses, fuel and journeys all count, each prefiltered
            // against the smallest reminder so the per-expense checks scan fewer values; each
            // reminder then looks only at the readings of its own car.
            var odometers = logbookObject.GetAllExpenseDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Where(s => s.Odometer >= minReminderOdometer);

            var odometersFuel = logbookObject.GetAllFuelDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Where(s => s.Odometer >= minReminderOdometer);

            var odometersJourneys = logbookObject.getAllJourneyDataBetweenDates(DateTime.MinValue, DateTime.MaxValue)
                .Where(s => s.OdometerEnd >= minReminderOdometer);

            foreach (Expense rem in expenses)
            {
                // A reminder fires when any expense, fuel or journey reading of the same car is
                // strictly above it. Journeys are compared by their end odometer.
                if (odometers.Any(s => s.Carname == rem.Carname && s.Odometer > rem.ReminderOdometer) || odometersFuel.Any(s => s.Carname == rem.Carname && s.Odometer > rem.ReminderOdometer) || odometersJourneys.Any(s => s.Carname == rem.Carname && s.OdometerEnd > rem.ReminderOdometer))
                {
                    // For example, a reminder at 50000 with unit "km" and type "Service" gives
                    // "Expense Reminder: 50000km - Service". The location is appended when it is
                    // set.
                    string msg = string.Format("Expense Reminder: {0}{1}", rem.ReminderOdometer, distanceunit);
                    if (rem.Type.IsNotNullOrEmpty())
                    {
                        msg += " - " + rem.Type;
                    }
                    if (rem.Location.IsNotNullOrEmpty())
                    {
                        msg += " - " + rem.Location;
                    }
                    // Channels exist only from API 26; older systems take the builder without one.
                    var builder = (Build.VERSION.SdkInt >= BuildVersionCodes.O ? new Notification.Builder(mainActivity, channelId: "channelExpense") : new Notification.Builder(mainActivity)).SetContentTitle("Reminder")
                    .SetContentText(msg)
                    .SetSmallIcon(Resource.Drawable.Icon);

                    NotificationManager notificationManager = (NotificationManager)mainActivity.GetSystemService(Context.NotificationService);
                    // Every odometer reminder posts with id 1, so a later one replaces an earlier
                    // one that is still shown.
                    notificationManager.Notify(1, builder.Build());
                    // Setting the reminder to zero and writing the expense back drops it from the
                    // ReminderOdometer > 0 filter on later calls.
                    rem.ReminderOdometer = 0;
                    logbookObject.UpdateDB(rem);
                }
            }
        }

        // On API 26 and above, this ensures the channel exists and at once posts one notification
        // for each expense whose reminder date is now or later. Below API 26 it does nothing. Each
        // notification uses the expense's RowId as its id, so running the method again replaces
        // notifications rather than duplicating them.
        public static void RefreshNotifications()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                createNotificationChannel();
                NotificationManager notificationManager = (NotificationManager)mainActivity.GetSystemService(Context.NotificationService);
                var expenses = logbookObject.GetAllExpenseDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Where(s => s.ReminderDate >= DateTime.Now);
                foreach (Expense rem in expenses)
                {
                    var builder = new Notification.Builder(mainActivity, channelId: "channelExpense").SetContentTitle("Reminder")
                    .SetContentText(rem.Type + " - " + rem.Location)
                    .SetSmallIcon(Resource.Drawable.Icon);
                    notificationManager.Notify(rem.RowId, builder.Build());
                }
            }
        }

        // Shows the rating dialog only to pro or subscribed users who have neither rated nor
        // declined. It appears on every tenth launch from the tenth on: procount 10, 20 and 30
        // pass, while 4 and 15 do not. "Remind later" only dismisses the dialog, so it returns ten
        // launches on.
        void AskToRate()
        {
            ISharedPreferences prefs = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private);
            int procount = prefs.GetInt("procount", 0);
            bool dontrate = prefs.GetBoolean("dontrate", false);
            bool rated = prefs.GetBoolean("rated", false);
            bool isPro = IsPro() || IsSubscribed();
            if (dontrate)
            {
                return;
            }

            if (rated)
            {
                return;
            }

            if (isPro == false)
            {
                return;
            }

            if (procount < 5)
                return;

            if (procount % 10 != 0)
                return;


            Dialog dialog = new Dialog(this);
            dialog.SetTitle("Rate Car Logbook");
            dialog.SetContentView(Resource.Layout.AskForRating);
            var btnRate = dialog.FindViewById<Button>(Resource.Id.ratenow);
            btnRate.Click += (object sender, EventArgs e) =>
            {
                // Opening the store page and storing "rated" stops the dialog from appearing
                // again. Commit writes the preference synchronously.
                this.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=com.briravio.carlogbook")));
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("rated", true);
                editor.Commit();
                dialog.Dismiss();
            };

            var btnNeverRate = dialog.FindViewById<Button>(Resource.Id.neverrate);
            btnNeverRate.Click += (object sender, EventArgs e) =>
            {
                ISharedPreferencesEditor editor = prefs.Edit();
                editor.PutBoolean("dontrate", true);
                editor.Commit();
                dialog.Dismiss();
            };

            var btnRemindLater = dialog.FindViewById<Button>(Resource.Id.remindlater);
            btnRemindLater.Click += (object sender, EventArgs e) =>
            {
                dialog.Dismiss();
            };

            dialog.Show();
        }

        // Overwrites the pro key with "0", which is too short to pass IsPro.
        public static void MakeUnregistered()
        {
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).Edit();
            editor.PutString("rr", "0");
            editor.Commit();
            Toast.MakeText(Application.Context, "Device unregistered.", ToastLength.Long).Show();
            return;
        }

        public static void MakeUnsubscribed()
        {
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).Edit();
            editor.PutString("rs", "0");
            editor.Commit();
            // The toast is posted to the main looper, so this method can be called from a thread
            // that has no looper of its own.
            using (Handler h = new Handler(Looper.MainLooper))
            {
                h.Post(() =>
                {
                    Toast.MakeText(Application.Context, "Device unregistered.", ToastLength.Long).Show();
                });
            }
        }

        // IsPro accepts a stored key only if it is longer than 55 characters and has '1' at index
        // 50. Here the '1' is placed directly after the DorvaLia.RandomLongNumber(50) part.
        public static void MakePro()
        {
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).Edit();
            string key = DorvaLia.RandomLongNumber(50) + "1" + DorvaLia.RandomLongNumber(49);
            editor.PutString("rr", key);
            editor.Commit();

            Toast.MakeText(Application.Context, "Congratulations, you have now upgraded to the Pro Version! Please remember to leave a rating if you enjoy using this app.", ToastLength.Long).Show();
            return;
        }

        public static void MakeSubscribed()
        {
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).Edit();
            string key = DorvaLia.RandomLongNumber(50) + "1" + DorvaLia.RandomLongNumber(49);
            editor.PutString("rs", key);
            editor.Commit();
            Toast.MakeText(Application.Context, "You have been subscribed, which has upgraded your app", ToastLength.Long).Show();
        }

        // Reads the "rs" key. A null value (never set), "0" (after MakeUnsubscribed) and any
        // string of 55 characters or fewer all give false. The length test comes first, so index
        // 50 exists whenever it is read.
        public static bool IsSubscribed()
        {
            string key = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).GetString("rs", null);
            if (key == null || key.Length <= 50 + 5 || key[50] != '1')
            {
                return false;
            }

            return true;
        }

        // Same test as IsSubscribed, applied to the "rr" key that MakePro and MakeUnregistered
        // write.
        public static bool IsPro()
        {
            string key = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).GetString("rr", null);
            if (key == null || key.Length <= 50 + 5 || key[50] != '1')
            {
                return false;
            }

            return true;
        }

        // With the default units, the label is "ℓ/100km" in mode 1 and "km/ℓ" in mode 0.
        public static string consumptiontypestring
        {
            get
            {
                if (consumptiontype == 1)
                {
                    return $"{quantityunit}/100{distanceunit}";
                }
                else
                {
                    return $"{distanceunit}/{quantityunit}";
                }
            }
        }

        // 500 km on 40 ℓ gives 500 / 40 = 12.5 in mode 0, or 40 * 100 / 500 = 8 in mode 1. A zero
        // divisor yields an infinite or NaN double rather than an exception.
        public static double consumption(double distance, double quantity)
        {
            if (consumptiontype == 1)
            {
                return quantity * 100 / distance;
            }
            else
            {
                return distance / quantity;
            }
        }

        // Opens the editor that matches the list on screen. It first clears the logbook's current
        // item so the editor starts blank. If that list already holds DEMOMAX (15) records and the
        // user is neither pro nor subscribed, it opens the upgrade screen instead. The fuel,
        // expense and journey editors use request code 0, which OnActivityResult answers by
        // refreshing the view; the car editor uses ViewEnum.Car.
        void addRecord()
        {
            if (_currentView == (int)ViewEnum.Fuel)
            {
                if (logbookObject.GetCurrentFuelData().Count >= DEMOMAX && !IsPro() && !IsSubscribed())
                {
                    ShowUpgrade();
                    return;
                }
                logbookObject.currentFuelStop = null;
                StartActivityForResult(typeof(EditFuel), 0);
                return;
            }

            if (_currentView == (int)ViewEnum.Expenses)
            {
                if (logbookObject.GetCurrentExpenseData().Count >= DEMOMAX && !IsPro() && !IsSubscribed())
                {
                    ShowUpgrade();
                    return;
                }
                logbookObject.currentExpense = null;
                StartActivityForResult(typeof(EditExpense), 0);
                return;
            }

            if (_currentView == (int)ViewEnum.Journeys)
            {
                if (logbookObject.GetCurrentJourneyData().Count >= DEMOMAX && !IsPro() && !IsSubscribed())
                {
                    ShowUpgrade();
                    return;
                }
                logbookObject.currentJourney = null;
                StartActivityForResult(typeof(EditJourney), 0);
                return;
            }

            if (_currentView == (int)ViewEnum.Car)
            {
                if (logbookObject.GetCars().Count >= DEMOMAX && !IsPro() && !IsSubscribed())
                {
                    ShowUpgrade();
                    return;
                }
                logbookObject.CurrentCar = null;
                StartActivityForResult(typeof(EditVehicle), (int)ViewEnum.Car);
                return;
            }
        }

        // Request code 99 has no branch in OnActivityResult, so returning from the upgrade screen
        // leaves the current view as it was.
        void ShowUpgrade()
        {
            Toast.MakeText(this, "You have reached the maximumn number of records for the demo version. Please upgrade to Pro if you find this app useful!", ToastLength.Long).Show();
            StartActivityForResult(typeof(Upgrade), 99);
        }

        // Refreshes the list on screen, its stats and the date filter controls. LoadSettings runs
        // again first, so unit values stored in preferences since the last load reach the labels
        // and adapters.
        void UpdateView()
        {
            UpdateCarName();

            LoadSettings();

            if (_currentView == (int)ViewEnum.Fuel)
            {
                UpdateFuelStats();
                ((FuelViewAdapter)FindViewById<ListView>(Resource.Id.listViewFuel).Adapter).UpdateData();
                // Runs after the adapter has re-sorted the fuel stops, so the date check sees the
                // same order the list shows.
                CheckIfDateBeforeOdoError();
            }
            else if (_currentView == (int)ViewEnum.Expenses)
            {
                UpdateExpenseStats();
                ((ExpenseViewAdapter)FindViewById<ListView>(Resource.Id.listViewExpense).Adapter).UpdateData();
            }
            else if (_currentView == (int)ViewEnum.Journeys)
            {
                UpdateJourneyStats();
                ((JourneyViewAdapter)FindViewById<ListView>(Resource.Id.listViewJourneys).Adapter).UpdateData();
            }

            if (_currentView == (int)ViewEnum.Fuel || _currentView == (int)ViewEnum.Expenses || _currentView == (int)ViewEnum.Journeys)
            {
                var bt = FindViewById<Button>(Resource.Id.buttonDateFilter);
                var fil = FindViewById<TextView>(Resource.Id.textViewFilteredOut);
                var t = FindViewById<ToggleButton>(Resource.Id.toggleButtonDateOnOff);
                if (logbookObject.DateFilterOn)
                {
                    t.Checked = true;
                    bt.Enabled = true;
                    fil.Visibility = ViewStates.Visible;
                    bt.Text = $"{logbookObject.StartDate:dd MMM yyyy} - {logbookObject.EndDate:dd MMM yyyy}";
                    bt.Visibility = ViewStates.Visible;
                    // The hidden count is the number of records over all dates minus the number
                    // GetCurrentFuelData (or the expense or journey equivalent) returns. For
                    // example, 40 records in total with 25 returned shows "(15 hidden)".
                    int filteredOut = 0;
                    if (_currentView == (int)ViewEnum.Fuel)
                    {
                        filteredOut = logbookObject.GetCurrentFuelDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Count
                                    - logbookObject.GetCurrentFuelData().Count;
                    }
                    else if (_currentView == (int)ViewEnum.Expenses)
                    {
                        filteredOut = logbookObject.GetCurrentExpenseDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Count
                                    - logbookObject.GetCurrentExpenseData().Count;
                    }
                    else if (_currentView == (int)ViewEnum.Journeys)
                    {
                        filteredOut = logbookObject.getCurrentJourneyDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Count
                                    - logbookObject.GetCurrentJourneyData().Count;
                    }
                    fil.Text = $"({filteredOut} hidden)";
                }
                else
                {
                    t.Checked = false;
                    bt.Enabled = false;
                    fil.Visibility = ViewStates.Invisible;
                    bt.Visibility = ViewStates.Invisible;
                }
            }
        }

        // Fuel, expense, journey and car views replace the holder's layout and bind a fresh
        // adapter and handlers. Graph and Settings start an activity and leave the holder as it
        // was; OnActivityResult later calls GotoView(_lastView). Asking for the view already shown
        // does nothing.
        public void GotoView(int viewnum)
        {
            if (_currentView == viewnum)
            {
                return;
            }
            if (viewnum == (int)ViewEnum.UnDefined)
            {
                viewnum = _lastView;
            }
            // All tab labels are reset to their idle colours. The branch below highlights the
            // chosen one in orange.
            cButtonJourneys.SetTextColor(Color.Gray);
            cButtonFuel.SetTextColor(Color.Gray);
            cButtonExpenses.SetTextColor(Color.Gray);
            cButtonCar.SetTextColor(Color.White);
            cImageButtonGraph.Visibility = ViewStates.Invisible;
            // Remembered so Graph, Settings and the car list can return to the previous view;
            // coming back from Graph or Settings restores the view that was last before them.
            if (_currentView == (int)ViewEnum.Graph || _currentView == (int)ViewEnum.Settings)
            {
                // Example: from Fuel with _lastView X, opening Graph stores X here and makes
                // _lastView Fuel. Returning calls GotoView(Fuel), and this line puts X back into
                // _lastView.
                _lastView = _viewBeforeScreen;
            }
            else
            {
                _viewBeforeScreen = _lastView;
                _lastView = _currentView;
            }
            _currentView = viewnum;
            if (viewnum == (int)ViewEnum.Fuel)
            {
                cButtonFuel.SetTextColor(Color.Orange);
                // The layout is inflated anew each time, so handlers are attached to new view
                // objects rather than stacked on old ones.
                cHolder.RemoveAllViews();
                cHolder.AddView(LayoutInflater.Inflate(Resource.Layout.Fuel, null));
                //load list data
                var listView = FindViewById<ListView>(Resource.Id.listViewFuel);
                listView.Adapter = new FuelViewAdapter(this);
                listView.ItemClick += FuelItemClick;
                cImageButtonGraph.Visibility = ViewStates.Visible;
                var conslbl = FindViewById<TextView>(Resource.Id.textView3);
                // Touching the consumption label switches between the two consumption modes.
                conslbl.Touch += Conslbl_Touch;
            }
            else if (viewnum == (int)ViewEnum.Expenses)
            {
                cButtonExpenses.SetTextColor(Color.Orange);
                FindViewById<LinearLayout>(Resource.Id.linearLayoutMainHolder).RemoveAllViews();
                FindViewById<LinearLayout>(Resource.Id.linearLayoutMainHolder).AddView(LayoutInflater.Inflate(Resource.Layout.Expense, null));
                //load list data
                var listView = FindViewById<ListView>(Resource.Id.listViewExpense);
                listView.Adapter = (new ExpenseViewAdapter(this));
                listView.ItemClick += ExpenseItemClick;
                cImageButtonGraph.Visibility = ViewStates.Visible;
            }
            else if (viewnum == (int)ViewEnum.Journeys)
            {
                cButtonJourneys.SetTextColor(Color.Orange);
                cHolder.RemoveAllViews();
                cHolder.AddView(LayoutInflater.Inflate(Resource.Layout.Journey, null));
                //load list data
                var listView = FindViewById<ListView>(Resource.Id.listViewJourneys);
                listView.Adapter = (new JourneyViewAdapter(this));
                listView.ItemClick += JourneyItemClick;
                cImageButtonGraph.Visibility = ViewStates.Visible;
            }
            else if (viewnum == (int)ViewEnum.Graph)
            {
                StartActivityForResult(typeof(GraphActivity), 2);
            }
            else if (viewnum == (int)ViewEnum.Settings)
            {
                StartActivityForResult(typeof(SettingsView), 1);

            }
            else if (viewnum == (int)ViewEnum.Car)
            {
                cButtonCar.SetTextColor(Color.Orange);
                cHolder.RemoveAllViews();
                cHolder.AddView(LayoutInflater.Inflate(Resource.Layout.CarListView, null));
                //load list data
                var listView = FindViewById<ListView>(Resource.Id.listViewMyCars);
                listView.Adapter = (new CarViewAdapter(this));
                listView.ItemClick += (object sender, AdapterView.ItemClickEventArgs e) =>
                {
                    // Picking a car loads it by name and returns to the fuel list.
                    var carClicked = ((CarViewAdapter)FindViewById<ListView>(Resource.Id.listViewMyCars).Adapter).GetItemAtPosition(e.Position);
                    logbookObject.LoadCarWithName(carClicked.Carname);
                    GotoView((int)ViewEnum.Fuel);
                };

            }

            // The date filter controls exist only in the three list layouts, so they are wired
            // only for those views.
            if (viewnum == (int)ViewEnum.Fuel || viewnum == (int)ViewEnum.Expenses || viewnum == (int)ViewEnum.Journeys)
            {
                var t = FindViewById<ToggleButton>(Resource.Id.toggleButtonDateOnOff);
                t.Selected = logbookObject.DateFilterOn;
                t.Click += ToggleDateOnOffClick;
                var bt = FindViewById<Button>(Resource.Id.buttonDateFilter);
                bt.Click += SelectDateRange;
            }
            // For Graph and Settings, this matches none of UpdateView's list branches and only
            // refreshes the car name and settings.
            UpdateView();
        }

        // Starts a two-step pick: this dialog sets the start date, and its handler then opens the
        // end-date dialog. DatePickerDialog months run from 0 to 11, hence Month - 1; March, month
        // 3, is passed as 2.
        void SelectDateRange(object sender, EventArgs e)
        {
            DatePickerDialog dlg = new DatePickerDialog(this, HandleStartDateSet, logbookObject.StartDate.Year, logbookObject.StartDate.Month - 1, logbookObject.StartDate.Day);
            dlg.SetMessage("Select Start Date");
            dlg.Show();
        }

        private void HandleStartDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // The picked date has no time of day, so the start is midnight and the whole start day
            // is included.
            logbookObject.StartDate = e.Date;
            SaveDateSettings();
            UpdateView();
            // Shown only after the start is saved, so cancelling this dialog keeps the new start
            // with the old end.
            DatePickerDialog d2 = new DatePickerDialog(this, HandleEndDateSet, logbookObject.EndDate.Year, logbookObject.EndDate.Month - 1, logbookObject.EndDate.Day);
            d2.SetMessage("Select End Date");
            d2.Show();


        }

        private void HandleEndDateSet(object sender, DatePickerDialog.DateSetEventArgs e)
        {
            // Moving the end to 23:59:59 keeps records on the end day inside the range; picking 31
            // Mar gives 31 Mar 23:59:59.
            var time = new TimeSpan(23, 59, 59);
            logbookObject.EndDate = e.Date.Add(time);
            SaveDateSettings();
            UpdateView();

        }

        // The toggle's own checked state becomes the filter flag. Extreme dates, such as the ones
        // LoadDateSettings produces when nothing is stored, are replaced: a start before 1980
        // becomes twelve months before today, and an end after 2050 becomes today at 23:59:59. The
        // result is then saved.
        void ToggleDateOnOffClick(object sender, EventArgs e)
        {
            bool on = ((ToggleButton)sender).Checked;
            logbookObject.DateFilterOn = on;
            if (logbookObject.StartDate < new DateTime(1980, 1, 1))
            {
                logbookObject.StartDate = DateTime.Today.Date.AddMonths(-12);
            }
            if (logbookObject.EndDate > new DateTime(2050, 1, 1))
            {
                logbookObject.EndDate = DateTime.Today.Date.Add(new TimeSpan(23, 59, 59));
            }
            SaveDateSettings();
            UpdateView();
        }

        // Flips between 0 and 1, with any value other than 0 becoming 0, and stores the result so
        // the next LoadSettings keeps the choice.
        internal static void ChangeConsumptionType()
        {
            if (consumptiontype == 0)
            {
                consumptiontype = 1;
            }
            else
            {
                consumptiontype = 0;
            }
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).Edit();
            editor.PutInt("consumptiontype", consumptiontype);
            editor.Commit();
        }

        // Request codes used by this activity: 0 for the record editors, 1 for settings, 2 for the
        // graph, and ViewEnum.Car for the car editor. Each code is tested in its own if statement.
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == 0)
            {
                UpdateView();
            }

            if (requestCode == 1)
            {
                if (resultCode == Result.Ok && data != null)
                {
                    // The settings screen signals a chosen file through the "loadedfile" extra and
                    // passes the file's URI as the intent data.
                    if (data.GetBooleanExtra("loadedfile", false))
                    {
                        var uri = data.Data;

                        using (var streamContent = new StreamReader(ContentResolver.OpenInputStream(uri)))
                        {
                            var content = streamContent.ReadToEnd();
                            // Content must begin with "Car Logbook data". Anything else is only
                            // reported in a toast and is not imported.
                            if (content.StartsWith("Car Logbook data"))
                            {
                                Dialog dlgLoading = new Dialog(this, Android.Resource.Style.SelectDialogItemMaterial);
                                dlgLoading.SetContentView(Resource.Layout.LoadingProgressBar);
                                dlgLoading.Show();
                                dlgLoading.Show();
                                // The import runs off the UI thread. This method returns at once,
                                // and the dialog stays open until LoadAndSaveInBackground
                                // dismisses it.
                                LoadAndSaveInBackground(content, dlgLoading);
                            }
                            else
                            {
                                var toast = Toast.MakeText(this, string.Format("File '{0}' does not look like a '.carlog' file", uri), ToastLength.Long);
                                toast.Show();
                            }
                        }
                    }
                }

                // Leaving Settings restores the view that was shown before it, the same way the
                // graph branch below does.
                if (_currentView == (int)ViewEnum.Settings)
                {
                    GotoView(_lastView);
                }
            }
            if (requestCode == 2)
            {
                GotoView(_lastView);
            }

            if (requestCode == (int)ViewEnum.Car)
            {
                // addRecord clears CurrentCar before opening the editor, so the value is still
                // null if the editor did not set one. The car named in lastcar is then reloaded,
                // so the fuel list opens with a car selected.
                if (logbookObject.CurrentCar == null)
                {
                    logbookObject.LoadCarWithName(lastcar);
                }
                GotoView((int)ViewEnum.Fuel);
            }
        }

        // Builds a short status text from the database file's size in bytes and count(*) of the
        // carlog table. That count includes rows whose deleted column is set. A query failure is
        // logged and leaves the count at 0.
        public static string DbInfo()
        {
            var dbPath = System.IO.Path.Combine(getPath(), "carlog.sqlite");
            var size = new FileInfo(dbPath).Length;
            long count = 0;
            Mono.Data.Sqlite.SqliteConnection con = null;
            try
            {
                con = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + dbPath);
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = "select count(*) from carlog";
                    var reader = cmd.ExecuteReader();
                    reader.Read();
                    count = reader.GetInt64(0);
                }
            }
            catch (Exception ex)
            {
                RLog.Log(ex.Message, RLog.LogType.Error);
            }
            finally
            {
                con.Close();
            }

            return string.Format("filesize:{0} record count:{1}", size, count);
        }

        // Merge, save, reopen and car selection run on a pool thread. After the await, execution
        // continues on the UI thread, where the toast, the dismissal and the view refresh must
        // happen. loadFile replaces logbookObject, so UpdateView reads the reopened logbook. The
        // error flag is set inside the lambda and read after the await.
        async void LoadAndSaveInBackground(string fileContent, Dialog dialog)
        {
            bool error = false;
            await Task.Run(() =>
            {
                try
                {
                    logbookObject.importMerge(fileContent);
                    logbookObject.Save();
                    loadFile();
                    logbookObject.selectLatestCar();
                    error = false;
                }
                catch (Exception ex)
                {
                    error = true;
                    RLog.Log(ex.Message, RLog.LogType.Error);
                }
            });

            if (error)
            {
                Toast.MakeText(this, "Error loading file", ToastLength.Long).Show();
            }
            else
            {
                Toast.MakeText(this, "File loaded successfully", ToastLength.Long).Show();
            }
            dialog.Dismiss();
            UpdateView();
        }

        // UpdateCarName calls this on every car change, so the next OnCreate reopens this car.
        public void SaveLastCar()
        {
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).Edit();
            editor.PutString("lastcar", logbookObject.currentCarName);
            editor.Commit();
        }

        public void UpdateCarName()
        {
            cButtonCar.Text = logbookObject.currentCarName;
            SaveLastCar();
        }

        // Called once per OnCreate. Both counters rise together, and procount drives AskToRate.
        public void SaveCount()
        {
            ISharedPreferences prefs = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private);
            int count = prefs.GetInt("count", 0);
            int procount = prefs.GetInt("procount", 0);
            ISharedPreferencesEditor editor = prefs.Edit();
            editor.PutInt("count", count + 1);
            editor.PutInt("procount", procount + 1);
            editor.Commit();
        }

        // Defaults apply on a first run: "ℓ", "km", "R", mode 0 and no last car. A missing or
        // unparsable user id leaves UserId empty, so a new one is created and stored. UpdateView
        // also calls this on every refresh.
        public void LoadSettings()
        {
            ISharedPreferences prefs = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private);
            quantityunit = prefs.GetString("quantityunit", "ℓ");
            distanceunit = prefs.GetString("distanceunit", "km");
            currencyunit = prefs.GetString("currencyunit", "R");
            consumptiontype = prefs.GetInt("consumptiontype", 0);
            lastcar = prefs.GetString("lastcar", "");
            Guid.TryParse(prefs.GetString("userid", ""), out UserId);
            if (UserId == Guid.Empty)
            {
                createID();
            }
        }

        // Dates are stored as yyyy-MM-dd. When a date is absent, DateTime.MinValue or
        // DateTime.MaxValue formatted the same way is parsed, so the range spans everything. The
        // end is capped at fifty years from today; for example, a 9999-12-31 end becomes today's
        // date fifty years on, at 23:59:59. This must run after loadFile because it writes into
        // logbookObject.
        void LoadDateSettings()
        {
            ISharedPreferences prefs = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private);
            bool datefilteron = prefs.GetBoolean("globaldatefilteron", false);
            DateTime startdate = DateTime.ParseExact(prefs.GetString("globalstartdate", DateTime.MinValue.ToString("yyyy-MM-dd")), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The end date is stored without its time, so it is taken to the last second of that day.
            DateTime enddate = DateTime.ParseExact(prefs.GetString("globalenddate", DateTime.MaxValue.ToString("yyyy-MM-dd")), "yyyy-MM-dd", CultureInfo.InvariantCulture).Add(new TimeSpan(23, 59, 59));
            if (enddate > DateTime.Now.Date.AddYears(50))
            {
                enddate = DateTime.Now.Date.AddYears(50).Add(new TimeSpan(23, 59, 59));
            }
            if (logbookObject == null)
            {
                throw new Exception("Need to initialize logbook object first");
            }
            logbookObject.StartDate = startdate;
            logbookObject.EndDate = enddate;
            logbookObject.DateFilterOn = datefilteron;
        }

        // A reversed range is swapped before saving, so start 10 May and end 1 May are stored as 1
        // May to 10 May. Only dates are written. The time parts are dropped, and LoadDateSettings
        // adds 23:59:59 back to the end.
        void SaveDateSettings()
        {
            if (logbookObject.EndDate < logbookObject.StartDate)
            {
                var t = logbookObject.StartDate;
                logbookObject.StartDate = logbookObject.EndDate;
                logbookObject.EndDate = t;
            }
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).Edit();
            editor.PutBoolean("globaldatefilteron", logbookObject.DateFilterOn);
            editor.PutString("globalstartdate", logbookObject.StartDate.ToString("yyyy-MM-dd"));
            editor.PutString("globalenddate", logbookObject.EndDate.ToString("yyyy-MM-dd"));
            editor.Commit();
        }

        // Called by LoadSettings when no stored user id parses. It stores a new random GUID under
        // "userid".
        void createID()
        {
            ISharedPreferencesEditor editor = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).Edit();
            UserId = Guid.NewGuid();
            editor.PutString("userid", UserId.ToString());
            editor.Commit();
        }

        // Returns the app's personal folder with "CarLogbook" appended. CreateDirectory does
        // nothing if the folder exists, and any error is swallowed, so the path is returned either
        // way.
        public static string getPath()
        {
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            folder = System.IO.Path.Combine(folder, "CarLogbook");
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch { }
            return folder;
        }

        // Creates the file with the full schema when it is absent, then adds any columns an older
        // file lacks. Only after that does it open CarLogbook over the file, so the logbook sees
        // the upgraded table.
        public void loadFile()
        {
            var dbPath = System.IO.Path.Combine(getPath(), "carlog.sqlite");
            if (!System.IO.File.Exists(dbPath))
            {
                CreateDB(dbPath);
            }
            AddFieldsIfNecessary(dbPath);
            logbookObject = new CarLogbook(dbPath);
        }

        // Reads column names from a one-row select. The names come from the result's schema, so an
        // empty table still reports them.
        void AddFieldsIfNecessary(string dbfile)
        {
            Mono.Data.Sqlite.SqliteConnection con = null;
            try
            {
                con = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + dbfile);
                con.Open();
                List<string> fields = new List<string>();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = "select * from `carlog` limit 1";
                    using var reader = cmd.ExecuteReader();
                    reader.Read();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        fields.Add(reader.GetName(i));
                    }
                }

                // required and defaults are paired by index. The count check protects that
                // pairing: 34 names against 34 definitions.
                var required = "sourceid,serverid,userid,modified,datemodified,deleted,rowid,category,carname,make,model,year,plates,engine,vin,details,image,date,odometer,distance,quantity,isfull,cost,location,type,reminder,reminderodometer,enddate,odometerstart,odometerend,departure,destination,private,rate".Split(',').ToList();

                // Only sourceid gets a definition. SQLite needs a non-null default to add a NOT
                // NULL column to a table that already has rows. Every other missing column is
                // added with no declared type or default, so existing rows read NULL there.
                var defaults = new List<string> { "TEXT not null default ''",
                    "", "", "", "", "", "", "", "", "", "",
                    "", "", "", "", "", "", "", "", "", "",
                    "", "", "", "", "", "", "", "", "", "",
                    "", "", "" };

                if (required.Count != defaults.Count)
                {
                    throw new Exception("required length wrong");
                }
                // Only the columns absent from the file remain, each with its own default; on a fully
                // current database this is empty and no ALTER runs.
                defaults = defaults.Where((d, i) => !fields.Contains(required[i])).ToList();
                // Except keeps the order of required, so the filtered defaults still line up with
                // it. For example, if the file lacks only private and rate, both lists shrink to
                // those two entries in that order.
                required = required.Except(fields).ToList();

                for (int i = 0; i < required.Count; i++)
                {
                    var reqField = required[i];
                    var def = defaults[i];
                    RLog.Log("Adding column " + reqField, RLog.LogType.Info);
                    using (var cmd = con.CreateCommand())
                    {
                        cmd.CommandText = "alter table carlog add column " + reqField + " " + def;
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // Columns are altered one by one, so a failure stops at the failing column and the
                // ones already added remain.
                RLog.Log("DB is missing fields and could not be fixed." +
                    "Please reload from backup. " + ex.Message, RLog.LogType.Error);
            }
            finally
            {
                con?.Close();
            }
        }

        // Creates an empty file, then the carlog table. A failure is only logged, and loadFile
        // goes on to AddFieldsIfNecessary and opens the logbook anyway.
        void CreateDB(string dbfile)
        {
            RLog.Log("Creating DB", RLog.LogType.Info);
            Mono.Data.Sqlite.SqliteConnection con = null;
            try
            {
                Mono.Data.Sqlite.SqliteConnection.CreateFile(dbfile);

                con = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + dbfile);
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    // One table carries columns for every kind of record the screens show: car
                    // details, dates and odometers, fuel quantity and journey endpoints. Declaring
                    // rowid as INTEGER PRIMARY KEY makes it SQLite's own row id, and AUTOINCREMENT
                    // keeps ids from being reused after deletes.
                    cmd.CommandText = (@"CREATE TABLE `carlog` (
	`serverid`	TEXT default '',
    `sourceid`  TEXT not null default '',
	`userid`	TEXT default '',
	`modified`	INTEGER default 0,
    `datemodified`	TEXT default '',
    `deleted`	INTEGER not null default 0,
	`rowid`	INTEGER PRIMARY KEY AUTOINCREMENT UNIQUE,
	`category`	TEXT default '',
	`carname`	TEXT  default '',
	`make`	TEXT default '',
	`model`	TEXT default '',
	`year`	TEXT default '',
	`plates`	TEXT default '',
	`engine`	TEXT default '',
	`vin`	TEXT default '',
	`details`	TEXT default '',
	`image`	TEXT default '',
	`date`	TEXT default '',
	`odometer`	REAL default 0.0,
	`distance`	REAL default 0.0,
	`quantity`	REAL default 0.0,
	`isfull`	INTEGER default 0,
	`cost`	REAL default 0.0,
	`location`	TEXT default '',
	`type`	TEXT default '',
	`reminder`	TEXT default '',
	`reminderodometer`	REAL default 0.0,
	`enddate`	TEXT default '',
	`odometerstart`	REAL default 0.0,
	`odometerend`	REAL default 0.0,
	`departure`	TEXT default '',
	`destination`	TEXT default '',
	`private`	INTEGER default 0,
    `rate` REAL default 0.0

);");
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                RLog.Log(string.Format("ERROR creating db:{0}", ex), RLog.LogType.Error);
            }
            finally
            {
                con?.Close();
            }
        }

        // The alert text assumes the list runs from the largest odometer down, so each next record
        // should be no newer than the one before it. The first pair where it is newer shows one
        // alert and the check stops. Example: 12,000 dated 1 May followed by 11,500 dated 3 May
        // triggers the alert.
        void CheckIfDateBeforeOdoError()
        {
            var fs = logbookObject.GetCurrentFuelData();
            for (int i = 1; i < fs.Count; i++)
            {
                var f1 = fs[i];
                var f0 = fs[i - 1];
                if (f1.Date > f0.Date)
                {
                    var alert = new Android.App.AlertDialog.Builder(this);
                    alert.SetMessage($"Record with odometer {f0.Odometer:#,0}{distanceunit} has date before a smaller odometer {f1.Odometer:#,0}{distanceunit}. Please fix the date for the stats to show correctly.");
                    alert.SetTitle("Date Error");
                    alert.SetNegativeButton("OK", (EventHandler<DialogClickEventArgs>)null);
                    alert.Show();
                    return;
                }
            }
        }

        // Shows totals, then Last, Min, Max and Avg for distance, quantity and cost over records
        // with a positive value. Last comes from the first record in the list, even when that
        // record's value is zero. The #,0 format rounds to whole units.
        void UpdateFuelStats()
        {
            var records = logbookObject.GetCurrentFuelData();
            FindViewById<TextView>(Resource.Id.textViewNoOfRecords).Text = string.Format("{0:#,0}", records.Count);
            FindViewById<TextView>(Resource.Id.textViewTotalAmount).Text = string.Format("{0:#,0}", records.Sum(s => s.Cost));
            FindViewById<TextView>(Resource.Id.textViewTotalQuantity).Text = string.Format("{0:#,0}", records.Sum(s => s.Quantity));
            FindViewById<TextView>(Resource.Id.textViewTotalDistance).Text = string.Format("{0:#,0}", records.Sum(s => s.Distance));
            if (records.Count == 0)
            {
                FindViewById<TextView>(Resource.Id.textViewMaxOdometer2).Text = "0";
            }
            else
            {
                FindViewById<TextView>(Resource.Id.textViewMaxOdometer2).Text = string.Format("{0:#,0}", records.Max(s => s.Odometer));
            }

            FindViewById<TextView>(Resource.Id.labelConsumptionUnit).Text = currencyunit;
            FindViewById<TextView>(Resource.Id.labelQuantityUnit).Text = quantityunit;
            FindViewById<TextView>(Resource.Id.labelDistanceUnit).Text = distanceunit;
            FindViewById<TextView>(Resource.Id.labelDistanceUnit2).Text = distanceunit;
            FindViewById<TextView>(Resource.Id.textView3).Text = consumptiontypestring;
            FindViewById<TextView>(Resource.Id.textViewPriceUnit).Text = $"{currencyunit}/{quantityunit}";
            FindViewById<TextView>(Resource.Id.textViewPriceDistanceUnit).Text = $"{currencyunit}/{distanceunit}";
            FindViewById<TextView>(Resource.Id.textViewDistanceMinMaxUnit).Text = distanceunit ?? "";
            // The Min, Max and Avg calls only run when at least one positive value exists, so they
            // never see an empty sequence.
            if (records.Count(s => s.Distance > 0) > 0)
            {
                FindViewById<TextView>(Resource.Id.textViewLastDistance).Text = string.Format("{0:#,0}", records.First().Distance);
                FindViewById<TextView>(Resource.Id.textViewMinDistance).Text = string.Format("{0:#,0}", records.Where(s => s.Distance > 0).Min(s => s.Distance));
                FindViewById<TextView>(Resource.Id.textViewMaxDistance).Text = string.Format("{0:#,0}", records.Where(s => s.Distance > 0).Max(s => s.Distance));
                FindViewById<TextView>(Resource.Id.textViewAvgDistance).Text = string.Format("{0:#,0}", records.Where(s => s.Distance > 0).Average(s => s.Distance));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.textViewLastDistance).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMinDistance).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMaxDistance).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewAvgDistance).Text = "n/a";
            }

            FindViewById<TextView>(Resource.Id.textViewQuantityMinMaxUnit).Text = quantityunit ?? "";
            if (records.Count(s => s.Quantity > 0) > 0)
            {
                FindViewById<TextView>(Resource.Id.textViewLastQuantity).Text = string.Format("{0:#,0}", records.First().Quantity);
                FindViewById<TextView>(Resource.Id.textViewMinQuantity).Text = string.Format("{0:#,0}", records.Where(s => s.Quantity > 0).Min(s => s.Quantity));
                FindViewById<TextView>(Resource.Id.textViewMaxQuantity).Text = string.Format("{0:#,0}", records.Where(s => s.Quantity > 0).Max(s => s.Quantity));
                FindViewById<TextView>(Resource.Id.textViewAvgQuantity).Text = string.Format("{0:#,0}", records.Where(s => s.Quantity > 0).Average(s => s.Quantity));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.textViewLastQuantity).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMinQuantity).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMaxQuantity).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewAvgQuantity).Text = "n/a";
            }

            FindViewById<TextView>(Resource.Id.textViewCostMinMaxUnit).Text = currencyunit ?? "";
            if (records.Count(s => s.Cost > 0) > 0)
            {
                FindViewById<TextView>(Resource.Id.textViewLastCost).Text = string.Format("{0:#,0}", records.First().Cost);
                FindViewById<TextView>(Resource.Id.textViewMinCost).Text = string.Format("{0:#,0}", records.Where(s => s.Cost > 0).Min(s => s.Cost));
                FindViewById<TextView>(Resource.Id.textViewMaxCost).Text = string.Format("{0:#,0}", records.Where(s => s.Cost > 0).Max(s => s.Cost));
                FindViewById<TextView>(Resource.Id.textViewAvgCost).Text = string.Format("{0:#,0}", records.Where(s => s.Cost > 0).Average(s => s.Cost));
            }
            else
            {
                FindViewById<TextView>(Resource.Id.textViewLastCost).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMinCost).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMaxCost).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewAvgCost).Text = "n/a";
            }

            // Each ratio uses four slots: 0 Last, 1 Min, 2 Avg, 3 Max, matching the labels filled
            // below.
            double[] priceperquantity = new double[4];
            double[] consumption = new double[4];
            double[] distpercost = new double[4];
            double costsum = 0;
            double quantitysum = 0;
            double costs = 0;
            double dist = 0;
            double fuel = 0;
            int consumptioncounter = 0;
            for (int i = 0; i < records.Count; i++)
            {
                var r0 = records[i];
                // Seeds every slot with the first record's price, so Min and Max start from a real
                // value instead of 0.
                if (i == 0 && r0.Quantity > 0)
                {
                    priceperquantity[0] = priceperquantity[1] = priceperquantity[2] = priceperquantity[3] = r0.Cost / r0.Quantity;
                }
                
                // Records with no quantity are skipped for price, which keeps Cost / Quantity away
                // from division by zero.
                if (r0.Quantity > 0)
                {
                    priceperquantity[1] = System.Math.Min(priceperquantity[1], r0.Cost / r0.Quantity);
                    priceperquantity[3] = System.Math.Max(priceperquantity[3], r0.Cost / r0.Quantity);
                }
                costsum += r0.Cost;
                quantitysum += r0.Quantity;

                // A record's consumption needs the next record in the list, so the last record
                // never contributes. Only pairs accepted by Fuel.CanCalculateConsumption add to
                // costs, dist and fuel.
                if (i + 1 < records.Count)
                {
                    var r1 = records[i + 1];

                    if (Fuel.CanCalculateConsumption(r0, r1))
                    {
                        consumptioncounter++;
                        costs += r0.Cost;
                        dist += r0.Distance;
                        fuel += r0.Quantity;
                        // The first usable pair seeds all four slots, so Last is the first usable
                        // record in list order, not necessarily the first record.
                        if (consumptioncounter == 1)
                        {
                            consumption[0] = consumption[1] = consumption[2] = consumption[3] = r0.Consumption(consumptiontype);
                            distpercost[0] = distpercost[1] = distpercost[2] = distpercost[3] = r0.Cost / r0.Distance;
                        }
                        consumption[1] = System.Math.Min(consumption[1], r0.Consumption(consumptiontype));
                        consumption[3] = System.Math.Max(consumption[3], r0.Consumption(consumptiontype));
                        distpercost[1] = System.Math.Min(distpercost[1], r0.Cost / r0.Distance);
                        distpercost[3] = System.Math.Max(distpercost[3], r0.Cost / r0.Distance);
                    }
                }
            }
            // quantitysum is zero when there are no records or no record has a quantity; all four
            // price cells then show n/a.
            if (quantitysum == 0)
            {
                FindViewById<TextView>(Resource.Id.textViewMinPricePerQty).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMaxPricePerQty).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewLastPricePerQty).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewAvgPricePerQty).Text = "n/a";
            }
            else
            {
                // Avg price is total cost over total quantity, so it is weighted by quantity. 500
                // for 40 and 300 for 20 gives 800 / 60 = 13.33, not 13.75, the mean of 12.50 and
                // 15.00.
                priceperquantity[2] = costsum / quantitysum;
                FindViewById<TextView>(Resource.Id.textViewLastPricePerQty).Text = string.Format("{0:#,0.00}", priceperquantity[0]);
                FindViewById<TextView>(Resource.Id.textViewMinPricePerQty).Text = string.Format("{0:#,0.00}", priceperquantity[1]);
                FindViewById<TextView>(Resource.Id.textViewAvgPricePerQty).Text = string.Format("{0:#,0.00}", priceperquantity[2]);
                FindViewById<TextView>(Resource.Id.textViewMaxPricePerQty).Text = string.Format("{0:#,0.00}", priceperquantity[3]);
            }
            if (consumptioncounter == 0)
            {
                FindViewById<TextView>(Resource.Id.textViewLastConsumption).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMinConsumption).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewAvgConsumption).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMaxConsumption).Text = "n/a";

                FindViewById<TextView>(Resource.Id.textViewLastDistPerCost).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMinDistPerCost).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewAvgDistPerCost).Text = "n/a";
                FindViewById<TextView>(Resource.Id.textViewMaxDistPerCost).Text = "n/a";

            }
            else
            {
                // Average consumption comes from totals. 500 km on 40 ℓ plus 300 km on 20 ℓ gives
                // 800 / 60 = 13.33 km/ℓ in mode 0, or 60 / 800 * 100 = 7.50 ℓ/100km in mode 1.
                if (consumptiontype == 1)
                {
                    consumption[2] = fuel / dist * 100;
                }
                else
                {
                    consumption[2] = dist / fuel;
                }
                // Cost per distance also comes from totals and matches the currency/distance label
                // set above. 650 plus 380 over 800 km gives 1.29.
                distpercost[2] = costs / dist;
                FindViewById<TextView>(Resource.Id.textViewLastConsumption).Text = string.Format("{0:#,0.00}", consumption[0]);
                FindViewById<TextView>(Resource.Id.textViewMinConsumption).Text = string.Format("{0:#,0.00}", consumption[1]);
                FindViewById<TextView>(Resource.Id.textViewAvgConsumption).Text = string.Format("{0:#,0.00}", consumption[2]);
                FindViewById<TextView>(Resource.Id.textViewMaxConsumption).Text = string.Format("{0:#,0.00}", consumption[3]);
                FindViewById<TextView>(Resource.Id.textViewLastDistPerCost).Text = string.Format("{0:#,0.00}", distpercost[0]);
                FindViewById<TextView>(Resource.Id.textViewMinDistPerCost).Text = string.Format("{0:#,0.00}", distpercost[1]);
                FindViewById<TextView>(Resource.Id.textViewAvgDistPerCost).Text = string.Format("{0:#,0.00}", distpercost[2]);
                FindViewById<TextView>(Resource.Id.textViewMaxDistPerCost).Text = string.Format("{0:#,0.00}", distpercost[3]);
            }
        }

        // Masking strips the pointer-index bits from the action. Only the Down part of a touch
        // switches mode, so one tap toggles once and move or up events do not toggle again. The
        // stats and list then redraw in the new mode.
        void Conslbl_Touch(object sender, View.TouchEventArgs e)
        {
            var action = e.Event.Action & MotionEventActions.Mask;
            if (action == MotionEventActions.Down)
            {
                ChangeConsumptionType();
                UpdateFuelStats();
                ((FuelViewAdapter)FindViewById<ListView>(Resource.Id.listViewFuel).Adapter).UpdateData();
            }
        }

        // Sets the tapped stop as current so EditFuel opens it. Request code 0 makes
        // OnActivityResult refresh the list afterwards.
        public void FuelItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Fuel obj = ((FuelViewAdapter)FindViewById<ListView>(Resource.Id.listViewFuel).Adapter).GetItemAtPosition(e.Position);
            logbookObject.currentFuelStop = obj;
            StartActivityForResult(typeof(EditFuel), 0);
            return;
        }

        // The claim total is the sum of rate times distance. Trips of 120 at 0.50 and 80 at 0.40
        // give 60 + 32 = 92.
        void UpdateJourneyStats()
        {
            var records = logbookObject.GetCurrentJourneyData();
            FindViewById<TextView>(Resource.Id.textViewNoOfTrips).Text = string.Format("{0:#,0}", records.Count);
            FindViewById<TextView>(Resource.Id.textViewTotalCostTrips).Text = string.Format("{0:#,0}", records.Sum(s => s.Cost));
            FindViewById<TextView>(Resource.Id.textViewTripDistance).Text = string.Format("{0:#,0}", records.Sum(s => s.Distance));
            FindViewById<TextView>(Resource.Id.textViewTripClaimAmount).Text = string.Format("{0:#,0}", records.Sum(s => s.Rate * s.Distance));

            FindViewById<TextView>(Resource.Id.labelRentalCost).Text = currencyunit;
            FindViewById<TextView>(Resource.Id.labelTripClaimAmount).Text = currencyunit;
            FindViewById<TextView>(Resource.Id.labelTripDistanceUnit).Text = distanceunit;

            // Removing the handler before adding it keeps a single subscription, even though this
            // method runs on every refresh, including from ChangePrivateFilter itself.
            FindViewById<RadioGroup>(Resource.Id.radioGroupTrips).CheckedChange -= ChangePrivateFilter;
            FindViewById<RadioGroup>(Resource.Id.radioGroupTrips).CheckedChange += ChangePrivateFilter;

        }

        // Maps the checked radio button to the logbook's private filter; if none is checked, the
        // previous filter stays. The list is refreshed before the stats so both reflect the new
        // filter.
        void ChangePrivateFilter(object sender, RadioGroup.CheckedChangeEventArgs e)
        {
            var radioPrivate = FindViewById<RadioButton>(Resource.Id.radioButtonPrivate);
            var radioWork = FindViewById<RadioButton>(Resource.Id.radioButtonWork);
            var radioAll = FindViewById<RadioButton>(Resource.Id.radioButtonAll);
            if (radioPrivate.Checked)
            {
                logbookObject.PrivateFilter = CarLogbook.EnumPrivateFilter.Private;
            }
            else if (radioWork.Checked)
            {
                logbookObject.PrivateFilter = CarLogbook.EnumPrivateFilter.Work;
            }
            else if (radioAll.Checked)
            {
                logbookObject.PrivateFilter = CarLogbook.EnumPrivateFilter.All;
            }
            ((JourneyViewAdapter)FindViewById<ListView>(Resource.Id.listViewJourneys).Adapter).UpdateData();
            UpdateJourneyStats();
        }

        public void JourneyItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Journey obj = ((JourneyViewAdapter)FindViewById<ListView>(Resource.Id.listViewJourneys).Adapter).GetItemAtPosition(e.Position);
            logbookObject.currentJourney = obj;
            StartActivityForResult(typeof(EditJourney), 0);
            return;
        }

        // The day count comes from the first record in list order that is dated before now,
        // skipping future-dated ones. It is truncated, so 2 days 20 hours shows 2. It stays 0 when
        // no record is in the past.
        void UpdateExpenseStats()
        {
            var records = logbookObject.GetCurrentExpenseData();
            FindViewById<TextView>(Resource.Id.textViewNoOfExpenses).Text = string.Format("{0:#,0}", records.Count);
            FindViewById<TextView>(Resource.Id.textViewTotalCostExpenses).Text = string.Format("{0:#,0}", records.Sum(s => s.Cost));
            var days = 0;
            foreach (var record in records)
            {
                if (record.Date < DateTime.Now)
                {
                    days = (int)(DateTime.Now -record.Date).TotalDays;
                    break;
                }
            }
            FindViewById<TextView>(Resource.Id.textViewExpenseLastDays).Text = string.Format("{0:#,0}", days);
            FindViewById<TextView>(Resource.Id.labelExpenseCost).Text = currencyunit;
        }

        public void ExpenseItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            Expense obj = ((ExpenseViewAdapter)FindViewById<ListView>(Resource.Id.listViewExpense).Adapter).GetItemAtPosition(e.Position);
            logbookObject.currentExpense = obj;
            StartActivityForResult(typeof(EditExpense), 0);
            return;
        }

        // Reads the cars from logbookObject on every call, so UpdateData only has to notify the
        // list. Every row is inflated fresh and convertView is ignored, so each Edit button keeps
        // the handler for its own position. GetItem returns null; callers use GetItemAtPosition
        // instead.
        public class CarViewAdapter : BaseAdapter
        {
            readonly MainActivity _ac;
            public CarViewAdapter(Activity ac)
            {
                _ac = (MainActivity)ac;
                UpdateData();
            }

            public void UpdateData()
            {
                NotifyDataSetChanged();
            }

            public override int Count => logbookObject.GetCars().Count;

            public Car GetItemAtPosition(int position)
            {
                return logbookObject.GetCars()[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var car = logbookObject.GetCars()[position];
                var view = _ac.LayoutInflater.Inflate(Resource.Layout.CarRecordView, null);
                view.FindViewById<TextView>(Resource.Id.textViewListRecord).Text = string.Format("{0}", car.Carname);
                var button = view.FindViewById<Button>(Resource.Id.buttonDeleteSingleRecord);

                button.Text = "Edit";
                // The row's button is relabelled "Edit". It selects that car and opens the car
                // editor with the Car request code, whose result leads back to the fuel list.
                button.Click += ((object sender, EventArgs e) =>
                {
                    var vehicle = GetItemAtPosition(position);
                    logbookObject.selectCar(vehicle);
                    _ac.StartActivityForResult(typeof(EditVehicle), (int)ViewEnum.Car);
                });
                return view;
            }
        }

        // Holds a snapshot that UpdateData takes after sorting, so positions match
        // GetItemAtPosition until the next UpdateData. The constructor takes the first snapshot,
        // so Count is valid before the adapter is attached.
        public class FuelViewAdapter : BaseAdapter
        {
            readonly MainActivity _ac;

            List<Fuel> _currentdata;

            public FuelViewAdapter(Activity ac)
            {
                _ac = (MainActivity)ac;
                UpdateData();
            }

            public void UpdateData()
            {
                logbookObject.SortFuelStops();
                _currentdata = logbookObject.GetCurrentFuelData();
                NotifyDataSetChanged();
            }

            public override int Count => _currentdata.Count;

            public Fuel GetItemAtPosition(int position)
            {
                return _currentdata[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var fuel = _currentdata[position];
                View itemView = convertView;
                // Rows are reused, so every colour and text below is set on each call. Without the
                // white reset, a reused row could keep a red tint from an earlier position.
                if (itemView == null)
                {
                    itemView = _ac.LayoutInflater.Inflate(Resource.Layout.ExpenseRecordView2, null);
                }

                itemView.FindViewById<LinearLayout>(Resource.Id.linearLayoutTop).SetBackgroundColor(Color.White);
                // The whole-day age is computed twice: once for the number and once to choose
                // between "day" and "days".
                var daysago = string.Format("{0} day{1} ago", DorvaLia.To<int>((DateTime.Now - fuel.Date).TotalDays), DorvaLia.To<int>((DateTime.Now - fuel.Date).TotalDays) != 1 ? "s" : "");
                // -1 marks that there is no next record. Because of the diff > -1 checks, a real
                // gap of -1 or less is hidden as well.
                var diff = -1;
                if (position + 1 < _currentdata.Count)
                {
                    diff = DorvaLia.To<int>((fuel.Date - _currentdata[position + 1].Date).TotalDays);
                }
                // Only the top row shows its age; every row shows the gap to the next record.
                // Example: a top record 5 days old whose next record is 12 days earlier gives "(5
                // days ago, +12 days)". A later row with a 14-day gap gives "(+14 days)". The
                // bottom row, if it is not the top, gets no bracket at all.
                string diffstr = (position == 0 ? daysago : "") + ((position == 0 && diff > -1) ? ", " : "") + ((diff > -1 ? $"+{diff} day{(diff != 1 ? "s" : "")}" : ""));
                itemView.FindViewById<TextView>(Resource.Id.textViewListRecordTop).Text = string.Format("{0:dd MMM yyyy} {1} {2:#,0} {3}",
                    fuel.Date, diffstr.Length > 0 ? "(" + diffstr + ")" : "", fuel.Odometer, MainActivity.distanceunit);
                // The argument order differs from the placeholder order. The row prints distance
                // with its unit, currency with cost, quantity with its unit, then location, e.g.
                // "500 km  R 650.00  40 ℓ  location".
                itemView.FindViewById<TextView>(Resource.Id.textViewListRecord2).Text = string.Format("{0:#,0} {5}  {6} {1:#,0.00}  {2:#,0.#} {4}  {3}", fuel.Distance,
                        fuel.Cost, fuel.Quantity, fuel.Location, MainActivity.quantityunit, MainActivity.distanceunit, MainActivity.currencyunit);
                string calcStr = "";
                if (fuel.PricePerQuantity > 0)
                {
                    calcStr += string.Format("{0:#,0.00} {1}/{2}  ", fuel.PricePerQuantity, MainActivity.currencyunit, MainActivity.quantityunit);
                }

                // Rows whose consumption cannot be worked out with the next record, including the
                // last row, are tinted red and show only their price.
                if ((position + 1 < _currentdata.Count) && Fuel.CanCalculateConsumption(fuel, _currentdata[position + 1]))
                {
                    calcStr += string.Format("{0:#,0.00} {1}", fuel.Consumption(consumptiontype), consumptiontypestring);
                }
                else
                {
                    itemView.FindViewById<LinearLayout>(Resource.Id.linearLayoutTop).SetBackgroundColor(Color.Argb(255, 255, 150, 150));
                }
                itemView.FindViewById<TextView>(Resource.Id.textViewListRecordBottom).Text = calcStr;
                return itemView;
            }
        }

        // Same snapshot pattern as the fuel adapter, taken after SortJourneys and filtered by
        // whatever the logbook returns for the current private filter. Private trips are tinted
        // cyan.
        public class JourneyViewAdapter : BaseAdapter
        {
            readonly MainActivity _ac;

            List<Journey> _currentdata;

            public JourneyViewAdapter(Activity ac)
            {
                _ac = (MainActivity)ac;
                UpdateData();
            }

            public void UpdateData()
            {
                logbookObject.SortJourneys();
                _currentdata = logbookObject.GetCurrentJourneyData();
                NotifyDataSetChanged();
            }

            public override int Count => _currentdata.Count;

            public Journey GetItemAtPosition(int position)
            {
                return _currentdata[position];
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var journey = _currentdata[position];
                View itemView = convertView;
                if (itemView == null)
                {
                    itemView = _ac.LayoutInflater.Inflate(Resource.Layout.ExpenseRecordView2, null);
                }

                itemView.FindViewById<LinearLayout>(Resource.Id.linearLayoutTop).SetBackgroundColor(Color.White);

                // Prints the date and the route; "(Private)" is appended for private trips, and an
                // empty string otherwise.
                itemView.FindViewById<TextView>(Resource.Id.textViewListRecordTop).Text = string.Format("{0:dd MMM yyyy}  {1} → {2} {3}",
                    journey.Date, journey.Departure, journey.Destination,journey.IsPrivate? "(Private)":"");
                itemView.FindViewById<TextView>(Resource.Id.textViewListRecord2).Text = string.Format("{0:#,0} {3} ({1:#,0} {3} → {2:#,0} {3}) {4}", journey.Distance,
                        journey.OdometerStart, journey.OdometerEnd, MainActivity.distanceunit, journey.Type);
                if (journey.IsPrivate)
                {
                    itemView.FindViewById<LinearLayout>(Resource.Id.linearLayoutTop).SetBackgroundColor(Color.Cyan);
                }
                string calcStr = "";
                if (journey.Cost > 0)
                {
                    calcStr += $"Costs: {MainActivity.currencyunit} {journey.Cost:#,0.00} ";
                }

                // The claim appears only when both rate and distance are positive; 0.50 over 120
                // shows 60.00.
                if (journey.Rate > 0 && journey.Distance > 0)
                {
                    calcStr += $" Claim: {MainActivity.currencyunit} {journey.Rate * journey.Distance:#,0.00} ";
                }
                // Details are always appended, after any cost and claim text.
                calcStr = calcStr + " " + journey.Details;

                itemView.FindViewById<TextView>(Resource.Id.textViewListRecordBottom).Text = calcStr;
                return itemView;
            }
        }

        // Same snapshot pattern, taken after sortExpenses. Expense rows get no tint.
        public class ExpenseViewAdapter : BaseAdapter
        {
            readonly MainActivity _ac;

            List<Expense> _currentdata;

            public ExpenseViewAdapter(Activity ac)
            {
                _ac = (MainActivity)ac;
                UpdateData();
            }

            public void UpdateData()
            {
                logbookObject.sortExpenses();
                _currentdata = logbookObject.GetCurrentExpenseData();
                NotifyDataSetChanged();
            }

            public override int Count => _currentdata.Count;

            public override long GetItemId(int position)
            {
                return position;
            }

            public Expense GetItemAtPosition(int position)
            {
                return _currentdata[position];
            }

            public override Java.Lang.Object GetItem(int position)
            {
                return null;
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var expense = _currentdata[position];
                View itemView = convertView;
                if (itemView == null)
                {
                    itemView = _ac.LayoutInflater.Inflate(Resource.Layout.ExpenseRecordView2, null);
                }

                itemView.FindViewById<LinearLayout>(Resource.Id.linearLayoutTop).SetBackgroundColor(Color.White);
                string s;
                // Future dates count forward and past ones count back; both are truncated, so 1
                // day 23 hours ahead shows "in 1 days".
                if (expense.Date > DateTime.Now)
                {
                    s = string.Format("in {0} days", (int)(expense.Date - DateTime.Now).TotalDays);
                }
                else
                {
                    s = string.Format("{0} days ago", (int)(DateTime.Now - expense.Date).TotalDays);
                }
                itemView.FindViewById<TextView>(Resource.Id.textViewListRecordTop).Text = string.Format("{0:dd MMM yyyy}  ({1}) {2}",
                    expense.Date, s, expense.Type);
                itemView.FindViewById<TextView>(Resource.Id.textViewListRecord2).Text = string.Format("{0} {1:#,0.00} {2} {3:#,0} {4}", MainActivity.currencyunit,
                    expense.Cost, expense.Location, expense.Odometer, MainActivity.distanceunit);
                itemView.FindViewById<TextView>(Resource.Id.textViewListRecordBottom).Text = expense.Details;
                return itemView;
            }
        }
    }
}
