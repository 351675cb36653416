/*
 * Builds a page with a team header, an album photo and a map centered on where that photo was
 * taken. The constructor assigns both photos before SetupPageInterface. The header and picture
 * bind to TeamPhoto and AlbumPhoto paths, and the map reads AlbumPhoto.Location directly, so
 * albumPhoto must not be null. A PropertyChanged handler recenters the map and adds a pin whenever
 * AlbumPhoto changes later.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace GaltaRo.Shared {
	public class PhotoDetail : BaseContentPage<TeamViewModel>
	{
		/// <summary>
		/// This is created in SetupPageInterface. The PropertyChanged handler relies on it existing
		/// before any change fires.
		/// </summary>
		private Map _map;

		public PhotoDetail(TeamPhoto teamPhoto, TeamPhoto albumPhoto)
		{
			Title = "Foto";

			ViewModel.TeamPhoto = teamPhoto;
			ViewModel.AlbumPhoto = albumPhoto;

			SetupPageInterface();

			// The handler is subscribed after SetupPageInterface, so _map is already set. Each
			// AlbumPhoto change adds another pin without removing the earlier ones.
			ViewModel.PropertyChanged += (sender, e) =>
			{
				if (e.PropertyName == "AlbumPhoto")
				{
					if (ViewModel.AlbumPhoto.Location != null)
					{
						var position = new Position(ViewModel.AlbumPhoto.Location.Latitude, ViewModel.AlbumPhoto.Location.Longitude);
						_map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(100)));

						var pin = new Pin()
						{
							Type = PinType.Place,
							Position = position,
							Label = ViewModel.AlbumPhoto.TeamName ?? "Team ?"
						};

						_map.Pins.Add(pin);
					}
				}
			};
		}

		/// <summary>
		/// Returns a RelativeLayout in which the report icon floats over the header. It sits at x =
		/// parent width − 40 and y = 15. For example, on a 360-wide page the 25-wide icon spans x
		/// 320 to 345.
		/// </summary>
		Layout SetupTeamHeader()
		{
			var labelTeamname = new Label
			{
				BackgroundColor = Color.White,
				FontAttributes = FontAttributes.None,
				FontSize = 22,
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Colors.LabelTextColor,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start
			};

			labelTeamname.SetBinding(Label.TextProperty, "TeamPhoto.TeamName");

			var teamIcon = new Image
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFill,
				HeightRequest = 54,
				WidthRequest = 54,
				MinimumWidthRequest = 54
			};

			teamIcon.SetBinding(Image.SourceProperty, "TeamPhoto.EventImageThumbnail");

			var teamReport = new Image
			{
				Source = "report_icon",
				WidthRequest = 25,
				HeightRequest = 25
			};

			var gesture = new TapGestureRecognizer();
			gesture.Tapped += (sender, args) =>
			{
				// The report concerns the album photo, not the team photo. The navigation task is
				// not awaited.
				Navigation.PushAsync(new ReportPage(ViewModel.AlbumPhoto));
			};
			teamReport.GestureRecognizers.Add(gesture);

			var headerTop = new StackLayout
			{
				Children =
				{
					labelTeamname,
				},
				Spacing = 0,
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			var teamIconWrapper = new StackLayout
			{
				Children = { teamIcon },
				BackgroundColor = Color.White,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Start,
				HeightRequest = 60,
				WidthRequest = 60,
				MinimumWidthRequest = 60,
				Padding = new Thickness(0)
			};

			var sl = new StackLayout {
				Children = { teamIconWrapper, headerTop },
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(10, 10, 10, 10),
				BackgroundColor = Color.White,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			var rl = new RelativeLayout();
			// Only x and y constraints are given, so the header stack sizes itself.
			rl.Children.Add(sl, Constraint.Constant(0), Constraint.Constant(0));
			rl.Children.Add(teamReport, Constraint.RelativeToParent(p => p.Width - 40), Constraint.Constant(15));

			return rl;
		}

		void SetupPageInterface()
		{
			var header = SetupTeamHeader();

			var pic = new Image
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Aspect = Aspect.AspectFit,
				HeightRequest = 300
			};
			pic.SetBinding(Image.SourceProperty, "AlbumPhoto.EventImageThumbnail");

			var picWrapper = new StackLayout
			{
				Children = { pic },
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Colors.LightBackgroundColor,
				IsClippedToBounds = true,
				Padding = new Thickness(0),
				HeightRequest = 300
			};

			_map = new Map
			{
				IsShowingUser = false,
				WidthRequest = 960,
				HeightRequest = 220,
				VerticalOptions = LayoutOptions.EndAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};

			// The map first centers on the default location with a fixed pin. If the photo has a
			// location, the map then recenters on it with a 100 m radius and adds a second pin,
			// and the default pin stays.
			var position = new Position(Location.DefaultLocation.Latitude, Location.DefaultLocation.Longitude);
			_map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(100)));

			var pin = new Pin()
			{
				Type = PinType.Place,
				Position = position,
				Label = "Northwind Outings"
			};
			_map.Pins.Add(pin);

			if (ViewModel.AlbumPhoto.Location != null)
			{
				position = new Position(ViewModel.AlbumPhoto.Location.Latitude, ViewModel.AlbumPhoto.Location.Longitude);
				_map.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMeters(100)));

				pin = new Pin()
				{
					Type = PinType.Place,
					Position = position,
					Label = ViewModel.AlbumPhoto.TeamName ?? "Team ?"
				};

				_map.Pins.Add(pin);
			}

			// content
			var content = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 0,
				Padding = new Thickness(0),
				Children =
				{
					header,
					picWrapper,
					_map
				}		 
			};
			// The whole stack scrolls, so the 300-tall picture and the 220-tall map can extend
			// beyond the screen.
			var sv = new ScrollView
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = content
			};

			AddContent(sv);
		}
	}
}
