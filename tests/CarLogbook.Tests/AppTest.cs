/*
 * Base class for the UI tests. Each instance gets a fresh folder under the temp path as Home and
 * resets the culture, the server address and the shared billing stub. It offers helpers that tap,
 * type and read views by id through AndroidHost. Start resets the host on the current Home and
 * launches MainActivity, so a second call on one Home is a restart over stored data, while
 * assigning NewHome() first gives an empty install. The Add helpers first switch to their tab,
 * then fill and save a record the way a user would.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace CarLogbook.Tests
{
    /// <summary>
    /// Drives the app through the Android stand-in as the example does, each test on a HOME of its own.
    /// </summary>
    public abstract class AppTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test starts on its own folder. Tests
        /// assign NewHome() to move to a clean one partway through.
        /// </summary>
        protected string Home = NewHome();

        protected static string NewHome() => Path.Combine(Path.GetTempPath(), "carlog-tests", Guid.NewGuid().ToString("N"));

        protected AppTest()
        {
            // Fixes number and date formatting, so texts compared in the tests, such as 2,050 or
            // 20.00, don't depend on the machine's locale.
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            // Points the app's server address at the local machine.
            Environment.SetEnvironmentVariable("CARLOG_SERVER_URL", "http://127.0.0.1:9");
            // CrossInAppBilling.Current is static and lives across tests, so a product owned in
            // one test would otherwise make the next one Pro.
            Plugin.InAppBilling.CrossInAppBilling.Current.Owned.Clear();
        }

        protected MainActivity Start(Intent intent = null)
        {
            // Reset on the same Home keeps the files and preferences written before, which is how
            // the tests restart the app.
            AndroidHost.Reset(Home);
            return AndroidHost.Launch<MainActivity>(intent);
        }

        protected static Activity Top => AndroidHost.Top;
        protected static Dialog OpenDialog => AndroidHost.OpenDialog;
        /// <summary>
        /// n picks among several views that share an id, such as list rows.
        /// </summary>
        protected static View Find(string id, int n = 0) => AndroidHost.Find(id, n);
        protected static string Text(string id, int n = 0) => ((TextView)Find(id, n)).Text;
        protected static bool Checked(string id) => ((CompoundButton)Find(id)).Checked;
        protected static void Tap(string id, int n = 0) => AndroidHost.Tap(id, n);
        protected static void Type(string id, string text) => AndroidHost.Type(id, text);
        /// <summary>
        /// RunPending lets the work queued by the button run before the test reads the screen.
        /// </summary>
        protected static void Press(string button) { OpenDialog.PressButton(button); AndroidHost.RunPending(); }
        protected static int Rows(string list) => ((ListView)Find(list)).Adapter.Count;
        /// <summary>
        /// Joins the three text lines of list row n as top | middle | bottom, the form the list
        /// assertions match against.
        /// </summary>
        protected static string Row(int n) => Text("textViewListRecordTop", n) + " | " + Text("textViewListRecord2", n) + " | " + Text("textViewListRecordBottom", n);

        protected void MakeProThroughRestore()
        {
            // Restore reads the purchases the stub holds, so adding the product to Owned first is
            // what makes the app Pro. The method also starts the app itself.
            Plugin.InAppBilling.CrossInAppBilling.Current.Owned.Add(new Plugin.InAppBilling.Abstractions.InAppBillingPurchase { ProductId = "carlogbookpro" });
            Start();
            Tap("imageButtonSettings");
            Tap("buttonUpgrade");
            Tap("Restore");
        }

        /// <summary>
        /// The date dialog opens the time dialog once its pending work runs, so the two are set in
        /// that order. Only hour and minute are set, never seconds.
        /// </summary>
        protected static void PickDate(DateTime date)
        {
            ((DatePickerDialog)OpenDialog).SetDate(date);
            AndroidHost.RunPending();
            ((TimePickerDialog)OpenDialog).SetTime(date.Hour, date.Minute);
            AndroidHost.RunPending();
        }

        protected static void AddExpense(string type, string location, string odometer, string cost, string details = "", DateTime? date = null)
        {
            Tap("buttonExpenses");
            Tap("imageButtonAdd");
            Type("autoCompleteTextViewType", type);
            Type("autoCompleteTextViewLocation", location);
            Type("editTextOdometer", odometer);
            Type("editTextCost", cost);
            Type("editTextDetails", details);
            if (date != null)
            {
                Tap("buttonDate");
                PickDate(date.Value);
            }
            Tap("ImageButtonSave");
        }

        protected static void AddJourney(string departure, string destination, string start, string end, string rate = "0", bool isPrivate = false)
        {
            Tap("buttonJourneys");
            Tap("imageButtonAdd");
            Type("editjourneyDeparture", departure);
            Type("editjourneyDestination", destination);
            Type("editjourneyOdoStart", start);
            Type("editjourneyOdoEnd", end);
            Type("editjourneyClaimRate", rate);
            // Tapping the business switch marks the journey private; journeys are work trips
            // otherwise.
            if (isPrivate)
                Tap("editjourneyBusiness");
            Tap("editjourneySaveButton");
        }

        protected static void AddFuel(DateTime date, string odometer, string quantity, string cost, bool full = true)
        {
            Tap("buttonFuel");
            Tap("imageButtonAdd");
            Tap("buttonDate");
            PickDate(date);
            Type("editTextOdometer", odometer);
            Type("editTextQuantity", quantity);
            Type("editTextCost", cost);
            // The full-tank box starts checked, so one tap records a partial fill.
            if (!full)
                Tap("checkBoxFull");
            Tap("ImageButtonSave");
        }
    }
}
