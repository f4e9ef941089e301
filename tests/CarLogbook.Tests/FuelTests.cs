/*
 * Tests fuel stops end to end, starting from three full fills entered through the UI. The tests
 * then read back the list rows, totals, per-stop statistics and consumption unit toggle. They also
 * check partial fills, edits, deletes, odometer reminders, the date order check and the graphs.
 * Each stop's distance is its odometer minus the previous stop's, so 1,000, 1,500 and 2,050 km
 * give 0, 500 and 550 km. Every figure asserted below is built from those.
 */
using System;
using System.Linq;
using Android.StandIn;
using OxyPlot.Series;
using OxyPlot.Xamarin.Android;
using Xunit;

namespace CarLogbook.Tests
{
    public class FuelTests : AppTest
    {
        /// <summary>
        /// Forty days back at the current hour and minute with seconds dropped. The pickers set
        /// only date, hour and minute, so stops land exactly on Day0 plus whole days.
        /// </summary>
        static readonly DateTime Day0 = DateTime.Now.Date.AddHours(DateTime.Now.Hour).AddMinutes(DateTime.Now.Minute).AddDays(-40);

        void AddThreeStops()
        {
            Start();
            AddFuel(Day0, "1000", "40", "800,40");
            AddFuel(Day0.AddDays(10), "1500", "50", "1000");
            AddFuel(Day0.AddDays(25), "2050", "44", "880,00");
        }

        [Fact]
        public void FuelStopsFillTheirDistanceAndShowListAndStats()
        {
            AddThreeStops();
            Assert.Equal(3, Rows("listViewFuel"));
            // The list is newest first, and the first stop has no earlier one, so its distance is
            // 0.
            Assert.Equal(new[] { 550.0, 500, 0 }, MainActivity.logbookObject.GetCurrentFuelData().Select(s => s.Distance));
            // The newest stop, at Day0+25, is 15 days ago and 15 days after the previous one. It
            // shows 880/44 = 20.00 per litre and 550/44 = 12.50 km/ℓ.
            Assert.Matches(@"\(15 days ago, \+15 days\) 2,050 km \| 550 km  R 880.00  44 ℓ   \| 20.00 R/ℓ  12.50 km/ℓ", Row(0));
            Assert.Matches(@"\(\+10 days\) 1,500 km \| 500 km  R 1,000.00  50 ℓ   \| 20.00 R/ℓ  10.00 km/ℓ", Row(1));
            // The first stop shows only its price, 800.40/40 = 20.01, with no consumption.
            Assert.EndsWith("| 20.01 R/ℓ  ", Row(2));
            // Totals: 800.40 + 1,000 + 880 shown as 2,680; 40 + 50 + 44 = 134 ℓ; 500 + 550 = 1,050
            // km.
            Assert.Equal(new[] { "3", "2,680", "134", "1,050", "2,050" }, new[] { "textViewNoOfRecords", "textViewTotalAmount", "textViewTotalQuantity", "textViewTotalDistance", "textViewMaxOdometer2" }.Select(id => Text(id)));
            // Distance stats use only the two stops that have a distance, with an average of (550
            // + 500)/2 = 525.
            Assert.Equal(new[] { "550", "500", "525", "550" }, new[] { "Last", "Min", "Avg", "Max" }.Select(s => Text("textView" + s + "Distance")));
            // Quantity stats use all three stops: 134/3 ≈ 44.7, shown as 45.
            Assert.Equal(new[] { "44", "40", "45", "50" }, new[] { "Last", "Min", "Avg", "Max" }.Select(s => Text("textView" + s + "Quantity")));
            Assert.Equal(new[] { "20.00", "20.00", "20.00", "20.01" }, new[] { "Last", "Min", "Avg", "Max" }.Select(s => Text("textView" + s + "PricePerQty")));
            // The average is 1,050 km over the 94 ℓ of the two later stops, 11.17, not the mean of
            // 12.50 and 10.00.
            Assert.Equal(new[] { "12.50", "10.00", "11.17", "12.50" }, new[] { "Last", "Min", "Avg", "Max" }.Select(s => Text("textView" + s + "Consumption")));
            // These fields show cost per km: 880/550 = 1.60, 1,000/500 = 2.00, and 1,880/1,050 ≈
            // 1.79 for the average.
            Assert.Equal(new[] { "1.60", "1.60", "1.79", "2.00" }, new[] { "Last", "Min", "Avg", "Max" }.Select(s => Text("textView" + s + "DistPerCost")));
            // Tapping the unit label switches to litres per 100 km, giving 44/550 × 100 = 8.00.
            // The choice survives a restart, where the 1,500 km stop shows 50/500 × 100 = 10.00.
            AndroidHost.Tap("textView3");
            Assert.Equal("ℓ/100km", Text("textView3"));
            Assert.Equal("8.00", Text("textViewLastConsumption"));
            Start();
            Assert.Equal("ℓ/100km", Text("textView3"));
            Assert.Contains("10.00 ℓ/100km", Row(1));
        }

