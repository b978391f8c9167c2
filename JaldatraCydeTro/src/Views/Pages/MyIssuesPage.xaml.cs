/*
 * Shows a list of issues and opens a tapped issue in a FormPage. The constructor stores the issues
 * passed in, sizes and colours the top bar by platform, wires the back command, and subscribes to
 * a "RefreshIssues" message sent by IssuesListViewTemplate cells. That message reloads issues
 * through StaticMethods.GetMyIssues behind a wait popup, then either rebinds the list or leaves
 * the page when nothing comes back. RefreshIssuesList binds the Issues field to the list view,
 * both on each appearance and after a successful refresh.
 */
using System;
using System.Collections.Generic;
using Jaldatra.CydeTro.Models;
using Jaldatra.CydeTro.Views.ViewCells;
using Jaldatra.CydeTro.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;
using static Jaldatra.CydeTro.Utils.StaticMethods;
using Jaldatra.CydeTro.Views.Popups;

namespace Jaldatra.CydeTro.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyIssuesPage : ContentPage
    {

        #region Bindable Properties

        /// <summary>
        /// These bindable properties are two-way so the top bar can bind to them; defaults are
        /// computed once, when the static fields are initialized.
        /// </summary>
        public static readonly BindableProperty TopBarSpaceColorProperty = BindableProperty.Create(nameof(TopBarSpaceColor), typeof(Color), typeof(MyIssuesPage), GeneralUtils.ChangeTopBarBackground(), BindingMode.TwoWay);
        public Xamarin.Forms.Color TopBarSpaceColor
        {
            get { return (Xamarin.Forms.Color)GetValue(TopBarSpaceColorProperty); }
            set { SetValue(TopBarSpaceColorProperty, value); }
        }

        /// <summary>
        /// The default of 20 matches the non-iPhone X iOS height set in the constructor.
        /// </summary>
        public static readonly BindableProperty TopBarSpaceHeightProperty = BindableProperty.Create(nameof(TopBarSpaceHeight), typeof(int), typeof(MyIssuesPage), 20, BindingMode.TwoWay);
        public int TopBarSpaceHeight
        {
            get { return (int)GetValue(TopBarSpaceHeightProperty); }
            set { SetValue(TopBarSpaceHeightProperty, value); }
        }

        public static readonly BindableProperty TopBarColorProperty = BindableProperty.Create(nameof(TopBarColor), typeof(Color), typeof(MyIssuesPage), GeneralUtils.ChangeTopBarBackground(), BindingMode.TwoWay);
        public Color TopBarColor
        {
            get { return (Color)GetValue(TopBarColorProperty); }
            set { SetValue(TopBarColorProperty, value); }
        }

        /// <summary>
        /// Hidden by default; only the iOS branches of the constructor make it visible.
        /// </summary>
        public static readonly BindableProperty TopBarSpaceVisibilityProperty = BindableProperty.Create(nameof(TopBarSpaceVisibility), typeof(bool), typeof(MyIssuesPage), false, BindingMode.TwoWay);
        public bool TopBarSpaceVisibility
        {
            get { return (bool)GetValue(TopBarSpaceVisibilityProperty); }
            set { SetValue(TopBarSpaceVisibilityProperty, value); }
        }

        public static readonly BindableProperty FirstButtonWidthProperty = BindableProperty.Create(nameof(FirstButtonWidth), typeof(int), typeof(MyIssuesPage), PageTemplateUtils.CalculateButtonWidth(), BindingMode.TwoWay);
        public int FirstButtonWidth
        {
            get { return (int)GetValue(FirstButtonWidthProperty); }
            set { SetValue(FirstButtonWidthProperty, value); }
        }

        /// <summary>
        /// Null until the constructor assigns a Command that pops this page.
        /// </summary>
        public static readonly BindableProperty FirstButtonCommandProperty = BindableProperty.Create(nameof(FirstButtonCommand), typeof(System.Windows.Input.ICommand), typeof(MyIssuesPage), null, BindingMode.TwoWay);
        public System.Windows.Input.ICommand FirstButtonCommand
        {
            get { return (System.Windows.Input.ICommand)GetValue(FirstButtonCommandProperty); }
            set { SetValue(FirstButtonCommandProperty, value); }
        }

        public static readonly BindableProperty TopBarLabelTextProperty = BindableProperty.Create(nameof(TopBarLabelText), typeof(string), typeof(MyIssuesPage), "As minhas ocorrências", BindingMode.TwoWay);
        public string TopBarLabelText
        {
            get { return (string)GetValue(TopBarLabelTextProperty); }
            set { SetValue(TopBarLabelTextProperty, value); }
        }

        /// <summary>
        /// The default is read from App.ScreenWidth when the type initializes, so later changes to
        /// that value do not change the default.
        /// </summary>
        public static readonly BindableProperty TopBarLabelWidthProperty = BindableProperty.Create(nameof(TopBarLabelWidth), typeof(int), typeof(MyIssuesPage), App.ScreenWidth, BindingMode.TwoWay);
        public int TopBarLabelWidth
        {
            get { return (int)GetValue(TopBarLabelWidthProperty); }
            set { SetValue(TopBarLabelWidthProperty, value); }
        }

        #endregion Bindable Properties

        /// <summary>
        /// The data behind the list; replaced by a successful refresh and rebound by
        /// RefreshIssuesList.
        /// </summary>
        List<Issue> Issues;

        public MyIssuesPage(List<Issue> issues)
        {
            InitializeComponent();
            Issues = issues;
            NavigationPage.SetHasNavigationBar(this, false);
            // On iOS a spacer above the top bar is shown, 40 high on iPhone X and 20 otherwise;
            // other platforms hide it.
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (App.IsIphoneX)
                {
                    // Starts from the platform safe-area insets but forces top to 0 and bottom to
                    // 20, so the top space comes from the 40-high spacer rather than from page
                    // padding.
                    var safeInsets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(On<Xamarin.Forms.PlatformConfiguration.iOS>());
                    safeInsets.Bottom = 20;
                    safeInsets.Top = 0;
                    Padding = safeInsets;
                    this.TopBarSpaceHeight = 40;
                    this.TopBarSpaceVisibility = true;
                }
                else
                {
                    this.TopBarSpaceHeight = 20;
                    this.TopBarSpaceVisibility = true;
                }
            }
            else
            {
                this.TopBarSpaceVisibility = false;
            }
            FirstButtonCommand = new Command(OnBackAction);
            // Both colours are set again here, reading ChangeTopBarBackground at construction
            // instead of relying on the static defaults.
            TopBarSpaceColor = GeneralUtils.ChangeTopBarBackground();
            TopBarColor = GeneralUtils.ChangeTopBarBackground();

            // Clearing the selection keeps rows from staying highlighted; opening an issue is
            // handled by the ItemTapped handler instead.
            IssuesListView.ItemSelected += (senderSelected, eSelected) =>
            {
                ((ListView)senderSelected).SelectedItem = null;
            };

            // The page is the subscriber, so any IssuesListViewTemplate cell that sends
            // "RefreshIssues" triggers a reload here.
            MessagingCenter.Subscribe<IssuesListViewTemplate>(this, "RefreshIssues", async (sender) =>
            {
                #region Wait Popup 

                WaitPopup popup = new WaitPopup("A atualizar ocorrências", false);
                await Navigation.PushPopupAsync(popup);

                #endregion

                var issues = await StaticMethods.GetMyIssues();

                #region Wait Popup 

                await Navigation.PopPopupAsync();
                // Clears the shared App.IsWaitPopupOpen flag once the popup has been removed.
                App.IsWaitPopupOpen = false;

                #endregion

                // A null or empty result pops this page instead of showing an empty list.
                if (issues != null && issues.Count > 0)
                {
                    Issues = issues;
                    RefreshIssuesList();
                }
                else
                {
                    await Navigation.PopAsync();
                }
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Rebinding on each appearance shows whatever Issues holds at that moment, including
            // after returning from a FormPage.
            RefreshIssuesList();
        }

        public void OnBackAction()
        {
            // Bound to the top bar's first button through FirstButtonCommand.
            Navigation.PopAsync();
        }

        private void RefreshIssuesList()
        {
            // List<Issue> raises no change notifications, so the list shows new data only when the
            // template and ItemsSource are assigned again here.
            IssuesListView.ItemTemplate = new DataTemplate(typeof(IssuesListViewTemplate));
            IssuesListView.ItemsSource = Issues;
        }

        public async void OnIssuesListViewItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Opening an issue requires a connection; without one, only an alert is shown and
            // nothing is pushed.
            if (!StaticMethods.CheckConnection())
            {
                await DisplayAlert("Atenção", "Para utilizar esta funcionalidade terá de ter uma ligação ativa à Internet. Por favor, verifique a sua ligação.", "Ok");
            }
            else
            {
                var issueTapped = (Issue)e.Item;
                // Delivered is checked against both null and true, so an issue with no Delivered
                // value goes to the state check; each branch pushes a FormPage with the tapped
                // issue as its second argument.
                if (issueTapped.Delivered != null && issueTapped.Delivered == true)
                {
                    await Navigation.PushAsync(new FormPage(null, issueTapped, null, null), true);
                }
                else
                {
                    if (issueTapped.StateName.ToLower() == "novo")
                    {
                        await Navigation.PushAsync(new FormPage(null, issueTapped, null, null), true);
                    }
                    else
                    {
                        await Navigation.PushAsync(new FormPage(null, issueTapped, null, null), true);
                    }

                }

            }
        }

    }

}
