/*
 * A fixed waiting screen: a running activity indicator above a centred "Een moment geduld..."
 * label on the app's background colour, with no bindings or behaviour of its own.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    /// <summary>
    /// Shown while App checks the stored code with the service.
    /// </summary>
    public class EnsureAuthenticedPage : ContentPage
    {
        public EnsureAuthenticedPage()
        {
            BackgroundColor = Colors.BackgroundColor;
            Content = new StackLayout
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new ActivityIndicator { IsRunning = true, Color = Colors.LabelTextColor },
                    new Label { Text = "Een moment geduld...", TextColor = Colors.LabelTextColor, HorizontalOptions = LayoutOptions.CenterAndExpand }
                }
            };
        }
    }
}
