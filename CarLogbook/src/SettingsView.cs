/*
 * Runs the settings screen. It loads unit choices, the currency symbol and the user ID from
 * MainActivity's static values. On save or back it writes the units to the "appprefs" shared
 * preferences, checks the ID field and an optional code, then finishes with an OK result. Import,
 * CSV sharing and the upgrade screen are gated on MainActivity.IsPro or IsSubscribed. Import and
 * upgrade are started for a result and told apart in OnActivityResult by request code 0 or 99.
 * Export writes a .carlog file to external storage, sharing writes a CSV to the cache directory,
 * and support mails carry device details plus an optional trimmed log.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.Runtime;
using Android.Util;

namespace CarLogbook
{
    [Activity(Label = "Settings")]
    public class SettingsView : Activity
    {
        /// <summary>
        /// The ID box serves two purposes: it shows the user's own ID, and it accepts a key or the
        /// word "unregister" when saving. The code box takes a subscription code that is checked
        /// online.
        /// </summary>
        private EditText cCurrency, cId, cCode;
        private Button cImport, cBackup, cContact, cUpgrade, cLog, cEmail;
        /// <summary>
        /// Each pair of radio buttons maps to a two-way unit choice: km/mi, ℓ/gal, and the two
        /// consumption formats whose labels UpdateData rebuilds.
        /// </summary>
        private RadioButton cKm, cMi, cL, cGal, cCons1, cCons2;
        private TextView cVersion;

        /// <summary>
        /// Binds every control before LoadSettings runs, because LoadSettings writes to them
        /// straight away.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.settings);
            cImport = FindViewById<Button>(Resource.Id.buttonImport);
            cBackup = FindViewById<Button>(Resource.Id.buttonExport);
            cContact = FindViewById<Button>(Resource.Id.buttonContact);
            cKm = FindViewById<RadioButton>(Resource.Id.radioKm);
            cMi = FindViewById<RadioButton>(Resource.Id.radioMi);
            cL = FindViewById<RadioButton>(Resource.Id.radioLt);
            cGal = FindViewById<RadioButton>(Resource.Id.radioGal);
            cCons1 = FindViewById<RadioButton>(Resource.Id.radioCons1);
            cCons2 = FindViewById<RadioButton>(Resource.Id.radioCons2);
            cCurrency = FindViewById<EditText>(Resource.Id.textCurrencySymbol);
            cId = FindViewById<EditText>(Resource.Id.tId);
            cCode = FindViewById<EditText>(Resource.Id.tCode);
            cVersion = FindViewById<TextView>(Resource.Id.labelVersion);
            cUpgrade = FindViewById<Button>(Resource.Id.buttonUpgrade);
            cEmail = FindViewById<Button>(Resource.Id.buttonEmail);
            cLog = FindViewById<Button>(Resource.Id.buttonSendLog);

            SetActionBar(FindViewById<Android.Widget.Toolbar>(Resource.Id.my_toolbar));

            // Loads settings before the CheckedChange handlers are attached, so setting Checked
            // here does not fire UpdateData through them. LoadSettings calls UpdateData itself to
            // set the labels once.
            LoadSettings();

            cKm.CheckedChange += (aa, bb) => { UpdateData(); };
            cMi.CheckedChange += (aa, bb) => { UpdateData(); };
            cL.CheckedChange += (aa, bb) => { UpdateData(); };
            cGal.CheckedChange += (aa, bb) => { UpdateData(); };

            cImport.Click += Selectfile;
            cBackup.Click += Exportfile;
            cContact.Click += SendMail;
            cUpgrade.Click += Upgrade;
            cEmail.Click += ShareFiles;
            cLog.Click += SendLogMail;

            // Pro or subscribed users have the label layout removed from the import/export group;
            // everyone else keeps it.
            if (MainActivity.IsPro() || MainActivity.IsSubscribed())
            {
                ViewGroup importexport = FindViewById<LinearLayout>(Resource.Id.layoutImportExport);
                LinearLayout l = FindViewById<LinearLayout>(Resource.Id.layoutLabelImportExport);
                importexport.RemoveView(l);
            }
        }
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            this.MenuInflater.Inflate(Resource.Menu.settings_view_menu, menu);
            // The upgrade menu item is hidden for users who already have Pro or a subscription.
            if (MainActivity.IsPro() || MainActivity.IsSubscribed())
            {
                menu.FindItem(Resource.Id.upgrade_pro).SetVisible(false);
            }
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // SaveSettings finishes the activity itself, so choosing this item closes the
                // screen.
                case Resource.Id.save_settings:
                    SaveSettings();
                    break;
                case Resource.Id.upgrade_pro:
                    Upgrade(null, null);
                    break;
            }
            return base.OnOptionsItemSelected(item);
        }
        /// <summary>
        /// Leaving with back also saves, so any edits are kept whichever way the user exits.
        /// </summary>
        public override void OnBackPressed()
        {
            SaveSettings();
            base.OnBackPressed();
        }
        private void ShowUpgrade()
        {
            Android.Widget.Toast.MakeText(this, "For import and export functionality, please upgrade to Pro.", Android.Widget.ToastLength.Long).Show();
            // Request code 99 makes OnActivityResult finish this screen when the upgrade screen
            // returns, whatever its result.
            StartActivityForResult(typeof(Upgrade), 99);
        }
        private void Upgrade(object sender, EventArgs e)
        {
            StartActivityForResult(typeof(Upgrade), 99);
        }
        /// <summary>
        /// Any stored distance unit other than "km" selects miles, and any quantity unit other than
        /// "ℓ" selects gallons. A consumption type of 0 selects the first format and any other
        /// value selects the second. The code box always starts empty, so a code is only checked
        /// when typed in this session.
        /// </summary>
        public void LoadSettings()
        {
            cCurrency.Text = MainActivity.currencyunit;
            if (MainActivity.distanceunit == "km")
            {
                cKm.Checked = true;
            }
            else
            {
                cMi.Checked = true;
            }

            if (MainActivity.quantityunit == "ℓ")
            {
                cL.Checked = true;
            }
            else
            {
                cGal.Checked = true;
            }

            if (MainActivity.consumptiontype == 0)
            {
                cCons1.Checked = true;
            }
            else
            {
                cCons2.Checked = true;
            }
            cId.Text = MainActivity.UserId.ToString();
            cCode.Text = "";
            cVersion.Text = "v" + MainActivity.Version;
            UpdateData();
        }
        /// <summary>
        /// Stores the current selections as strings ("km"/"mi", "ℓ"/"gal") and an int (0 or 1), the
        /// same values LoadSettings compares against. Commit writes synchronously before the key
        /// and code checks run.
        /// </summary>
        private void SaveSettings()
        {
            string distanceunit = cKm.Checked ? "km" : "mi";
            string quantityunit = cL.Checked ? "ℓ" : "gal";
            string currencyunit = cCurrency.Text;
            int consumptiontype = cCons1.Checked ? 0 : 1;
            ISharedPreferencesEditor prefEditor = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).Edit();
            prefEditor.PutString("quantityunit", quantityunit);
            prefEditor.PutString("distanceunit", distanceunit);
            prefEditor.PutString("currencyunit", currencyunit);
            prefEditor.PutInt("consumptiontype", consumptiontype);

            prefEditor.Commit();

            // A passing SKey check takes priority. The "unregister" word, matched in any letter
            // case, is only considered when the key check fails.
            if (SKey())
            {
                MainActivity.MakePro();
            }
            else if (cId.Text.ToLower().Equals("unregister"))
            {
                MainActivity.MakeUnregistered();
            }

            // The code counts as valid only when the server's reply equals the code reversed, e.g.
            // code "AB12" needs the reply "21BA". A failed call shows a toast, but the screen
            // still closes with an OK result below.
            if (cCode.Text.Length > 0)
            {
                try
                {
                    string result = MainActivity.server2.CheckCode(cCode.Text);
                    string reverse = string.Concat(cCode.Text.Reverse());
                    if (result == reverse)
                    {
                        MainActivity.MakeSubscribed();
                    }
                }
                catch
                {
                    Android.Widget.Toast.MakeText(Android.App.Application.Context, "Cannot connect to server to test whether the code is valid. Check your internet connection and try again.", Android.Widget.ToastLength.Long).Show();
                }
            }
            SetResult(Result.Ok);
            Finish();
        }
        /// <summary>
        /// Both the typed ID and the user's own ID must be at least 16 characters, or the check
        /// fails at once. Subtracting 48 turns a digit character into its number, e.g. '7' gives 7.
        /// The result is 1 only when every condition holds: the digit at index 1 is odd, the digits
        /// at indexes 1 and 4 add to 9, and the second-to-last digit differs from the index 1 digit
        /// by 5. Characters at indexes 2, 5 and the last position must also match the user's own
        /// ID.
        /// </summary>
        private bool SKey()
        {
            string sid = cId.Text.ToLower();
            if (sid.Length < 16 || MainActivity.UserId.ToString().Length < 16)
            {
                return false;
            }
            int firstchar = sid[1] - 48;
            int fourthchar = sid[4] - 48;
            int lastchar = sid[sid.Length - 2] - 48;
            int res = 1 & (firstchar % 2 == 1 ? 1 : 0) & (fourthchar + firstchar == 9 ? 1 : 0) & (Math.Abs(lastchar - firstchar) == 5 ? 1 : 0) & (sid[2] == MainActivity.UserId.ToString()[2] ? 1 : 0) & (sid[5] == MainActivity.UserId.ToString()[5] ? 1 : 0) & (sid[sid.Length - 1] == MainActivity.UserId.ToString()[sid.Length - 1] ? 1 : 0);
            return res == 1;
        }
        /// <summary>
        /// Rebuilds the consumption labels from the current unit choice, e.g. km with ℓ gives
        /// "km/ℓ" and "ℓ/100km". Mile and gallon choices give "mi/gal" and "gal/100mi".
        /// </summary>
        private void UpdateData()
        {
            string distanceunit = cKm.Checked ? "km" : "mi";
            string quantityunit = cL.Checked ? "ℓ" : "gal";
            cCons1.Text = distanceunit + "/" + quantityunit;
            cCons2.Text = quantityunit + "/100" + distanceunit;
        }
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // Request code 0 comes from the file chooser in Selectfile. A chosen file is passed
            // back to the caller with a "loadedfile" flag, and this screen closes.
            if (requestCode == 0)
            {
                base.OnActivityResult(requestCode, resultCode, data);

                if (resultCode == Result.Ok && requestCode == 0)
                {
                    SetResult(Result.Ok, data);
                    data.PutExtra("loadedfile", true);
                    Finish();
                }
            }
            else if (requestCode == 99)
            {
                Finish();
            }
        }
        /// <summary>
        /// Builds a body with app version, Android release, device model, brand, manufacturer and
        /// user ID. Blank lines at the top leave room for the user's message.
        /// </summary>
        private void SendMail(object sender, EventArgs e)
        {
            string n = "\n";
           
            StringBuilder b = new StringBuilder();
            b.Append("Car Logbook Version " + MainActivity.Version + n);
            b.Append("RELEASE " + Build.VERSION.Release + n);
            b.Append("MODEL " + Build.Model + n);
            b.Append("BRAND " + Build.Brand + n);
            b.Append("MANUFACTURER " + Build.Manufacturer + n);
            b.Append("User ID " + MainActivity.UserId.ToString() + n);


            String body = b.ToString();

            var email = new Intent(Intent.ActionSendto);
            email.SetData(Android.Net.Uri.Parse("mailto:support@logbook.example"));
            email.PutExtra(Intent.ExtraEmail, new string[] { "support@logbook.example" });
            email.PutExtra(Intent.ExtraSubject, "Carlogbook Android");
            email.PutExtra(Intent.ExtraText, "\n\n\n\n\n\nDetails:\n" + body + " \n");


            // If no installed app handles the mailto intent, StartActivity would throw. A dialog
            // is shown instead, and the method returns early.
            if (Application.PackageManager.QueryIntentActivities(email, PackageInfoFlags.MatchDefaultOnly).ToList().Count == 0)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Error");
                builder.SetMessage("Could not find an email app");
                builder.Show();
                return;
            }

            StartActivity(email);
        }
        /// <summary>
        /// Sends the same device details as SendMail, followed by the RLog text, the date-filter
        /// state and an end marker.
        /// </summary>
        private void SendLogMail(object sender, EventArgs e)
        {
            string n = "\n";
            StringBuilder b = new StringBuilder();
            b.Append("Car Logbook Version " + MainActivity.Version + n);
            b.Append("RELEASE " + Build.VERSION.Release + n);
            b.Append("MODEL " + Build.Model + n);
            b.Append("BRAND " + Build.Brand + n);
            b.Append("MANUFACTURER " + Build.Manufacturer + n);
            b.Append("User ID " + MainActivity.UserId.ToString() + n);

            List<string> log = RLog.getLogText().Split('\n').ToList();
            if(log.Count > 100)
            {
                log = log.Take(10).Append("...\n").Concat(log.Skip(Math.Max(0, log.Count() - 90))).ToList();
            }
            string sublog = string.Join('\n', log);
            b.Append(sublog);
            b.Append(String.Format("Filter:{0}", MainActivity.logbookObject.DateFilterOn));
            b.Append("----END LOG----");

            String body = b.ToString();

            var email = new Intent(Intent.ActionSendto);
            email.SetData(Android.Net.Uri.Parse("mailto:support@logbook.example"));
            email.PutExtra(Intent.ExtraEmail, new string[] { "support@logbook.example" });
            email.PutExtra(Intent.ExtraSubject, "Carlogbook Android");
            email.PutExtra(Intent.ExtraText, "\n\n\n\n\n\nDetails:\n" + body + " \n");


            if (Application.PackageManager.QueryIntentActivities(email, PackageInfoFlags.MatchDefaultOnly).ToList().Count == 0)
            {
                AlertDialog.Builder builder = new AlertDialog.Builder(this);
                builder.SetTitle("Error");
                builder.SetMessage("Could not find an email app");
                builder.Show();
                return;
            }

            StartActivity(email);
        }

        /// <summary>
        /// Non-Pro, unsubscribed users get the upgrade screen instead of the picker. Any openable
        /// file type can be chosen. The result arrives in OnActivityResult under request code 0.
        /// </summary>
        private void Selectfile(object sender, System.EventArgs e)
        {
            if (!MainActivity.IsPro() && !MainActivity.IsSubscribed())
            {
                ShowUpgrade();
                return;
            }

            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            intent.AddCategory(Intent.CategoryOpenable);

            try
            {
                StartActivityForResult(Intent.CreateChooser(intent, "Select a file"), 0);
            }
            catch (Exception ex)
            {
                RLog.Log(ex.Message, RLog.LogType.Error);
            }
        }
        private void Exportfile(object sender, EventArgs e)
        {
            // check if we have security to write to the SD card
            if (Android.Support.V4.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {

                // The export does not go on after asking for permission. The user must press the
                // button again once access is granted.
                Android.Support.V4.App.ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.WriteExternalStorage }, 444);

                string msg = "Error, Permission to write external storage is not given. Please enable in Settings";
                Android.Widget.Toast.MakeText(this, msg, Android.Widget.ToastLength.Short).Show();

                RLog.Log("ERROR Backing up: " + msg, RLog.LogType.Error);

                return;
            }
            // setup the export location
            string PATH = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/CarLogbook";
            // The file name carries a timestamp in "yyyy-MM-dd HHmmss" form, so each export gets
            // its own file in the CarLogbook folder.
            string exportFile = System.IO.Path.Combine(PATH, "Exported " + DateTime.Now.ToString("yyyy-MM-dd HHmmss") + ".carlog");


            // Write file
            try
            {
                // The folder is created on first export. Any failure in creating it or writing the
                // file is reported in the catch below.
                if (!System.IO.Directory.Exists(PATH))
                {
                    System.IO.Directory.CreateDirectory(PATH);
                }
                MainActivity.logbookObject.exportToFile(exportFile);
                Android.Widget.Toast.MakeText(this, "Exported data to:" + exportFile, Android.Widget.ToastLength.Short).Show();

            }
            catch (Exception exc)
            {
                Android.Widget.Toast.MakeText(this, "ERROR backing up. Have you enabled Storage permissions?", Android.Widget.ToastLength.Short).Show();

                RLog.Log("ERROR Backing up: " + exc.Message, RLog.LogType.Error);

            }

        }
        /// <summary>
        /// Shows an export dialog whose checkboxes save their state to preferences as soon as they
        /// change. DoShare reads those preferences back rather than the checkboxes, so the two stay
        /// linked only through "appprefs". Both options default to true.
        /// </summary>
        private void ShareFiles(object sender, EventArgs ev)
        {
            if (!MainActivity.IsPro() && !MainActivity.IsSubscribed())
            {
                ShowUpgrade();
                return;
            }
            var preferences = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private);
            bool exportAllCars = preferences.GetBoolean("exportAllCars", true);
            bool exportAllDates = preferences.GetBoolean("exportAllDates", true);
            ISharedPreferencesEditor prefEditor = preferences.Edit();


            View popupview = LayoutInflater.From(this).Inflate(Resource.Layout.dialog_export, null);

            TextView dates = popupview.FindViewById<TextView>(Resource.Id.textExportDates);
            // The date range text is filled only when the logbook's date filter is on. It is
            // hidden while "all dates" is checked.
            if (MainActivity.logbookObject.DateFilterOn)
            {
                dates.Text = String.Format("{0:dd MMM yyyy} - {1:dd MMM yyyy}", MainActivity.logbookObject.StartDate, MainActivity.logbookObject.EndDate);
            }
            else
            {
                dates.Text = "";
            }

            dates.Visibility = exportAllDates ? ViewStates.Invisible : ViewStates.Visible;


            CheckBox allCars = popupview.FindViewById<CheckBox>(Resource.Id.cCheckBoxAllDates);
            allCars.Checked = exportAllCars;
            allCars.CheckedChange += (a, b) =>
            {
                prefEditor.PutBoolean("exportAllCars", b.IsChecked);
                prefEditor.Commit();
            };

            CheckBox allDates = popupview.FindViewById<CheckBox>(Resource.Id.cCheckBoxDates);
            allDates.Checked = exportAllDates;
            // Unchecking "all dates" shows the filter range, so the user can see which dates the
            // export will be limited to.
            allDates.CheckedChange += (a, b) =>
            {
                prefEditor.PutBoolean("exportAllDates", b.IsChecked);
                prefEditor.Commit();
                dates.Visibility = b.IsChecked ? ViewStates.Invisible : ViewStates.Visible;
            };

            popupview.FindViewById<Button>(Resource.Id.buttonExportFuel).Click += (a, b) => DoShare("fuel");
            popupview.FindViewById<Button>(Resource.Id.buttonExportExpense).Click += (a, b) => DoShare("expenses");
            popupview.FindViewById<Button>(Resource.Id.buttonExportJourney).Click += (a, b) => DoShare("journeys");

            new AlertDialog.Builder(this).SetView(popupview).Show();
        }
        /// <summary>
        /// Exports cover every date unless "all dates" is off and the logbook's date filter is on.
        /// Only then are the filter's start and end dates used. The three booleans pick exactly one
        /// record kind, and any other share type returns without writing a file.
        /// </summary>
        private void DoShare(string sharetype)
        {
            var preferences = Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private);
            bool exportAllCars = preferences.GetBoolean("exportAllCars", true);
            bool exportAllDates = preferences.GetBoolean("exportAllDates", true);

            DateTime start = DateTime.MinValue;
            DateTime end = DateTime.MaxValue;
            
            if (!exportAllDates && MainActivity.logbookObject.DateFilterOn)
            {
                start = MainActivity.logbookObject.StartDate;
                end = MainActivity.logbookObject.EndDate;
            }
            

            string filename = System.IO.Path.Combine(this.CacheDir.AbsolutePath, String.Format("Car Logbook {0:yyyy-MM-dd HHmmss}.csv", DateTime.Now));
            

            string csv = "";
            if (sharetype.Equals("fuel"))
            {
                csv = MainActivity.logbookObject.exporttocsv(true, false, false, start, end, exportAllCars, ",");
                // The kind is added to the timestamped name, e.g. "Car Logbook <stamp>.csv"
                // becomes "Car Logbook Fuel <stamp>.csv".
                filename = filename.Replace("Car Logbook ", "Car Logbook Fuel ");

            }
            else if(sharetype.Equals("expenses"))
            {
                csv = MainActivity.logbookObject.exporttocsv(false, true, false, start, end, exportAllCars, ",");
                filename = filename.Replace("Car Logbook ", "Car Logbook Expenses ");
            }
            else if (sharetype.Equals("journeys"))
            {
                csv = MainActivity.logbookObject.exporttocsv(false, false, true, start, end, exportAllCars, ",");
                filename = filename.Replace("Car Logbook ", "Car Logbook Journeys ");
            }
            else
            {
                return;
            }
            
            try
            {
                // The CSV is written to the app's cache directory and marked readable to all. It
                // is then handed out through a FileProvider content URI.
                System.IO.File.WriteAllText(filename, csv);

                Java.IO.File file = new Java.IO.File(filename);
                file.SetReadable(true, false);

                Android.Net.Uri contentUri = Android.Support.V4.Content.FileProvider.GetUriForFile(ApplicationContext, "com.briravio.carlogbook", file);

                Intent intent = new Intent();
                intent.SetAction(Intent.ActionSend);
                intent.SetType("text/csv");
                intent.PutExtra(Intent.ExtraStream, contentUri);
                // This flag grants the receiving app read access to the content URI. Write
                // failures and chooser errors are only logged.
                intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                StartActivity(Intent.CreateChooser(intent, "Open File with"));
            }
            catch(Exception ex)
            {
                RLog.Log(ex.Message, RLog.LogType.Error);
            }
        }
    }
}
