/*
 * Represents one car of the logbook and converts it to and from a tab-separated line.
 * TsvStringForExport writes eleven columns in the order HeaderKeys lists, escaping tabs and
 * newlines. CarFromString pairs a data line with a header line by position, fills absent columns
 * with defaults and reverses the newline escaping. A parsed car gets RowId -1, and Equals compares
 * only the descriptive strings, so two cars read from different sources can still match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace BriraVio.CarLogbook.Shared
{
    public class Car : Record
    {
        public string Make { get; set; }
        public string Model { get; set; }
        public string Plates { get; set; }
        public string Engine { get; set; }
        public string Details { get; set; }
        public string Vin { get; set; }
        public string Year { get; set; }
        public string Imagename { get; set; }

        /// <summary>
        /// Delegates to SetCar, so construction and later updates assign the same fields.
        /// </summary>
        public Car(string nname, string mmake, string mmodel, string yyear, string pplates, string eengine, string vvin, string ddetails, string iimagename, int rrowid, Guid ssourceid, DateTime ddatemodified)
        {
            SetCar(nname, mmake, mmodel, yyear, pplates, eengine, vvin, ddetails, iimagename, rrowid, ssourceid, ddatemodified);
        }

        public void SetCar(string nname, string mmake, string mmodel, string yyear, string pplates, string eengine, string vvin, string ddetails, string iimagename, int rrowid, Guid ssourceid, DateTime ddatemodified)
        {
            Carname = nname;
            Make = mmake;
            Model = mmodel;
            Plates = pplates;
            Engine = eengine;
            Details = ddetails;
            Vin = vvin;
            Year = yyear;
            Imagename = iimagename;
            RowId = rrowid;
            SourceId = ssourceid;
            DateModified = ddatemodified;
        }

        /// <summary>
        /// Compares the nine text fields with ordinal string equality; RowId, SourceId and
        /// DateModified are ignored. Each field of this instance must be non-null, because each one
        /// is dereferenced.
        /// </summary>
        public bool Equals(Car othercd)
        {
            if (
              !Carname.Equals(othercd.Carname) ||
              !Make.Equals(othercd.Make) ||
              !Model.Equals(othercd.Model) ||
              !Plates.Equals(othercd.Plates) ||
              !Engine.Equals(othercd.Engine) ||
              !Details.Equals(othercd.Details) ||
              !Vin.Equals(othercd.Vin) ||
              !Year.Equals(othercd.Year) ||
              !Imagename.Equals(othercd.Imagename)
              )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The keys are in the exact order TsvStringForExport writes its columns, so a file headed
        /// with this line reads back through CarFromString.
        /// </summary>
        public static string HeaderKeys()
        {
            return "carname\tmake\tmodel\tyear\tplates\tengine\tvin\tdetails\timage\tdatemodified\tsourceid";
        }

        public static Car CarFromString(string data, string header)
        {
            var results = new Dictionary<string, string>();
            var datacomps = data.Split('\t');
            var headercomps = header.Split('\t');

            // Pairs columns by index up to the shorter of the two lines. Extra data columns are
            // dropped, and missing ones fall back to the defaults below. A header that repeats a
            // key makes Dictionary.Add throw.
            for (var i = 0; i < datacomps.Length && i < headercomps.Length; i++)
            {
                // Reverses the export escaping, where a newline is written as ";;".
                results.Add(headercomps[i], datacomps[i].Replace(";;", "\n"));
            }

            string name, make, model, plates, engine, details, year, vin, image;
            DateTime date;
            Guid sourceid;

            if (results.ContainsKey("carname"))
                name = results["carname"];
            else
                name = "My Car";

            if (results.ContainsKey("make"))
                make = results["make"];
            else
                make = "";

            if (results.ContainsKey("model"))
                model = results["model"];
            else
                model = "";

            if (results.ContainsKey("plates"))
                plates = results["plates"];
            else
                plates = "";

            if (results.ContainsKey("engine"))
                engine = results["engine"];
            else
                engine = "";

            if (results.ContainsKey("details"))
                details = results["details"];
            else
                details = "";

            if (results.ContainsKey("year"))
                year = results["year"];
            else
                year = "";

            if (results.ContainsKey("vin"))
                vin = results["vin"];
            else
                vin = "";

            if (results.ContainsKey("image"))
                image = results["image"];
            else
                image = "";

            // A value that does not parse with the invariant culture is handled like an absent
            // column and gets the current UTC time.
            if (results.ContainsKey("datemodified"))
            {
                if (DateTime.TryParse(results["datemodified"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var parseddate))
                {
                    date = parseddate;
                }
                else
                {
                    date = DateTime.UtcNow;
                }
            }
            else
            {
                date = DateTime.UtcNow;
            }

            // A sourceid column that is empty or does not parse gets a fresh id as well.
            sourceid = Guid.NewGuid();
            // On failure, TryParse leaves sourceid as Guid.Empty, which is why it is overwritten.
            // When the column is absent, the id from the line above stands.
            if (results.ContainsKey("sourceid") && !Guid.TryParse(results["sourceid"], out sourceid))
            {
                sourceid = Guid.NewGuid();
            }

            // -1 is also Record's default RowId; the parsed date becomes DateModified.
            return new Car(name, make, model, year, plates, engine, vin, details, image, -1, sourceid, date);
        }

        public string TsvStringForExport()
        {
            // A tab becomes ";" and a newline ";;". CarFromString undoes only the second, so tabs
            // come back as semicolons and any literal ";;" in a field comes back as a newline.
            string escaped(string value) => value.Replace("\t", ";").Replace("\n", ";;");
            // DateModified is written in the invariant format, which CarFromString parses back
            // with the same culture.
            return string.Format(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}", escaped(Carname), escaped(Make), escaped(Model), escaped(Year), escaped(Plates), escaped(Engine), escaped(Vin), escaped(Details), escaped(Imagename), DateModified.ToString(CultureInfo.InvariantCulture), SourceId);
        }
    }
}
