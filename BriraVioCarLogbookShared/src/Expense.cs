/*
 * Represents one expense entry of a car, with an optional reminder by date or odometer, and
 * converts it to and from a tab-separated line. TsvStringForExport writes twelve columns in
 * HeaderKeys order, with dates through StandardDate and numbers in the invariant culture.
 * ExpenseFromString pairs a data line with a header by position, reads dates back through
 * DateFromStandardDate, parses numbers strictly and restores newlines in the four free-text
 * fields. Absent columns fall back to defaults. A reminder that is past or less than a day ahead,
 * and that precedes the expense date, is cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using BriraVio.Extensions;

namespace BriraVio.CarLogbook.Shared
{
    public class Expense : Record
    {
        public string Type { get; set; }
        public string Location { get; set; }
        public string Details { get; set; }
        public string Imagename { get; set; }
        public double Odometer { get; set; }
        public double Cost { get; set; }
        public double ReminderOdometer { get; set; }
        public DateTime Date { get; set; }
        public DateTime ReminderDate { get; set; }

        public Expense(string ccarname, string ttype, string llocation, string ddetails, double oodo, double ccost, DateTime ddate, DateTime rreminder, double rreminderodometer, string iimagename, int rrowid, Guid ssourceid, DateTime ddatemodified)
        {
            Carname = ccarname;
            Type = ttype;
            Location = llocation;
            Details = ddetails;
            Date = ddate;
            ReminderDate = rreminder;
            Odometer = oodo;
            Cost = ccost;
            ReminderOdometer = rreminderodometer;
            Imagename = iimagename;
            RowId = rrowid;
            SourceId = ssourceid;

            DateModified = ddatemodified;
        }

        /// <summary>
        /// Compares odometer, cost, type, date and the text fields. ReminderDate, ReminderOdometer
        /// and the Record identifiers play no part in equality.
        /// </summary>
        public bool Equals(Expense otherexpense)
        {
            if (
              Odometer != otherexpense.Odometer ||
              Cost != otherexpense.Cost ||
              !Type.Equals(otherexpense.Type) ||
              !Date.Equals(otherexpense.Date) ||
              !Carname.Equals(otherexpense.Carname) ||
              !Location.Equals(otherexpense.Location) ||
              !Details.Equals(otherexpense.Details) ||
              !Imagename.Equals(otherexpense.Imagename)
              )
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a display header with one title per column of TsvStringForExport.
        /// </summary>
        public static string PrintableHeader()
        {
            // These titles are for display only. ExpenseFromString looks up HeaderKeys names, so
            // from a file headed with these titles it would read only the columns whose title
            // equals a key: type, location, date, odometer, cost, details and image.
            return string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}", "vehicle", "type", "location", "date", "odometer", "cost", "details", "image", "reminder date", "reminder odometer", "UTC date", "Record ID");
        }


        /// <summary>
        /// The column order matches TsvStringForExport, and the keys are the ones ExpenseFromString
        /// reads.
        /// </summary>
        public static string HeaderKeys()
        {
            return "carname\ttype\tlocation\tdate\todometer\tcost\tdetails\timage\treminderdate\treminderodometer\tdatemodified\tsourceid";
        }

        public static Expense ExpenseFromString(string data, string header)
        {
            var results = new Dictionary<string, string>();
            var datacomps = data.Split('\t');
            var headercomps = header.Split('\t');
            string name, location, details, image, type;
            DateTime date, reminder;
            double cost, odometer, reminderod;
            Guid sourceid;
            DateTime modified;

            // Pairs columns by index up to the shorter line, and a repeated header key makes
            // Dictionary.Add throw. Values are stored raw; the ";;" to newline reversal happens
            // only at the end, and only for four text fields.
            for (var i = 0; i < datacomps.Length && i < headercomps.Length; i++)
            {
                results.Add(headercomps[i], datacomps[i]);
            }

            if (results.ContainsKey("carname"))
                name = results["carname"];
            else
                name = "My Car";

            // An absent date becomes DateTime.FromOADate(0), the OLE Automation epoch, which also
            // serves as the empty reminder value below.
            if (results.ContainsKey("date"))
                date = results["date"].DateFromStandardDate();
            else
                date = DateTime.FromOADate(0);

            if (results.ContainsKey("reminderdate"))
            {
                reminder = results["reminderdate"].DateFromStandardDate();
                // A reminder that is past or less than 24 hours ahead of local now is kept only if
                // it is not earlier than the expense date. Example: expense on day 10, reminder on
                // day 5, now day 20. Reminder minus now is negative and reminder minus date is
                // negative, so the reminder is cleared. A reminder further ahead is kept without
                // this check.
                if ((reminder - DateTime.Now).TotalHours < 24)
                {
                    if ((reminder - date).TotalSeconds < 0)
                    {
                        reminder = DateTime.FromOADate(0);
                    }
                }
            }
            else
            {
                reminder = DateTime.FromOADate(0);
            }

            // double.Parse with the invariant culture throws on an empty or malformed value. A
            // present but blank odometer, reminderodometer or cost column therefore fails the
            // whole line instead of defaulting to 0.
            if (results.ContainsKey("odometer"))
                odometer = double.Parse(results["odometer"], CultureInfo.InvariantCulture);
            else
                odometer = 0;

            if (results.ContainsKey("reminderodometer"))
                reminderod = double.Parse(results["reminderodometer"], CultureInfo.InvariantCulture);
            else
                reminderod = 0;

            if (results.ContainsKey("location"))
                location = results["location"];
            else
                location = "";

            if (results.ContainsKey("details"))
                details = results["details"];
            else
                details = "";

            if (results.ContainsKey("cost"))
                cost = double.Parse(results["cost"], CultureInfo.InvariantCulture);
            else
                cost = 0;

            if (results.ContainsKey("type"))
                type = results["type"];
            else
                type = "";

            if (results.ContainsKey("image"))
                image = results["image"];
            else
                image = "";

            // Same id rule as for cars: an absent column keeps the fresh Guid, and an unparsable
            // one replaces the Guid.Empty that TryParse leaves.
            sourceid = Guid.NewGuid();
            if (results.ContainsKey("sourceid") && !Guid.TryParse(results["sourceid"], out sourceid))
            {
                sourceid = Guid.NewGuid();
            }

            // Fallback modification times use UTC, unlike the reminder check above, which compares
            // against local DateTime.Now.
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

            // Reverses the export escaping for the four fields TsvStringForExport escapes; tabs
            // written as ";" stay semicolons.
            details = details.Replace(";;", "\n");
            location = location.Replace(";;", "\n");
            name = name.Replace(";;", "\n");
            type = type.Replace(";;", "\n");

            return new Expense(name, type, location, details, odometer, cost, date, reminder, reminderod, image, -1, sourceid, modified);
        }

        public string TsvStringForExport()
        {
            // Tabs become ";" and newlines ";;". Imagename is written without escaping.
            var escapedname = Carname.Replace("\t", ";").Replace("\n", ";;");
            var escapedloc = Location.Replace("\t", ";").Replace("\n", ";;");
            var escapeddetails = Details.Replace("\t", ";").Replace("\n", ";;");
            var escapedtype = Type.Replace("\t", ";").Replace("\n", ";;");
            // Numbers use the general format with the invariant culture, so 1234.5 is written
            // "1234.5" in any locale, matching the invariant double.Parse on import.
            return string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}",
                escapedname,
                escapedtype,
                escapedloc,
                Date.StandardDate(),
                Odometer.ToString("", CultureInfo.InvariantCulture),
                Cost.ToString("", CultureInfo.InvariantCulture),
                escapeddetails,
                Imagename,
                ReminderDate.StandardDate(),
                ReminderOdometer.ToString("", CultureInfo.InvariantCulture),
                DateModified.ToString(CultureInfo.InvariantCulture), SourceId);
        }
    }
}
