using System;
using System.Globalization;
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public class Converters
    {
        private Converters()
        {
        }

        /// <summary>
        /// Throws if the bound value is not a bool, including null.
        /// </summary>
        public class InverseBoolConverter : IValueConverter
        {
            /// <summary>
            /// Shared instance so bindings need no new converter each time.
            /// </summary>
            public static InverseBoolConverter Instance = new InverseBoolConverter();

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !(bool)value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Negation is its own inverse, so two-way bindings round-trip.
                return !(bool)value;
            }
        }
    }
}
