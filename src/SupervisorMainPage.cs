/*
 * Lists the supervisor's clients and opens a SupervisorClientPage for the tapped one. The list
 * binds to the view model's Clients, which is fetched again each time the page appears and on
 * pull-to-refresh.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
	public class SupervisorMainPage : BaseContentPage<SupervisorViewModel>
	{
		private ListView listView;

		public SupervisorMainPage()
		{
			SetupPageInterface();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			ViewModel.FetchCustomerItemsCommand.Execute(true);

			// The null-conditional makes the test false when Clients is null, so the scroll back
			// to the first client only runs on a non-empty list.
			if (ViewModel.Clients?.Count > 0)
			{
				listView.ScrollTo(ViewModel.Clients[0], ScrollToPosition.Start, false);
			}
		}

		private void SetupPageInterface()
		{
			Title = "Klant kiezen";

			var mainStackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
			};

			var itemListDataTemplate = new DataTemplate(typeof(ClientItemCell));

			listView = new ListView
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

			listView.SetBinding(ListView.ItemsSourceProperty, "Clients");

			listView.Refreshing += (sender, e) =>
			{
				listView.IsRefreshing = true;
				ViewModel.FetchCustomerItemsCommand.Execute(true);
				listView.IsRefreshing = false;
			};

			// Selection is cleared as soon as it is made, so no row stays highlighted after a tap.
			listView.ItemSelected += (s, e) =>
			{
				listView.SelectedItem = null;
			};

			listView.ItemTapped += async (s, e) =>
			{
				// A tap while busy is dropped, so quick repeated taps cannot push the client page
				// twice.
				if (ViewModel.IsBusy)
				{
					return;
				}

				using (new Busy(ViewModel))
				{
					Client client = e.Item as Client;

					if (client == null)
					{
						return;
					}

					SupervisorClientPage supervisorClientPage = new SupervisorClientPage(client);

					await Navigation.PushAsync(supervisorClientPage);

					listView.SelectedItem = null;
				}
			};

			listView.SelectedItem = null;

			mainStackLayout.Children.Add(listView);

			AddContent(mainStackLayout);
		}
	}
}