        [Fact]
        public void PartialFillsEditsDeletesAndRemindersFollowTheStops()
        {
            AddThreeStops();
            // A Service expense at 900 km, then edited to remind at 2,100 km, a reading the fuel
            // stop at 2,400 passes.
            AddExpense("Service", "", "900", "0");
            Tap("buttonExpenses");
            AndroidHost.Item("listViewExpense", 0);
            Type("editTextOdometerReminder", "2100");
            Tap("ImageButtonSave");
            AddFuel(Day0.AddDays(30), "2400", "20", "400", full: false);
            // A partial fill gets no consumption figure.
            Assert.DoesNotContain("km/ℓ", Row(0));
            Assert.Equal("Expense Reminder: 2100km - Service", AndroidHost.Notifications[1].Text);
            AndroidHost.Item("listViewFuel", 0);
            Assert.False(Checked("checkBoxFull"));
            Type("editTextOdometer", "2450");
            // Editing the odometer recomputes the distance from the previous stop: 2,450 − 2,050 =
            // 400.
            Assert.Equal("400", Text("editTextDistance"));
            Tap("ImageButtonSave");
            Assert.Equal("2,450", Text("textViewMaxOdometer2"));
            // Row 1 is the 2,050 km stop, deleted after the Yes.
            AndroidHost.Item("listViewFuel", 1);
            Tap("imageButtonDelete");
            Press("Yes");
            Start();
            Assert.Equal(new[] { 2450.0, 1500, 1000 }, MainActivity.logbookObject.GetCurrentFuelData().Select(s => s.Odometer));
            // 10.00 matches 500/50 of the 1,500 km stop, since the partial top stop gives no
            // consumption.
            Assert.Equal("10.00", Text("textViewLastConsumption"));
        }

        [Fact]
        public void AHigherOdometerWithAnEarlierDateRaisesTheDateError()
        {
            AddThreeStops();
            Assert.Null(OpenDialog);
            // Day0+5 falls between the first two stops, yet 3,000 km is above every earlier
            // reading, which raises the dialog.
            AddFuel(Day0.AddDays(5), "3000", "40", "800");
            Assert.Equal("Date Error", OpenDialog.Title);
            Assert.Contains("odometer 3,000km has date before a smaller odometer 2,050km", OpenDialog.Message);
        }

        [Fact]
        public void FuelGraphsAreBuiltFromTheStops()
        {
            AddThreeStops();
            Tap("imageButtonGraphs");
            var plot = (PlotView)Find("graph");
            // The query is lazy, so Assert.Equal below runs it, reading each title and then
            // tapping next, six times in all. Enumerating it again would tap six more times.
            var titles = Enumerable.Range(0, 6).Select(i => { var title = plot.Model.Title; Tap("next"); return title; });
            Assert.Equal(new[] { "Consumption (km/ℓ)", "Fuel Cost (R/ℓ)", "Fuel Cost (R/km)", "Distance Per tank (km)", "Quantity Per tank (ℓ)", "Distance Per day (km)" }, titles);
            // After six nexts the view is back on consumption. Past its first point it holds
            // 500/50 = 10 and 550/44 = 12.5.
            Assert.Equal(new[] { 10.0, 12.5 }, ((LineSeries)plot.Model.Series[0]).Points.Skip(1).Select(p => p.Y));
            // Prev wraps round to distance per day: 500 km over 10 days = 50, and 550 km over 15
            // days.
            Tap("prev");
            Tap("day");
            Assert.Equal(new[] { 50.0, 550.0 / 15 }, ((LineSeries)plot.Model.Series[0]).Points.Select(p => p.Y));
            Tap("year");
            // Grouped by year there is one point, or two when the 25 days cross a new year.
            Assert.Equal(new[] { Day0, Day0.AddDays(25) }.Select(s => s.Year).Distinct().Count(), ((LineSeries)plot.Model.Series[0]).Points.Count);
        }
    }
}
