/*
 * Shows one team of a client: a tappable photo area above a map of the team's last known location.
 * The constructor writes the team and client into the shared view model before building the page,
 * because SetupPageInterface reads ViewModel.Team for the title and the first pins. A location
 * fetch is then started, and when the view model reports a changed Team, OnPropertyChanged
 * recentres the map and replaces all pins with a single pin for the team.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace GaltaRo.Shared
{
   public class SupervisorTeamDetail : BaseContentPage<SupervisorViewModel>
	{
		private Map map;

		public SupervisorTeamDetail(Client client, Team team)
		{
			ViewModel.Team = team;
			ViewModel.Client = client;

			SetupPageInterface();

			// The map exists now, so a fetched location can move it.
			ViewModel.PropertyChanged += OnPropertyChanged;
			ViewModel.FetchTeamLocationCommand.Execute(true);
		}

		/// <summary>
		/// Only the Team property is handled; a team whose LastKnownLocation is null leaves the map
		/// as it is.
		/// </summary>
		protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "Team":
					if (ViewModel.Team.LastKnownLocation != null)
					{
						var lastKnownLocation = new Position(
							ViewModel.Team.LastKnownLocation.Latitude,
							ViewModel.Team.LastKnownLocation.Longitude);

						map.MoveToRegion(MapSpan.FromCenterAndRadius(lastKnownLocation, Distance.FromMeters(100)));

						Pin lastKnownLocationPin = new Pin
						{
							Type = PinType.Place,
							Position = lastKnownLocation,
							Label = ViewModel.Team.Name ?? "Team ?"
						};

						// Clearing first drops the default pin and any earlier team pin, so
						// exactly one pin remains.
						map.Pins.Clear();
						map.Pins.Add(lastKnownLocationPin);
					}
					break;
			}
		}

		private void SetupPageInterface()
		{
			Title = ViewModel.Team.Name;

			var teamPhoto = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Colors.LightBackgroundColor,
				IsClippedToBounds = true,
				HeightRequest = 320,
                Spacing = 0,
				Padding = new Thickness(0),

			};

			var teamPhotoImage = new Image
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFit,
				HeightRequest = 320,
			};
			teamPhotoImage.SetBinding(VisualElement.IsVisibleProperty, "Team.Photo.IsAvailable");
			teamPhotoImage.SetBinding(Image.SourceProperty, "Team.Photo.EventImageThumbnail");

            var teamPhotoPlaceholder = new StackLayout
			{
				Children =
				{
					new Image
					{
						Source = ImageSource.FromFile("photo_placeholder"),
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Aspect = Aspect.AspectFill,
					},
					new Label
					{
						Text = "Klik hier om een teamfoto te maken.",
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						TextColor = Colors.LabelTextColor,
					}
				},
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
			};

			// The placeholder binds the same IsAvailable path as the image but through
			// InverseBoolConverter, so both visibilities follow a single flag.
			teamPhotoPlaceholder.SetBinding(VisualElement.IsVisibleProperty, "Team.Photo.IsAvailable", BindingMode.Default, Converters.InverseBoolConverter.Instance);

			// One recognizer serves both the photo and the placeholder, so a tap on either runs
			// MakeTeamPhotoCommand.
			var teamPhotoTapGestureRecognizer = new TapGestureRecognizer();
			teamPhotoTapGestureRecognizer.Tapped += (sender, args) => {
				ViewModel.MakeTeamPhotoCommand.Execute(true);
			};
			teamPhotoPlaceholder.GestureRecognizers.Add(teamPhotoTapGestureRecognizer);
            teamPhotoImage.GestureRecognizers.Add(teamPhotoTapGestureRecognizer);

			teamPhoto.Children.Add(teamPhotoImage);
            teamPhoto.Children.Add(teamPhotoPlaceholder);

			map = new Map
			{
				IsShowingUser = false,
				WidthRequest = 960,
				HeightRequest = 320,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			// The map opens on Location.DefaultLocation with a 100-metre radius and a pin there,
			// before any team data is considered.
			var defaultLocation = new Position(
				Location.DefaultLocation.Latitude,
				Location.DefaultLocation.Longitude);

			map.MoveToRegion(MapSpan.FromCenterAndRadius(defaultLocation, Distance.FromMeters(100)));

			Pin defaultLocationPin = new Pin
			{
				Type = PinType.Place,
				Position = defaultLocation,
				Label = "Demo Festival",
			};

			map.Pins.Add(defaultLocationPin);

			// When the team already has a location, the map is moved again and a second pin is
			// added, so both pins show until a Team change clears them.
			if (ViewModel.Team.LastKnownLocation != null)
			{
				defaultLocation = new Position(
					ViewModel.Team.LastKnownLocation.Latitude,
					ViewModel.Team.LastKnownLocation.Longitude);

				map.MoveToRegion(MapSpan.FromCenterAndRadius(defaultLocation, Distance.FromMeters(100)));

				defaultLocationPin = new Pin
				{
					Type = PinType.Place,
					Position = defaultLocation,
					Label = ViewModel.Team.Name ?? "Team ?",
				};
				map.Pins.Add(defaultLocationPin);
			}

			var stackLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Padding = new Thickness(0),
				Children = {
					teamPhoto,
					map
				}
			};

			// The scroll view lets the 320-high photo and the 320-high map be reached on screens
			// shorter than their combined height.
			var scrollView = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = stackLayout,
			};

			AddContent(scrollView);
		}
	}
}
