/*
 * Builds the page for reporting a team photo's content as unwanted. The constructor hands the
 * photo to the view model before the controls are built. The e-mail entry and the photo preview
 * are bound by name to the view model's Email and TeamPhoto, and the report button's enabled state
 * follows IsValidEmail. Reporting runs SendReportCommand and leaves the page, while cancelling
 * leaves it without sending anything.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    /// <summary>
    /// Report page.
    /// </summary>
    public class ReportPage : BaseContentPage<ReportViewModel>
    {

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportPage"/> class.
        /// </summary>
        /// <param name="teamPhoto">Team photo.</param>
        public ReportPage(TeamPhoto teamPhoto)
        {
            // The TeamPhoto setter raises a change notification, so the bindings below also follow
            // it if the photo is replaced later.
            this.ViewModel.TeamPhoto = teamPhoto;
            // The toolbar back button is hidden, so the report and cancel buttons are the visible
            // ways to leave this page.
            NavigationPage.SetHasBackButton(this, false);
            SetupPageInterface();
        }

        /// <summary>
        /// Sets up the page interface.
        /// </summary>
        void SetupPageInterface()
        {

            this.Title = "Ongewenste content melden";


            // The e-mail entry section.
            Label emailLabel = new Label
            {
                Text = "E-mail adres",
                FontSize = 18,
                TextColor = Colors.LabelTextColor,
            };

            Entry emailEntry = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                FontSize = 18,
                Keyboard = Keyboard.Email,
            };
            // Each edit goes to the view model's Email setter, which also raises IsValidEmail so
            // the report button's state changes while the user types.
            emailEntry.SetBinding(Entry.TextProperty, nameof(ViewModel.Email));
            var emailSection = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 15, 15, 15),
                Children =
                {
                    emailLabel,
                    emailEntry
                }
            };


            // The section has a fixed height of 220 and clips its children, so a tall image can't
            // spill over the buttons below it.
            var imageUploadSection = new StackLayout
            {
                HeightRequest = 220,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Colors.LightBackgroundColor,
                IsClippedToBounds = true,
                Spacing = 0,
                Padding = new Thickness(0),
            };

            var image = new Image {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                HeightRequest = 220
            };
            // Both paths resolve through TeamPhoto, so the thumbnail is hidden whenever the
            // photo's IsAvailable is false.
            image.SetBinding(Image.IsVisibleProperty, $"{nameof(ViewModel.TeamPhoto)}.{nameof(TeamPhoto.IsAvailable)}");
            image.SetBinding(Image.SourceProperty, $"{nameof(ViewModel.TeamPhoto)}.{nameof(TeamPhoto.EventImageThumbnail)}");
            imageUploadSection.Children.Add(image);

            var reportButton = new Button
            {
                Text = "Melden",
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Colors.GreenBackgroundButton,
                TextColor = Colors.LabelWhiteTextColor,
                FontSize = 18,
            };
            // The button stays disabled until Helpers.IsValidEmail accepts the typed address,
            // which also covers an empty or null entry.
            reportButton.SetBinding(Button.IsEnabledProperty, $"{nameof(ViewModel.IsValidEmail)}");
            reportButton.Clicked += (sender, e) =>
            {
                // The command wraps a parameterless action, so the argument is not read. Execute
                // starts the asynchronous send and returns at once, and the page is popped without
                // waiting for the result. Any failure is reported through the view model's
                // exception message.
                this.ViewModel.SendReportCommand.Execute(true);
                Navigation.PopAsync();
            };

            var cancelButton = new Button
            {
                Text = "Annuleer",
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Colors.LightBackgroundColor,
                TextColor = Colors.LabelTextColor,
                FontSize = 18,
            };
            cancelButton.Clicked += (sender, e) =>
            {
                Navigation.PopAsync();
            };

            // EndAndExpand takes up the remaining height, which places the buttons at the bottom
            // of the layout.
            var okButtonSection = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(15, 15, 15, 15),
                Children =
                {
                    reportButton,
                    cancelButton
                }
            };

            var layout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
               Children = {
                   emailSection,
                   imageUploadSection,
                    okButtonSection
                }
            };
      

            // A scroll view keeps all three sections reachable when they are taller than the
            // screen.
            var scrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = layout
            };

            AddContent(scrollView);

           
        }
    }
}
