/*
 * Home screen with three actions: reporting an issue, listing the user's issues, and starting a
 * delivery by reading a delivery point's QR code. The issue list needs a stored
 * ConfigUtils.ReportID and a connection, and it shows a wait popup while StaticMethods fetches the
 * issues. The delivery path checks camera permission on Android, then connectivity, then pushes a
 * reader page that is given this page as its IQRCodeRead target. That page answers through
 * OnQRCodeRead or OnDeliveryPointQRCodeSelected. Both callbacks fetch the non-delivered issues for
 * the same ReportID, close all popups and reset App.IsWaitPopupOpen before navigating or alerting.
 */
using Jaldatra.CydeTro.Utils;
using Jaldatra.CydeTro.Models;
using Jaldatra.CydeTro.Views.Popups;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Geolocator;
using Jaldatra.CydeTro.Models.Interfaces;
using Jaldatra.CydeTro.Views.Pages;

namespace Jaldatra.CydeTro.Views.Pages
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage, IQRCodeRead
    {
        public MainPage()
        {
            InitializeComponent();

            // The navigation bar is hidden, so the top padding set below keeps content clear of
            // the screen's top edge.
            NavigationPage.SetHasNavigationBar(this, false);

            // An iPhone X gets 80 units of top padding and 20 of bottom padding. Other iOS devices
            // and Android get 20 units of top padding, and their bottom padding is left unchanged.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (App.IsIphoneX)
                {
                    TopStackLayout.Padding = new Thickness(0, 80, 0, 0);
                    BottomStackLayout.Padding = new Thickness(0, 0, 0, 20);
                }
                else
                {
                    TopStackLayout.Padding = new Thickness(0, 20, 0, 0);
                }
            }
            else
            {
                TopStackLayout.Padding = new Thickness(0, 20, 0, 0);
            }

            // All three buttons get the same size, font and colours. The border colour equals the
            // background colour, so the 10-unit border matches the button fill.
            ReportButton.WidthRequest = 220;
            ReportButton.HeightRequest = 65;
            ReportButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
            ReportButton.BorderWidth = 10;
            ReportButton.CornerRadius = 1;
            ReportButton.FontSize = 18;
            ReportButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
            ReportButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;

            MyIssuesButton.WidthRequest = 220;
            MyIssuesButton.HeightRequest = 65;
            MyIssuesButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
            MyIssuesButton.BorderWidth = 10;
            MyIssuesButton.CornerRadius = 1;
            MyIssuesButton.FontSize = 18;
            MyIssuesButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
            MyIssuesButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;

            DeliveriesButton.WidthRequest = 220;
            DeliveriesButton.HeightRequest = 65;
            DeliveriesButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
            DeliveriesButton.BorderWidth = 10;
            DeliveriesButton.CornerRadius = 1;
            DeliveriesButton.FontSize = 18;
            DeliveriesButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
            DeliveriesButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
        }

        private async void ReportButtonClicked(object sender, EventArgs args)
        {
            await Navigation.PushAsync(new ReportPage());
        }

        private async void MyIssuesButtonClicked(object sender, EventArgs args)
        {
            // A ReportID of zero or less means no report has been saved yet. The user is stopped
            // here, before the connection check and before any network call.
            if (ConfigUtils.ReportID <= 0)
            {
                await DisplayAlert("Atenção", "Os seus dados ainda não estão gravados. Reporte uma ocorrência primeiro!", "Ok");
                return;
            }

            if (!StaticMethods.CheckConnection())
            {
                await DisplayAlert("Atenção", "Para utilizar esta funcionalidade terá de ter uma ligação ativa à Internet. Por favor, verifique a sua ligação.", "Ok");
                return;
            }
            WaitPopup waitPopup = new WaitPopup("A obter ocorrências", false);
            await Navigation.PushPopupAsync(waitPopup);
            List<Issue> issues = await StaticMethods.GetMyIssues();
            // The popup is closed and App.IsWaitPopupOpen is cleared by this page itself. The
            // popup does not reset the flag on its own here.
            await Navigation.PopPopupAsync();
            App.IsWaitPopupOpen = false;
            // A null result and an empty list lead to the same "no issues" alert, so a failed
            // fetch looks the same as having no issues.
            if (issues != null && issues.Count > 0)
            {
                await Navigation.PushAsync(new MyIssuesPage(issues));
            }
            else
            {
                await DisplayAlert("Atenção", "Não existem ocorrências registadas.", "OK");
            }
        }

        private async void DeliveriesButtonClicked(object sender, EventArgs args)
        {
            // The call is not awaited, so this handler returns at once while the permission and
            // navigation steps run on.
            OpenCameraForPermissions();
        }

        private async void OpenCameraForPermissions()
        {
            // Only Android asks GeneralUtils for camera permission, and a refusal stops the flow
            // with an alert. Other platforms go straight to the connection check.
            if (Device.RuntimePlatform == Device.Android)
            {
                bool result = await GeneralUtils.CheckCameraPermissions();
                if (!result)
                {
                    await Application.Current.MainPage.DisplayAlert("Atenção", "Para ler o código de um ponto de entrega, tem de conceder a permissão de acesso à camera do dispositivo.", "Ok");
                    return;
                }
                OpenDeliveryPoint();
            }
            else
            {
                OpenDeliveryPoint();
            }
        }

        private async void OpenDeliveryPoint()
        {
            if (!StaticMethods.CheckConnection())
            {
                await DisplayAlert("Atenção", "Para utilizar esta funcionalidade terá de ter uma ligação ativa à Internet. Por favor, verifique a sua ligação.", "Ok");
                return;
            }
            // Passing this page lets the reader page call back into OnQRCodeRead or
            // OnDeliveryPointQRCodeSelected when a code is read.
            await Navigation.PushAsync(new DeliveryPointReaderPage(this));
        }

        public void OnQRCodeRead(string code)
        {
            // The reader may call back from a thread other than the UI thread, so the popup,
            // navigation and alert work is marshalled to the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                WaitPopup waitPopup = new WaitPopup("A validar ponto de entrega", false);
                await Navigation.PushPopupAsync(waitPopup);
                // A null delivery point means the code could not be validated. The flow then shows
                // the retry alert and skips the issue fetch.
                DeliveryPoint deliveryPoint = await StaticMethods.ListDeliveryPoint(code);
                if (deliveryPoint != null)
                {
                    // Each branch below closes every popup and clears the wait flag before
                    // navigating or alerting, so the wait popup does not stay over the next page
                    // or the alert.
                    List<Issue> nonDeliveryIssues = await StaticMethods.GetNonDeliveredIssues(ConfigUtils.ReportID, null);
                    if (nonDeliveryIssues != null && nonDeliveryIssues.Count > 0)
                    {
                        await Navigation.PopAllPopupAsync();
                        App.IsWaitPopupOpen = false;
                        await Navigation.PushAsync(new NonDeliveryIssuesPage(deliveryPoint, nonDeliveryIssues));
                    }
                    else
                    {
                        await Navigation.PopAllPopupAsync();
                        App.IsWaitPopupOpen = false;
                        await DisplayAlert("Atenção", "Não existem ocorrências para entregar.", "Ok");
                    }
                }
                else
                {
                    await Navigation.PopAllPopupAsync();
                    App.IsWaitPopupOpen = false;
                    await DisplayAlert("Atenção", "Ocorreu um erro ao tentar validar o ponto de entrega. Tente outra vez por favor.", "Ok");
                }
            });
        }

        /// <summary>
        /// This follows the same path as OnQRCodeRead but without the validation step, because the
        /// delivery point object is already known. An empty or null issue list ends with the
        /// "nothing to deliver" alert.
        /// </summary>
        public void OnDeliveryPointQRCodeSelected(DeliveryPoint deliveryPoint)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                WaitPopup waitPopup = new WaitPopup("A obter entregas pendentes", false);
                await Navigation.PushPopupAsync(waitPopup);
                List<Issue> nonDeliveryIssues = await StaticMethods.GetNonDeliveredIssues(ConfigUtils.ReportID, null);
                if (nonDeliveryIssues != null && nonDeliveryIssues.Count > 0)
                {
                    await Navigation.PopAllPopupAsync();
                    App.IsWaitPopupOpen = false;
                    await Navigation.PushAsync(new NonDeliveryIssuesPage(deliveryPoint, nonDeliveryIssues));
                }
                else
                {
                    await Navigation.PopAllPopupAsync();
                    App.IsWaitPopupOpen = false;
                    await DisplayAlert("Atenção", "Não existem ocorrências para entregar.", "Ok");
                }
            });
        }

    }
}
