/*
 * Loads the live carlog rows once into four in-memory lists and answers every query from those
 * lists. Each change is written straight to the SQLite file through Exec, which opens a new
 * connection per call. ReadRow turns a row into a typed record by its category column, and Columns
 * does the reverse, so UpdateDB can build its SQL from the column names. Deletes mark rows deleted
 * instead of removing them. Queries filter by currentCarName and, for the Current methods, by the
 * date filter; export writes the lists as text, and importMerge reads that text back and stores
 * only the records it does not already hold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BriraVio.CarLogbook.Shared;
using BriraVio.Extensions;
using System.Data;

namespace CarLogbook
{
    /// <summary>
    /// The logbook every screen uses: the live rows (deleted = 0) of the carlog table as lists of
    /// cars, fuel stops, expenses and journeys, with the selected car and the date filter.
    /// </summary>
    public class CarLogbook
    {
        /// <summary>
        /// GetCurrentJourneyData applies this: All keeps every journey, Private keeps those with
        /// IsPrivate set, and Work keeps the rest.
        /// </summary>
        public enum EnumPrivateFilter { All, Private, Work }

        /// <summary>
        /// StartDate and EndDate bound the Current queries only while DateFilterOn is true;
        /// otherwise FilterStart and FilterEnd give the full DateTime range.
        /// </summary>
        public DateTime StartDate = DateTime.MinValue;
        public DateTime EndDate = DateTime.MaxValue;
        public bool DateFilterOn;
        public EnumPrivateFilter PrivateFilter = EnumPrivateFilter.All;
        /// <summary>
        /// EditFuel reads currentFuelStop: null means the screen creates a new stop, otherwise it
        /// edits this one.
        /// </summary>
        public Fuel currentFuelStop;
        public Expense currentExpense;
        public Journey currentJourney;
        // Keeps the last selected name while CurrentCar is null.
        public string currentCarName = "";

        private Car currentCar;
        public Car CurrentCar
        {
            get { return currentCar; }
            // Setting null leaves currentCarName unchanged, so the queries keep filtering by the
            // last car's name.
            set
            {
                currentCar = value;
                if (value != null)
                    currentCarName = value.Carname;
            }
        }

        private readonly string dbPath;
        /// <summary>
        /// The four lists hold only live records; Delete and DeleteCar remove entries only after
        /// the database write succeeds.
        /// </summary>
        private List<Car> carList = new List<Car>();
        private List<Fuel> fuelList = new List<Fuel>();
        private List<Expense> expenseList = new List<Expense>();
        private List<Journey> journeyList = new List<Journey>();

        /// <summary>
        /// ReadRow appends rows in read order, so the sorts that follow put every list newest first
        /// (fuel by odometer, the others by date).
        /// </summary>
        public CarLogbook(string dbpath)
        {
            dbPath = dbpath;
            Exec("select * from carlog where deleted = 0", new Dictionary<string, object>(), ReadRow);
            SortFuelStops();
            sortExpenses();
            SortJourneys();
        }

        // Opens a connection per call; without a row reader it runs a write and returns last_insert_rowid().
        private long Exec(string sql, Dictionary<string, object> values, Action<IDataReader> row = null)
        {
            using (var con = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + dbPath))
            {
                con.Open();
                using (var cmd = con.CreateCommand())
                {
                    cmd.CommandText = sql;
                    foreach (var v in values)
                        cmd.Parameters.AddWithValue("$" + v.Key, v.Value ?? "");
                    if (row != null)
                    {
                        using (var reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                                row(reader);
                        }
                        return 0;
                    }
                    cmd.ExecuteNonQuery();
                    // The rowid query runs on the same connection because last_insert_rowid is
                    // tracked per connection; on a connection that ran only an update, it returns
                    // 0.
                    cmd.Parameters.Clear();
                    cmd.CommandText = "select last_insert_rowid()";
                    return (long)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Maps one carlog row to a record and appends it to the matching list; a row with an
        /// unknown category is skipped before Modified is read.
        /// </summary>
        private void ReadRow(IDataReader d)
        {
            string S(string c) => Convert.ToString(d[c], CultureInfo.InvariantCulture);
            // Null or empty numeric columns read as 0, so any isfull or private value other than 1
            // means false.
            double N(string c) => d[c] is DBNull || S(c) == "" ? 0 : Convert.ToDouble(d[c], CultureInfo.InvariantCulture);
            // A date that does not match the exact pattern becomes the OLE Automation zero date
            // instead of failing the whole load.
            DateTime T(string c) => DateTime.TryParseExact(S(c), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var t) ? t : DateTime.FromOADate(0);
            var rowid = Convert.ToInt32(d["rowid"]);
            // The result of TryParse is ignored, so a malformed sourceid still loads the row.
            Guid.TryParse(S("sourceid"), out var id);
            Record r;
            switch (S("category"))
            {
                case "car":
                    r = new Car(S("carname"), S("make"), S("model"), S("year"), S("plates"), S("engine"), S("vin"), S("details"), S("image"), rowid, id, T("datemodified"));
                    carList.Add((Car)r);
                    break;
                case "fuel":
                    r = new Fuel(S("carname"), T("date"), N("odometer"), N("distance"), N("quantity"), N("isfull") == 1, N("cost"), S("location"), S("details"), S("image"), N("private") == 1, rowid, id, T("datemodified"));
                    fuelList.Add((Fuel)r);
                    break;
                case "expense":
                    r = new Expense(S("carname"), S("type"), S("location"), S("details"), N("odometer"), N("cost"), T("date"), T("reminder"), N("reminderodometer"), S("image"), rowid, id, T("datemodified"));
                    expenseList.Add((Expense)r);
                    break;
                case "journey":
                    r = new Journey(S("carname"), T("date"), T("enddate"), N("odometerstart"), N("odometerend"), N("distance"), S("departure"), S("destination"), S("details"), N("cost"), S("type"), N("private") == 1, N("rate"), S("image"), rowid, id, T("datemodified"));
                    journeyList.Add((Journey)r);
                    break;
                default:
                    return;
            }
            r.Modified = (int)N("modified");
        }

        /// <summary>
        /// Builds the column-to-value map; UpdateDB uses its keys both as column names and as
        /// parameter names. Any record that is not a Car, Fuel or Expense is cast to Journey, and
        /// booleans are stored as 1 or 0 to match ReadRow's == 1 checks.
        /// </summary>
        private static Dictionary<string, object> Columns(Record r)
        {
            Dictionary<string, object> v;
            if (r is Car c)
                v = new Dictionary<string, object> { ["category"] = "car", ["make"] = c.Make, ["model"] = c.Model, ["year"] = c.Year, ["plates"] = c.Plates,
                    ["engine"] = c.Engine, ["vin"] = c.Vin, ["details"] = c.Details, ["image"] = c.Imagename };
            else if (r is Fuel f)
                v = new Dictionary<string, object> { ["category"] = "fuel", ["date"] = f.Date.StandardDate(), ["odometer"] = f.Odometer, ["distance"] = f.Distance,
                    ["quantity"] = f.Quantity, ["isfull"] = f.Full ? 1 : 0, ["cost"] = f.Cost, ["location"] = f.Location, ["details"] = f.Details,
                    ["image"] = f.Image, ["private"] = f.IsPrivate ? 1 : 0 };
            else if (r is Expense e)
                v = new Dictionary<string, object> { ["category"] = "expense", ["type"] = e.Type, ["location"] = e.Location, ["details"] = e.Details,
                    ["image"] = e.Imagename, ["date"] = e.Date.StandardDate(), ["odometer"] = e.Odometer, ["cost"] = e.Cost,
                    ["reminder"] = e.ReminderDate.StandardDate(), ["reminderodometer"] = e.ReminderOdometer };
            else
            {
                var j = (Journey)r;
                v = new Dictionary<string, object> { ["category"] = "journey", ["date"] = j.Date.StandardDate(), ["enddate"] = j.EndDate.StandardDate(),
                    ["odometerstart"] = j.OdometerStart, ["odometerend"] = j.OdometerEnd, ["distance"] = j.Distance, ["departure"] = j.Departure,
                    ["destination"] = j.Destination, ["details"] = j.Details, ["cost"] = j.Cost, ["type"] = j.Type, ["private"] = j.IsPrivate ? 1 : 0,
                    ["rate"] = j.Rate, ["image"] = j.Image };
            }
            // The columns shared by every category are added after the category-specific ones.
            v["sourceid"] = r.SourceId.ToString();
            v["datemodified"] = r.DateModified.StandardDate();
            v["modified"] = r.Modified;
            v["carname"] = r.Carname;
            return v;
        }

        /// <summary>
        /// Inserts a record not yet stored (RowId -1) and takes its new rowid, else updates its row.
        /// </summary>
        public bool UpdateDB(Record r)
        {
            var v = Columns(r);
            try
            {
                if (r.RowId == -1)
                {
                    // With the keys category and carname, the text is insert into carlog
                    // (category,carname) values ($category,$carname); the leading $ and the ,$
                    // separator prefix every key.
                    r.RowId = (int)Exec("insert into carlog (" + string.Join(",", v.Keys) + ") values ($" + string.Join(",$", v.Keys) + ")", v);
                }
                else
                {
                    var sql = "update carlog set " + string.Join(",", v.Keys.Select(k => k + "=$" + k)) + " where rowid=$rowid";
                    // rowid is added after the SQL is built, so it appears only in the where
                    // clause and not in the set list.
                    v["rowid"] = r.RowId;
                    Exec(sql, v);
                }
                return true;
            }
            catch (Exception)
            {
                // An exception during the insert comes before the assignment, so RowId stays -1
                // and Save picks the record up again.
                return false;
            }
        }

        /// <summary>
        /// The row stays in the table with deleted = 1, which the constructor's query excludes; the
        /// record leaves the list only if that write succeeded.
        /// </summary>
        private bool Delete<T>(List<T> list, T r) where T : Record
        {
            try
            {
                Exec("update carlog set deleted = 1 where rowid = $rowid", new Dictionary<string, object> { ["rowid"] = r.RowId });
            }
            catch (Exception)
            {
                return false;
            }
            list.Remove(r);
            return true;
        }

        private IEnumerable<Record> AllRecords()
        {
            // Lazily joins the lists in the order cars, fuel, expenses, journeys; callers that
            // write while iterating take a ToList copy first.
            return carList.Cast<Record>().Concat(fuelList).Concat(expenseList).Concat(journeyList);
        }

        public void Save()
        {
            // Stores every record never inserted or flagged Modified; the ToList snapshot is taken
            // before UpdateDB changes any RowId that the filter reads.
            foreach (var r in AllRecords().Where(s => s.RowId == -1 || s.Modified == 1).ToList())
                UpdateDB(r);
        }

        public DateTime GetLastModifiedDate()
        {
            // With no records at all the result is DateTime.MinValue, where Max alone would throw.
            return AllRecords().Select(s => s.DateModified).DefaultIfEmpty(DateTime.MinValue).Max();
        }

        // Cars

        public List<Car> GetCars() => new List<Car>(carList);

        public void addCar(Car car) => carList.Add(car);

        public bool carnameexists(string name) => carList.Any(s => s.Carname == name);

        public void selectCar(Car car) => CurrentCar = car;

        /// <summary>
        /// Ensures there is a current car: an empty logbook first gets a stored default car, then
        /// an unknown or null name falls back to the first car in the list.
        /// </summary>
        public void LoadCarWithName(string name)
        {
            if (carList.Count == 0)
            {
                var car = new Car("My Car", "", "", "", "", "", "", "", "", -1, Guid.NewGuid(), DateTime.UtcNow);
                addCar(car);
                UpdateDB(car);
            }
            CurrentCar = carList.FirstOrDefault(s => s.Carname == name) ?? carList[0];
        }

        public void previousCar()
        {
            var i = carList.IndexOf(CurrentCar);
            // Steps back with wraparound: with 3 cars and the current car at index 0, (0 + 3 - 1)
            // % 3 = 2 selects the last car.
            CurrentCar = carList[(i + carList.Count - 1) % carList.Count];
        }

        public void selectLatestCar()
        {
            // Takes the car of the most recently modified record of any kind; with no records the
            // null name falls back inside LoadCarWithName.
            LoadCarWithName(AllRecords().OrderByDescending(s => s.DateModified).FirstOrDefault()?.Carname);
        }

        public string NextRandomName()
        {
            // Numbering starts at 2: if Car 2 and Car 3 exist, the loop stops at 4 and returns Car
            // 4.
            var i = 2;
            while (carnameexists("Car " + i))
                i++;
            return "Car " + i;
        }

        public void changeCarName(string oldname, string newname)
        {
            // Renames only fuel, expense and journey records, storing each one at once; the Car
            // record is not changed here. The ToList copy fixes the set before Carname changes.
            foreach (var r in fuelList.Cast<Record>().Concat(expenseList).Concat(journeyList).Where(s => s.Carname == oldname).ToList())
            {
                r.Carname = newname;
                r.Modified = 1;
                UpdateDB(r);
            }
        }

        /// <summary>
        /// Marks the car and every record with its name deleted, then drops them; false when the
        /// database write fails.
        /// </summary>
        public bool DeleteCar(Car car)
        {
            try
            {
                // One statement marks both the car's own row and every row that carries its name.
                Exec("update carlog set deleted = 1 where rowid = $rowid or carname = $carname", new Dictionary<string, object> { ["rowid"] = car.RowId, ["carname"] = car.Carname });
            }
            catch (Exception)
            {
                return false;
            }
            carList.Remove(car);
            fuelList.RemoveAll(s => s.Carname == car.Carname);
            expenseList.RemoveAll(s => s.Carname == car.Carname);
            journeyList.RemoveAll(s => s.Carname == car.Carname);
            // currentCarName keeps the deleted name, since the setter ignores null.
            CurrentCar = null;
            return true;
        }

        // Records

        // The lists are newest first, so a new record goes in front.
        public void AddFuelStop(Fuel fuel) => fuelList.Insert(0, fuel);

        public void AddExpense(Expense expense) => expenseList.Insert(0, expense);

        public void AddJourney(Journey journey) => journeyList.Insert(0, journey);

        public bool DeleteFuelStop(Fuel fuel) => Delete(fuelList, fuel);

        public bool DeleteExpense(Expense expense) => Delete(expenseList, expense);

        public bool DeleteJourney(Journey journey) => Delete(journeyList, journey);

        /// <summary>
        /// Each sort replaces its list with a new sorted one; fuel stops are ordered by odometer,
        /// not by date, and ties keep their previous order.
        /// </summary>
        public void SortFuelStops() => fuelList = fuelList.OrderByDescending(s => s.Odometer).ToList();

        public void sortExpenses() => expenseList = expenseList.OrderByDescending(s => s.Date).ToList();

        public void SortJourneys() => journeyList = journeyList.OrderByDescending(s => s.Date).ToList();

        // Queries

        private List<T> Between<T>(List<T> list, Func<T, DateTime> date, DateTime start, DateTime end, bool allcars) where T : Record
        {
            // Both bounds are inclusive, and unless allcars is set the car is matched by
            // currentCarName, so queries work even while CurrentCar is null.
            return list.Where(s => (allcars || s.Carname == currentCarName) && date(s) >= start && date(s) <= end).ToList();
        }

        /// <summary>
        /// With the filter off these give the full DateTime range, so every date passes.
        /// </summary>
        private DateTime FilterStart => DateFilterOn ? StartDate : DateTime.MinValue;

        private DateTime FilterEnd => DateFilterOn ? EndDate : DateTime.MaxValue;

        public List<Fuel> GetCurrentFuelData() => GetCurrentFuelDataBetweenDates(FilterStart, FilterEnd);

        public List<Expense> GetCurrentExpenseData() => GetCurrentExpenseDataBetweenDates(FilterStart, FilterEnd);

        public List<Journey> GetCurrentJourneyData()
        {
            // Private keeps journeys with IsPrivate true and Work keeps those with it false,
            // because the test is (filter == Private) == IsPrivate.
            return getCurrentJourneyDataBetweenDates(FilterStart, FilterEnd).Where(s => PrivateFilter == EnumPrivateFilter.All
                || (PrivateFilter == EnumPrivateFilter.Private) == s.IsPrivate).ToList();
        }

        public List<Fuel> GetCurrentFuelDataBetweenDates(DateTime start, DateTime end) => Between(fuelList, s => s.Date, start, end, false);

        public List<Expense> GetCurrentExpenseDataBetweenDates(DateTime start, DateTime end) => Between(expenseList, s => s.Date, start, end, false);

        public List<Journey> getCurrentJourneyDataBetweenDates(DateTime start, DateTime end) => Between(journeyList, s => s.Date, start, end, false);

        public List<Fuel> GetAllFuelDataBetweenDates(DateTime start, DateTime end) => Between(fuelList, s => s.Date, start, end, true);

        public List<Expense> GetAllExpenseDataBetweenDates(DateTime start, DateTime end) => Between(expenseList, s => s.Date, start, end, true);

        public List<Journey> getAllJourneyDataBetweenDates(DateTime start, DateTime end) => Between(journeyList, s => s.Date, start, end, true);

        /// <summary>
        /// The values come from every car's records, not only the current car's.
        /// </summary>
        public List<string> GetExpenseTypes() => expenseList.Select(s => s.Type).Where(s => s.IsNotNullOrEmpty()).Distinct().ToList();

        public List<string> GetExpenseLocations() => expenseList.Select(s => s.Location).Where(s => s.IsNotNullOrEmpty()).Distinct().ToList();

        public List<string> GetJourneyLocations()
        {
            // Departures and destinations are merged before duplicates are removed, so a place
            // used both ways appears once.
            return journeyList.Select(s => s.Departure).Concat(journeyList.Select(s => s.Destination)).Where(s => s.IsNotNullOrEmpty()).Distinct().ToList();
        }

        public List<double> GetLastRates()
        {
            // Only the current car's non-zero rates are taken, newest journeys first.
            return journeyList.Where(s => s.Carname == currentCarName && s.Rate != 0).OrderByDescending(s => s.Date).Select(s => s.Rate).Distinct().ToList();
        }

        public double GetUniqueJourneyDistanceFor(string departure, string destination)
        {
            // Gives the distance of the newest journey for the current car with exactly this
            // departure and destination, or 0 when none matches, from FirstOrDefault on doubles.
            return journeyList.Where(s => s.Carname == currentCarName && s.Departure == departure && s.Destination == destination)
                .OrderByDescending(s => s.Date).Select(s => s.Distance).FirstOrDefault();
        }

        // Files

        // The .carlog sections (name, HeaderKeys, rows) or, for CSV, the PrintableHeader and rows.
        private List<string> Export(bool fuel, bool expenses, bool journeys, DateTime start, DateTime end, bool allcars, bool carlog)
        {
            var lines = new List<string>();
            void Section(string name, string keys, string title, IEnumerable<string> rows)
            {
                if (carlog)
                    lines.Add(name);
                lines.Add(carlog ? keys : title);
                lines.AddRange(rows);
            }
            // The cars section is written only for .carlog output and has no date bounds; the
            // other sections use the same Between filter as the queries.
            if (carlog)
                Section("cars", Car.HeaderKeys(), null, carList.Where(s => allcars || s.Carname == currentCarName).Select(s => s.TsvStringForExport()));
            if (fuel)
                Section("fuel", Fuel.HeaderKeys(), Fuel.PrintableHeader(), Between(fuelList, s => s.Date, start, end, allcars).Select(s => s.TsvStringForExport()));
            if (expenses)
                Section("expenses", Expense.HeaderKeys(), Expense.PrintableHeader(), Between(expenseList, s => s.Date, start, end, allcars).Select(s => s.TsvStringForExport()));
            if (journeys)
                Section("journeys", Journey.HeaderKeys(), Journey.PrintableHeader(), Between(journeyList, s => s.Date, start, end, allcars).Select(s => s.TsvStringForExport()));
            return lines;
        }

        public string exporttocarlog(bool fuel, bool expenses, bool journeys, DateTime start, DateTime end, bool allcars)
        {
            // importMerge reads this title line as a header with no section and drops it when the
            // first section name resets header.
            return "Car Logbook data\n" + string.Join("\n", Export(fuel, expenses, journeys, start, end, allcars, true)) + "\n";
        }

        public string exporttocsv(bool fuel, bool expenses, bool journeys, DateTime start, DateTime end, bool allcars, string separator)
        {
            // Every tab in the joined text, headers and rows alike, becomes the given separator.
            return (string.Join("\n", Export(fuel, expenses, journeys, start, end, allcars, false)) + "\n").Replace("\t", separator);
        }

        public void exportToFile(string path)
        {
            // Writes every car and every record, with no date bounds.
            File.WriteAllText(path, exporttocarlog(true, true, true, DateTime.MinValue, DateTime.MaxValue, true));
        }

        /// <summary>
        /// Reads a .carlog text: each section name is followed by its header line, then its rows.
        /// New car names and records equal to none already held are added and stored.
        /// </summary>
        public void importMerge(string text)
        {
            string section = null;
            string header = null;
            // Splitting on \n and then trimming a trailing \r lets text with either line ending be
            // read.
            foreach (var line in text.Split('\n').Select(s => s.TrimEnd('\r')))
            {
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                // A section name resets header, so the next non-blank line becomes that section's
                // header and is passed to every row parser; rows seen before any section name
                // match no branch and are dropped.
                if (line == "cars" || line == "fuel" || line == "expenses" || line == "journeys")
                {
                    section = line;
                    header = null;
                }
                else if (header == null)
                {
                    header = line;
                }
                else if (section == "cars")
                {
                    var c = Car.CarFromString(line, header);
                    // Cars are matched by name only, and other records by Equals against their
                    // list, which already includes rows added earlier in this same import, so
                    // duplicates within the text are skipped as well.
                    if (!carnameexists(c.Carname))
                        Import(carList, c);
                }
                else if (section == "fuel")
                {
                    var f = Fuel.FuelFromString(line, header);
                    if (!fuelList.Any(s => s.Equals(f)))
                        Import(fuelList, f);
                }
                else if (section == "expenses")
                {
                    var e = Expense.ExpenseFromString(line, header);
                    if (!expenseList.Any(s => s.Equals(e)))
                        Import(expenseList, e);
                }
                else if (section == "journeys")
                {
                    var j = Journey.JourneyFromString(line, header);
                    if (!journeyList.Any(s => s.Equals(j)))
                        Import(journeyList, j);
                }
            }
        }

        private void Import<T>(List<T> list, T r) where T : Record
        {
            list.Add(r);
            UpdateDB(r);
        }
    }
}
