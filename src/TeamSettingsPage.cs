/*
 * Modal editor for a team's name and photo. The constructor copies the team's name into the view
 * model's TeamName, which the entry edits, and the photo area binds through Team.Photo. Save runs
 * SaveTeamInfoCommand and closes the page; Cancel only closes it, so the save command never runs.
 */
using System;

using Xamarin.Forms;
using static GaltaRo.Shared.Resources;

namespace GaltaRo.Shared
{
	public class TeamSettingsPage: BaseContentPage<TeamViewModel>
	{
		public TeamSettingsPage (Team team)
		{
			ViewModel.Team = team;
			// The entry binds to this TeamName rather than to Team.Name directly, so it opens
			// showing the team's current name.
			ViewModel.TeamName = team.Name;

			SetupPageInterface ();
		}

		void SetupPageInterface ()
		{
			this.Title = "Team Instellingen";

			var nameEntry = new Entry {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				FontSize = 18
			};
			nameEntry.SetBinding (Entry.TextProperty, "TeamName");

			var photoImage = new Image {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFit,
				HeightRequest = 220
			};
			// One flag drives both images, the placeholder through InverseBoolConverter, so only
			// one of them shows; unlike the client page, the placeholder here is a bare image with
			// no caption.
			photoImage.SetBinding (Image.IsVisibleProperty, "Team.Photo.IsAvailable");
			photoImage.SetBinding (Image.SourceProperty, "Team.Photo.EventImageThumbnail");

			var placeholderImage = new Image {
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Aspect = Aspect.AspectFill,
				Source = "photo_placeholder"
			};
			placeholderImage.SetBinding (Image.IsVisibleProperty, "Team.Photo.IsAvailable", converter: Converters.InverseBoolConverter.Instance);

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
					placeholderImage
				}
			};

			var photoTap = new TapGestureRecognizer ();
			photoTap.Tapped += (sender, args) => {
				ViewModel.MakeTeamPhotoCommand.Execute (true);
			};

			// The indexes follow the Children order, photoImage then placeholderImage, and the
			// shared recognizer makes a tap on either run MakeTeamPhotoCommand.
			imageStack.Children [0].GestureRecognizers.Add (photoTap);
			imageStack.Children [1].GestureRecognizers.Add (photoTap);

			var saveButton = new Button {
				Text = "Opslaan",
				HeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Colors.GreenBackgroundButton,
				TextColor = Colors.LabelWhiteTextColor,
				FontSize = 18
			};

			// The page is popped as soon as Execute returns, and both buttons use PopModalAsync,
			// so the page must have been pushed modally.
			saveButton.Clicked += (object sender, EventArgs e) => {
				ViewModel.SaveTeamInfoCommand.Execute (true);
				Navigation.PopModalAsync ();
			};

			var cancelButton = new Button{
				Text = "Annuleer",
				HeightRequest = 55,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End,
				BackgroundColor = Colors.LightBackgroundColor,
				TextColor = Colors.LabelTextColor,
				FontSize = 18
			};

			cancelButton.Clicked += (object sender, EventArgs e) => {
				Navigation.PopModalAsync ();
			};

			var bottonStack = new StackLayout{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand,
				Padding = new Thickness (15, 15, 15, 15),
				Children = {
					saveButton,
					cancelButton
				}
			};

			// Here the name field sits above the photo, and the Save and Cancel stack expands down
			// to the bottom.
			var topStack = new StackLayout{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start,
				Padding = new Thickness (15, 15, 15, 15),
				Children = {
					nameEntry
				}
			};

			var contentStack = new StackLayout{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Children = {
					topStack,
					imageStack,
					bottonStack
				}
			};

			// Wrapped in a scroll view so the buttons stay reachable on short screens.
			var scrollView = new ScrollView {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = contentStack
			};

			AddContent (scrollView);
		}
	}
}
