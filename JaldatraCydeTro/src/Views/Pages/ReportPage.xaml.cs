/*
 * Lets the user take a photo or pick one from the gallery, then tries to read the device position
 * and opens MapPage with the image bytes and the coordinates, or with null coordinates when no
 * position is available. The bindable properties drive the custom top bar, and the constructor
 * sets them per platform. Control flows from a button handler through an Android-only permission
 * check to CameraAction or GalleryAction. Those store the image in buff and call GetLocation,
 * which always ends in ContinueToMapForm. buff is the state shared between capture and navigation,
 * so it must be filled before GetLocation runs.
 */
using System;
using System.Windows.Input;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Geolocator;
using Jaldatra.CydeTro.Views.Popups;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Jaldatra.CydeTro.Utils;
using Jaldatra.CydeTro.Dependency_Services;

namespace Jaldatra.CydeTro.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportPage : ContentPage
    {
        /// <summary>
        /// Default colour comes from GeneralUtils.ChangeTopBarBackground when the static field
        /// initializes, so all instances share that default; the constructor assigns it again per
        /// instance.
        /// </summary>
        public static readonly BindableProperty TopBarSpaceColorProperty = BindableProperty.Create(propertyName: "TopBarSpaceColor",
            returnType: typeof(Color),
            declaringType: typeof(ReportPage),
            defaultValue: GeneralUtils.ChangeTopBarBackground(),
            defaultBindingMode: BindingMode.TwoWay);

        public Color TopBarSpaceColor
        {
            get { return (Color)GetValue(TopBarSpaceColorProperty); }
            set { SetValue(TopBarSpaceColorProperty, value); }
        }

        /// <summary>
        /// Height of the spacer above the top bar; the constructor sets 40 on iPhone X and 20 on
        /// other iOS devices, and other platforms keep the default but hide the spacer.
        /// </summary>
        public static readonly BindableProperty TopBarSpaceHeightProperty = BindableProperty.Create(propertyName: "TopBarSpaceHeight",
            returnType: typeof(int),
            declaringType: typeof(ReportPage),
            defaultValue: 20,
            defaultBindingMode: BindingMode.TwoWay);

        public int TopBarSpaceHeight
        {
            get { return (int)GetValue(TopBarSpaceHeightProperty); }
            set { SetValue(TopBarSpaceHeightProperty, value); }
        }

        public static readonly BindableProperty TopBarColorProperty = BindableProperty.Create(propertyName: "TopBarColor",
            returnType: typeof(Color),
            declaringType: typeof(ReportPage),
            defaultValue: GeneralUtils.ChangeTopBarBackground(),
            defaultBindingMode: BindingMode.TwoWay);

        public Color TopBarColor
        {
            get { return (Color)GetValue(TopBarColorProperty); }
            set { SetValue(TopBarColorProperty, value); }
        }

        /// <summary>
        /// False by default; only the iOS branch of the constructor makes the spacer visible.
        /// </summary>
        public static readonly BindableProperty TopBarSpaceVisibilityProperty = BindableProperty.Create(propertyName: "TopBarSpaceVisibility",
            returnType: typeof(bool),
            declaringType: typeof(ReportPage),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);

        public bool TopBarSpaceVisibility
        {
            get { return (bool)GetValue(TopBarSpaceVisibilityProperty); }
            set { SetValue(TopBarSpaceVisibilityProperty, value); }
        }

        /// <summary>
        /// The default is computed once, at type initialization, by
        /// PageTemplateUtils.CalculateButtonWidth, and is reused by every instance that doesn't set
        /// its own width.
        /// </summary>
        public static readonly BindableProperty FirstButtonWidthProperty = BindableProperty.Create(propertyName: "FirstButtonWidth",
            returnType: typeof(int),
            declaringType: typeof(ReportPage),
            defaultValue: PageTemplateUtils.CalculateButtonWidth(),
            defaultBindingMode: BindingMode.TwoWay);

        public int FirstButtonWidth
        {
            get { return (int)GetValue(FirstButtonWidthProperty); }
            set { SetValue(FirstButtonWidthProperty, value); }
        }
        
        /// <summary>
        /// Null by default; the constructor binds it to OnBackAction so the first top-bar button
        /// leaves the page.
        /// </summary>
        public static readonly BindableProperty FirstButtonCommandProperty = BindableProperty.Create(propertyName: "FirstButtonCommand",
            returnType: typeof(ICommand),
            declaringType: typeof(ReportPage),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay);

        public ICommand FirstButtonCommand
        {
            get { return (ICommand)GetValue(FirstButtonCommandProperty); }
            set { SetValue(FirstButtonCommandProperty, value); }
        }

        public static readonly BindableProperty TopBarLabelTextProperty = BindableProperty.Create(propertyName: "TopBarLabelText",
            returnType: typeof(string),
            declaringType: typeof(ReportPage),
            defaultValue: "Reportar",
            defaultBindingMode: BindingMode.TwoWay);

        public string TopBarLabelText
        {
            get { return (string)GetValue(TopBarLabelTextProperty); }
            set { SetValue(TopBarLabelTextProperty, value); }
        }

        /// <summary>
        /// App.ScreenWidth is read when the static initializer runs, so the default is the value it
        /// held at that moment, not any later value.
        /// </summary>
        public static readonly BindableProperty TopBarLabelWidthProperty = BindableProperty.Create(propertyName: "TopBarLabelWidth",
            returnType: typeof(int),
            declaringType: typeof(ReportPage),
            defaultValue: App.ScreenWidth,
            defaultBindingMode: BindingMode.TwoWay);

        public int TopBarLabelWidth
        {
            get { return (int)GetValue(TopBarLabelWidthProperty); }
            set { SetValue(TopBarLabelWidthProperty, value); }
        }

        public ReportPage()
        {
            InitializeComponent();
            // The built-in navigation bar is hidden because the page draws its own top bar from
            // the properties above.
            NavigationPage.SetHasNavigationBar(this, false);

            if (Device.RuntimePlatform == Device.iOS)
            {
                if (App.IsIphoneX)
                {
                    // On iPhone X the safe-area insets are kept for the sides, the bottom is
                    // forced to 20 and the top to 0, and a 40-high visible spacer fills the top
                    // instead.
                    var newPadding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
                    newPadding.Bottom = 20;
                    newPadding.Top = 0;
                    Padding = newPadding;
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
                // Outside iOS the spacer is hidden, so its height value has no visible effect.
                TopBarSpaceVisibility = false;
            }

            // Colours are reassigned per instance even though they match the static defaults, so
            // each new page reads ChangeTopBarBackground at construction time.
            FirstButtonCommand = new Command(OnBackAction);
            TopBarSpaceColor = GeneralUtils.ChangeTopBarBackground();
            TopBarColor = GeneralUtils.ChangeTopBarBackground();

            // Both buttons get identical styling, with a border colour equal to the background
            // colour, so the 10-wide border blends into the fill.
            TakePictureButton.WidthRequest = 220;
            TakePictureButton.HeightRequest = 65;
            TakePictureButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
            TakePictureButton.BorderWidth = 10;
            TakePictureButton.CornerRadius = 1;
            TakePictureButton.FontSize = 18;
            TakePictureButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
            TakePictureButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;

            GalleryButton.WidthRequest = 220;
            GalleryButton.HeightRequest = 65;
            GalleryButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
            GalleryButton.BorderWidth = 10;
            GalleryButton.CornerRadius = 1;
            GalleryButton.FontSize = 18;
            GalleryButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
            GalleryButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
        }

        /// <summary>
        /// PopAsync is not awaited, so this returns before the navigation finishes.
        /// </summary>
        public void OnBackAction()
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Holds the bytes of the most recent photo or picked image; it is set right before
        /// GetLocation and read by ContinueToMapForm, and each new capture replaces it.
        /// </summary>
        byte[] buff;
        
        void TakePictureButtonClicked(object sender, EventArgs args)
        {
            OpenCameraForPermissions();
        }

        void OpenGalleryButtonClicked(object sender, EventArgs args)
        {
            OpenGalleryForPermissions();
        }

        /// <summary>
        /// async void, so callers can't await it. On Android a denied storage permission shows an
        /// alert and ends the flow; on other platforms the picker opens with no check here.
        /// </summary>
        async void OpenGalleryForPermissions()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                var hasPermission = await GeneralUtils.CheckStoragePermissions();
                if (!hasPermission)
                {
                    await Application.Current.MainPage.DisplayAlert("Atenção",
                        "Para selecionar uma foto tem de conceder a permissão ao armazenamento do dispositivo.", "OK");
                }
                else
                {
                    //Galeria
                    GalleryAction();
                }
            }
            else
            {
                GalleryAction();
            }
        }
                
        /// <summary>
        /// Same pattern as the gallery path, using the camera permission; a denial stops before any
        /// capture.
        /// </summary>
        async void OpenCameraForPermissions()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                var hasPermission = await GeneralUtils.CheckCameraPermissions();
                if (!hasPermission)
                {
                    await Application.Current.MainPage.DisplayAlert("Atenção",
                        "Para tirar uma foto tem de conceder a permissão da camera.", "OK");
                }
                else
                {
                    OpenCamera();
                }
            }
            else
            {
                OpenCamera();
            }
        }

        /// <summary>
        /// On Android the camera permission is checked again here, so each path into CameraAction
        /// passes through this check; a denial shows the same alert as above.
        /// </summary>
        async void OpenCamera()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                var hasPermission = await GeneralUtils.CheckCameraPermissions();
                if (!hasPermission)
                {
                    await Application.Current.MainPage.DisplayAlert("Atenção",
                        "Para tirar uma foto tem de conceder a permissão da camera.", "OK");
                }
                else
                {
                    CameraAction();
                }
            }
            else
            {
                CameraAction();
            }
        }

        async void CameraAction()
        {
            // Default capture options are used; when no file comes back the method ends quietly,
            // without reading a location or navigating.
            MediaFile file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { });

            if (file != null)
            {
                // The stream is turned into bytes before GetLocation runs, so buff is already
                // filled when ContinueToMapForm reads it.
                buff = GeneralUtils.ConverteStreamToByteArray(file.GetStream());
                GetLocation();
            }
        }

        private async void GalleryAction()
        {
            // The picker comes from a platform implementation registered with DependencyService; a
            // null stream ends the flow the same way a cancelled camera capture does.
            var galleryService = DependencyService.Get<IPhotoPickerService>();
            var stream = await galleryService.GetImageStreamAsync();
            if (stream != null)
            {
                buff = GeneralUtils.ConverteStreamToByteArray(stream);
                GetLocation();
            }
        }

        /// <summary>
        /// Every branch ends in ContinueToMapForm. For example, a denied location permission shows
        /// an alert and then opens MapPage with (null, null), while a fix yields (Latitude,
        /// Longitude).
        /// </summary>
        async void GetLocation()
        {
            try
            {
                var checkPermissions = await GeneralUtils.CheckLocationPermissions();
                if (!checkPermissions)
                {
                    await DisplayAlert("Atenção", "Não foram concedidas as permissões para obter a localização geográfica, por isso o registo da ocorrência vai ser feita sem localização.", "Ok");
                    ContinueToMapForm(null, null);
                }
                else
                {
                    // The wait popup stays up while the position is requested; App.IsWaitPopupOpen
                    // is what the catch and finally blocks check before popping it.
                    var waitPopup = new WaitPopup("A obter localização geográfica", false);
                    await Navigation.PushPopupAsync(waitPopup);

                    var locator = CrossGeolocator.Current;
                    if (locator != null)
                    {
                        // The locator is used only when CrossGeolocator.Current is not null;
                        // otherwise the else branch continues without coordinates.
                        locator.DesiredAccuracy = 20;

                        // The request is limited to 5 seconds; if the call throws, control goes to
                        // the catch block.
                        var position = await locator.GetPositionAsync(timeout: TimeSpan.FromSeconds(5));

                        // The popup is removed and the flag cleared before any alert or
                        // navigation, so the later checks see it as closed.
                        await Navigation.PopPopupAsync();
                        App.IsWaitPopupOpen = false;
                        if (position == null)
                        {
                            await DisplayAlert("Atenção", "Não foi possível obter a localização geográfica.", "Ok");
                            ContinueToMapForm(null, null);
                        }
                        else
                        {
                            ContinueToMapForm(position.Latitude, position.Longitude);
                        }
                    }
                    else
                    {
                        await DisplayAlert("Atenção", "Não foi possível obter a localização geográfica.", "Ok");
                        ContinueToMapForm(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                //Unable to get location
                if (App.IsWaitPopupOpen)
                {
                    // If the exception happened while the popup was up, it is popped here and the
                    // flag cleared, so finally doesn't pop it a second time.
                    await Navigation.PopPopupAsync();
                    App.IsWaitPopupOpen = false;
                }
                // A failure still leads to the map form, just without coordinates.
                await DisplayAlert("Atenção", "Não foi possível obter a localização geográfica.", "Ok");
                ContinueToMapForm(null, null);
            }
            finally
            {
                // Runs after the try or the catch and pops the popup only if it is still flagged
                // open.
                if (App.IsWaitPopupOpen)
                {
                    await Navigation.PopPopupAsync();
                    App.IsWaitPopupOpen = false;
                }
            }
        }

        async void ContinueToMapForm(double? latitude, double? longitude)
        {
            // Passes the shared image bytes and the nullable coordinates to MapPage; nulls mean no
            // position was obtained.
            await Navigation.PushAsync(new MapPage(buff, latitude, longitude, false));
        }
    }
}
