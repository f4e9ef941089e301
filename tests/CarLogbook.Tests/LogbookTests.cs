/*
 * Tests the logbook screens through the UI. This covers car creation, selection, renaming and
 * deletion; expense and journey entry with edits and deletes; and the date filter. It also covers
 * odometer and date reminders, the graphs built from expenses and journeys, and the record limit
 * that sends a free user to Upgrade. Results are read from the views and from
 * MainActivity.logbookObject, and a second Start on the same Home checks what was stored.
 */
using System;
using System.Linq;
using Android.StandIn;
using BriraVio.CarLogbook.Shared;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;
using Xunit;

namespace CarLogbook.Tests
{
    public class LogbookTests : AppTest
    {
        [Fact]
        public void FirstStartMakesMyCarAndALaterStartSelectsTheCarUsedLast()
        {
            Start();
            Assert.Equal(new[] { "My Car" }, MainActivity.logbookObject.GetCars().Select(s => s.Carname));
            Tap("buttonCar");
            Tap("imageButtonAdd");
            // A new car is offered the name Car 2 and, once saved, becomes the selected car; a
            // restart keeps that choice.
            Assert.Equal("Car 2", Text("ecnamet"));
            Tap("savecar");
            Assert.Equal("Car 2", Text("buttonCar"));
            Start();
            Assert.Equal("Car 2", Text("buttonCar"));
            Assert.Equal(2, MainActivity.logbookObject.GetCars().Count);
        }

        [Fact]
        public void ExpensesAreAddedEditedAndDeleted()
        {
            Start();
            AddExpense("Service", "Garage", "1000", "1234,40", "oil", DateTime.Now.AddDays(-2));
            AddExpense("Tyres", "Shop", "1200", "300", "", DateTime.Now.AddDays(-1));
            Assert.Equal(2, Rows("listViewExpense"));
            // Rows are newest first, so Tyres, a day old, comes before Service.
            Assert.Contains("Tyres", Row(0));
            Assert.Contains("R 1,234.40 Garage 1,000 km | oil", Row(1));
            Assert.Equal("2", Text("textViewNoOfExpenses"));
            // 1,234.40 + 300 shown rounded as 1,534; after the edit, 1,000 + 300 = 1,300.
            Assert.Equal("1,534", Text("textViewTotalCostExpenses"));
            AndroidHost.Item("listViewExpense", 1);
            // The cost typed as 1234,40 comes back in the edit field as 1234.4.
            Assert.Equal("1234.4", Text("editTextCost"));
            Type("editTextCost", "1000");
            Tap("ImageButtonSave");
            Assert.Equal("1,300", Text("textViewTotalCostExpenses"));
            // Row 0 is Tyres, deleted after the Yes.
            AndroidHost.Item("listViewExpense", 0);
            Tap("imageButtonDelete");
            Press("Yes");
            // An expense with empty odometer and cost still saves, and its cost is stored as 0.
            AddExpense("Wash", "", "", "");
            Start();
            Tap("buttonExpenses");
            Assert.Equal(new[] { "Wash", "Service" }, MainActivity.logbookObject.GetCurrentExpenseData().Select(s => s.Type));
            Assert.Equal(new[] { 0, 1000.0 }, MainActivity.logbookObject.GetCurrentExpenseData().Select(s => s.Cost));
        }

        [Fact]
        public void JourneysFillTheirDistanceAndFilterByPrivateOrWork()
        {
            Start();
            AddJourney("Home", "Work", "1000", "1040", "0,5");
            AddJourney("Work", "Shop", "1040", "1050", "0", true);
            Assert.Equal(2, Rows("listViewJourneys"));
            // The claim is distance times rate, 40 × 0.5 = 20. Row 1 is the older Home to Work
            // trip, and row 0 is the private one.
            Assert.Contains("Claim: R 20.00", Row(1));
            Assert.Contains("(Private)", Row(0));
            Assert.Equal("20", Text("textViewTripClaimAmount"));
            // Private shows only the 10 km trip, and Work only the 40 km one.
            Tap("radioButtonPrivate");
            Assert.Equal(1, Rows("listViewJourneys"));
            Assert.Equal("10", Text("textViewTripDistance"));
            Tap("radioButtonWork");
            Assert.Equal("40", Text("textViewTripDistance"));
            Tap("radioButtonAll");
            Assert.Equal("2", Text("textViewNoOfTrips"));
            Tap("imageButtonAdd");
            Type("editjourneyDeparture", "Home");
            Type("editjourneyDestination", "Work");
            Type("editjourneyOdoStart", "1050");
            Type("editjourneyDetails", "again");
            // This is the same route as the first journey, so its 40 km is filled in and the end
            // follows as 1,050 + 40 = 1,090. This journey is never saved.
            Assert.Equal("40", Text("editjourneyDistance"));
            Assert.Equal("1090", Text("editjourneyOdoEnd"));
        }

