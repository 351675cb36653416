using System;
using System.Linq;

using Xamarin.Forms;

namespace GaltaRo.Shared
{
    /// <summary>
    /// Cell for lap table.
    /// </summary>
    public class LapCell : ViewCell
	{
		/// <summary>
		/// Creates new instance.
		/// </summary>
		public LapCell()
		{
			var indexView = new Label
			{
				Text = "Lap",
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				FontAttributes = FontAttributes.Bold,
				FontFamily = "Menlo-Regular"
			};

			var timeView = new Label
			{
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontFamily = "Menlo-Regular"
            };
			// The binding context is the lap value itself, a double in milliseconds.
			timeView.SetBinding(Label.TextProperty, ".", converter: new CountdownConverter());

			// add index left aligned
			var indexLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Start,
				Children = {indexView}
			};

			// add time right aligned
			var timeLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Children = {timeView}
			};

			// set stacklayout with required presets
			View = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions =  LayoutOptions.CenterAndExpand,
				Padding = new Thickness(17, 5, 17, 5),
				Children = {indexLayout, timeLayout},
				HeightRequest = 40
			};
		}
	}

    /// <summary>
    /// Converts milliseconds to time labels.
    /// Example: 15000 milliseconds ==> "00:00:15"
    /// </summary>
    public class CountdownConverter : IValueConverter
    {
        /// <summary>
        /// Converts milliseconds to time labels. Capacity is 24h. If the time is more than 24 hours, returns "24:00:00".
        /// 
        /// </summary>
        /// <param name="value">Data passed from the View.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">Parameter value.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>Time label</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value, before any binding context is set, shows zero time.
            if (value == null)
            {
                return "00:00:00";
            }
            // The cast throws if the bound value is not a boxed double, so only double sources may
            // use this converter.
            TimeSpan time = TimeSpan.FromMilliseconds((double)value);

            // Anything under one second shows as zero, for example 999 ms gives "00:00:00".
            if (time.TotalSeconds < 1)
            {
                return "00:00:00";
            }
            else if (time.TotalSeconds >= 86400)
            {
                // From 86400 seconds on the display is capped, since Hours wraps at a day.
                return "24:00:00";
            }
            else
            {
                return string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
            }
        }

        /// <summary>
        /// Reverse conversion not implemented.
        /// </summary>
        /// <param name="value">The target object.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">parameter object.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings may use this converter.
            throw new NotImplementedException();
        }
	}
}
