/*
 * Master-pane menu page bound to MenuViewModel through BaseContentPage; its content is an empty
 * stack layout.
 */
using Xamarin.Forms;

namespace GaltaRo.Shared
{
    public class MenuPage : BaseContentPage<MenuViewModel>
    {
        public MenuPage() : base()
        {
            Title = "GaltaRo";
            Icon = "hamburger";

            Content = new StackLayout
            {
                
            };
        }
    }
}
