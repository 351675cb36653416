/*
 * Lists the teams of one client and offers two ways to add a team. The client is written into the
 * view model before the team fetch runs, and it is passed on with the tapped team to
 * SupervisorTeamDetail. Pull-to-refresh runs the same fetch again, and a tap while the view model
 * is busy is ignored.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
	public class SupervisorTeamsPage : BaseContentPage<SupervisorViewModel>
	{
		public SupervisorTeamsPage(Client customer)
		{
			ViewModel.Client = customer;
			ViewModel.FetchTeamItemsCommand.Execute(true);

			SetupUserInterface();
			ShowToolbar();
		}

		private void ShowToolbar()
		{
			// The toolbar item runs the same AddTeamCommand as the bottom button, but it has none
			// of the button's enabled-state binding.
			var addButton = new ToolbarItem("Toevoegen", null, () =>
			{
				ViewModel.AddTeamCommand.Execute(true);
			});

			ToolbarItems.Add(addButton);
		}

		private void SetupUserInterface()
		{
			Title = "Teams";

			var mainStackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			var itemListDataTemplate = new DataTemplate(typeof(TeamItemCell));

			var listView = new ListView
			{
				BackgroundColor = Color.Transparent,
				IsPullToRefreshEnabled = true,
				ItemTemplate = itemListDataTemplate,
				RowHeight = 70,
				SeparatorColor = Color.Transparent,
				SeparatorVisibility = SeparatorVisibility.None,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			listView.SetBinding(ListView.ItemsSourceProperty, "Teams");

			listView.Refreshing += (sender, e) =>
			{
				listView.IsRefreshing = true;
				ViewModel.FetchTeamItemsCommand.Execute(true);
				listView.IsRefreshing = false;
			};

			// Selection is cleared at once, so rows never stay highlighted.
			listView.ItemSelected += (s, e) =>
			{
				listView.SelectedItem = null;
			};

			listView.ItemTapped += async (s, e) =>
			{
				if (ViewModel.IsBusy)
				{
					return;
				}

				// The push is awaited, so the busy scope ends once the page is shown.
				using (new Busy(ViewModel))
				{
					Team team = e.Item as Team;

					if (team == null)
					{
						return;
					}

					SupervisorTeamDetail supervisorTeamDetail = new SupervisorTeamDetail(ViewModel.Client, team);

					await Navigation.PushAsync(supervisorTeamDetail);

					listView.SelectedItem = null;
				}
			};

			listView.SelectedItem = null;

			var addTeamButton = new Button
			{
				Text = "Team toevoegen",
				HeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = Colors.GreenBackgroundButton,
				TextColor = Colors.LabelWhiteTextColor,
				FontSize = 18,
				Command = ViewModel.AddTeamCommand,
            };

            // IsEnabled follows IsNetworkReachable and IsNotRemoteRefresh combined by
            // AllTrueConverter; for example, with the network reachable but IsNotRemoteRefresh
            // false, the pair is not all true.
            addTeamButton.SetBinding(IsEnabledProperty, new MultiBinding { Bindings = { new Binding("IsNetworkReachable"),
				new Binding("IsNotRemoteRefresh") }, Converter = Converters.AllTrueConverter.Instance });

			var buttonHolder = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				Padding = new Thickness(15, 15, 15, 15),
				Children = { addTeamButton },
			};
			    
			// The list takes the expanding space and the button holder, with its End option, stays
			// beneath it.
			mainStackLayout.Children.Add(listView);
			mainStackLayout.Children.Add(buttonHolder);

			AddContent(mainStackLayout);
		}
	}
}
