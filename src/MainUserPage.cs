/*
 * Shows the current user's teams in a pull-to-refresh list, bound to the view model's Teams, with
 * a hint label at the bottom shown while NoData is true. Tapping a row pushes a TeamDetailPage for
 * that team. Pulling down runs FetchTeamItemsCommand. Whenever Teams is raised, OnPropertyChanged
 * may open the first team on its own, so a reload can navigate without a tap.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public class MainUserPage : BaseContentPage<UserViewModel>
    {
        public MainUserPage() 
        {
            SetupUserInterface();

            // Subscribed after the UI is built, so the list and its bindings exist before the
            // first Teams notification arrives.
            ViewModel.PropertyChanged += OnPropertyChanged;
        }


        void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case "Teams":
                    // Exactly one team, or expired access with any team, skips the choice and
                    // opens the first team in list order. This runs each time Teams is raised.
                    if (ViewModel.Teams.Count == 1 || ViewModel.IsExpired && ViewModel.Teams.Count > 0)
                    {
                        var page = new TeamDetailPage(ViewModel.Teams[0]);
                        Navigation.PushAsync(page);
                    }
                    break;
            }
        }

        private void SetupUserInterface()
        {
            Unfocus();

            Title = "Team kiezen";

            var scrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            var dataTemplate = new DataTemplate(typeof(TeamItemCell));

            var listView = new ListView
            {
                BackgroundColor = Color.Transparent,
                IsPullToRefreshEnabled = true,
                ItemTemplate = dataTemplate,
                RowHeight = 70,
                SeparatorColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The path "Teams" is resolved against the page's binding context, the same property
            // that OnPropertyChanged watches.
            listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "Teams");

            listView.Refreshing += (sender, e) =>
            {
                listView.IsRefreshing = true;
                ViewModel.FetchTeamItemsCommand.Execute(true);
                // IsRefreshing is cleared as soon as Execute returns, so the spinner only covers
                // work the command does synchronously.
                listView.IsRefreshing = false;
            };

            // Clearing the selection keeps rows from staying highlighted and lets the same row be
            // tapped again; navigation is handled by ItemTapped instead.
            listView.ItemSelected += (s, e) => listView.SelectedItem = null;

            listView.ItemTapped += async (s, e) =>
            {
                // IsBusy stops rapid taps from pushing several detail pages while the awaited
                // PushAsync is still running.
                if (IsBusy) return;
                IsBusy = true;

                Team chosenTeam = e.Item as Team;

                if (chosenTeam == null)
                    return;

                var detailPage = new TeamDetailPage(chosenTeam);

                await Navigation.PushAsync(detailPage);

                listView.SelectedItem = null;

                IsBusy = false;
            };

            listView.SelectedItem = null;

            var label = new Label
            {
                TextColor = Colors.InfoToastTextColor,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Text = "Sleep omlaag om de lijst te verversen."
            };
            // The hint shows only while NoData is true.
            label.SetBinding(Label.IsVisibleProperty, "NoData");

            var relativeLayout = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            relativeLayout.Children.Add(
                listView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((p) => p.Width),
                Constraint.RelativeToParent((p) => p.Height)
            );

            relativeLayout.Children.Add(
                label,
                Constraint.Constant(0),
                Constraint.RelativeToParent((p) => p.Height - 35),
                Constraint.RelativeToParent((p) => p.Width),
                Constraint.Constant(35)
            );

            scrollView.Content = relativeLayout;

            AddContent(scrollView);
        }
    }
}
