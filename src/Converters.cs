/*
 * Holds shared converter instances for Xamarin.Forms bindings, nested in a class that cannot be
 * instantiated.
 */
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

        public class InverseBoolConverter : IValueConverter
        {
            public static InverseBoolConverter Instance = new InverseBoolConverter();

            /// <summary>
            /// Negation works in both directions, so a two-way binding round-trips. A value that is
            /// not a boxed bool throws from the cast.
            /// </summary>
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !(bool)value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return !(bool)value;
            }
        }

        /// <summary>
        /// True only while every bound value is true, for a control that two states enable.
        /// </summary>
        public class AllTrueConverter : IMultiValueConverter
        {
            public static AllTrueConverter Instance = new AllTrueConverter();

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // Entries that are not bools, including null, count as false. An empty values
                // array yields true, because TrueForAll holds vacuously.
                return Array.TrueForAll(values, value => value is bool b && b);
            }

            /// <summary>
            /// Only one-way bindings are supported, and writing back throws.
            /// </summary>
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
