/*
 * Represents one fuel stop of a car and derives price per unit and fuel consumption from it,
 * alongside tab-separated export and import. Consumption and CalculateConsumption return positive
 * infinity when the tank was not filled or an input is zero. CanCalculateConsumption checks a
 * current and a previous stop before Distance is relied on. FuelFromString pairs a data line with
 * a header by position. TsvStringForExport writes thirteen columns in HeaderKeys order, with
 * booleans as 1 or 0.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BriraVio.Extensions;

namespace BriraVio.CarLogbook.Shared
{
    public class Fuel : Record
    {
        public double Odometer { get; set; }
        public double Distance { get; set; }
        public double Quantity { get; set; }
        public double Cost { get; set; }
        public bool Full { get; set; }
        public DateTime Date { get; set; }
        public string Location { get; set; }
        public string Details { get; set; }
        public string Image { get; set; }
        public bool IsPrivate { get; set; }

        /// <summary>
        /// Cost per unit of quantity: Cost 60 and Quantity 40 give 1.5. If either value is 0 the
        /// result is 0, with no division.
        /// </summary>
        public double PricePerQuantity
        {
            get
            {
                if (Quantity == 0 || Cost == 0)
                {
                    return 0;
                }
                return Cost / Quantity;
            }
        }

        /// <summary>
        /// Builds a separate Fuel with the same values, including RowId, SourceId and DateModified,
        /// so the copy matches the original both in identity and in Equals.
        /// </summary>
        public Fuel Copy()
        {
            return new Fuel(Carname, Date, Odometer, Distance, Quantity, Full, Cost, Location, Details, Image, IsPrivate, RowId, SourceId, DateModified);
        }

        /// <summary>
        /// Delegates to SetFuelStop. The pprice argument is stored as Cost, which PricePerQuantity
        /// divides by Quantity.
        /// </summary>
        public Fuel(string ccarname, DateTime ddate, double oodometer, double ddistance, double qquantity, bool ffull, double pprice, string llocation, string ddetails, string iimagename, bool iisprivate, int rrowid, Guid ssourceid, DateTime ddatemodified)
        {
            SetFuelStop(ccarname, ddate, oodometer, ddistance, qquantity, ffull, pprice, llocation, ddetails, iimagename, iisprivate, rrowid, ssourceid, ddatemodified);

        }
        public void SetFuelStop(string ccarname, DateTime ddate, double oodometer, double ddistance, double qquantity, bool ffull, double pprice, string llocation, string ddetails, string iimagename, bool iisprivate, int rrowid, Guid ssourceid, DateTime ddatemodified)
        {

            Carname = ccarname;
            Date = ddate;
            Odometer = oodometer;
            Distance = ddistance;
            Quantity = qquantity;
            Cost = pprice;
            Location = llocation;
            Details = ddetails;
            Full = ffull;
            Image = iimagename;
            IsPrivate = iisprivate;
            RowId = rrowid;
            SourceId = ssourceid;

            DateModified = ddatemodified;
        }

        /// <summary>
        /// Returns positive infinity for a stop that did not fill the tank; otherwise it returns
        /// the consumption for this stop's own Distance and Quantity.
        /// </summary>
        public double Consumption(int consumptiontype)
        {
            if (!Full)
            {
                return Double.PositiveInfinity;
            }
            return CalculateConsumption(Distance, Quantity, consumptiontype);
        }

        /// <summary>
        /// Positive infinity marks an undefined result when either input is 0. Type 1 gives
        /// quantity per 100 units of distance; any other type gives distance per unit of quantity.
        /// For 40 over 500 that is 8 for type 1 and 12.5 otherwise. Negative inputs are not
        /// rejected here.
        /// </summary>
        public static double CalculateConsumption(double distance, double quantity, int consumptiontype)
        {
            if (quantity == 0 || distance == 0)
                return Double.PositiveInfinity;

            if (consumptiontype == 1)
            {
                // l/100km
                return (quantity * 100) / (distance);
            }
            // km/l
            return (distance) / quantity;
        }

        /// <summary>
        /// Requires both stops to be full, a positive Distance and Quantity on the current stop,
        /// and an odometer difference within 10 units of the recorded Distance. Example: previous
        /// 10000 and current 10505 with Distance 500 differ by 5 and pass; with Distance 480 they
        /// differ by 25 and fail. Every check runs; a failure does not return early.
        /// </summary>
        public static bool CanCalculateConsumption(Fuel current, Fuel previous)
        {
            var results = true;
            if (!current.Full)
            {
                results = false;
            }

            if (!previous.Full)
            {
                results = false;
            }

            if (Math.Abs((current.Odometer - previous.Odometer) - current.Distance) > 10)
            {
                results = false;
            }

            if (current.Distance <= 0)
            {
                results = false;
            }

            if (current.Quantity <= 0)
            {
                results = false;
            }

            return results;
        }

        public static string PrintableHeader()
        {
            // These titles are for display. FuelFromString reads HeaderKeys names, and only
            // "date", "odometer", "distance", "cost", "location", "details" and "image" among
            // these titles match a key.
            return "vehicle\tdate\todometer\tdistance\tfuelquantity\tfulltank\tcost\tlocation\tdetails\timage\tIs Private\tUTC date modified\tRecord Id";
        }

        public static string HeaderKeys()
        {
            return "carname\tdate\todometer\tdistance\tquantity\tisfull\tcost\tlocation\tdetails\timage\tprivate\tdatemodified\tsourceid";
        }

        public static Fuel FuelFromString(string data, string header)
        {
            var results = new Dictionary<string, string>();
            var datacomps = data.Split('\t');
            var headercomps = header.Split('\t');
            DateTime date;
            double odometer, distance, quantity, cost;
            bool full, priv;
            string location, details, image, name;
            DateTime modified;
            Guid sourceid;

            // Pairs columns by index up to the shorter line. No ";;" reversal is done, because
            // TsvStringForExport replaces newlines with spaces.
            for (var i = 0; i < datacomps.Length && i < headercomps.Length; i++)
            {
                results.Add(headercomps[i], datacomps[i]);
            }

            if (results.ContainsKey("carname"))
                name = results["carname"];
            else
                name = "My Car";

            if (results.ContainsKey("date"))
                date = results["date"].DateFromStandardDate();
            else
                date = DateTime.FromOADate(0);

            // double.Parse with the invariant culture throws on a blank or malformed number, so a
            // present but empty numeric column fails the whole line.
            if (results.ContainsKey("odometer"))
                odometer = double.Parse(results["odometer"], CultureInfo.InvariantCulture);
            else
                odometer = 0;

            if (results.ContainsKey("distance"))
                distance = double.Parse(results["distance"], CultureInfo.InvariantCulture);
            else
                distance = 0;

            if (results.ContainsKey("quantity"))
                quantity = double.Parse(results["quantity"], CultureInfo.InvariantCulture);
            else
                quantity = 0;

            // isfull and private are integers, and only 1 means true. An absent isfull defaults to
            // a full tank and an absent private to false; a non-integer value throws.
            if (results.ContainsKey("isfull"))
                full = int.Parse(results["isfull"]) == 1;
            else
                full = true;

            if (results.ContainsKey("cost"))
                cost = double.Parse(results["cost"], CultureInfo.InvariantCulture);
            else
                cost = 0;

            if (results.ContainsKey("location"))
                location = results["location"];
            else
                location = "";

            if (results.ContainsKey("details"))
                details = results["details"];
            else
                details = "";

            if (results.ContainsKey("image"))
                image = results["image"];
            else
                image = "";

            if (results.ContainsKey("private"))
                priv = int.Parse(results["private"]) == 1;
            else
                priv = false;

            if (results.ContainsKey("datemodified"))
            {
                if (DateTime.TryParse(results["datemodified"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var parseddate))
                {
                    modified = parseddate;
                }
                else
                {
                    modified = DateTime.UtcNow;
                }
            }
            else
            {
                modified = DateTime.UtcNow;
            }

            // An absent sourceid keeps the fresh Guid; an unparsable one replaces the Guid.Empty
            // that TryParse leaves.
            sourceid = Guid.NewGuid();
            if (results.ContainsKey("sourceid") && !Guid.TryParse(results["sourceid"], out sourceid))
            {
                sourceid = Guid.NewGuid();
            }

            // RowId is -1, matching Record's default.
            return new Fuel(name, date, odometer, distance, quantity, full, cost, location, details, image, priv, -1, sourceid, modified);
        }

        public string TsvStringForExport()
        {
            // Newlines become spaces here, not ";;" as for cars and expenses, so multi-line text
            // comes back on one line. Image is written without escaping.
            var escapedname = Carname.Replace("\t", ";").Replace("\n", " ");
            var escapedloc = Location.Replace("\t", ";").Replace("\n", " ");
            var escapeddetails = Details.Replace("\t", ";").Replace("\n", " ");
            // Full and IsPrivate are written as 1 or 0, the form FuelFromString parses; numbers
            // use the invariant culture.
            return string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}", escapedname, Date.StandardDate(),
                                 Odometer.ToString("", CultureInfo.InvariantCulture),
                                 Distance.ToString("", CultureInfo.InvariantCulture),
                                 Quantity.ToString("", CultureInfo.InvariantCulture),
                                 Full ? 1 : 0,
                                 Cost.ToString("", CultureInfo.InvariantCulture),
                                 escapedloc,
                                 escapeddetails,
                                 Image,
                                 IsPrivate ? 1 : 0,
                                 DateModified.ToString(CultureInfo.InvariantCulture), SourceId);
        }

        /// <summary>
        /// Date is compared with CompareTo, which compares ticks only and ignores DateTime.Kind.
        /// RowId, SourceId and DateModified are left out of equality.
        /// </summary>
        public bool Equals(Fuel otherfs)
        {
            if (
              Odometer != otherfs.Odometer ||
              Distance != otherfs.Distance ||
              Quantity != otherfs.Quantity ||
              Full != otherfs.Full ||
              Cost != otherfs.Cost ||
              Date.CompareTo(otherfs.Date) != 0 ||
              !Carname.Equals(otherfs.Carname) ||
              !Location.Equals(otherfs.Location) ||
              !Details.Equals(otherfs.Details) ||
              !Image.Equals(otherfs.Image) ||
              IsPrivate != otherfs.IsPrivate
              )
            {
                return false;
            }
            return true;
        }
    }
}
