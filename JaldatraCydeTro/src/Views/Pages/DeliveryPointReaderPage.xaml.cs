/*
 * Gets a delivery point from one of three sources and hands it to the IQRCodeRead given at
 * construction: a camera QR scan, a code typed into the entry, or a pick from a list fetched from
 * the server. Each path pops a page first and then calls the receiver. The bindable properties
 * feed the top bar declared in XAML. The constructor builds the scanner grid in code and puts it
 * into QRCodeContainerStackLayout. The camera scans while the page is shown, because OnAppearing
 * and OnDisappearing switch IsScanning. The list path pushes DeliveryPointsPage with this page as
 * its IDeliveryPointClickable, so a chosen point comes back through OnDeliveryPointClicked.
 */
using Jaldatra.CydeTro.Models;
using System;
using System.Windows.Input;
using Jaldatra.CydeTro.Utils;
using Jaldatra.CydeTro.Models.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;
using System.Collections.Generic;
using Jaldatra.CydeTro.Views.Popups;
using Rg.Plugins.Popup.Extensions;


namespace Jaldatra.CydeTro.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryPointReaderPage : ContentPage, IDeliveryPointClickable
    {

        /// <summary>
        /// Static readonly, so GeneralUtils.ChangeTopBarBackground() is evaluated once, when the
        /// type is initialized; the constructor calls it again and assigns the result to both
        /// colour properties.
        /// </summary>
        public static readonly BindableProperty TopBarSpaceColorProperty = BindableProperty.Create("TopBarSpaceColor", typeof(Color), typeof(DeliveryPointReaderPage), GeneralUtils.ChangeTopBarBackground(), BindingMode.TwoWay);
        public Color TopBarSpaceColor { get { return (Color)GetValue(TopBarSpaceColorProperty); } set { SetValue(TopBarSpaceColorProperty, value); } }
        public static readonly BindableProperty TopBarSpaceHeightProperty = BindableProperty.Create("TopBarSpaceHeight", typeof(int), typeof(DeliveryPointReaderPage), 20, BindingMode.TwoWay);
        public int TopBarSpaceHeight { get { return (int)GetValue(TopBarSpaceHeightProperty); } set { SetValue(TopBarSpaceHeightProperty, value); } }
        public static readonly BindableProperty TopBarColorProperty = BindableProperty.Create("TopBarColor", typeof(Color), typeof(DeliveryPointReaderPage), GeneralUtils.ChangeTopBarBackground(), BindingMode.TwoWay);
        public Color TopBarColor { get { return (Color)GetValue(TopBarColorProperty); } set { SetValue(TopBarColorProperty, value); } }
        public static readonly BindableProperty TopBarSpaceVisibilityProperty = BindableProperty.Create("TopBarSpaceVisibility", typeof(bool), typeof(DeliveryPointReaderPage), false, BindingMode.TwoWay);
        public bool TopBarSpaceVisibility { get { return (bool)GetValue(TopBarSpaceVisibilityProperty); } set { SetValue(TopBarSpaceVisibilityProperty, value); } }

        /// <summary>
        /// This default width is computed once for the type and is not recalculated per page
        /// instance.
        /// </summary>
        public static readonly BindableProperty FirstButtonWidthProperty = BindableProperty.Create("FirstButtonWidth", typeof(int), typeof(DeliveryPointReaderPage), PageTemplateUtils.CalculateButtonWidth(), BindingMode.TwoWay);
        public int FirstButtonWidth { get { return (int)GetValue(FirstButtonWidthProperty); } set { SetValue(FirstButtonWidthProperty, value); } }

        /// <summary>
        /// Null by default; the constructor binds it to OnBackAction so the top bar's first button
        /// navigates back.
        /// </summary>
        public static readonly BindableProperty FirstButtonCommandProperty = BindableProperty.Create("FirstButtonCommand", typeof(ICommand), typeof(DeliveryPointReaderPage), null, BindingMode.TwoWay);
        public ICommand FirstButtonCommand { get { return (ICommand)GetValue(FirstButtonCommandProperty); } set { SetValue(FirstButtonCommandProperty, value); } }

        public static readonly BindableProperty TopBarLabelTextProperty = BindableProperty.Create("TopBarLabelText", typeof(string), typeof(DeliveryPointReaderPage), "Pontos de entrega", BindingMode.TwoWay);
        public string TopBarLabelText { get { return (string)GetValue(TopBarLabelTextProperty); } set { SetValue(TopBarLabelTextProperty, value); } }
        /// <summary>
        /// App.ScreenWidth is read when the type is initialized, so this default holds whatever
        /// width was known at that moment.
        /// </summary>
        public static readonly BindableProperty TopBarLabelWidthProperty = BindableProperty.Create("TopBarLabelWidth", typeof(int), typeof(DeliveryPointReaderPage), App.ScreenWidth, BindingMode.TwoWay);
        public int TopBarLabelWidth { get { return (int)GetValue(TopBarLabelWidthProperty); } set { SetValue(TopBarLabelWidthProperty, value); } }

        /// <summary>
        /// Created in the constructor. Its IsAnalyzing flag also guards the scan handler, so a
        /// second result is ignored once one has been taken.
        /// </summary>
        private ZXingScannerView zxing;


        private ZXingDefaultOverlay overlay;

        /// <summary>
        /// Receives every result from this page, whether it is a scanned code, a typed code or a
        /// selected DeliveryPoint.
        /// </summary>
        private IQRCodeRead QRCodeRead;


        /// <summary>
        /// The qrcodeRead argument is stored before any handler that uses it can run.
        /// </summary>
        public DeliveryPointReaderPage(IQRCodeRead qrcodeRead)
        {
            InitializeComponent();
            this.QRCodeRead = qrcodeRead;
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            if (Device.RuntimePlatform == Device.iOS)
            {

                if (App.IsIphoneX)
                {
                    // Starts from the device safe-area insets, but the next line zeroes the top
                    // inset and sets the bottom to 20, keeping only left and right. The 40-unit
                    // top bar spacer then fills the notch area instead.
                    Padding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
                    Padding = new Thickness(Padding.Left, 0, Padding.Right, 20);
                    TopBarSpaceHeight = 40;
                    TopBarSpaceVisibility = true;
                }
                else
                {
                    // Other iOS devices get a 20-unit spacer under the status bar; on every other
                    // platform the spacer is hidden.
                    TopBarSpaceHeight = 20;
                    TopBarSpaceVisibility = true;
                }

            }
            else
            {
                TopBarSpaceVisibility = false;
            }
            FirstButtonCommand = new Command(OnBackAction);
            TopBarSpaceColor = GeneralUtils.ChangeTopBarBackground();
            TopBarColor = GeneralUtils.ChangeTopBarBackground();

            // Sized to the full screen and transparent, so it fills the grid cell it shares with
            // the bottom button strip.
            zxing = new ZXingScannerView
            {
                WidthRequest = App.ScreenWidth,
                HeightRequest = App.ScreenHeight,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingScannerView",
                IsTorchOn = false,
                BackgroundColor = Color.Transparent,
            };

            // ZXing raises OnScanResult off the UI thread, so the handler moves to the main thread
            // before touching the view. Analyzing and scanning stop first so further frames raise
            // no more results while this one is handled. A result already queued before that is
            // dropped, so one code is handed on once.
            zxing.OnScanResult += (result) => Device.BeginInvokeOnMainThread(() => {
                if (!zxing.IsAnalyzing)
                    return;
                zxing.IsAnalyzing = false;
                zxing.IsScanning = false;
                try
                {
                    // An empty or null result is not a code. The else branch turns analyzing and
                    // scanning back on so the camera keeps looking.
                    if (result != null && !string.IsNullOrEmpty(result.Text.ToString()))
                    {

                        // The page is popped before the text is passed on, so the receiver acts
                        // once this page has left the stack.
                        Device.BeginInvokeOnMainThread(async () => {
                            await Navigation.PopAsync();
                            QRCodeRead.OnQRCodeRead(result.Text);
                        });

                    }
                    else
                    {
                        // Restoring both flags is needed because the guard above returns early
                        // whenever IsAnalyzing is false.
                        zxing.IsAnalyzing = true;
                        zxing.IsScanning = true;

                    }
                }
                catch (Exception)
                {
                    zxing.IsScanning = true;

                }
            });


            // Bottom strip 50 units high with VerticalOptions.End. Added to the grid without a row
            // or column, it shares cell 0,0 with the scanner and sits over the bottom edge of the
            // camera view.
            var QRCodeOptionsContainerStackLayout = new StackLayout
            {
                WidthRequest = App.ScreenWidth,
                HeightRequest = 50,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                BackgroundColor = Color.Transparent
            };
            var viewDeliveryPointsButton = new Button
            {
                HeightRequest = 50,
                BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR,
                BorderWidth = 10,
                CornerRadius = 1,
                FontSize = 18,
                TextColor = StaticKeys.BUTTON_TEXT_COLOR,
                Text = "Ver pontos de entrega",
                BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR
            };
            // Fetches the delivery point list and opens it; see ViewDeliveryPointsButton_Clicked.
            viewDeliveryPointsButton.Clicked += ViewDeliveryPointsButton_Clicked;


            // The entry and validate button come from XAML and split the screen width: the button
            // takes a fixed 120 and the entry takes the rest. For example, a 360-wide screen gives
            // the entry 240.
            DeliveryPointCodeEntry.WidthRequest = App.ScreenWidth - 120;
            DeliveryPointCodeEntry.HeightRequest = 50;
            DeliveryPointCodeEntry.Placeholder = "Cód. ponto de entrega";


            ValidateDeliveryPointButton.WidthRequest = 120;
            ValidateDeliveryPointButton.HeightRequest = 50;
            ValidateDeliveryPointButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
            ValidateDeliveryPointButton.BorderWidth = 10;
            ValidateDeliveryPointButton.CornerRadius = 1;
            ValidateDeliveryPointButton.FontSize = 18;
            ValidateDeliveryPointButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
            ValidateDeliveryPointButton.Text = "Validar";
            ValidateDeliveryPointButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;

            QRCodeOptionsContainerStackLayout.Children.Add(viewDeliveryPointsButton);

            var toggle = new Button { Text = "Toggle Torch" };
            toggle.IsVisible = false;

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                WidthRequest = App.ScreenWidth,
                HeightRequest = App.ScreenHeight,
                BackgroundColor = Color.Transparent
            };


            // Grid children without row or column settings overlap in cell 0,0, and later children
            // draw on top. Adding the scanner first keeps the button strip visible above it.
            grid.Children.Add(zxing);
            grid.Children.Add(QRCodeOptionsContainerStackLayout);
            QRCodeContainerStackLayout.WidthRequest = App.ScreenWidth;
            QRCodeContainerStackLayout.HeightRequest = App.ScreenHeight;
            QRCodeContainerStackLayout.Children.Add(grid);
        }

        /// <summary>
        /// Rejects an empty entry, then requires a connection. After that it stops the scanner,
        /// pops this page and passes the typed text unchanged; whitespace-only text passes the
        /// emptiness check.
        /// </summary>
        async void ValidateDeliveryPointsButton_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!String.IsNullOrEmpty(DeliveryPointCodeEntry.Text))
            {
                if (!StaticMethods.CheckConnection())
                {
                    await DisplayAlert("Atenção", "Para utilizar esta funcionalidade terá de ter uma ligação ativa à Internet. Por favor, verifique a sua ligação.", "Ok");
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => {

                        // Stopping analysis here also makes any scan result still queued return
                        // early in the scan handler.
                        zxing.IsAnalyzing = false;
                        zxing.IsScanning = false;
                        await Navigation.PopAsync();
                        QRCodeRead.OnQRCodeRead(DeliveryPointCodeEntry.Text);
                    });
                }
            }
            else
            {
                await DisplayAlert("Atenção", "O campo do código do ponto de entrega não pdoe estar vazio.", "Ok");
            }

        }


        /// <summary>
        /// Shows a wait popup while the list is fetched. A null or empty list shows an error alert;
        /// otherwise DeliveryPointsPage is pushed with this page as the callback target for a
        /// selection.
        /// </summary>
        async void ViewDeliveryPointsButton_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!StaticMethods.CheckConnection())
            {
                await DisplayAlert("Atenção", "Para utilizar esta funcionalidade terá de ter uma ligação ativa à Internet. Por favor, verifique a sua ligação.", "Ok");
            }
            else
            {
                var waitPopup = new WaitPopup("A obter lista de pontos de entrega", false);
                await Navigation.PushPopupAsync(waitPopup);
                List<DeliveryPoint> deliveryPoints = await StaticMethods.ListDeliveryPoints();
                await Navigation.PopPopupAsync();
                // The popup has just been popped, so the shared App.IsWaitPopupOpen flag is
                // cleared to match.
                App.IsWaitPopupOpen = false;
                if (deliveryPoints != null && deliveryPoints.Count > 0)
                {
                    await Navigation.PushAsync(new DeliveryPointsPage(deliveryPoints, this));
                }
                else
                {
                    await DisplayAlert("Atenção", "Ocorreu um erro ao tentar obter a lista de pontos de entrega.", "Ok");
                }
            }
        }

        /// <summary>
        /// Runs each time the page becomes visible, including on return from DeliveryPointsPage, so
        /// the camera resumes scanning there too.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            zxing.IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            // Scanning stops before the base handler while the page leaves view, including when
            // DeliveryPointsPage is pushed over it.
            zxing.IsScanning = false;
            base.OnDisappearing();
        }

        /// <summary>
        /// PopAsync is not awaited, so this returns before the navigation finishes.
        /// </summary>
        public void OnBackAction()
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Reached through IDeliveryPointClickable. It pops the current top page on the main thread
        /// and then passes the whole DeliveryPoint to OnDeliveryPointQRCodeSelected rather than a
        /// code string to OnQRCodeRead.
        /// </summary>
        public void OnDeliveryPointClicked(DeliveryPoint deliveryPoint)
        {
            Device.BeginInvokeOnMainThread(async () => {
                await Navigation.PopAsync();
                QRCodeRead.OnDeliveryPointQRCodeSelected(deliveryPoint);
            });
        }
    }
}
