/*
 * Defines a geographic point with a timestamp whose setters go through SetPropertyChanged. It also
 * provides a shared fallback point that LocationService returns when no real position is obtained.
 */
using System;
using Newtonsoft.Json;

namespace GaltaRo.Shared
{
    public class Location : Entity
    {
        private double _latitude;
        private double _longitude;
        private DateTime _timestamp;

        public double Latitude
        {
            get { return _latitude; }
            set { SetPropertyChanged(ref _latitude, value); }
        }

        public double Longitude
        {
            get { return _longitude; }
            set { SetPropertyChanged(ref _longitude, value); }
        }

        public DateTime Timestamp
        {
            get { return _timestamp; }
            set { SetPropertyChanged(ref _timestamp, value); }
        }

        public Location()
        {
            // Each instance gets a new Guid string as its Id, including DefaultLocation.
            Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// The fallback's Timestamp is DateTime.MinValue, the default DateTime.
        /// </summary>
        public static Location DefaultLocation = new Location
        {
            Latitude = 52.252031,
            Longitude = 5.764114,
            Timestamp = new DateTime()
        };
    }
}
