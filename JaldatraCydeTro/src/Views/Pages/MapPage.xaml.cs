/*
 * Shows a map where the user confirms or chooses the coordinates for an image before moving on.
 * The constructor takes the image bytes and optional coordinates, sets up the top bar for the
 * platform, and centres and pins the map when both coordinates are present. When not in edit mode,
 * each map tap replaces the pin and updates ActualLatitude/ActualLongitude. The select button then
 * either pushes a FormPage with the image and the chosen point, or, when ToEdit is set, sends the
 * point through MessagingCenter and pops back.
 */
using System;
using System.Windows.Input;
using Jaldatra.CydeTro.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Maps;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Jaldatra.CydeTro.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapPage : ContentPage
    {
        #region Public Properties

        /// <summary>
        /// Bindable properties for the top bar layout, all TwoWay. Static field initializers run
        /// once per type, so defaults such as GeneralUtils.ChangeTopBarBackground() and
        /// App.ScreenWidth are read when MapPage is first used, not for each new page.
        /// </summary>
        public static readonly BindableProperty TopBarSpaceColorProperty = BindableProperty.Create("TopBarSpaceColor", typeof(Color), typeof(MapPage), GeneralUtils.ChangeTopBarBackground(), BindingMode.TwoWay);
        public static readonly BindableProperty TopBarSpaceHeightProperty = BindableProperty.Create("TopBarSpaceHeight", typeof(int), typeof(MapPage), 20, BindingMode.TwoWay);
        public static readonly BindableProperty TopBarColorProperty = BindableProperty.Create("TopBarColor", typeof(Color), typeof(MapPage), GeneralUtils.ChangeTopBarBackground(), BindingMode.TwoWay);
        public static readonly BindableProperty TopBarSpaceVisibilityProperty = BindableProperty.Create("TopBarSpaceVisibility", typeof(bool), typeof(MapPage), false, BindingMode.TwoWay);
        public static readonly BindableProperty FirstButtonWidthProperty = BindableProperty.Create("FirstButtonWidth", typeof(int), typeof(MapPage), PageTemplateUtils.CalculateButtonWidth(), BindingMode.TwoWay);
        public static readonly BindableProperty FirstButtonCommandProperty = BindableProperty.Create("FirstButtonCommand", typeof(ICommand), typeof(MapPage), null, BindingMode.TwoWay);
        public static readonly BindableProperty TopBarLabelTextProperty = BindableProperty.Create("TopBarLabelText", typeof(string), typeof(MapPage), "", BindingMode.TwoWay);
        public static readonly BindableProperty TopBarLabelWidthProperty = BindableProperty.Create("TopBarLabelWidth", typeof(int), typeof(MapPage), App.ScreenWidth, BindingMode.TwoWay);

        public Color TopBarSpaceColor
        {
            get => (Color)GetValue(TopBarSpaceColorProperty);
            set => SetValue(TopBarSpaceColorProperty, value);
        }

        public int TopBarSpaceHeight
        {
            get => (int)GetValue(TopBarSpaceHeightProperty);
            set => SetValue(TopBarSpaceHeightProperty, value);
        }

        public Color TopBarColor
        {
            get => (Color)GetValue(TopBarColorProperty);
            set => SetValue(TopBarColorProperty, value);
        }

        public bool TopBarSpaceVisibility
        {
            get => (bool)GetValue(TopBarSpaceVisibilityProperty);
            set => SetValue(TopBarSpaceVisibilityProperty, value);
        }

        public int FirstButtonWidth
        {
            get => (int)GetValue(FirstButtonWidthProperty);
            set => SetValue(FirstButtonWidthProperty, value);
        }

        public ICommand FirstButtonCommand
        {
            get => (ICommand)GetValue(FirstButtonCommandProperty);
            set => SetValue(FirstButtonCommandProperty, value);
        }

        public string TopBarLabelText
        {
            get => (string)GetValue(TopBarLabelTextProperty);
            set => SetValue(TopBarLabelTextProperty, value);
        }

        public int TopBarLabelWidth
        {
            get => (int)GetValue(TopBarLabelWidthProperty);
            set => SetValue(TopBarLabelWidthProperty, value);
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Latitude/Longitude keep the coordinates passed in, while ActualLatitude/ActualLongitude
        /// track the point currently chosen on the map.
        /// </summary>
        private byte[] ResizedImage;
        private double? Latitude;
        private double? Longitude;

        private double? ActualLatitude;
        private double? ActualLongitude;

        private bool ToEdit;
        public MapPage(byte[] resizedImage, double? latitude, double? longitude, bool toEdit = false)
        {
            InitializeComponent();

            Latitude = latitude;
            Longitude = longitude;
            ResizedImage = resizedImage;

            ToEdit = toEdit;

            // The top spacer is sized per platform: 40 on iPhone X, 20 on other iOS devices, and
            // hidden elsewhere, where its height stays at the default 20.
            NavigationPage.SetHasNavigationBar(this, false);
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (App.IsIphoneX)
                {
                    // Thickness is a struct, so editing safeInset changes only this local copy
                    // until it is assigned to Padding. The top inset is zeroed because the 40-unit
                    // spacer covers that area; the bottom is fixed at 20.
                    var safeInset = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
                    safeInset.Bottom = 20;
                    safeInset.Top = 0;
                    Padding = safeInset;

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
                TopBarSpaceVisibility = false;
            }

            // Gives the top bar's first button its back action.
            FirstButtonCommand = new Command(OnBackAction);
            // Sets the top bar colours again from the same helper used for the property defaults.
            TopBarSpaceColor = GeneralUtils.ChangeTopBarBackground();

            TopBarColor = GeneralUtils.ChangeTopBarBackground();

            IndicatorLabel.Text = "Neste mapa são mostradas as coordenadas da imagem (caso tenham sido obtidas com sucesso). Verifique se estão correctas e em caso afirmativo, basta clicar em seleccionar Ponto. Caso não estejam, clique no mapa para mudar a sua localização.";

            SelectPointButton.HeightRequest = 50;
            SelectPointButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
            SelectPointButton.BorderWidth = 10;
            SelectPointButton.CornerRadius = 1;
            SelectPointButton.FontSize = 18;
            SelectPointButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
            SelectPointButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;

            // The selection starts at the passed coordinates, either of which may be null when the
            // image had no location.
            ActualLatitude = latitude;
            ActualLongitude = longitude;

            // The map is only centred and pinned when both values exist; with a missing coordinate
            // it opens at its default region with no pin.
            if (Latitude.HasValue && Longitude.HasValue)
            {
                IssueMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(Latitude.Value, Longitude.Value), Distance.FromMiles(1)).WithZoom(20));
                var issuePin = new Pin
                {
                    Label = "",
                    Address = "",
                    Type = PinType.Generic,
                    Position = new Position(Latitude.Value, Longitude.Value)
                };
                IssueMap.Pins.Add(issuePin);
            }


            // Taps only change the point outside edit mode. In edit mode the tap handler is never
            // attached, and the button and instructions are hidden, so the map just displays the
            // passed location.
            if (!ToEdit)
            {
                IssueMap.MapClicked += IssueMap_MapClicked;
            }
            else
            {
                SelectPointButton.IsVisible = false;
                IndicatorLabel.IsVisible = false;
            }

        }
        #endregion

        #region Events

        /// <summary>
        /// Clearing first keeps at most one pin on the map. Only the Actual fields change here;
        /// Latitude/Longitude keep the values passed to the constructor.
        /// </summary>
        private void IssueMap_MapClicked(object sender, MapClickedEventArgs e)
        {
            IssueMap.Pins.Clear();
            ActualLatitude = e.Position.Latitude;
            ActualLongitude = e.Position.Longitude;

            IssueMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(e.Position.Latitude, e.Position.Longitude), Distance.FromMiles(1)).WithZoom(20));

            var issuePin = new Pin
            {
                Label = "",
                Address = "",
                Type = PinType.Generic,
                Position = new Position(e.Position.Latitude, e.Position.Longitude)

            };
            IssueMap.Pins.Add(issuePin);
        }

        /// <summary>
        /// PopAsync is not awaited, so this returns before the navigation finishes.
        /// </summary>
        public void OnBackAction()
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// async void because it is an event handler; an exception from navigation is not returned
        /// to any caller.
        /// </summary>
        private async void SelectPointButtonClicked(object sender, EventArgs args)
        {
            if (ToEdit)
            {
                // Subscribers to "NewCoordinates" receive the array as [latitude, longitude]. The
                // casts require both Actual values to be set, since casting a null double? throws.
                MessagingCenter.Send<MapPage, double[]>(this, "NewCoordinates", new double[] { (double)ActualLatitude, (double)ActualLongitude });

                await Navigation.PopAsync();
            }
            else
            {
                // Coordinates are passed through as-is, so the form receives nulls when no
                // location was known and the user did not tap the map.
                await Navigation.PushAsync(new FormPage(ResizedImage, null, ActualLatitude, ActualLongitude));
            }
        }
#endregion
    }
}
