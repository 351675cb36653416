/*
 * Empty page that only reuses MenuViewModel through BaseContentPage.
 */
namespace GaltaRo.Shared
{
    public class UploadPhotoPage : BaseContentPage<MenuViewModel>
    {
        public UploadPhotoPage() : base()
        {
        }
    }
}
