/*
 * Builds a list row for a team: an icon on the left, the team name in the middle and a forward
 * arrow on the right, with a one-unit line underneath. The constructor creates the views first and
 * then binds them. The bindings read Name and Photo.EventImageThumbnail from whatever object
 * becomes the cell's BindingContext.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public class TeamItemCell : ViewCell
    {
        /// <summary>
        /// These fields are kept so that SetupBindings can reach the views that SetupUserInterface
        /// creates.
        /// </summary>
        Label nameLabel;
        StackLayout textLayout;
        StackLayout mainLayout;
        Image iconImage;


        public TeamItemCell()
        {
            // The order matters: SetupBindings calls SetBinding on nameLabel and iconImage, and
            // those fields stay null until SetupUserInterface has assigned them.
            SetupUserInterface();
            SetupBindings();
        }


        void SetupUserInterface()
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
                HorizontalOptions = LayoutOptions.Start
            };

            // The image is a 54-unit square set inside the 60-unit left column. AspectFill scales
            // the picture to cover the whole square and crops whatever does not fit.
            iconImage = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFill,
                HeightRequest = 54,
                WidthRequest = 54,
                MinimumWidthRequest = 54
            };

            StackLayout left = new StackLayout
            {
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 60,
                WidthRequest = 60,
                MinimumWidthRequest = 60,
                Children =
                {
                    iconImage
                },
                Padding=new Thickness(0)
            };

            // EndAndExpand takes up the spare width in the horizontal row, which keeps the arrow
            // against the right edge.
            Image forward = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    Source = "forward",
                    HeightRequest = 18,
                    WidthRequest = 18,
                    MinimumWidthRequest = 18,
                    Aspect = Aspect.AspectFit
                };

            // The 10-unit left padding puts a gap between the icon column and the name.
            // FillAndExpand lets the name use the middle width, and WordWrap lets long names run
            // onto more lines.
            textLayout = new StackLayout
            {
                Children =
                {
                    nameLabel
                },
                Spacing = 0,
                Padding = new Thickness(10, 0, 0, 0),
                BackgroundColor = Color.Transparent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The bottom padding is 0, so the separator line sits directly under the row.
            mainLayout = new StackLayout
            {
                Children =
                {
                    left,
                    textLayout,
                    forward
                },
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 8, 10, 0),
                BackgroundColor = Color.White,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // A 1-unit-high bar drawn in the label text colour acts as the line between rows.
            BoxView splitter = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Colors.LabelTextColor,
                HeightRequest = 1,
                MinimumHeightRequest = 1,
            };


            // Spacing is 0 so that no gap appears between the row and its separator.
            StackLayout layout = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                Padding = new Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = {
                    mainLayout,
                    splitter
                },
                Spacing = 0
            };
            View = layout;
        }


        void SetupBindings()
        {
            nameLabel.SetBinding(Label.TextProperty, "Name");
            // This is a dotted path, so it reads the context's Photo first and then that object's
            // EventImageThumbnail.
            iconImage.SetBinding(Image.SourceProperty, "Photo.EventImageThumbnail");
        }
    }
}
