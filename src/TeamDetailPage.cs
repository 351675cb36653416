/*
 * Builds a team detail page entirely in code, with two full-size layouts stacked on top of each
 * other. Each layout's IsVisible is bound to an expiry flag on the view model, so only one of them
 * is seen at a time. The constructor gives the view model its team and may push a settings dialog
 * first. It stores the team in settings, builds the interface, and then starts the info and client
 * fetch commands. The buttons either run view model commands or push other pages onto the
 * navigation stack.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using GaltaRo.Shared;

namespace GaltaRo.Shared
{
    public class TeamDetailPage : BaseContentPage<TeamViewModel>
    {
        /// <summary>
        /// The team passed in becomes the page title and the view model's Team, and the view
        /// model's name is copied from it. IsExpired is read only after Team is assigned, so the
        /// expiry check at the next branch concerns this team.
        /// </summary>
        public TeamDetailPage(Team team)
        {
            Title = team.Name;

            ViewModel.Team = team;
            ViewModel.TeamName = ViewModel.Team.Name;

            // The settings dialog is pushed modally only when three things hold: no team is stored
            // yet, the event is not expired, and the network is reachable.
            // Settings.Instance.SetTeam runs after this check, so the check sees the stored state
            // from before this page opened. Moving SetTeam above it would change which case opens
            // the dialog. PushModalAsync is not awaited, so the constructor goes on building the
            // page while the dialog appears.
            if (Settings.Instance.Team == null && !ViewModel.IsExpired && ViewModel.IsNetworkReachable )
            {
                Navigation.PushModalAsync (new TeamSettingsPage (team).WithinNavigationPage ());
            }

            // The back button is hidden, so the page offers no built-in way back to the previous
            // page in its navigation stack.
            NavigationPage.SetHasBackButton (this, false);

			Settings.Instance.SetTeam (ViewModel.Team);

            // The interface is built before the fetch commands run, so the bindings are in place
            // when the fetched data arrives.
            SetupPageInterface();

            ViewModel.FetchTeamInfoCommand.Execute(true);
            ViewModel.FetchClientCommand.Execute(true);
        }

        #region Page
        /// <summary>
        /// Two alternative layouts are built here, one for a running event and one for an expired
        /// event. Binding paths such as IsExpired and Team.Photo.IsAvailable are resolved against
        /// the page's binding context and are not checked until runtime. Both layouts are placed at
        /// the same spot in a RelativeLayout, and that layout sits inside a ScrollView.
        /// </summary>
        void SetupPageInterface() {

            // ##### TEAM PHOTO #####
            StackLayout teamPhotoStack = new StackLayout
            {
                HeightRequest = 220,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Colors.LightBackgroundColor,
                IsClippedToBounds = true,
                Spacing = 0,
                Padding = new Thickness(0, 0, 0, 0)
            };

            // IMAGE

            Image teamPhotoImage = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFit,
                HeightRequest = 220
            };

            // The real photo is visible only when Team.Photo.IsAvailable is true. Its source is
            // the thumbnail from the same Photo object.
            teamPhotoImage.SetBinding(IsVisibleProperty, "Team.Photo.IsAvailable");
            teamPhotoImage.SetBinding(Image.SourceProperty, "Team.Photo.EventImageThumbnail");

            // emptyview

            Image noteamPhotoImage = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Aspect = Aspect.AspectFill,
                Source = "photo_placeholder"
            };

            // The prompt text is fixed in code, so it is not localised.
            Label noteamPhotoImageLabel = new Label
            {
                Text = "Klik hier om een teamfoto te maken.",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Colors.LabelTextColor,
            };

            StackLayout emptyTeamPhotoView = new StackLayout
            {
                Children =
                {
                    noteamPhotoImage,
                    noteamPhotoImageLabel,
                },
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            // The placeholder view uses the inverted value of the same flag that drives the real
            // photo. For any boolean value, one of the two views is visible and the other is
            // hidden.
            emptyTeamPhotoView.SetBinding(IsVisibleProperty, "Team.Photo.IsAvailable", converter: Converters.InverseBoolConverter.Instance);

            // A single tap recognizer is shared by the photo and the placeholder. A tap on either
            // one runs MakeTeamPhotoCommand with true as its parameter.
            var tapTeamPhotoGestureRecognizer = new TapGestureRecognizer();
            tapTeamPhotoGestureRecognizer.Tapped += (sender, args) => ViewModel.MakeTeamPhotoCommand.Execute(true);

            teamPhotoImage.GestureRecognizers.Add(tapTeamPhotoGestureRecognizer);
            emptyTeamPhotoView.GestureRecognizers.Add(tapTeamPhotoGestureRecognizer);

            teamPhotoStack.Children.Add (teamPhotoImage);
            teamPhotoStack.Children.Add (emptyTeamPhotoView);

            // ##### BUTTONS #####
            Button makeEventPhotosButton = new Button
            {
                Text = "Maak een foto",
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Colors.GreenBackgroundButton,
                TextColor = Colors.LabelWhiteTextColor,
                FontSize = 18,
            };

            // This button has its own binding to IsNotExpired, separate from the stack that
            // contains it.
            makeEventPhotosButton.SetBinding(IsVisibleProperty, "IsNotExpired");
            makeEventPhotosButton.Clicked += (object sender, EventArgs e) =>
            {
                // The command is run from the click handler with the parameter true, not through
                // the button's Command property, so the command's CanExecute does not enable or
                // disable the button.
                ViewModel.MakeEventPhotoCommand.Execute(true);
            };

            Button photosGalleryButton = new Button
            {
                Text = "Fotogalerij",
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Colors.GreenBackgroundButton,
                TextColor = Colors.LabelWhiteTextColor,
                FontSize = 18,
            };

            photosGalleryButton.Clicked += (object sender, EventArgs e) =>
            {
                // A new gallery page is created on every click and pushed with the current team.
                // The false argument is passed as it stands.
                Navigation.PushAsync(new PhotoGallery(ViewModel.Team, false));
            };

            Button shareOnFacebook = new Button
            {
                Text = "Share on Facebook",
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Colors.BlueBackgroundButton,
                TextColor = Colors.LabelWhiteTextColor,
                FontSize = 18,
            };

            shareOnFacebook.Clicked += (object sender, EventArgs e) =>
            {
                // The share page gets the view model's current team, which is read at click time
                // and not when the page is built.
                Navigation.PushAsync(new SharePage(ViewModel.Team));
            };

            // This button uses the Command property, unlike the click handlers above. Its enabled
            // state therefore follows the CanExecute of MakePhoneCallCommand.
            Button callInGuideButton = new Button
            {
                Text = "Bel de begeleider",
                HeightRequest = 55,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Colors.LightBackgroundColor,
                TextColor = Colors.LabelTextColor,
                Command = ViewModel.MakePhoneCallCommand,
                FontSize = 18
            };

            StackLayout spacingStack1 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                Padding = new Thickness(15, 15, 15, 15),
                Children =
                {
                    makeEventPhotosButton,
                    photosGalleryButton,
                    shareOnFacebook
                }
            };

            // EndAndExpand lets this stack take the leftover vertical space, which pushes the
            // guide call button toward the bottom of its parent.
            StackLayout spacingStack2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Padding = new Thickness(15, 15, 15, 15),
                Children = {
                    callInGuideButton
                }
            };

            // Stack for EVENT IS NOT EXPIRED
            StackLayout notExpiredStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    teamPhotoStack,
                    spacingStack1,
                    spacingStack2
                }
            };

            // This binding, together with the IsExpired binding on the other stack, decides which
            // layout is shown. If IsNotExpired and IsExpired ever disagree, both layouts or
            // neither could be visible at the same time.
            notExpiredStack.SetBinding(IsVisibleProperty, "IsNotExpired");

            // Stack for EVENT IS EXPIRED
            Image topImage = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                Source = "top_image",
            };

            Label headerLabel = new Label
            {
                Text = "Heb je een leuke dag gehad?",
                FontAttributes = FontAttributes.Bold,
                TextColor = Colors.BarTextColor,
                BackgroundColor = Colors.BarBackgroundColor,
            };

            Label label1 = new Label
            {
                Text = "Onlangs heb je deelgenomen aan een uitje dat door Zomerdag Uitjes is georganiseerd. Wij vonden het leuk dat je er was!",
                FontAttributes = FontAttributes.None,
                TextColor = Colors.BarTextColor,
                BackgroundColor = Colors.BarBackgroundColor
            };

            Label label2 = new Label
            {
                Text = "Hopelijk heeft het uitje veel lachende gezichten opgeleverd en hebben jullie mooie herinneringen kunnen maken.",
                FontAttributes = FontAttributes.None,
                TextColor = Colors.BarTextColor,
                BackgroundColor = Colors.BarBackgroundColor
            };

            Label label3 = new Label
            {
                Text = "Tijdens het evenement hebben wij foto's gemaakt. Benieuwd hoe je erop staat?",
                FontAttributes = FontAttributes.None,
                TextColor = Colors.BarTextColor,
                BackgroundColor = Colors.BarBackgroundColor
            };

            // The photo album and home page buttons run their view model commands through the
            // Command property.
            Button openPhotosButton = new Button
            {
                Text = "BEKIJK DE FOTO'S",
                HeightRequest = 55,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Colors.GreenBackgroundButton,
                TextColor = Colors.LabelWhiteTextColor,
                FontSize = 18,
                Command = ViewModel.OpenPhotoAlbumCommand
            };

            Button openHomePageButton = new Button
            {
                Text = "www.zomerdag-uitjes.example",
                HeightRequest = 55,
                WidthRequest = 200,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.Transparent,
                TextColor = Colors.BarTextColor,
                FontSize = 18,
                Command = ViewModel.OpenHomePageCommand
            };

            StackLayout textStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Spacing = 20,
                Padding = new Thickness(20, 0, 20, 0),
                Children =
                {
                    headerLabel,
                    label1,
                    label2,
                    label3,
                    openPhotosButton,
                    openHomePageButton,
                }
            };

            Image bottomImage = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                Source = "bottom_image"
            };

            // This is the expired-event layout: a top image, a text block and a bottom image. It
            // uses the bar background colour so that it fills the area behind the text.
            StackLayout eventIsExpiredStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    topImage,
                    textStack,
                    bottomImage
                },
                Spacing = 20,
                Padding = new Thickness(0, 15, 0, 15),
                BackgroundColor = Colors.BarBackgroundColor
            };

            // When IsExpired is true this layout is shown over the same area as the running-event
            // layout.
            eventIsExpiredStackLayout.SetBinding(IsVisibleProperty, "IsExpired");

            // Relative layout for all stacks
            RelativeLayout mainContainer = new RelativeLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Each layout is placed at the origin (0, 0) with the parent's full width and height.
            // For example, a 360 by 640 parent gives both children the bounds 0, 0, 360, 640. The
            // two stacks overlap completely, and their visibility bindings decide which one is
            // seen.
            mainContainer.Children.Add(notExpiredStack,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((Xamarin.Forms.RelativeLayout p) =>
                {
                    return p.Width;
                }),
                Constraint.RelativeToParent((p) =>
                {
                    return p.Height;
                }));
            // This layout is added after the first one, so it sits later in the child order. It
            // uses the same full-size constraints as the first layout.
            mainContainer.Children.Add(eventIsExpiredStackLayout,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent((Xamarin.Forms.RelativeLayout p) =>
                {
                    return p.Width;
                }),
                Constraint.RelativeToParent((p) =>
                {
                    return p.Height;
                }));

            // The ScrollView lets the content scroll when it is taller than the screen. Its single
            // content is the RelativeLayout that holds both stacks.
            ScrollView mainScrollView = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = mainContainer
            };

            // The finished scroll view is handed to AddContent, which comes from BaseContentPage,
            // as the page's content.
            AddContent(mainScrollView);
        }
        #endregion

    }
}
