/*
 * Supervisor screen for one client: the constructor binds the client to the view model, starts the
 * fetch, registers the client in Settings and adds a close-activity menu entry, then builds the
 * layout. Most controls have their visibility bound to view model flags, so the page switches
 * between the open-activity actions (teams, camera, album) and the expired ones (gallery, reopen)
 * without being rebuilt. Tapping the photo area starts the customer photo command.
 */
using System;

using Xamarin.Forms;

using static GaltaRo.Shared.Resources;

namespace GaltaRo.Shared
{
	public class SupervisorClientPage : BaseContentPage<SupervisorViewModel>
	{
		MenuListItem expireMenuOption;

		public SupervisorClientPage (Client customer)
		{
			// Must come first, because the fetch command, AddClient and SetupPageInterface all
			// read ViewModel.Client.
			ViewModel.Client = customer;
			ViewModel.FetchClientCommand.Execute (true);
			// Runs before the title is read, so whether Name carries the "*" mark depends on
			// Settings.Instance.Clients at this point.
			Settings.Instance.AddClient (ViewModel.Client);

			// The entry's command awaits CloseProject; the item is kept in expireMenuOption and
			// also added to ViewModel.MenuItems.
			expireMenuOption = new MenuListItem () { Id = 2, IconSource = "expire", Title = "Activiteit afsluiten", Cmd = new Command (async () => {
				await CloseProject ();
			}) };
			ViewModel.MenuItems.Add (expireMenuOption);

			SetupPageInterface ();
		}

		void SetupPageInterface ()
		{
			// Set once rather than bound, so later changes to the name or active state do not
			// update the title.
			this.Title = ViewModel.Client.Name;

			var photoImage = new Image {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFit,
				HeightRequest = 220
			};
			// The image and the placeholder bind to the same IsAvailable flag, the placeholder
			// through InverseBoolConverter, so exactly one of them is visible.
			photoImage.SetBinding (Image.IsVisibleProperty, "Client.Photo.IsAvailable");
			photoImage.SetBinding (Image.SourceProperty, "Client.Photo.EventImageThumbnail");

			var placeholderStack = new StackLayout {
				Children = {
					new Image {
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						Aspect = Aspect.AspectFill,
						Source = "photo_placeholder"
					},
					new Label {
						Text = "Klik hier om een groepsfoto te maken.",
						HorizontalOptions = LayoutOptions.CenterAndExpand,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						TextColor = Colors.LabelTextColor,
					}
				},
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			placeholderStack.SetBinding (StackLayout.IsVisibleProperty, "Client.Photo.IsAvailable", 
				converter: Converters.InverseBoolConverter.Instance);

			var imageStack = new StackLayout {
				HeightRequest = 220,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Colors.LightBackgroundColor,
				IsClippedToBounds = true,
				Spacing = 0,
				Padding = new Thickness (0),
				Children = {
					photoImage,
					placeholderStack
				}
			};

			var photoTap = new TapGestureRecognizer ();
			photoTap.Tapped += (sender, args) => {
				ViewModel.MakeCustomerPhotoCommand.Execute (true);
			};

			// Index 0 is photoImage and index 1 is placeholderStack, following the Children order
			// above; because they share one recognizer, a tap on either runs
			// MakeCustomerPhotoCommand.
			imageStack.Children [0].GestureRecognizers.Add (photoTap);
			imageStack.Children [1].GestureRecognizers.Add (photoTap);

			var teamsButton = new Button {
				Text = "Teams",
				HeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Colors.GreenBackgroundButton,
				TextColor = Colors.LabelWhiteTextColor,
				FontSize = 18
			};
			// The teams, camera and album buttons show while IsNotExpired is true, and the gallery
			// and reopen buttons show while IsExpired is true, so the two groups replace each
			// other.
			teamsButton.SetBinding (Button.IsVisibleProperty, "IsNotExpired");

			teamsButton.Clicked += (object sender, EventArgs e) => {
				Navigation.PushAsync (new SupervisorTeamsPage (ViewModel.Client));
			};

			var photoGalleryButton = new Button {
				Text = "Fotogalerij",
				HeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Colors.GreenBackgroundButton,
				TextColor = Colors.LabelWhiteTextColor,
				FontSize = 18
			};
			photoGalleryButton.SetBinding (Button.IsVisibleProperty, "IsExpired");

			photoGalleryButton.Clicked += (object sender, EventArgs e) => {
				Navigation.PushAsync (new PhotoGallery (ViewModel.Client, false), true);
			};

			var photoButton = new Button {
				Text = "Maak een foto",
				HeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = Colors.GreenBackgroundButton,
				TextColor = Colors.LabelWhiteTextColor,
				FontSize = 18,
				Command = ViewModel.MakeEventPhotoCommand
			};
			photoButton.SetBinding (Button.IsVisibleProperty, "IsNotExpired");

			var albumPhotoButton = new Button {
				Text = "Kies foto uit album",
				HeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = Colors.GreenBackgroundButton,
				TextColor = Colors.LabelWhiteTextColor,
				FontSize = 18,
				Command = ViewModel.GetEventPhotoFromAlbumCommand
			};
			albumPhotoButton.SetBinding (Button.IsVisibleProperty, "IsNotExpired");

			var reOpenButton = new Button {
				Text = "Her-openen",
				HeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Colors.LightBackgroundColor,
				TextColor = Colors.LabelTextColor,
				FontSize = 18
			};
			// Reopening also needs the network: the button stays visible when the activity is
			// expired but is disabled while IsNetworkReachable is false.
			reOpenButton.SetBinding (Button.IsEnabledProperty, "IsNetworkReachable");
			reOpenButton.SetBinding (Button.IsVisibleProperty, "IsExpired");

			reOpenButton.Clicked += (sender, e) => {
				ViewModel.ReOpenCommand.Execute (true);
			};

			// The text is fixed at construction, so ActivityId 4021 shows "Logincode: 4021"; the
			// button has no click handler.
			var helpButton = new Button {
				Text = String.Concat("Logincode: ", ViewModel.Client.ActivityId),
				HeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = Colors.BarBackgroundColor,
				TextColor = Colors.BarTextColor,
				FontSize = 18
			};

			var topStack = new StackLayout{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness(15, 15, 15, 15),
				Children = {
					teamsButton,
					photoButton,
					albumPhotoButton,
					photoGalleryButton,
					reOpenButton
				}
			};

			// EndAndExpand lets this stack take the leftover height and push the login code to the
			// bottom.
			var bottonStack = new StackLayout{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Padding = new Thickness (15, 15, 15, 15),
				Children = {
					helpButton
				}
			};

			var contentStack = new StackLayout{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					imageStack,
					topStack,
					bottonStack
				}
			};

			// The scroll view keeps every button reachable when the photo area and the stacks are
			// taller than the screen.
			var scrollView = new ScrollView {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = contentStack
			};

			AddContent (scrollView);
		}
	}
}