        [Fact]
        public void CarsAreAddedRenamedSwitchedAndDeleted()
        {
            Start();
            Tap("buttonCar");
            Tap("imageButtonAdd");
            Type("ecnamet", "My Car");
            Tap("savecar");
            // A new car may not take a name another car already has.
            Assert.Contains("A car with this name already exists, please choose a new name", AndroidHost.Toasts);
            AndroidHost.Back();
            // Back leaves the editor, and clearing the toasts lets the later check see only the
            // second refusal.
            AndroidHost.Toasts.Clear();
            AddExpense("Mine", "", "1", "1");
            Tap("buttonCar");
            Tap("imageButtonAdd");
            Tap("savecar");
            AddExpense("Theirs", "", "1", "1");
            Tap("buttonCar");
            // The second row's button opens that car's editor. There, renaming to a taken name is
            // refused and Van is accepted.
            Tap("buttonDeleteSingleRecord", 1);
            Type("ecnamet", "My Car");
            Tap("savecar");
            Assert.Contains("A car with this name already exists, please choose a new name", AndroidHost.Toasts);
            Type("ecnamet", "Van");
            Tap("savecar");
            Assert.Equal("Van", Text("buttonCar"));
            Tap("buttonExpenses");
            Assert.Contains("Theirs", Row(0));
            // imageButtonLeft moves to the other car, whose expense list holds only its own
            // record.
            Tap("imageButtonLeft");
            Assert.Equal("My Car", Text("buttonCar"));
            Assert.Equal(1, Rows("listViewExpense"));
            Assert.Contains("Mine", Row(0));
            Start();
            Tap("buttonCar");
            Tap("buttonDeleteSingleRecord", 1);
            // Deleting Van after the Yes selects My Car, and the restart shows that Van's expense
            // Theirs went with it.
            Tap("deletecar");
            Press("Yes");
            Assert.Equal("My Car", Text("buttonCar"));
            Start();
            Assert.Equal(new[] { "My Car" }, MainActivity.logbookObject.GetCars().Select(s => s.Carname));
            Assert.Equal(new[] { "Mine" }, MainActivity.logbookObject.GetAllExpenseDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Select(s => s.Type));
        }

        [Fact]
        public void DateFilterHidesRecordsOutsideItsRange()
        {
            Start();
            // Old is two years back, outside the default twelve-month range switched on below.
            AddExpense("Old", "", "1", "1", "", DateTime.Now.AddYears(-2));
            AddExpense("New", "", "2", "1");
            Tap("toggleButtonDateOnOff");
            Assert.Equal(DateTime.Today.AddMonths(-12), MainActivity.logbookObject.StartDate);
            Assert.Equal("(1 hidden)", Text("textViewFilteredOut"));
            Assert.Equal(1, Rows("listViewExpense"));
            // Two pickers set the range from three years ago to one year ago, leaving only Old,
            // two years back.
            Tap("buttonDateFilter");
            ((Android.App.DatePickerDialog)OpenDialog).SetDate(DateTime.Today.AddYears(-3));
            ((Android.App.DatePickerDialog)OpenDialog).SetDate(DateTime.Today.AddYears(-1));
            AndroidHost.RunPending();
            Assert.Equal(1, Rows("listViewExpense"));
            Assert.Contains("Old", Row(0));
            // Switching the filter off shows both expenses again and clears the flag.
            Tap("toggleButtonDateOnOff");
            Assert.Equal(2, Rows("listViewExpense"));
            Assert.False(MainActivity.logbookObject.DateFilterOn);
        }

