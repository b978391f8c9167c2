using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Jaldatra.CydeTro.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WaitPopup : PopupPage
    {
        public WaitPopup(string message, bool closeable)
        {
            InitializeComponent();

            // Can user close popup by clicking outside the popup area.
            CloseWhenBackgroundIsClicked = closeable;

            WaitLabel.Text = message;
            // The flag is set when the popup is constructed, not when it appears, and only
            // OnDisappearing clears it.
            App.IsWaitPopupOpen = true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Cleared after the base call, whichever way the popup was closed.
            App.IsWaitPopupOpen = false;
        }

        // Method for handling the back button.
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}
