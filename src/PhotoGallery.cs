/*
 * Builds a gallery page for a business entity: a three-column tile grid in a scroll view, above
 * buttons for taking or choosing a photo. The constructor builds the interface, sets the view
 * model's entity, subscribes to its property changes and then runs the refresh command. When the
 * view model reports a GenericEntity change, current album photos are laid out as tiles, and
 * photos added to the album later are appended one by one on the main thread. Tapping a tile
 * pushes a detail page for that photo.
 */
using Xamarin.Forms;
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Input;
namespace GaltaRo.Shared
{
  public class PhotoGallery : BaseContentPage<PhotoGallaryViewModel>
  {
    GridView _grid;
    ScrollView _gallery;
    bool _showPhotolbum;

    public PhotoGallery(BussinesEntity entity, bool photoAlbum = false)
    {
      Title = "Fotogalerij";
      _showPhotolbum = photoAlbum;
      // The command must exist before SetupPageInterface runs, because the grid copies it into its
      // Command property when it is built.
      ShowPhotoCommand = new Command<object>(ShowPhotoPage);
      SetupPageInterface();
      ViewModel.GenericEntity = entity;
      // The GenericEntity assignment above runs before this subscription, so it is not handled
      // here. A GenericEntity change raised by the refresh command below does reach
      // OnPropertyChanged.
      ViewModel.PropertyChanged += OnPropertyChanged;
      ViewModel.RefreshGalleryCommand.Execute(null);
    }

    protected void Album_CollectionChangedAsync(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Tiles are added on the main thread and awaited one at a time, so they keep the order of
      // NewItems. Removals and resets carry no NewItems and leave the grid unchanged.
      Device.BeginInvokeOnMainThread(async () =>
      {
        if (e.NewItems == null)
        {
          return;
        }

        foreach (TeamPhoto photo in e.NewItems)
        {
          await _grid.AddTile<TeamPhoto>(photo);
        }
      });
    }

    protected void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "GenericEntity")
      {
        if (ViewModel.Album.Count > 0)
        {
          // The busy indicator is hidden only after the existing tiles are built, and only when
          // the album has photos.
          _grid.BuildTiles(ViewModel.Album).ContinueWith((obj) => { HideBusyIndicator(); });
        }
        // The handler is attached after BuildTiles, so only photos added later go through
        // Album_CollectionChangedAsync.
        ViewModel.Album.CollectionChanged += Album_CollectionChangedAsync;
      }
    }
    public ICommand ShowPhotoCommand { get; private set; }
    private void ShowPhotoPage(object albumPhoto)
    {
      // The argument is the tapped tile's item; if it is not a TeamPhoto, the detail page receives
      // null.
      Navigation.PushAsync(new PhotoDetail(ViewModel.GenericEntity.Photo, albumPhoto as TeamPhoto));
    }

    void SetupPageInterface()
    {
      _grid = new GridView
      {
        MaxColumns = 3,
        TileHeight = 100,
        IsClippedToBounds = true,
        ItemTemplate = typeof(PhotoGidCell),
        Command = ShowPhotoCommand
      };

      var thumbnail = new Image
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.CenterAndExpand,
        Aspect = Aspect.AspectFit,
        HeightRequest = 220
      };
      thumbnail.SetBinding(VisualElement.IsVisibleProperty, "GenericEntity.Photo.IsAvailable", BindingMode.Default, null, null);
      thumbnail.SetBinding(Image.SourceProperty, "GenericEntity.Photo.EventImageThumbnail", BindingMode.Default, null, null);

      var placeholder = new Image
      {
        HorizontalOptions = LayoutOptions.CenterAndExpand,
        VerticalOptions = LayoutOptions.CenterAndExpand,
        Aspect = Aspect.AspectFill,
        Source = "photo_placeholder",
      };
      // Both images bind to the same IsAvailable flag, and the placeholder uses the inverse
      // converter, so just one of them shows.
      placeholder.SetBinding(VisualElement.IsVisibleProperty, "GenericEntity.Photo.IsAvailable", BindingMode.Default, Converters.InverseBoolConverter.Instance, null);

      var layout = new StackLayout
      {
        HeightRequest = 220,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Start,
        BackgroundColor = Colors.LightBackgroundColor,
        IsClippedToBounds = true,
        Spacing = 0,
        Padding = new Thickness(0)
      };
      layout.Children.Add(thumbnail);
      layout.Children.Add(placeholder);

      var makeButton = new Button
      {
        Text = "Maak een foto",
        HeightRequest = 55,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.End,
        BackgroundColor = Colors.GreenBackgroundButton,
        TextColor = Colors.LabelWhiteTextColor,
        FontSize = 18,
        Command = ViewModel.MakeEventPhotoCommand
      };
      // Both action buttons are hidden while the view model's IsNotExpired is false.
      makeButton.SetBinding(VisualElement.IsVisibleProperty, "IsNotExpired", BindingMode.Default, null, null);
      var chooseButton = new Button
      {
        Text = "Kies foto uit album",
        HeightRequest = 55,
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.End,
        BackgroundColor = Colors.GreenBackgroundButton,
        TextColor = Colors.LabelWhiteTextColor,
        FontSize = 18,
        Command = ViewModel.GetEventPhotoFromAlbumCommand
      };
      chooseButton.SetBinding(VisualElement.IsVisibleProperty, "IsNotExpired", BindingMode.Default, null, null);

      var buttons = new StackLayout
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.End,
        Padding = new Thickness(15, 15, 15, 15)
      };
      buttons.Children.Add(makeButton);

      // The album picker button is added only when the page was created with photoAlbum set to
      // true.
      if (_showPhotolbum)
      {
        buttons.Children.Add(chooseButton);
      }

      _gallery = new ScrollView()
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
        Padding = new Thickness(15, 15, 15, 15)
      };

      // The grid sits in the scroll view, so the tiles scroll while the button bar stays below
      // them.
      _gallery.Content = _grid;

      var gallaryLayout = new StackLayout
      {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.FillAndExpand,
      };

      gallaryLayout.Children.Add(_gallery);
      gallaryLayout.Children.Add(buttons);


      AddContent(gallaryLayout);
    }
  }
}
