/*
 * Checks the shared logbook records (fuel, expense, journey and car) against their tab-separated
 * export and import, header titles, parse defaults, equality, consumption rules, row hashing and
 * the date and conversion helpers. Each record type exports itself as one line that is read back
 * through its FromString method with the matching header keys. Test parallelization is turned off
 * for the whole assembly, so these tests never run alongside the ones that start the app and set
 * process-wide environment variables.
 */
using System;
using System.Collections.Generic;
using BriraVio.CarLogbook.Shared;
using BriraVio.Extensions;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CarLogbook.Tests
{
    public class SharedRecordTests
    {
        /// <summary>
        /// Has no fractional seconds, so its StandardDate text parses back to an equal value.
        /// </summary>
        static readonly DateTime When = new DateTime(2026, 3, 4, 5, 6, 7);

        [Fact]
        public void RecordsRoundTripThroughTheirExportText()
        {
            var fuel = new Fuel("Van", When, 1500.5, 500, 40.25, false, 612.4, "Shell\tN1", "two\nlines", "img", true, 3, Guid.NewGuid(), When);
            // Export and re-import through the same header keys, so each column lands back in its
            // own field.
            var back = Fuel.FuelFromString(fuel.TsvStringForExport(), Fuel.HeaderKeys());
            Assert.True(back.Equals(fuel) == false); // the tab in the location is escaped to ";"
            Assert.Equal("Shell;N1", back.Location);
            Assert.Equal("two lines", back.Details);
            // The source id survives the round trip, while the row id (3 here) comes back as -1.
            Assert.Equal(fuel.SourceId, back.SourceId);
            Assert.Equal(-1, back.RowId);

            var expense = new Expense("Van", "Service", "Garage", "oil\nfilter", 1200, 99.5, When, When.AddYears(5), 20000, "", 4, Guid.NewGuid(), When);
            var expenseBack = Expense.ExpenseFromString(expense.TsvStringForExport(), Expense.HeaderKeys());
            // Equality still holds after the round trip even though the details contained a
            // newline.
            Assert.True(expenseBack.Equals(expense));
            Assert.Equal(expense.ReminderDate, expenseBack.ReminderDate);
            Assert.Equal(20000, expenseBack.ReminderOdometer);

            var journey = new Journey("Van", When, When.AddHours(2), 100, 180, 80, "Home\nGate", "Work", "d", 12, "business", false, 0.4, "", 5, Guid.NewGuid(), When);
            // Newlines in the start location are removed, so the record stays on one export line.
            Assert.DoesNotContain("\n", journey.TsvStringForExport());
            Assert.True(Journey.JourneyFromString(journey.TsvStringForExport(), Journey.HeaderKeys()).Equals(journey));

            var car = new Car("Van", "Ford", "Transit", "2019", "CA 1", "2.0", "VIN", "white\nroof", "", 6, Guid.NewGuid(), When);
            Assert.DoesNotContain("\n", car.TsvStringForExport());
            Assert.True(Car.CarFromString(car.TsvStringForExport(), Car.HeaderKeys()).Equals(car));
            // A tab inside a field must not shift the later columns, so the VIN is still read from
            // its own column.
            car.Make = "Ford\tF";
            Assert.Equal("VIN", Car.CarFromString(car.TsvStringForExport(), Car.HeaderKeys()).Vin);
        }

        [Fact]
        public void PrintableHeadersHaveOneTitlePerExportColumn()
        {
            var fuel = new Fuel("Van", When, 1, 1, 1, true, 1, "", "", "", false, 1, Guid.NewGuid(), When);
            var expense = new Expense("Van", "", "", "", 1, 1, When, When, 1, "", 1, Guid.NewGuid(), When);
            var journey = new Journey("Van", When, When, 1, 2, 1, "", "", "", 1, "", false, 1, "", 1, Guid.NewGuid(), When);
            // Splitting both on tabs must give the same count, so each exported column has one
            // title.
            Assert.Equal(fuel.TsvStringForExport().Split('\t').Length, Fuel.PrintableHeader().Split('\t').Length);
            Assert.Equal(expense.TsvStringForExport().Split('\t').Length, Expense.PrintableHeader().Split('\t').Length);
            Assert.Equal(journey.TsvStringForExport().Split('\t').Length, Journey.PrintableHeader().Split('\t').Length);
            Assert.Equal("enddate", Journey.PrintableHeader().Split('\t')[2]);
            Assert.Equal("reminder date", Expense.PrintableHeader().Split('\t')[8]);
        }

        [Fact]
        public void MissingColumnsTakeTheirDefaults()
        {
            // Only the car name column is present; all other fields fall back to their defaults.
            var fuel = Fuel.FuelFromString("Van", "carname");
            Assert.True(fuel.Full);
            Assert.False(fuel.IsPrivate);
            Assert.Equal(DateTime.FromOADate(0), fuel.Date);
            // A journey without a private column counts as private, the opposite of the fuel
            // default.
            Assert.True(Journey.JourneyFromString("", "carname").IsPrivate);
            // An empty line with an unknown header still yields a car, named "My Car".
            Assert.Equal("My Car", Car.CarFromString("", "x").Carname);
            // An unparseable or missing source id is replaced with a new non-empty Guid.
            Assert.NotEqual(Guid.Empty, Expense.ExpenseFromString("bad", "sourceid").SourceId);
            Assert.NotEqual(Guid.Empty, Journey.JourneyFromString("", "sourceid").SourceId);
            // A past reminder earlier than the expense itself is cleared.
            var expense = Expense.ExpenseFromString("2020-05-10 00:00:00\t2020-05-01 00:00:00", "date\treminderdate");
            Assert.Equal(DateTime.FromOADate(0), expense.ReminderDate);
            // A non-numeric odometer is not defaulted; parsing throws instead.
            Assert.Throws<FormatException>(() => Fuel.FuelFromString("abc", "odometer"));
        }

        [Fact]
        public void EqualsIgnoresIdentityButNotData()
        {
            // The two expenses differ only in reminder date, reminder odometer, row id, source id
            // and the trailing timestamp.
            var a = new Expense("Van", "Tyres", "", "", 1, 50, When, When, 0, "", 1, Guid.NewGuid(), When);
            var b = new Expense("Van", "Tyres", "", "", 1, 50, When, When.AddDays(3), 900, "", 7, Guid.NewGuid(), When.AddDays(1));
            Assert.True(a.Equals(b));
            b.Cost = 51;
            Assert.False(a.Equals(b));
            var f1 = new Fuel("Van", When, 1, 1, 1, true, 1, "", "", "", false, 1, Guid.NewGuid(), When);
            // One tick of difference in the date is enough to break equality, so dates are
            // compared at full precision.
            var f2 = f1.Copy();
            f2.Date = When.AddTicks(1);
            Assert.False(f1.Equals(f2));
        }

        [Fact]
        public void ConsumptionRules()
        {
            // With 500 and 40, mode 1 gives 8 and mode 0 gives 12.5; a zero first argument gives
            // positive infinity.
            Assert.Equal(8, Fuel.CalculateConsumption(500, 40, 1));
            Assert.Equal(12.5, Fuel.CalculateConsumption(500, 40, 0));
            Assert.True(double.IsPositiveInfinity(Fuel.CalculateConsumption(0, 40, 0)));
            // The odometer gap is 505 against a distance of 500 and both fills are full, which is
            // accepted.
            var previous = new Fuel("Van", When, 1000, 0, 30, true, 0, "", "", "", false, 1, Guid.NewGuid(), When);
            var current = new Fuel("Van", When, 1505, 500, 40, true, 0, "", "", "", false, 1, Guid.NewGuid(), When);
            Assert.True(Fuel.CanCalculateConsumption(current, previous));
            // A distance of 480 against the same 505 gap is refused.
            current.Distance = 480;
            Assert.False(Fuel.CanCalculateConsumption(current, previous));
            current.Distance = 500;
            // A consumption needs the previous fill to be full too.
            previous.Full = false;
            Assert.False(Fuel.CanCalculateConsumption(current, previous));
            current.Full = false;
            Assert.True(double.IsPositiveInfinity(current.Consumption(0)));
            // With a zero fifth argument and a price of 5, PricePerQuantity is 0 rather than a
            // division result.
            Assert.Equal(0, new Fuel("Van", When, 1, 1, 0, true, 5, "", "", "", false, 1, Guid.NewGuid(), When).PricePerQuantity);
        }

        [Fact]
        public void RowHashFollowsTheFixedKeyOrder()
        {
            var row = new Dictionary<string, string> { { "category", "fuel" }, { "carname", "Van" } };
            var hash = Methods.RowHashForQueryResult(row);
            // The hash is 32 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{32}$", hash);
            // Key insertion order does not matter and unknown keys are ignored.
            Assert.Equal(hash, Methods.RowHashForQueryResult(new Dictionary<string, string> { { "carname", "Van" }, { "category", "fuel" }, { "unknown", "x" } }));
            // Swapping values between keys changes the hash, so values are tied to their key
            // positions.
            Assert.NotEqual(hash, Methods.RowHashForQueryResult(new Dictionary<string, string> { { "category", "Van" }, { "carname", "fuel" } }));
        }

        [Fact]
        public void StandardDateRoundTripsAndRejectsOtherPatterns()
        {
            // The pattern is year-month-day, then hours, minutes and seconds.
            Assert.Equal("2026-03-04 05:06:07", When.StandardDate());
            Assert.Equal(When, When.StandardDate().DateFromStandardDate());
            Assert.Throws<FormatException>(() => "04/03/2026".DateFromStandardDate());
            // A string holding only whitespace still counts as not empty.
            Assert.True(" ".IsNotNullOrEmpty());
            // 2.9 becomes 3, so the conversion rounds rather than truncates.
            Assert.Equal(3, DorvaLia.To<int>(2.9));
            Assert.Matches("^[0-9]{50}$", DorvaLia.RandomLongNumber(50));
        }
    }
}
