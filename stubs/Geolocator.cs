// Replacement for the Plugin.Geolocator plug-in (CrossGeolocator), which no registry here serves.
// This is a stand-in written from the app's calls: the GPS fix comes from the setting
// GALTARO_POSITION ("lat,long" in invariant culture; unset or empty means no fix), and tests change
// it through CrossGeolocator.Current.CurrentPosition.
using System;
using System.Globalization;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        static readonly Lazy<GeolocatorImplementation> _current =
            new Lazy<GeolocatorImplementation>(() => new GeolocatorImplementation());

        /// <summary>
        /// The one shared instance; GALTARO_POSITION is read when it is first used.
        /// </summary>
        public static GeolocatorImplementation Current => _current.Value;
    }

    public class GeolocatorImplementation
    {
        public GeolocatorImplementation()
        {
            CurrentPosition = ParseSetting(Environment.GetEnvironmentVariable("GALTARO_POSITION"));
        }

        public bool IsGeolocationAvailable => true;

        /// <summary>
        /// Accuracy in meters; kept but not used, the fix is always exact.
        /// </summary>
        public double DesiredAccuracy { get; set; } = 100;

        /// <summary>
        /// Where the phone is; null means there is no GPS fix. Only Latitude and Longitude are used.
        /// </summary>
        public Position CurrentPosition { get; set; }

        /// <summary>
        /// Answers at once with a copy of CurrentPosition stamped now, or null when there is no fix.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            var fix = CurrentPosition;
            if (fix == null)
            {
                return Task.FromResult<Position>(null);
            }

            return Task.FromResult(new Position(fix.Latitude, fix.Longitude) { Timestamp = DateTimeOffset.Now });
        }

        static Position ParseSetting(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return null;
            }

            var parts = value.Split(',');
            double latitude;
            double longitude;
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
            {
                throw new FormatException($"GALTARO_POSITION must be \"lat,long\", e.g. \"52.3702,4.8952\", not \"{value}\".");
            }

            return new Position(latitude, longitude);
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }
}
