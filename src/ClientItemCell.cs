/*
 * Builds one list row for a client: a 60-by-60 box holding a 54-unit thumbnail, the client's name
 * and a forward chevron, with a one-unit line underneath. The constructor builds the views into
 * fields first and binds them second, so SetupBindings relies on SetupUserInterface having already
 * run. Everything the row shows comes from its BindingContext, which is the list item it is drawn
 * for.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public class ClientItemCell : ViewCell
    {
        private Label nameLabel;
        private StackLayout textLayout;
        private StackLayout mainLayout;
        private Image iconImage;

        public ClientItemCell()
        {
            SetupUserInterface();
            SetupBindings();
        }

        private void SetupUserInterface()
		{
			nameLabel = new Label
			{
				BackgroundColor = Color.White,
				FontAttributes = FontAttributes.None,
				FontSize = 18,
				LineBreakMode = LineBreakMode.WordWrap,
				VerticalTextAlignment = TextAlignment.Center,
				TextColor = Colors.LabelTextColor,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
			};

			iconImage = new Image
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFill,
				HeightRequest = 54,
				WidthRequest = 54,
				MinimumWidthRequest = 54,
			};

			var stackLayoutIcon = new StackLayout
			{
				BackgroundColor = Color.White,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Start,
				HeightRequest = 60,
				WidthRequest = 60,
				MinimumWidthRequest = 60,
				Children = { iconImage },
				Padding = new Thickness(0),
			};

			var chevronImage = new Image
			{
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Source = ImageSource.FromFile("forward"),
				HeightRequest = 18,
				WidthRequest = 18,
				MinimumWidthRequest = 18,
				Aspect = Aspect.AspectFit,
			};

			textLayout = new StackLayout
			{
				Children = { nameLabel },
				Spacing = 0,
				Padding = new Thickness(10,0,0,0),
				BackgroundColor = Color.Transparent,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			mainLayout = new StackLayout
			{
				Children = { stackLayoutIcon, textLayout, chevronImage },
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness(10, 6, 10, 0),
				BackgroundColor = Color.White,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			// The cell draws its own separator because the pages that use it hide the ListView
			// separators.
			var seperatorLine = new BoxView
			{
				HeightRequest = 1,
				MinimumHeightRequest = 1,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Color = Colors.LabelTextColor,
			};

			var mainStackLayout = new StackLayout
			{
				BackgroundColor = Color.Transparent,
				Children = { 
					mainLayout,
					seperatorLine
				},
				Padding = new Thickness(0, 0, 0, 0),
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
			};

			// Matches the RowHeight of 70 that the pages set on their ListViews.
			Height = 70;		
			View = mainStackLayout;
		}

		private void SetupBindings()
		{
			// Both paths resolve against the row's item rather than against a page view model, so
			// each row shows its own client's name and thumbnail.
			nameLabel.SetBinding(Label.TextProperty, "Name");
			iconImage.SetBinding(Image.SourceProperty, "Photo.EventImageThumbnail");
		}

    }
}
