// Stand-in for Xamarin.Essentials' Geocoding: finds an address's town in the towns the phone knows
// (places.txt, shipped inside this assembly) and answers with the town's centre. An address naming
// no known town gives no location.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geocoding
    {
        static readonly Lazy<List<KeyValuePair<string, (double Latitude, double Longitude)>>> places =
            new Lazy<List<KeyValuePair<string, (double Latitude, double Longitude)>>>(ReadPlaces);

        /// <summary>
        /// The town named last in the address wins, since the street often bears a town's name too
        /// ("Via Roma 1- Milano (MI) 20121" is in Milano).
        /// </summary>
        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));

            var found = new List<Location>();
            var bestIndex = -1;
            foreach (var place in places.Value)
            {
                var pattern = @"(?<!\p{L})" + Regex.Escape(place.Key) + @"(?!\p{L})";
                var matches = Regex.Matches(address, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (matches.Count == 0)
                    continue;
                var index = matches[matches.Count - 1].Index;
                if (index <= bestIndex)
                    continue;
                bestIndex = index;
                found.Clear();
                found.Add(new Location(place.Value.Latitude, place.Value.Longitude, DateTimeOffset.UtcNow));
            }
            return Task.FromResult<IEnumerable<Location>>(found);
        }

        static List<KeyValuePair<string, (double Latitude, double Longitude)>> ReadPlaces()
        {
            var result = new List<KeyValuePair<string, (double Latitude, double Longitude)>>();
            var assembly = typeof(Geocoding).Assembly;
            using (var stream = assembly.GetManifestResourceStream("Xamarin.Essentials.places.txt"))
            using (var reader = new StreamReader(stream))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
                        continue;
                    var parts = line.Split(';');
                    if (parts.Length != 3
                        || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                        || !double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                        throw new InvalidDataException("places.txt: bad line: " + line);
                    result.Add(new KeyValuePair<string, (double, double)>(parts[0].Trim(), (latitude, longitude)));
                }
            }
            return result;
        }
    }
}
