/*
 * Shows Facebook's share dialog for a team's ShareUrl inside a WebViewer, with a notice label
 * above it on the bar background color.
 */
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Forms.Xaml;

namespace GaltaRo.Shared
{
	public class SharePage : BaseContentPage<TeamViewModel>
	{
		/// <summary>
		/// The team is assigned before SetupPageInterface, which reads Team.ShareUrl. A null
		/// ShareUrl makes Uri.EscapeDataString throw ArgumentNullException.
		/// </summary>
		public SharePage(Team team)
		{
			Title = "Deel event";
			ViewModel.Team = team;
			SetupPageInterface();
		}

		void SetupPageInterface()
		{
			// ShareUrl is encoded, so a query string in it stays part of the shared link.
			var wv = new WebViewer
			{
				Source = "https://m.facebook.com/sharer/sharer.php?u=" + System.Uri.EscapeDataString(ViewModel.Team.ShareUrl),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			wv.Navigating += (object s, WebNavigatingEventArgs e) =>
			{
			};

			var label = new Label
            {
				TextColor = Colors.BarTextColor,
				VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 12,
                Text = "U logt hier direct in op facebook. Northwind Outings kan niet bij uw gegevens.",
            };  
			
			// The top padding of 3 leaves a strip of the bar background color showing above the
			// label.
			var content = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(0,3,0,0),
			 	BackgroundColor= Colors.BarBackgroundColor,
				Children =
				{
					label,
					wv
				}
			};
	
			AddContent(content);
		}
	}
}
