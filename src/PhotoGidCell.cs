/*
 * Shows one team photo as a clipped 120-unit square tile that starts with the tile image;
 * ChangePhoto swaps in the thumbnail image.
 */
using Xamarin.Forms;
using GaltaRo.Shared;

namespace GaltaRo.Shared
{
  public class PhotoGidCell : StackLayout
  {
    private Image _photo;

    public PhotoGidCell(TeamPhoto teamPhoto)
    {
      _photo = new Image { Source = teamPhoto.EventImageTile, Aspect = Aspect.AspectFill, HeightRequest = 120, WidthRequest = 120 };
      IsClippedToBounds = true;
      Children.Add(_photo);
    }

    public void ChangePhoto(TeamPhoto teamPhoto)
    {
      _photo.Source = teamPhoto.EventImageThumbnail;
    }

  }
}
