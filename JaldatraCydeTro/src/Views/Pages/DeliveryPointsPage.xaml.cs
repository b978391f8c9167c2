/*
 * Shows a caller-supplied list of delivery points and hands the tapped one back through an
 * IDeliveryPointClickable callback. The constructor stores the list and the callback, hides the
 * navigation bar and sets the bindable top-bar properties for the current platform and device.
 * Each time the page appears, the list view gets its item template and source. A tap pops the page
 * first and only then passes the chosen point to the callback.
 */
using System.Collections.Generic;
using Jaldatra.CydeTro.Models;
using Jaldatra.CydeTro.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Page = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using Color = Xamarin.Forms.Color;
using ListView = Xamarin.Forms.ListView;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Jaldatra.CydeTro.Views.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeliveryPointsPage : ContentPage
	{
		/// <summary>
		/// The caller's list is used directly as the list view's source, not copied; a
		/// List&lt;T&gt; raises no change notifications, so later edits to it are not shown
		/// automatically.
		/// </summary>
		private List<DeliveryPoint> DeliveryPoints;
		private IDeliveryPointClickable DeliveryPointClickable;

		public DeliveryPointsPage(List<DeliveryPoint> deliveryPoints, IDeliveryPointClickable deliveryPointClickable)
		{
			InitializeComponent();
			DeliveryPoints = deliveryPoints;
			DeliveryPointClickable = deliveryPointClickable;
			NavigationPage.SetHasNavigationBar(this, false);

			if (Device.RuntimePlatform == Device.iOS)
			{
				if (App.IsIphoneX)
				{
					// On an iPhone X the page keeps the system safe-area insets but forces the
					// bottom inset to 20 and the top to 0. The top gap then comes from a 40-high
					// spacer instead of page padding.
					var insets = this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SafeAreaInsets();
					insets.Bottom = 20;
					insets.Top = 0;
					Padding = insets;

					TopBarSpaceHeight = 40;
					TopBarSpaceVisibility = true;
				}
				else
				{
					TopBarSpaceHeight = 20;
					TopBarSpaceVisibility = true;
				}
			}
			else
			{
				// Off iOS the spacer is hidden, and its height keeps the default of 20.
				TopBarSpaceVisibility = false;
			}

			// The back button's command pops this page.
			FirstButtonCommand = new Command(OnBackAction);
			TopBarSpaceColor = Utils.GeneralUtils.ChangeTopBarBackground();
			TopBarColor = Utils.GeneralUtils.ChangeTopBarBackground();
		}

		/// <summary>
		/// The default colour is computed once, when the type's statics are initialised; the
		/// constructor reassigns it so each new page gets the value current at creation.
		/// </summary>
		public static readonly BindableProperty TopBarSpaceColorProperty =
			BindableProperty.Create(nameof(TopBarSpaceColor), typeof(Color), typeof(DeliveryPointsPage),
			                        Utils.GeneralUtils.ChangeTopBarBackground(),
			                        BindingMode.OneWay);

		public Color TopBarSpaceColor
		{
			set { SetValue(TopBarSpaceColorProperty, value); }
			get { return (Color)GetValue(TopBarSpaceColorProperty); }
		}

		public static readonly BindableProperty TopBarSpaceHeightProperty =
			BindableProperty.Create(nameof(TopBarSpaceHeight), typeof(int), typeof(DeliveryPointsPage), 20,
			                        BindingMode.OneWay);

		public int TopBarSpaceHeight
		{
			set { SetValue(TopBarSpaceHeightProperty, value); }
			get { return (int)GetValue(TopBarSpaceHeightProperty); }
		}

		public static readonly BindableProperty TopBarColorProperty =
			BindableProperty.Create(nameof(TopBarColor), typeof(Color), typeof(DeliveryPointsPage),
			                        Utils.GeneralUtils.ChangeTopBarBackground(),
			                        BindingMode.OneWay);

		public Color TopBarColor
		{
			set { SetValue(TopBarColorProperty, value); }
			get { return (Color)GetValue(TopBarColorProperty); }
		}

		public static readonly BindableProperty TopBarSpaceVisibilityProperty =
			BindableProperty.Create(nameof(TopBarSpaceVisibility), typeof(bool), typeof(DeliveryPointsPage),
			                        false, BindingMode.OneWay);

		public bool TopBarSpaceVisibility
		{
			set { SetValue(TopBarSpaceVisibilityProperty, value); }
			get { return (bool)GetValue(TopBarSpaceVisibilityProperty); }
		}

		/// <summary>
		/// This default is computed once at type initialisation, and the constructor never resets
		/// it.
		/// </summary>
		public static readonly BindableProperty FirstButtonWidthProperty =
			BindableProperty.Create(nameof(FirstButtonWidth), typeof(int), typeof(DeliveryPointsPage),
			                        Utils.PageTemplateUtils.CalculateButtonWidth(), BindingMode.OneWay);

		public int FirstButtonWidth
		{
			get { return (int)GetValue(FirstButtonWidthProperty); }
			set { SetValue(FirstButtonWidthProperty, value); }
		}

		public static readonly BindableProperty FirstButtonCommandProperty =
			BindableProperty.Create(nameof(FirstButtonCommand), typeof(System.Windows.Input.ICommand), typeof(DeliveryPointsPage),
			                        null, BindingMode.OneWay);

		public System.Windows.Input.ICommand FirstButtonCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(FirstButtonCommandProperty); }
			set { SetValue(FirstButtonCommandProperty, value); }
		}

		public static readonly BindableProperty TopBarLabelTextProperty =
			BindableProperty.Create(nameof(TopBarLabelText), typeof(string), typeof(DeliveryPointsPage),
			                        "Pontos de entrega", BindingMode.OneWay);

		public string TopBarLabelText
		{
			get { return (string)GetValue(TopBarLabelTextProperty); }
			set { SetValue(TopBarLabelTextProperty, value); }
		}

		/// <summary>
		/// Defaults to App.ScreenWidth as read at type initialisation.
		/// </summary>
		public static readonly BindableProperty TopBarLabelWidthProperty =
			BindableProperty.Create(nameof(TopBarLabelWidth), typeof(int), typeof(DeliveryPointsPage),
				App.ScreenWidth, BindingMode.OneWay);

		public int TopBarLabelWidth
		{
			get { return (int)GetValue(TopBarLabelWidthProperty); }
			set { SetValue(TopBarLabelWidthProperty, value); }
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The list is wired again on every appearance, not once in the constructor.
			RefreshDeliveryPointsList();
		}

		/// <summary>
		/// PopAsync is not awaited, so this returns before the pop animation finishes.
		/// </summary>
		public void OnBackAction()
		{
			Navigation.PopAsync();
		}

		private void RefreshDeliveryPointsList()
		{
			// Clearing the selection right after it is made stops the row from staying highlighted
			// and lets the same row be selected again.
			DeliveryPointsListView.ItemSelected += (senderSelected, eSelected) =>
			{
				((ListView)senderSelected).SelectedItem = null;
			};

			DeliveryPointsListView.ItemTemplate = new DataTemplate(typeof(Views.ViewCells.DeliveryPointViewCell));
			DeliveryPointsListView.ItemsSource = DeliveryPoints;
		}

		public async void OnDeliveryPointsListViewItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The cast holds because the list's only items are DeliveryPoint objects.
			DeliveryPoint deliveryPoint = (DeliveryPoint)e.Item;

			// The pop is awaited before the callback runs, so the callback acts from the previous
			// page with this one already removed.
			await Navigation.PopAsync();
			DeliveryPointClickable.OnDeliveryPointClicked(deliveryPoint);
		}

	}
}
