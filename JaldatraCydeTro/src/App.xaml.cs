/*
 * Starts the app by creating the shared IssuesManager over a SoapService and showing MainPage
 * inside a NavigationPage; the static screen values are filled in from outside, and
 * PageTemplateUtils reads ScreenWidth to size the top bar's button.
 */
using Jaldatra.CydeTro.Data;
using Jaldatra.CydeTro.Views.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Jaldatra.CydeTro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        // Set by the platform before the App is created.
        public static bool IsIphoneX { get; set; }
        public static int ScreenWidth { get; set; }
        public static int ScreenHeight { get; set; }

        public static bool IsWaitPopupOpen { get; set; }

        public static IssuesManager IssuesManager { get; private set; }

        public App()
        {
            InitializeComponent();

            IssuesManager = new IssuesManager(new SoapService());
            MainPage = new NavigationPage(new MainPage());
        }
    }
}
