/*
 * Computes a fingerprint of a query row. The values of 27 fixed column names are joined with
 * commas in a fixed order and hashed with MD5 into a 32-character lowercase hex string.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace BriraVio.CarLogbook.Shared
{
    public class Methods
    {
        public static string RowHashForQueryResult(Dictionary<string, string> queryresult)
        {
            string results = null;
            using (var md5 = MD5.Create())
            {
                var items = new List<string>();
                var properties = new string[] { "category", "carname", "make", "model", "year", "plates", "engine", "vin", "details", "image", "date", "odometer", "distance", "quantity", "isfull", "cost", "location", "type", "reminder", "reminderodometer", "enddate", "odometerstart", "odometerend", "departure", "destination", "private", "rate" };

                // An absent key adds an empty string, so each position keeps its meaning, and keys
                // outside the list do not affect the hash. Reordering or extending the list
                // changes every hash.
                for (var i = 0; i < properties.Length; i++)
                {
                    if (queryresult.ContainsKey(properties[i]))
                    {
                        items.Add(queryresult[properties[i]].ToString());
                    }
                    else
                    {
                        items.Add("");
                    }
                }

                results = string.Join(",", items);
                // Each of MD5's 16 bytes becomes two hex digits.
                results = string.Join("", md5.ComputeHash(Encoding.UTF8.GetBytes(results)).Select(s => s.ToString("x2")));

                return results;
            }
        }
    }
}
