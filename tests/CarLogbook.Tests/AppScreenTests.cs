/*
 * Checks the screens reached from the main activity: tab switching, settings defaults, unit
 * choices that persist, the billing upgrade and restore paths, mail intents, Pro-only import and
 * CSV sharing, and the rating prompt driven by the launch count. Each test works through the
 * AppTest helpers, which tap and type by view id on AndroidHost. The tests then read the texts,
 * dialogs, toasts and outside intents that AndroidHost recorded. A second Start keeps the same
 * Home, so it acts as a restart that keeps stored data and preferences.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.StandIn;
using Xunit;

namespace CarLogbook.Tests
{
    public class AppScreenTests : AppTest
    {
        [Fact]
        public void StartShowsTheFuelScreenAndEveryTabComesBack()
        {
            Start();
            Assert.Equal("My Car", Text("buttonCar"));
            Assert.NotNull(Find("listViewFuel"));
            Assert.Equal("0", Text("textViewNoOfRecords"));
            Assert.Equal("km", Text("labelDistanceUnit"));
            Tap("buttonExpenses");
            Assert.NotNull(Find("listViewExpense"));
            Tap("buttonJourneys");
            Assert.NotNull(Find("listViewJourneys"));
            Tap("buttonCar");
            Assert.Equal("My Car", Text("textViewListRecord"));
            Tap("imageButtonSettings");
            Assert.IsType<SettingsView>(Top);
            Assert.True(Checked("radioKm"));
            Assert.True(Checked("radioLt"));
            Assert.Equal("R", Text("textCurrencySymbol"));
            Assert.Equal(MainActivity.UserId.ToString(), Text("tId"));
            Assert.Equal("v1.0", Text("labelVersion"));
            // The car tab was the last one opened, so after Back from settings the main activity
            // is still showing the car list.
            AndroidHost.Back();
            Assert.IsType<MainActivity>(Top);
            Assert.NotNull(Find("listViewMyCars"));
        }

        [Fact]
        public void ChosenUnitsShowOnTheFuelScreenAndLastAfterRestart()
        {
            Start();
            Tap("imageButtonSettings");
            Tap("radioMi");
            Tap("radioGal");
            Type("textCurrencySymbol", "$");
            // With miles and gallons picked, the consumption choice label changes at once, before
            // leaving settings.
            Assert.Equal("mi/gal", Text("radioCons1"));
            AndroidHost.Back();
            Assert.Equal("mi", Text("labelDistanceUnit"));
            Assert.Equal("gal", Text("labelQuantityUnit"));
            Assert.Equal("$", Text("labelConsumptionUnit"));
            var user = MainActivity.UserId;
            // Start reuses Home, so this restart reads back the units, currency and user id saved
            // before it.
            Start();
            Assert.Equal("mi", Text("labelDistanceUnit"));
            Assert.Equal("$/gal", Text("textViewPriceUnit"));
            Assert.Equal(user, MainActivity.UserId);
        }

        [Fact]
        public void UpgradeAndRestoreFindNothingPaid()
        {
            Start();
            Tap("imageButtonSettings");
            Tap("buttonUpgrade");
            Assert.IsType<Upgrade>(Top);
            // The billing stub answers any purchase with null, so the app reports a failure. With
            // Owned empty, Restore finds nothing and the user stays free.
            Tap("Upgrade");
            Assert.StartsWith("Item could not be purchased at this time", OpenDialog.Message);
            OpenDialog.Dismiss();
            Tap("Restore");
            Assert.Equal("No purchases found to restore.", OpenDialog.Message);
            Assert.False(MainActivity.IsPro());
        }

        [Fact]
        public void ContactAndSendLogLeaveAsMail()
        {
            Start();
            Tap("imageButtonSettings");
            Tap("buttonContact");
            // Last() takes the newest intent sent outside the app, here the mail built by Contact.
            var mail = AndroidHost.OutsideIntents.Last();
            Assert.Equal(Intent.ActionSendto, mail.Action);
            Assert.Equal("mailto:support@logbook.example", mail.Data.ToString());
            Assert.Contains("Car Logbook Version 1.0", mail.GetStringExtra(Intent.ExtraText));
            Assert.Contains("User ID " + MainActivity.UserId, mail.GetStringExtra(Intent.ExtraText));
            Tap("buttonSendLog");
            var log = AndroidHost.OutsideIntents.Last().GetStringExtra(Intent.ExtraText);
            Assert.Contains("Starting version 1.0", log);
            Assert.Contains("----END LOG----", log);
        }

        [Fact]
        public void ImportAndCsvSharingStayBehindThePro()
        {
            Start();
            Tap("imageButtonSettings");
            // A free user gets a toast and is sent to the Upgrade screen instead of a file picker.
            Tap("buttonImport");
            Assert.Contains("For import and export functionality, please upgrade to Pro.", AndroidHost.Toasts);
            Assert.IsType<Upgrade>(Top);
            AndroidHost.Back();
            Assert.IsType<MainActivity>(Top);
            Tap("imageButtonSettings");
            Tap("buttonEmail");
            Assert.IsType<Upgrade>(Top);
            // No CSV share intent has left the app, because the free user was stopped at Upgrade.
            Assert.Empty(AndroidHost.OutsideIntents);
        }

        /// <summary>
        /// Writes the launch counter straight into the app's preferences file, which survives the
        /// next Start because Home is kept.
        /// </summary>
        static void SetLaunchCount(int count)
        {
            Application.Context.GetSharedPreferences("appprefs", FileCreationMode.Private).Edit().PutInt("procount", count).Commit();
        }

        [Fact]
        public void RatingIsAskedOfProUsersEveryTenthStartUntilRated()
        {
            // The first Start creates the home data before the counter is written into it.
            Start();
            SetLaunchCount(9);
            Start();
            // A free user is not asked to rate, even on this tenth start.
            Assert.Null(OpenDialog);
            MakeProThroughRestore();
            Assert.True(MainActivity.IsPro());
            // MakeProThroughRestore starts the app again, so the counter is put back to 9 before
            // the start that should ask.
            SetLaunchCount(9);
            Start();
            Assert.Equal("Rate Car Logbook", OpenDialog.Title);
            Tap("ratenow");
            Assert.Equal("market://details?id=com.briravio.carlogbook", AndroidHost.OutsideIntents.Last().Data.ToString());
            // After Rate now, the next tenth start, at count 19, asks nothing.
            SetLaunchCount(19);
            Start();
            Assert.Null(OpenDialog);
        }

        [Fact]
        public void NeverStopsTheRatingQuestion()
        {
            MakeProThroughRestore();
            SetLaunchCount(19);
            // At count 19 this start is a tenth one and asks. Never answers it, and the start at
            // count 29 asks no more.
            Start();
            Tap("neverrate");
            Assert.Null(OpenDialog);
            SetLaunchCount(29);
            Start();
            Assert.Null(OpenDialog);
        }
    }
}