        [Fact]
        public void RemindersArePostedByOdometerOnceAndByDateAtStart()
        {
            Start();
            Tap("buttonExpenses");
            Tap("imageButtonAdd");
            Type("autoCompleteTextViewType", "Service");
            Type("editTextOdometer", "1000");
            // A reminder at 5,000 km for My Car, which is the selected car at this point.
            Type("editTextOdometerReminder", "5000");
            Tap("ImageButtonSave");
            Tap("buttonCar");
            Tap("imageButtonAdd");
            Tap("savecar");
            // Car 2's journey passes 5,000 km but raises nothing, because the reminder belongs to
            // My Car.
            AddJourney("Depot", "Site", "9000", "9100");
            Assert.Empty(AndroidHost.Notifications);
            Tap("imageButtonLeft");
            // Back on My Car, reaching 5,010 km posts the reminder.
            AddJourney("Home", "Away", "4990", "5010");
            Assert.Equal("Expense Reminder: 5000km - Service", AndroidHost.Notifications[1].Text);
            AndroidHost.Notifications.Clear();
            // Passing 5,000 km again posts nothing, so the odometer reminder fires only once.
            AddJourney("Away", "Home", "5010", "5030");
            Assert.Empty(AndroidHost.Notifications);
            Tap("buttonExpenses");
            Tap("imageButtonAdd");
            Type("autoCompleteTextViewType", "Tax");
            Type("autoCompleteTextViewLocation", "Office");
            Tap("buttonDateReminder");
            PickDate(DateTime.Now.AddDays(3));
            Tap("ImageButtonSave");
            // A date reminder three days ahead is posted at start, with type and location as its
            // text.
            Start();
            Assert.Equal("Tax - Office", AndroidHost.Notifications.Values.Single().Text);
        }

        [Fact]
        public void GraphsAreBuiltFromExpensesAndJourneys()
        {
            Start();
            // Fixed dates put the two Service costs in January and Tyres in February.
            AddExpense("Service", "", "1", "100", "", new DateTime(2025, 1, 5, 10, 0, 0));
            AddExpense("Service", "", "2", "50", "", new DateTime(2025, 1, 20, 10, 0, 0));
            AddExpense("Tyres", "", "3", "200", "", new DateTime(2025, 2, 5, 10, 0, 0));
            Tap("imageButtonGraphs");
            var plot = (PlotView)Find("graph");
            var pie = (PieSeries)plot.Model.Series.Single();
            // There is one pie slice per type: Service 100 + 50 = 150, and Tyres 200.
            Assert.Equal(new[] { 150.0, 200.0 }, pie.Slices.OrderBy(s => s.Label).Select(s => s.Value));
            Tap("next");
            Assert.Equal("Expense Cost (R)", plot.Model.Title);
            // There is one point per expense before grouping; grouped by month they become 150 and
            // 200.
            Assert.Equal(3, ((LineSeries)plot.Model.Series[0]).Points.Count);
            Tap("month");
            Assert.Equal(new[] { 150.0, 200.0 }, ((LineSeries)plot.Model.Series[0]).Points.Select(p => p.Y));
            Tap("prev");
            Assert.Equal("Expenses", plot.Model.Title);
            // After leaving the graphs, AddJourney makes the journey tab current, so the graphs
            // then open on journey distance.
            Tap("back");
            AddJourney("A", "B", "10", "40");
            Tap("imageButtonGraphs");
            Assert.Equal("Journey Distance (km)", ((PlotView)Find("graph")).Model.Title);
        }

        [Fact]
        public void TheSixteenthRecordOfTheFreeVersionOpensTheUpgrade()
        {
            Start();
            // Fifteen expenses are written straight to the logbook and its database, without going
            // through the form.
            for (var i = 0; i < 15; i++)
            {
                var expense = new Expense("My Car", "t", "", "", i, 1, DateTime.Now, DateTime.Now, 0, "", -1, Guid.NewGuid(), DateTime.UtcNow);
                MainActivity.logbookObject.AddExpense(expense);
                MainActivity.logbookObject.UpdateDB(expense);
            }
            // With My Car this makes 1 + 15 + 1 = 17 records, the count DbInfo reports, and the
            // journey is still accepted.
            AddJourney("A", "B", "1", "2");
            Assert.IsType<MainActivity>(Top);
            Tap("buttonExpenses");
            // The next add sends the user to Upgrade with the record limit toast.
            Tap("imageButtonAdd");
            Assert.IsType<Upgrade>(Top);
            Assert.Contains(AndroidHost.Toasts, s => s.StartsWith("You have reached the maximumn number of records"));
            Assert.Matches("^filesize:[1-9][0-9]* record count:17$", MainActivity.DbInfo());
        }
    }
}
