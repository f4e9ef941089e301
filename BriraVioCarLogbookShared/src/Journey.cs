/*
 * Represents one trip of a car and converts it to and from a row of tab-separated text.
 * JourneyFromString maps each value of a row to the header key in the same position, fills in
 * defaults for absent columns, and builds the object with RowId -1. TsvStringForExport writes the
 * fields back in HeaderKeys order, so its output can be read back with that header. The
 * constructor and SetJourney share one assignment path. Equals compares the stored data and
 * ignores the identity fields taken from Record.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BriraVio.Extensions;

namespace BriraVio.CarLogbook.Shared
{
    /// <summary>
    /// A trip between two odometer readings. Rate and Cost are kept as given, and this class never
    /// derives one from the other.
    /// </summary>
    public class Journey : Record
    {
        public double Cost { get; set; }
        /// <summary>
        /// Distance is stored as given; nothing here checks it against OdometerEnd minus
        /// OdometerStart.
        /// </summary>
        public double Distance { get; set; }
        public double OdometerStart { get; set; }
        public double OdometerEnd { get; set; }
        public double Rate { get; set; }
        public bool IsPrivate { get; set; }
        public string Departure { get; set; }
        public string Destination { get; set; }
        public string Details { get; set; }
        public string Image { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// Both dates go through the StandardDate extensions on export and import; an absent column
        /// on import leaves FromOADate(0) here.
        /// </summary>
        public DateTime Date { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Delegates to SetJourney so construction and later updates assign exactly the same
        /// fields.
        /// </summary>
        public Journey(string ccarname, DateTime ddate, DateTime eenddate, double oodometerstart, double oodometerend, double ddistance, string ddeparture, string ddestination, string ddetails, double ccosts, string ttype, bool iisprivate, double rrate, string iimagename, int rrowid, Guid ssourceid, DateTime ddatemodified)
        {
            SetJourney(ccarname, ddate, eenddate, oodometerstart, oodometerend, ddistance, ddeparture, ddestination, ddetails, ccosts, ttype, iisprivate, rrate, iimagename, rrowid, ssourceid, ddatemodified);

        }
        /// <summary>
        /// Overwrites every field, including RowId, SourceId and DateModified, so an update that
        /// means to keep the record's identity must pass the current values of those back in.
        /// </summary>
        public void SetJourney(string ccarname, DateTime ddate, DateTime eenddate, double oodometerstart, double oodometerend, double ddistance, string ddeparture, string ddestination, string ddetails, double ccosts, string ttype, bool iisprivate, double rrate, string iimagename, int rrowid, Guid ssourceid, DateTime ddatemodified)
        {
            Carname = ccarname;
            Date = ddate;
            EndDate = eenddate;
            OdometerStart = oodometerstart;
            OdometerEnd = oodometerend;
            Distance = ddistance;
            Departure = ddeparture;
            Destination = ddestination;
            Details = ddetails;
            Cost = ccosts;
            Type = ttype;
            IsPrivate = iisprivate;
            Image = iimagename;
            RowId = rrowid;
            SourceId = ssourceid;
            Rate = rrate;

            DateModified = ddatemodified;
        }

        /// <summary>
        /// A display header only, with its columns in the order of HeaderKeys.
        /// </summary>
        public static string PrintableHeader()
        {
            // These titles are not all import keys: "vehicle", "costs", "journeycategory", "UTC
            // date" and "Record ID" match none. A file read with this header would get the default
            // name "My Car", zero cost, empty type, the current time and a new id.
            return "vehicle\tdate\tenddate\todometerstart\todometerend\tdistance\tdeparture\tdestination\tcosts\tdetails\tjourneycategory\tprivate\timage\trate\tUTC date\tRecord ID";
        }

        public static string HeaderKeys()
        {
            // The column order matches TsvStringForExport.
            return "carname\tdate\tenddate\todometerstart\todometerend\tdistance\tdeparture\tdestination\tcost\tdetails\ttype\tprivate\timage\trate\tdatemodified\tsourceid";
        }

        /// <summary>
        /// A header that repeats a key makes Dictionary.Add throw, and the result always has RowId
        /// -1.
        /// </summary>
        public static Journey JourneyFromString(string data, string header)
        {
            var results = new Dictionary<string, string>();
            var datacomps = data.Split('\t');
            var headercomps = header.Split('\t');
            DateTime date, enddate;
            double odometerstart, odometerend, distance, cost, rate;
            bool priv;
            string departure, destination, details, image, type, name;
            DateTime modified;
            Guid sourceid;

            // Stops at the shorter of the two arrays. Example: a 16-key header with a 14-value row
            // leaves datemodified and sourceid absent, so both get defaults below.
            for (var i = 0; i < datacomps.Length && i < headercomps.Length; i++)
            {
                results.Add(headercomps[i], datacomps[i]);
            }

            if (results.ContainsKey("carname"))
                name = results["carname"];
            else
                name = "My Car";

            // A column that is present but cannot be read is handled by DateFromStandardDate, not
            // by a fallback here.
            if (results.ContainsKey("date"))
                date = results["date"].DateFromStandardDate();
            else
                date = DateTime.FromOADate(0);

            if (results.ContainsKey("enddate"))
                enddate = results["enddate"].DateFromStandardDate();
            else
                enddate = DateTime.FromOADate(0);

            // Numbers use the invariant culture to match the export; an empty or non-numeric value
            // throws FormatException instead of falling back to 0.
            if (results.ContainsKey("odometerstart"))
                odometerstart = double.Parse(results["odometerstart"], CultureInfo.InvariantCulture);
            else
                odometerstart = 0;

            if (results.ContainsKey("odometerend"))
                odometerend = double.Parse(results["odometerend"], CultureInfo.InvariantCulture);
            else
                odometerend = 0;

            if (results.ContainsKey("distance"))
                distance = double.Parse(results["distance"], CultureInfo.InvariantCulture);
            else
                distance = 0;

            if (results.ContainsKey("rate"))
                rate = double.Parse(results["rate"], CultureInfo.InvariantCulture);
            else
                rate = 0;

            if (results.ContainsKey("departure"))
                departure = results["departure"];
            else
                departure = "";

            if (results.ContainsKey("destination"))
                destination = results["destination"];
            else
                destination = "";

            // A missing column counts as private, unlike Fuel where it counts as not private.
            if (results.ContainsKey("private"))
                priv = int.Parse(results["private"]) == 1;
            else
                priv = true;

            if (results.ContainsKey("cost"))
                cost = double.Parse(results["cost"], CultureInfo.InvariantCulture);
            else
                cost = 0;

            if (results.ContainsKey("type"))
                type = results["type"];
            else
                type = "";

            if (results.ContainsKey("details"))
                details = results["details"];
            else
                details = "";

            if (results.ContainsKey("image"))
                image = results["image"];
            else
                image = "";

            // A value that does not parse falls back to the current UTC time, the same as an
            // absent column.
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

            // Reverses the ";;" escaping used for newlines on export.
            details = details.Replace(";;", "\n");
            // Any ";;" typed by the user also becomes a newline, since export gives it no escape
            // of its own.
            name = name.Replace(";;", "\n");
            departure = departure.Replace(";;", "\n");
            destination = destination.Replace(";;", "\n");
            type = type.Replace(";;", "\n");

            // Guid.TryParse sets its out value to Guid.Empty when it fails, so the fresh id has to
            // be assigned again in that case. Example: "abc" fails and gets a new id, while a
            // valid GUID is kept as is.
            sourceid = Guid.NewGuid();
            if (results.ContainsKey("sourceid") && !Guid.TryParse(results["sourceid"], out sourceid))
            {
                sourceid = Guid.NewGuid();
            }

            // The argument order follows the constructor and differs from the column order; cost
            // comes before type, and rate comes after private.
            return new Journey(name, date, enddate, odometerstart, odometerend, distance, departure, destination, details, cost, type, priv, rate, image, -1, sourceid, modified);
        }

        /// <summary>
        /// Tabs in the car name, departure, destination, details and type become ";" and newlines ";;",
        /// so each value stays within one column and one row.
        /// </summary>
        public string TsvStringForExport()
        {
            // Tabs become ";" and are not turned back on import, so a tab in these fields comes
            // back as ";".
            var escapeddetails = Details.Replace("\t", ";").Replace("\n", ";;");
            var escapedname = Carname.Replace("\t", ";").Replace("\n", ";;");
            var escapeddeparture = Departure.Replace("\t", ";").Replace("\n", ";;");
            var escapeddestination = Destination.Replace("\t", ";").Replace("\n", ";;");
            var escapedtype = Type.Replace("\t", ";").Replace("\n", ";;");
            // Written as "1" or "0" so that JourneyFromString can read it with int.Parse and
            // compare it to 1.
            var isprivateint = IsPrivate ? "1" : "0";

            // DateModified is written in the invariant general format and SourceId in the default
            // GUID format, which DateTime.TryParse and Guid.TryParse read back on import.
            return string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}\t{14}\t{15}",
                escapedname,
                Date.StandardDate(),
                EndDate.StandardDate(),
                OdometerStart.ToString("", CultureInfo.InvariantCulture),
                OdometerEnd.ToString("", CultureInfo.InvariantCulture),
                Distance.ToString("", CultureInfo.InvariantCulture),
                escapeddeparture,
                escapeddestination,
                Cost.ToString("", CultureInfo.InvariantCulture),
                escapeddetails,
                escapedtype,
                isprivateint,
                Image,
                Rate.ToString("", CultureInfo.InvariantCulture),
                DateModified.ToString(CultureInfo.InvariantCulture),
                SourceId);
        }

        /// <summary>
        /// Compares all user-visible fields. Both dates are compared exactly, and the identity
        /// fields are ignored.
        /// </summary>
        public bool Equals(Journey otherjourney)
        {
            // The doubles are compared exactly, so values that differ only by rounding, or NaN,
            // count as unequal. A null string field on this side, or a null argument, throws.
            if (
              OdometerStart != otherjourney.OdometerStart ||
              OdometerEnd != otherjourney.OdometerEnd ||
              Distance != otherjourney.Distance ||
              Date.CompareTo(otherjourney.Date) != 0 ||
              EndDate.CompareTo(otherjourney.EndDate) != 0 ||
              !Carname.Equals(otherjourney.Carname) ||
              !Departure.Equals(otherjourney.Departure) ||
              !Destination.Equals(otherjourney.Destination) ||
              !Details.Equals(otherjourney.Details) ||
              !Type.Equals(otherjourney.Type) ||
              Cost != otherjourney.Cost ||
              IsPrivate != otherjourney.IsPrivate ||
              !Image.Equals(otherjourney.Image) ||
              Rate != otherjourney.Rate
              )
            {
                return false;
            }
            return true;
        }
    }
}
