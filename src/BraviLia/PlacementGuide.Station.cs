using System;
using System.Globalization;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.CifNET.LinearGeometry;

namespace BraviLia
{
    public static partial class PlacementGuide
    {
        /// <summary>
        /// The station of the projected point: its distance along the alignment in master units,
        /// written as hundreds "+" the rest with the user's station precision, for example 1234.5
        /// at precision 2 gives "12+34.50" and 5 gives "0+05.00". A point that does not project
        /// onto the alignment gives an empty string.
        /// </summary>
        static string GetStationFromPoint(Alignment alignment, LinearPoint point)
        {
            if (point == null)
            {
                return string.Empty;
            }

            int precision = Math.Max(0, stationprecision);
            double distance = Math.Round(ConvertMeterToMaster(point.DistanceAlong), precision);
            string sign = distance < 0 ? "-" : string.Empty;
            distance = Math.Abs(distance);

            double hundreds = Math.Floor(distance / 100.0);
            double rest = Math.Round(distance - hundreds * 100.0, precision);
            // Rounding the rest can reach 100, which belongs to the next hundred.
            if (rest >= 100.0)
            {
                hundreds += 1;
                rest -= 100.0;
            }

            string restFormat = precision > 0 ? "00." + new string('0', precision) : "00";
            return sign + hundreds.ToString("0", CultureInfo.InvariantCulture) + "+" + rest.ToString(restFormat, CultureInfo.InvariantCulture);
        }
    }
}
