/*
 * Builds the login screen in code: a caption, a PinEntry bound to the view model's Code, and a
 * button wired to its LoginCommand, placed into BaseContentPage through AddContent. Entry.Text
 * binds two-way by default, so what the user types reaches Code, where LoginCommand reads it.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public class LoginPage : BaseContentPage<AuthenticationViewModel>
    {
        public LoginPage()
        {
            var label = new Label
            {
                Text = "Inlogcode",
                FontSize = 18,
                TextColor = Colors.LabelTextColor,
            };

            var pinEntry = new PinEntry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = 18
            };
            // The path is resolved against the entry's BindingContext at run time; nameof only
            // keeps the string in step with the property name.
            pinEntry.SetBinding(Entry.TextProperty, nameof(ViewModel.Code));
            // A delete on an emptied field puts the placeholder character back.
            pinEntry.KeyPress += (sender, e) =>
            {
                // Setting Text here also pushes EmptyKey into Code through the binding, which is
                // why ExecuteLoginCommand removes it before checking the length.
                if (string.IsNullOrEmpty(pinEntry.Text))
                {
                    pinEntry.Text = PinEntry.EmptyKey;
                }
            };

            var loginButton = new Button
            {
                Text = "Inloggen",
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Colors.GreenBackgroundButton,
                TextColor = Colors.LabelWhiteTextColor,
                FontSize = 18,
                Command = ViewModel.LoginCommand
            };

            AddContent(new StackLayout
            {
                Padding = new Thickness(15, 15, 15, 15),
                Children = { label, pinEntry, loginButton }
            });
        }
    }
}
