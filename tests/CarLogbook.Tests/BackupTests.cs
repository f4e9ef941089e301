/*
 * Tests the .carlog backup path and CSV sharing. Data is entered through the UI and exported from
 * settings into a file under Home. The file is then opened on a new Home, either by a view intent
 * at launch or through the Pro import picker. Counts and fields read from
 * MainActivity.logbookObject show what the file carried. The CSV tests follow the share chooser to
 * its inner send intent and read its stream to compare headers and columns.
 */
using System;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.StandIn;
using BriraVio.CarLogbook.Shared;
using Xunit;

namespace CarLogbook.Tests
{
    public class BackupTests : AppTest
    {
        /// <summary>
        /// The export toast carries the path after its fixed prefix. Back leaves settings so that
        /// later taps reach the main screen.
        /// </summary>
        string ExportThroughSettings()
        {
            Tap("imageButtonSettings");
            Tap("buttonExport");
            var toast = AndroidHost.Toasts.Last();
            Assert.StartsWith("Exported data to:", toast);
            AndroidHost.Back();
            return toast.Substring("Exported data to:".Length);
        }

        /// <summary>
        /// Imitates opening a backup from outside the app: a view intent with a file URI and the
        /// app's .carlog type.
        /// </summary>
        static Intent OpenWith(string path)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("file://" + path));
            intent.SetType("application/carlog");
            return intent;
        }

        /// <summary>
        /// Sums cars, fuel stops, expenses and journeys across every date, so the date filter and
        /// the car choice don't affect the count.
        /// </summary>
        static int RecordCount(CarLogbook logbook) => logbook.GetCars().Count + logbook.GetAllFuelDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Count
            + logbook.GetAllExpenseDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Count + logbook.getAllJourneyDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Count;

        [Fact]
        public void ExportedBackupOpensOnAFreshHomeOnce()
        {
            Start();
            AddFuel(DateTime.Now.AddDays(-3), "1000", "40", "800");
            AddJourney("Home", "Work", "1000", "1040", "0,5", true);
            Tap("buttonExpenses");
            Tap("imageButtonAdd");
            Type("autoCompleteTextViewType", "Tax");
            // A Tax expense with only a date reminder 20 days ahead; its reminder date must
            // survive the round trip.
            Tap("buttonDateReminder");
            PickDate(DateTime.Now.AddDays(20));
            Tap("ImageButtonSave");
            Tap("buttonCar");
            Tap("imageButtonAdd");
            // Saving the new car unchanged names it Car 2 and selects it, so the Wash expense goes
            // to Car 2.
            Tap("savecar");
            AddExpense("Wash", "Garage", "10", "5");
            var reminder = MainActivity.logbookObject.GetAllExpenseDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Single(s => s.Type == "Tax").ReminderDate;
            var path = ExportThroughSettings();
            Assert.StartsWith(Path.Combine(Home, ""), path);
            Assert.Matches(@"Exported \d{4}-\d\d-\d\d \d{6}\.carlog$", path);
            Assert.StartsWith("Car Logbook data", File.ReadAllText(path));

            // A new Home is an empty install, and the backup reaches it only through the launch
            // intent.
            Home = NewHome();
            Start(OpenWith(path));
            var logbook = MainActivity.logbookObject;
            Assert.Equal(new[] { "My Car", "Car 2" }, logbook.GetCars().Select(s => s.Carname));
            // 2 cars + 1 fuel stop + 2 expenses + 1 journey = 6.
            Assert.Equal(6, RecordCount(logbook));
            Assert.Equal(reminder, logbook.GetAllExpenseDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Single(s => s.Type == "Tax").ReminderDate);
            Assert.True(logbook.getAllJourneyDataBetweenDates(DateTime.MinValue, DateTime.MaxValue).Single().IsPrivate);
            // Opening the same file again on this Home must not add duplicates, so the count stays
            // 6.
            Start(OpenWith(path));
            Assert.Equal(6, RecordCount(MainActivity.logbookObject));
        }

        [Fact]
        public void ProImportLoadsABackupAndRefusesOtherFiles()
        {
            Start();
            AddExpense("Wash", "Garage", "10", "5");
            var path = ExportThroughSettings();
            // A file that is not a backup, written in the old Home and offered to import below.
            var other = Path.Combine(Home, "notes.txt");
            File.WriteAllText(other, "hello");

            Home = NewHome();
            // MakeProThroughRestore starts on the new Home, so the import lands in an empty
            // logbook.
            MakeProThroughRestore();
            Tap("imageButtonSettings");
            Tap("buttonImport");
            // AnswerOutside hands this result to the picker that the import button opened outside
            // the app.
            AndroidHost.AnswerOutside(Result.Ok, new Intent(Intent.ActionView, Android.Net.Uri.Parse("file://" + path)));
            Assert.Contains("File loaded successfully", AndroidHost.Toasts);
            Assert.Null(OpenDialog);
            Tap("buttonExpenses");
            Assert.Contains("Wash", Row(0));
            Tap("imageButtonSettings");
            Tap("buttonImport");
            AndroidHost.AnswerOutside(Result.Ok, new Intent(Intent.ActionView, Android.Net.Uri.Parse("file://" + other)));
            // The refusal toast quotes the file URI as it was given.
            Assert.Contains($"File 'file://{other}' does not look like a '.carlog' file", AndroidHost.Toasts);
        }

        /// <summary>
        /// The button opens a chooser whose wrapped send intent carries the CSV as a stream. The
        /// helper reads that stream through the content resolver and splits it into lines, dropping
        /// empty ones.
        /// </summary>
        static string[] SharedCsv(string button)
        {
            Tap(button);
            var chooser = AndroidHost.OutsideIntents.Last();
            var send = (Intent)chooser.GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal("text/csv", send.Type);
            using (var reader = new StreamReader(Application.Context.ContentResolver.OpenInputStream((Android.Net.Uri)send.GetParcelableExtra(Intent.ExtraStream))))
            {
                return reader.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void CsvSharingPutsEachTitleOverItsColumn()
        {
            MakeProThroughRestore();
            AddExpense("Tax", "Office", "10", "5");
            AddJourney("Home", "Work", "1000", "1040", "0,5");
            Tap("buttonCar");
            Tap("imageButtonAdd");
            Tap("savecar");
            AddExpense("Wash", "Garage", "20", "7");
            Tap("imageButtonSettings");
            Tap("buttonEmail");
            // One header plus one line per expense of both cars gives 3 lines of 12 comma fields
            // each, with the type in field 1.
            var expenses = SharedCsv("buttonExportExpense");
            Assert.Equal(Expense.PrintableHeader().Replace('\t', ','), expenses[0]);
            Assert.Equal(3, expenses.Length);
            Assert.All(expenses, line => Assert.Equal(12, line.Split(',').Length));
            Assert.Equal("Tax", expenses.Single(s => s.StartsWith("My Car")).Split(',')[1]);
            var journeys = SharedCsv("buttonExportJourney");
            // Journey columns are found by header name, so the distance 1,040 − 1,000 = 40 is read
            // under the distance title.
            Assert.Equal("enddate", journeys[0].Split(',')[2]);
            Assert.Equal(journeys[0].Split(',').Length, journeys[1].Split(',').Length);
            Assert.Equal("40", journeys[1].Split(',')[Array.IndexOf(journeys[0].Split(','), "distance")]);
            // After tapping the all-dates box, only the current car's rows are exported, so the
            // sole row left is Car 2's Wash.
            Tap("cCheckBoxAllDates");
            Assert.Equal(new[] { "Car 2" }, SharedCsv("buttonExportExpense").Skip(1).Select(s => s.Split(',')[0]));
        }
    }
}
