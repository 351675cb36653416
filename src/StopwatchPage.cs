/*
 * Builds the stopwatch screen in code and binds it to StopwatchViewModel. It has a large time
 * label converted by CountdownConverter, left and right buttons whose commands, labels and
 * right-side color come from the view model, and a lap list bound to Laps and drawn with LapCell.
 * Appearing and disappearing are forwarded to OnActive and OnInactive, which add and remove the
 * view model's handler on the countdown's Ticked event, so the time label only follows the running
 * clock while the page is shown.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    /// <summary>
    /// Page that contains stopwatch.
    /// </summary>
    public class StopwatchPage : BaseContentPage<StopwatchViewModel>
    {
        /// <summary>
        /// Kept as a field so the lap list outlives SetupPageInterface. Its items come from the
        /// model's Laps ObservableCollection, so each added lap shows up as a new 40-unit row.
        /// </summary>
        ListView _lapPanel;
        /// <summary>
        /// Creates new instance.
        /// </summary>
        public StopwatchPage()
        {
            SetupPageInterface();
        }

        /// <summary>
        /// Called when appear, passes to ViewModel.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribing on each appearance and unsubscribing on disappearance keeps one Ticked
            // handler for the visible page.
            ViewModel.OnActive();
        }

        /// <summary>
        /// Called after disappeared, passes to ViewModel.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Without this, the Countdown singleton's event would keep calling into this view
            // model after the page is gone, and would keep it alive.
            ViewModel.OnInactive();
        }

        /// <summary>
        /// Setup the layout for the page.
        /// </summary>
        private void SetupPageInterface()
        {
            // set the common attributes
            Title = "Stopwatch";

            //// set the time elapsed label and bindings
            Label timeLabel = new Label()
            {
                Text = "00:00:00",
                FontSize = 48,
                TextColor = Colors.LabelTextColor,
                FontFamily = "Courier",
            };

            // The converter turns the millisecond value into hours, minutes and seconds. For
            // example, 15000 shows as 00:00:15, anything under one second shows as 00:00:00, and
            // 86400000 or more shows as 24:00:00.
            timeLabel.SetBinding(Label.TextProperty,
							     new Binding("TimeElapsed",
                                             converter: new CountdownConverter()));

            // set commands
            Button leftButton = new Button
            {
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Colors.GreenBackgroundButton,
                TextColor = Colors.LabelWhiteTextColor,
                FontSize = 18,
                Command = ViewModel.ToggleCommandLeft,
                WidthRequest = 40
            };
            // The text reads Lap while running and Reset when stopped. ExecuteRightCommand raises
            // the change notification for it after toggling the running state.
            leftButton.SetBinding(Button.TextProperty, "LeftCommandLabel");

            Button rightButton = new Button
            {
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Colors.GreenBackgroundButton,
                TextColor = Colors.LabelWhiteTextColor,
                FontSize = 18,
                Command = ViewModel.ToggleCommandRight,
                WidthRequest = 40
            };
            rightButton.SetBinding(Button.TextProperty, "RightCommandLabel");
            // Only the right button binds its color, so the green set above is replaced: red while
            // running and green when stopped. The left button always stays green.
            rightButton.SetBinding(BackgroundColorProperty, "RightCommandColor");

            //// set the layout

            // for the buttons
            StackLayout buttonPanel = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 15, 15, 15),
                Children = { leftButton, rightButton }
            };
            
            // for the Time label
            StackLayout stopWatchClockPanel = new StackLayout
            {
               	Children = { timeLabel },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions =  LayoutOptions.CenterAndExpand,
                Padding = new Thickness(15, 15, 15, 15)
            };

            // compose it all in one panel
            StackLayout stopWatchPanel = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Children = { stopWatchClockPanel, buttonPanel },
                HeightRequest = 280
            };

            // Laps panel - ListView
            _lapPanel = new ListView { ItemTemplate = new DataTemplate(typeof(LapCell)), SeparatorVisibility = SeparatorVisibility.None, RowHeight = 40 };
            // The list binds to Laps by name, and ExecuteLeftCommand raises a change notification
            // for Laps after adding a lap or clearing them.
            _lapPanel.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Laps");

            // stopwatch panel and lap cells
            StackLayout stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { stopWatchPanel, _lapPanel }
            };

            // add layout as content
            AddContent(stackLayout);
        }
    }
}
