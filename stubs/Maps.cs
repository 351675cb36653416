// Replacement for the Xamarin.Forms.Maps package, which no registry here serves for this app. This
// is a stand-in written from the app's calls: the Map is a plain view that keeps its pins and the
// region it was last moved to; nothing draws it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public bool IsShowingUser { get; set; }

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>
        /// The region given to the last MoveToRegion call; null before the first.
        /// </summary>
        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            if (mapSpan == null)
            {
                throw new ArgumentNullException(nameof(mapSpan));
            }

            VisibleRegion = mapSpan;
        }
    }

    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public struct Distance
    {
        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }

    public class MapSpan
    {
        // Meters along one degree of the equator (WGS84 equatorial circumference / 360).
        const double MetersPerDegree = 2 * Math.PI * 6378137.0 / 360;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>
        /// Half of the span's shorter side, in meters; a longitude degree shrinks by cos(latitude).
        /// </summary>
        public Distance Radius
        {
            get
            {
                var latitudeMeters = LatitudeDegrees * MetersPerDegree;
                var longitudeMeters = LongitudeDegrees * MetersPerDegree * Math.Cos(Center.Latitude * Math.PI / 180);
                return Distance.FromMeters(Math.Min(latitudeMeters, longitudeMeters) / 2);
            }
        }

        /// <summary>
        /// A span 2 * radius high and wide around center; the longitude degrees grow by
        /// 1 / cos(latitude) so the span keeps the same width in meters.
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Meters / MetersPerDegree;
            var longitudeDegrees = Math.Min(360, latitudeDegrees / Math.Cos(center.Latitude * Math.PI / 180));
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }

    public class Pin
    {
        public PinType Type { get; set; }

        public Position Position { get; set; }

        public string Label { get; set; }
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }
}
