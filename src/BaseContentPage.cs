/*
 * A generic base page that owns a view model, lays a context menu, a toast and a busy indicator
 * over whatever view a subclass supplies, and runs photo upload and logout from its menu. The
 * constructor binds the lazily created view model, fills its menu items and builds the overlay
 * views, and a subclass then calls AddContent to place its own view beneath them. OnAppearing
 * subscribes to messaging-center notifications from the view model and the connection and upload
 * services, and OnDisappearing removes the same ones, so toasts and reachability updates reach the
 * page only while it is shown. The two upload methods share the onUploadPhoto flag, so while
 * either is running on this page a new request returns false at once.
 */
using System;
using Xamarin.Forms;
using GaltaRo.Shared;
using System.Threading.Tasks;
using System.Timers;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GaltaRo.Shared
{
	
	public class BaseContentPage<T> : ContentPage where T : BaseViewModel, new() {

		/// <summary>
		/// Backing field for ViewModel; it stays null until the first read of ViewModel creates it.
		/// </summary>
		protected T _viewModel;

		/// <summary>
		/// Ten-second timer that hides the toast; SetupInterface turns AutoReset off so it fires
		/// once per start, and ShowToast restarts it.
		/// </summary>
		private Timer _timer = new Timer(10000);

		private RelativeLayout _toast;
		private StackLayout _contextMenu;
		private Label _toastLabel;
		private RelativeLayout _maskContainer;
		private RelativeLayout _busyIndicator;

		/// <summary>
		/// Set while OnUploadPhotos or OnUploadThumbnails is running; each path that sets it clears
		/// it again before returning.
		/// </summary>
		private bool onUploadPhoto = false;



		/// <summary>
		/// Set from Colors in the constructor and copied onto a navigation page by ApplyTheme.
		/// </summary>
		public Color BarTextColor {
			get;
			set;
		}

		public Color BarBackgroundColor {
			get;
			set;
		}

		public T ViewModel
		{
			get 
			{ 
				// Created on first access, so the constructor's BindingContext assignment is what
				// normally creates it.
				if(_viewModel == null)
				{
					_viewModel = new T();
				}

				return _viewModel; 
			}
		}

		~BaseContentPage() {
			_viewModel = null;
		}


		public BaseContentPage () {

			// The view model must exist before GenerateMenu fills MenuItems and before
			// SetupInterface binds the menu list and busy indicator to its properties.
			this.BindingContext = ViewModel;
			// An empty title here is what the back button shows on pages pushed on top of this
			// one.
			NavigationPage.SetBackButtonTitle (this, "");
			GenerateMenu ();
			SetupInterface ();
			BarBackgroundColor = Colors.BarBackgroundColor;
			BarTextColor = Colors.BarTextColor;
			this.BackgroundColor = Colors.BackgroundColor;
			this.Title = "";
			// Adds the hamburger toolbar item that toggles the context menu.
			ShowToolbar();

		}

		protected override async void OnAppearing ()
		{
			base.OnAppearing ();

			MessagingCenter.Subscribe<BaseViewModel, Exception>(this, Messages.ExceptionOccurred, OnAppExceptionOccurred);
			MessagingCenter.Subscribe<ConnectionServices, InfoMessage>(this, Messages.InfoMessageReceived, OnAppInfoMessageReceived);
			MessagingCenter.Subscribe<BaseViewModel, InfoMessage>(this, Messages.InfoMessageReceived, OnAppInfoMessageReceived);
			// Uploads requested by the connection service pass delete as true and suppress the "no
			// photos" alert.
			MessagingCenter.Subscribe<ConnectionServices>(this, Messages.UploadPhotos, async (sender) => {
				await OnUploadPhotos(true, false);
			});
			// Thumbnail uploads requested by the connection service keep the local files (delete
			// is false).
			MessagingCenter.Subscribe<ConnectionServices>(this, Messages.UploadThumbnails, async (sender) => {
				await OnUploadThumbnails(false);
			});

			MessagingCenter.Subscribe<ConnectionServices>(this, Messages.NetworkNotReachable, (sender) => {
				ViewModel.IsNetworkReachable = false;
			});
			MessagingCenter.Subscribe<ConnectionServices>(this, Messages.NetworkReachable, (sender) => {
				ViewModel.IsNetworkReachable = true;
			});


			MessagingCenter.Subscribe<UploadServices>(this, UploadServices.START_UPLOAD, OnStartUpload);
			MessagingCenter.Subscribe<UploadServices>(this, UploadServices.UPDATE_PROGRESS, OnProgressUpload);
			MessagingCenter.Subscribe<UploadServices>(this, UploadServices.END_UPLOAD, OnEndUpload);

			// The reachability check is awaited after subscribing, so a page that disappears
			// meanwhile keeps no subscriptions.
			ViewModel.IsNetworkReachable = await ConnectionServices.Instance.IsApiReachable ();
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			MessagingCenter.Unsubscribe<BaseViewModel, Exception>(this, Messages.ExceptionOccurred);
			MessagingCenter.Unsubscribe<ConnectionServices, InfoMessage>(this, Messages.InfoMessageReceived);
			MessagingCenter.Unsubscribe<BaseViewModel, InfoMessage>(this, Messages.InfoMessageReceived);
			MessagingCenter.Unsubscribe<ConnectionServices>(this, Messages.UploadPhotos);
			MessagingCenter.Unsubscribe<ConnectionServices>(this, Messages.UploadThumbnails);
			MessagingCenter.Unsubscribe<ConnectionServices>(this, Messages.NetworkNotReachable);
			MessagingCenter.Unsubscribe<ConnectionServices>(this, Messages.NetworkReachable);
			MessagingCenter.Unsubscribe<UploadServices>(this, UploadServices.START_UPLOAD);
			MessagingCenter.Unsubscribe<UploadServices>(this, UploadServices.UPDATE_PROGRESS);
			MessagingCenter.Unsubscribe<UploadServices>(this, UploadServices.END_UPLOAD);

		}

		/// <summary>
		/// Does nothing when no user is logged in; otherwise the list is cleared first, so repeated
		/// calls do not duplicate items.
		/// </summary>
		public void GenerateMenu()
		{
			if (Settings.Instance.User != null) {
				ViewModel.MenuItems.Clear ();
				ViewModel.MenuItems.Add (new MenuListItem () { Id = 0, Title = "Upload foto's", IconSource = "export", Cmd = new Command (async () => {
					await OnUploadPhotos (false, true);
				}) });
				// The stopwatch item is left out on the StopwatchPage itself and for users who are
				// not supervisors.
				if (!(this is StopwatchPage) && Settings.Instance.User.IsSupervisor) {
					ViewModel.MenuItems.Add (new MenuListItem () { Id = 1, IconSource = "stopwatch", Title = "Stopwatch", Cmd = new Command (async () => {
						if (!(this is StopwatchPage)) {
							await Navigation.PushAsync (new StopwatchPage ());
						}
					}) });
				}
				ViewModel.MenuItems.Add (new MenuListItem () { Id = 99, IconSource = "log_off", Title = "Afmelden", Cmd = new Command (async () => {
					await LogoutUser();
				}) });
			}
		}

		private void ShowToolbar()
		{
			// The activation callback toggles the context menu each time the item is pressed.
			var tbi = new ToolbarItem("...", "hamburger", ShowContextMenu, ToolbarItemOrder.Default,0);
			tbi.Priority = 0;
			tbi.Order = ToolbarItemOrder.Primary;
			ToolbarItems.Add (tbi);
		}

		/// <summary>
		/// Reads BarBackgroundColor and BarTextColor, so changes made to them after this call do
		/// not reach the returned page.
		/// </summary>
		public NavigationPage WithinNavigationPage()
		{
			var page = new ThemedNavigationPage (this);
			ApplyTheme (page);
			return page;
		}

		protected void ApplyTheme(NavigationPage nav)
		{
			nav.BarBackgroundColor = BarBackgroundColor;
			nav.BarTextColor = BarTextColor;
		}

		protected virtual void TrackPage(Dictionary<string, string> metadata)
		{
			// Uses the runtime type name, so a derived page reports its own class name rather than
			// this base name.
			var title = this.GetType().Name;
			InsightsManager.Track (title, metadata);
		}


		/// <summary>
		/// Builds the overlay views but sets Content to the still empty mask container; none of the
		/// overlays is visible on screen until AddContent places them.
		/// </summary>
		protected void SetupInterface()
		{
			_maskContainer = new RelativeLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			_toastLabel = new Label { TextColor = Colors.InfoToastTextColor, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand };
			var toastContent = new StackLayout ();
			toastContent.Children.Add (_toastLabel);
			toastContent.Padding = new Thickness (10, 10,10,10);

			_toast = new RelativeLayout
			{
				HeightRequest = 70
			};
			// Elapsed runs on a timer thread; DismissToast marshals the hide to the main thread.
			_timer.Elapsed += (object sender, ElapsedEventArgs e) => {
				DismissToast();
			};
			_timer.AutoReset = false;
			_toast.Children.Add(toastContent,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((p) => p.Width),
				Constraint.RelativeToParent((p) => p.Height)
			);

			_toast.IsVisible = false;
			TapGestureRecognizer tapGesture = new TapGestureRecognizer ();
			// A tap hides the toast at once; a running timer still fires later and hides it again,
			// which has no further effect.
			tapGesture.Tapped += (object arg1, EventArgs arg2) => {
				_toast.IsVisible = false;
			};
			_toast.GestureRecognizers.Add (tapGesture);
			_contextMenu = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromHex("F4F4F4")
			};
			_contextMenu.IsVisible = false;
			// The menu's height follows the view model's MenuHeight.
			_contextMenu.SetBinding(HeightRequestProperty, "MenuHeight");

			var listTemplate = new DataTemplate(() =>
				{
					var text = new Label
					{
						TextColor = Colors.BarTextColor,
						FontSize = 16,
						VerticalOptions = LayoutOptions.CenterAndExpand,
						VerticalTextAlignment = TextAlignment.Center,
						HorizontalOptions = LayoutOptions.StartAndExpand,
						HorizontalTextAlignment = TextAlignment.Start

					};

					var image = new Image
					{
						WidthRequest = 20,
						HeightRequest = 20,
						HorizontalOptions = LayoutOptions.Start
					};



					text.SetBinding(Label.TextProperty, "Title");
					image.SetBinding(Image.SourceProperty, "IconSource");


					var layout1 = new StackLayout { Padding = new Thickness (15, 0, 0, 0), Spacing = 10 };
					layout1.Orientation = StackOrientation.Horizontal;
					layout1.Children.Add(image);
					layout1.Children.Add(text);
					layout1.VerticalOptions = LayoutOptions.FillAndExpand;
					layout1.HorizontalOptions = LayoutOptions.FillAndExpand;
					layout1.BackgroundColor = Color.Transparent;

					var seperator = new Image { HeightRequest = 1, BackgroundColor = Colors.LightBackgroundColor };

					var viewCell = new ViewCell { View = new StackLayout { Children = { layout1, seperator }, Padding = new Thickness (0, 0, 0, 0), BackgroundColor = Color.Transparent, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Spacing = 0 } };

					// Tapping a row clears its highlight, toggles the context menu (which is open
					// at that point, so it closes), and then runs the item's command.
					viewCell.Tapped += (sender, e) =>
					{
						//Deselect Item
						var selectedCell = ((ViewCell)sender);

						if (selectedCell.View != null)
						{
							selectedCell.View.BackgroundColor = Color.Transparent;
							var cmd = selectedCell.BindingContext as MenuListItem;
							ShowContextMenu();

							cmd.Cmd.Execute(null);

						}

					};

					return viewCell;
				});



			var lbMenu = new ListView { RowHeight = 45 };
			lbMenu.BackgroundColor = Color.Transparent;
			lbMenu.SeparatorVisibility = SeparatorVisibility.None;
			lbMenu.SeparatorColor = Color.Transparent;
			lbMenu.ItemTemplate = listTemplate;

			// Rows come from the view model's MenuItems, as filled by GenerateMenu.
			lbMenu.SetBinding(ItemsView<Cell>.ItemsSourceProperty,"MenuItems");
			lbMenu.SetBinding (HeightRequestProperty, "MenuHeight");

			_contextMenu.Children.Add(lbMenu);



			var _theActivityIndicator = new ActivityIndicator
			{
				IsRunning = true,
				IsVisible = true,
				IsEnabled = true,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HeightRequest = 40,
				WidthRequest = 40
			};


			_busyIndicator = new RelativeLayout
			{
				HeightRequest = 50,
				WidthRequest = 50
			};
			_busyIndicator.IsVisible = false;
			// Centres the 50 by 50 spinner in its 50 by 50 layout, so both offsets work out to 0.
			_busyIndicator.Children.Add(_theActivityIndicator,
				Constraint.RelativeToParent((p) => (p.Width - 50) / 2),
				Constraint.RelativeToParent((p) => (p.Height - 50) / 2) ,
				Constraint.Constant(50), Constraint.Constant(50)
			);
			// Visibility follows the view model's IsBusy; ShowBusyIndicator and HideBusyIndicator
			// also set it directly.
			_busyIndicator.SetBinding(IsVisibleProperty, "IsBusy");
			Content = _maskContainer;
		}

		/// <summary>
		/// Replaces any earlier content; the overlays are added after the view so they draw above
		/// it.
		/// </summary>
		public void AddContent(View view)
		{
			_maskContainer.Children.Clear ();
			_maskContainer.Children.Add(view, 
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent((p) => p.Width), 
				Constraint.RelativeToParent((p) => p.Height));
			// The menu sits 160 units from the left edge and fills the rest of the width; on a
			// 400-wide page it is 240 wide, starting at x = 160.
			_maskContainer.Children.Add (_contextMenu,
				Constraint.Constant (160),
				Constraint.Constant (0), 
				Constraint.RelativeToParent ((p) => p.Width - 160), 
				Constraint.RelativeToParent ((p) => ViewModel.MenuHeight));			
			// The toast is pinned to the bottom in a 70-high strip; on an 800-high page it starts
			// at y = 730.
			_maskContainer.Children.Add(_toast,
				Constraint.Constant(0),
				Constraint.RelativeToParent((p) => p.Height - 70),
				Constraint.RelativeToParent((p) => p.Width),
				Constraint.RelativeToParent((p) => 70));
			// Centred in a 100 by 100 box; on a 400 by 800 page it lands at (150, 350).
			_maskContainer.Children.Add(_busyIndicator,
				Constraint.RelativeToParent((p) => (p.Width - 100) / 2),
				Constraint.RelativeToParent((p) => (p.Height - 100) / 2),
				Constraint.Constant(100), Constraint.Constant(100));

		}

		/// <summary>
		/// Toggles the menu on the main thread: a visible menu is hidden, a hidden one is faded in.
		/// </summary>
		public void ShowContextMenu()
		{

			Device.BeginInvokeOnMainThread(() =>
				{

					if (_contextMenu.IsVisible)
					{
						_contextMenu.FadeTo(0,1000,Easing.SinOut);

						_contextMenu.IsVisible = false;
					}
					else
					{
						_contextMenu.FadeTo(0,250,null);
						_contextMenu.IsVisible = true;
						_contextMenu.FadeTo(100,1000,Easing.SinIn);
					}

				});
		}

		private void ShowTooltip()
		{
		}

		/// <summary>
		/// With timer false the toast stays until it is tapped or DismissToast runs; OnStartUpload
		/// uses this to keep the upload toast open.
		/// </summary>
		public void ShowToast(ToastNotificationType notificationType, string text, bool timer = true)
		{

			Device.BeginInvokeOnMainThread(() =>
				{
					// Info colors are set first, so any type other than Error, such as Success, is
					// shown in info colors.
					_toast.BackgroundColor = Colors.InfoToastBackgroundColor;
					_toastLabel.TextColor = Colors.InfoToastTextColor;

					_toastLabel.Text = text;
					if (notificationType == ToastNotificationType.Error)
					{
						_toast.BackgroundColor = Colors.ErrorToastBackgroundColor;
						_toastLabel.TextColor = Colors.ErrorToastTextColor;
						_toastLabel.Text = text;
					}
					if (notificationType == ToastNotificationType.Info)
					{
						_toast.BackgroundColor = Colors.InfoToastBackgroundColor;
						_toastLabel.TextColor = Colors.InfoToastTextColor;
						_toastLabel.Text = text;
					}

					_toast.FadeTo(0,250);
					_toast.IsVisible = true;
					_toast.FadeTo(100,150,Easing.SinIn);

					if(timer)
					{
						// Stopping before starting makes the ten seconds count from the latest
						// toast, not from an earlier one.
						_timer.Stop ();
						_timer.Interval = 10000;
						_timer.Start ();
					}

				});
		}

		/// <summary>
		/// Changes only the text, leaving visibility and the timer alone; OnProgressUpload uses it
		/// to update the open upload toast.
		/// </summary>
		protected void ChangeToastText(string text)
		{
			Device.BeginInvokeOnMainThread(() =>
				{
					_toastLabel.Text = text;
				});
		}

		public void ShowBusyIndicator()
		{

			Device.BeginInvokeOnMainThread(() =>
				{
					_busyIndicator.IsVisible = true;
				});
		}

		public void HideBusyIndicator()
		{

			Device.BeginInvokeOnMainThread(() =>
				{
					_busyIndicator.IsVisible = false;
				});
		}




		public void DismissToast()
		{

			Device.BeginInvokeOnMainThread(() =>
				{
					_toast.IsVisible = false;
				});
		}

		void OnAppExceptionOccurred (BaseViewModel viewModel, Exception exception)
		{
			var message = exception.Message;
			// Long messages are cut to 300 characters plus "...", so a 450-character message
			// becomes 303 characters.
			if (message.Length > 300) {
				message = message.Substring (0, 300) + "...";
			}
			ShowToast (ToastNotificationType.Error, message );
		}

		/// <summary>
		/// One overload for each sender type, matching the two InfoMessageReceived subscriptions in
		/// OnAppearing.
		/// </summary>
		void OnAppInfoMessageReceived (ConnectionServices service, InfoMessage infoMessage)
		{
			var message = infoMessage.Message;
			if (message.Length > 300) {
				message = message.Substring (0, 300) + "...";
			}
			ShowToast (infoMessage.MessageType, message );
		}

		void OnAppInfoMessageReceived (BaseViewModel service, InfoMessage infoMessage)
		{
			var message = infoMessage.Message;
			if (message.Length > 300) {
				message = message.Substring (0, 300) + "...";
			}
			ShowToast (infoMessage.MessageType, message );
		}

		void OnStartUpload(UploadServices sender)
		{
			var message = "";
			if (message.Length > 300) {
				message = message.Substring (0, 300) + "...";
			}
			// Shown without the timer so the toast stays open while OnProgressUpload updates its
			// text.
			ShowToast (ToastNotificationType.Info, message, false );
		}

		void OnProgressUpload(UploadServices sender)
		{
			// With Index 2 and Count 5 the text ends in "(2 van 5).".
			var message = $"Uw gemaakte foto's worden naar Fotoportaal Noord gestuurd ({sender.Index} van {sender.Count}).";
			if (message.Length > 300) {
				message = message.Substring (0, 300) + "...";
			}
			ChangeToastText ( message );
		}

		void OnEndUpload(UploadServices sender)
		{
			// The dismiss and the new toast are queued on the main thread in this order, so the
			// result toast ends up visible.
			DismissToast ();
			if (sender.Errors > 0) {
				ShowToast (ToastNotificationType.Error, "Foto's uploaden niet gelukt! Probeer het later nogmaals.", true);
			} else {
				ShowToast (ToastNotificationType.Success, "Foto's uploaden gelukt!", true);
			}
		}

		/// <summary>
		/// For a supervisor it sums each client's gallery entries that have a file path; otherwise
		/// it adds the team gallery's count once per client, so two clients and three team photos
		/// give 6. With no clients it returns 0.
		/// </summary>
		int NumberOfPhotos()
		{
			int aantal = 0;

			var clients = new List<Client>(Settings.Instance.Clients).AsReadOnly();
			foreach (var client in clients) {
				IReadOnlyCollection<TeamPhoto> photos;
				if (Settings.Instance.User.IsSupervisor) {
					photos = new List<TeamPhoto>(client.PhotoGallery.Where(p => p.FilePath != null)).AsReadOnly();
				} else {
					photos = new List<TeamPhoto> (Settings.Instance.Team.PhotoGallery.Where (p => p.FilePath != null)).AsReadOnly ();
				}
				aantal += photos.Count();
			}
			return aantal;
		}

		/// <summary>
		/// Returns false without touching the flag if an upload from this page is already in
		/// progress, and also returns false when the upload service is already busy, the API is
		/// unreachable, or the user declines a cellular upload.
		/// </summary>
		protected async Task<bool> OnUploadPhotos (bool delete = false, bool showNoPhotos = true)
		{
			if (!onUploadPhoto) {
				onUploadPhoto = true;
				if (!UploadServices.Instance.IsUploading) {
					var result = await ConnectionServices.Instance.IsApiReachable ();
					if (result) {


						// The count comes from the upload service, not from this page's
						// NumberOfPhotos.
						var numberOfphotos = UploadServices.Instance.NumberOfPhotos ();

						if ( numberOfphotos == 0) {
							if (showNoPhotos) {
								await DisplayAlert ("Geen foto's", "Er zijn geen foto's om te versturen.", "OK");
							}
							onUploadPhoto = false;
							// Nothing to send counts as success, which lets LogoutUser go ahead.
							return true;
						}

						bool allowCellular = false;
						var mayUpload = true;
						// Without wifi the user must confirm; a "Ja" answer lets the upload use
						// cellular data.
						if (!ConnectionServices.Instance.IsWifiEnabled ()) {
							var retVal = await DisplayAlert ("Geen wifi beschikbaar!", "Weet u zeker dat u de foto's wilt uploaden?", "Ja", "Nee");
							mayUpload = retVal;
							if (!mayUpload) {
								onUploadPhoto = false;
								return false;
							}
							allowCellular = true;
						}

						try {
							return await UploadServices.Instance.UploadPhotos (delete, showNoPhotos, allowCellular);
						} catch (Exception) {
							return false;
						} finally {
							onUploadPhoto = false;
						}
					} else {
						ShowToast (ToastNotificationType.Error, "Geen internet verbinding beschikbaar. Uploaden foto's niet mogelijk.");
						onUploadPhoto = false;
						return false;
					}
				}
				onUploadPhoto = false;
				return false;
			}
			return false;
		}

		/// <summary>
		/// Same guard as OnUploadPhotos, but with no photo count check and no wifi prompt: it calls
		/// UploadPhotos with the "no photos" alert off and cellular use not allowed.
		/// </summary>
		protected async Task<bool> OnUploadThumbnails (bool delete = false)
		{
			if (!onUploadPhoto) {
				onUploadPhoto = true;
				if (!UploadServices.Instance.IsUploading) {
					var result = await ConnectionServices.Instance.IsApiReachable ();
					if (result) {

						try {
							return await UploadServices.Instance.UploadPhotos (delete, false, false);
						} catch (Exception) {
							return false;
						} finally {
							onUploadPhoto = false;

						}
					} else {
						ShowToast (ToastNotificationType.Error, "Geen internet verbinding beschikbaar. Uploaden foto's niet mogelijk.");
						onUploadPhoto = false;
						return false;

					}
				}
				onUploadPhoto = false;
				return false;
			}
			return false;
		}

		public async Task<bool> LogoutUser()
		{
			// When the API is unreachable, logout is refused while photos are still stored
			// locally.
			var result = await ConnectionServices.Instance.IsApiReachable ();
			if (!result) {
				if (NumberOfPhotos () > 0) {
					await DisplayAlert ("Geen internet verbinding", "Omdat u nog foto's heeft die niet naar Fotoportaal Noord zijn gestuurd, kunt u niet uitloggen. Probeer het nogmaals als u internet verbinding heeft.", "OK");
					return false;
				}
			}

			var retVal = await DisplayAlert ("Weet u het zeker?", "Weet u zeker dat u zich wilt afmelden?", "Ja", "Nee");

			if (!retVal) {
				return false;
			}

			// Runs the upload with delete set and no "no photos" alert. Local files are wiped and
			// the user logged out only when it returns true. An empty gallery also returns true,
			// so logout then goes straight ahead; offline there is nothing to send, so no upload runs.
			var reply = !result || await OnUploadPhotos (true, false);

			if (reply) {
				// Deletes only top-level files in BasePath and in its "galtaro" subfolder. Other
				// subfolders are left in place.
				foreach (string f in Directory.EnumerateFiles(Keys.BasePath)) {
					// Each path is written to the console before the file is deleted.
					Console.Out.WriteLine(f);
					File.Delete(f);
				}
				var galtaroFolder = Path.Combine (Keys.BasePath, "galtaro");
				if (Directory.Exists (galtaroFolder)) {
					
					foreach (string f in Directory.EnumerateFiles(galtaroFolder)) {
						Console.Out.WriteLine(f);
						File.Delete(f);
					}
				}
				// The logout goes through the AuthenticationViewModel registered with the
				// DependencyService.
				var logonService = DependencyService.Get<AuthenticationViewModel> ();
				logonService.Logout ();
			}



			// Runs whenever the user confirmed, even if the upload returned false and no files
			// were deleted and no logout happened.
			App.Current.EnsureAuthenticated ();
			return true;
		}

		/// <summary>
		/// Returns false when the user answers "Nee"; otherwise sends Messages.CloseProject with
		/// this page's view model as sender and returns true.
		/// </summary>
		public async Task<bool> CloseProject()
		{
			var retVal = await DisplayAlert ("Weet u het zeker?", "Weet u zeker dat u de activiteit wilt afsluiten?", "Ja", "Nee");

			if (!retVal) {
				return false;
			}
			MessagingCenter.Send<BaseViewModel> (this.ViewModel, Messages.CloseProject);
			return true;
		}

		/// <summary>
		/// Same confirmation flow as CloseProject, but it sends Messages.ReOpenProject.
		/// </summary>
		public async Task<bool> ReOpenProject()
		{
			var retVal = await DisplayAlert ("Weet u het zeker?", "Weet u zeker dat u de activiteit wilt her-openen?", "Ja", "Nee");

			if (!retVal) {
				return false;
			}
			MessagingCenter.Send<BaseViewModel> (this.ViewModel, Messages.ReOpenProject);
			return true;
		}
	}
}
