/*
 * Collects the reporter's name, e-mail and phone for an already prepared issue, then sends them
 * together with the issue's own fields in one web service call. The constructor sets the bindable
 * properties that the page's top bar and back button read, styles the form, and prefills the
 * entries from stored ConfigUtils values. On send, the handler checks the connection and validates
 * the name and e-mail. It then shows a wait popup and runs the request off the main thread. A
 * reply with a "Data" array counts as success: it stores the returned report id and the contact
 * details, then returns to the root page.
 */
using System;
using Jaldatra.CydeTro.Models;
using Jaldatra.CydeTro.Utils;
using Jaldatra.CydeTro.Views.Popups;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Plugin.DeviceInfo;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using NavigationPage = Xamarin.Forms.NavigationPage;

namespace Jaldatra.CydeTro.Views.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyDataPage : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and read only by the send handler. Subject, message, image,
        /// coordinates, category, type and quantity all come from here.
        /// </summary>
        private NewIssue newIssue;

        /// <summary>
        /// The default is computed once, when the static field is initialised. The constructor
        /// assigns a fresh ChangeTopBarBackground() value anyway, so this default only matters
        /// before construction finishes.
        /// </summary>
        public static readonly BindableProperty TopBarSpaceColorProperty =
            BindableProperty.Create("TopBarSpaceColor", typeof(Color), typeof(MyDataPage), GeneralUtils.ChangeTopBarBackground(), BindingMode.TwoWay);

        public Color TopBarSpaceColor
        {
            get
            {
                return (Color)GetValue(TopBarSpaceColorProperty);
            }
            set
            {
                SetValue(TopBarSpaceColorProperty, value);
            }
        }

        /// <summary>
        /// Default 20. The constructor sets 40 on iPhone X-class devices and 20 on other iPhones.
        /// On Android the value stays 20, but the space is hidden through TopBarSpaceVisibility.
        /// </summary>
        public static readonly BindableProperty TopBarSpaceHeightProperty =
            BindableProperty.Create("TopBarSpaceHeight", typeof(int), typeof(MyDataPage), 20, BindingMode.TwoWay);

        public int TopBarSpaceHeight
        {
            get
            {
                return (int)GetValue(TopBarSpaceHeightProperty);
            }
            set
            {
                SetValue(TopBarSpaceHeightProperty, value);
            }
        }

        /// <summary>
        /// Same default as TopBarSpaceColor, and also reassigned in the constructor.
        /// </summary>
        public static readonly BindableProperty TopBarColorProperty =
                    BindableProperty.Create("TopBarColor", typeof(Color), typeof(MyDataPage), GeneralUtils.ChangeTopBarBackground(), BindingMode.TwoWay);

        public Color TopBarColor
        {
            get
            {
                return (Color)GetValue(TopBarColorProperty);
            }
            set
            {
                SetValue(TopBarColorProperty, value);
            }
        }

        //Bindable Property for changing topbarspace visibility
        public static readonly BindableProperty TopBarSpaceVisibilityProperty =
            BindableProperty.Create("TopBarSpaceVisibility", typeof(bool), typeof(MyDataPage), false, BindingMode.TwoWay);

        public bool TopBarSpaceVisibility
        {
            get
            {
                return (bool)GetValue(TopBarSpaceVisibilityProperty);
            }
            set
            {
                SetValue(TopBarSpaceVisibilityProperty, value);
            }
        }

        //Bindable Property for buttons width
        public static readonly BindableProperty FirstButtonWidthProperty =
            BindableProperty.Create("FirstButtonWidth", typeof(int), typeof(MyDataPage), PageTemplateUtils.CalculateButtonWidth(), BindingMode.TwoWay);

        /// <summary>
        /// The default width comes from PageTemplateUtils.CalculateButtonWidth() once at static
        /// initialisation, so every instance of this page starts with the same value.
        /// </summary>
        public int FirstButtonWidth
        {
            get
            {
                return (int)GetValue(FirstButtonWidthProperty);
            }
            set
            {
                SetValue(FirstButtonWidthProperty, value);
            }
        }

        //Bindable Property for button command
        public static readonly BindableProperty FirstButtonCommandProperty =
                    BindableProperty.Create("FirstButtonCommand", typeof(System.Windows.Input.ICommand), typeof(MyDataPage), null, BindingMode.TwoWay);
        /// <summary>
        /// Set in the constructor to a Command wrapping OnBackAction. It is the page's way back,
        /// because the navigation bar is hidden.
        /// </summary>
        public System.Windows.Input.ICommand FirstButtonCommand
        {
            get
            {
                return (System.Windows.Input.ICommand)GetValue(FirstButtonCommandProperty);
            }
            set
            {
                SetValue(FirstButtonCommandProperty, value);
            }
        } 

        //Bindable Property for setting label in the topbar
        public static readonly BindableProperty TopBarLabelTextProperty =
            BindableProperty.Create("TopBarLabelText", typeof(string), typeof(MyDataPage), "", BindingMode.TwoWay);

        public string TopBarLabelText 
        {
            get
            {
                return (string)GetValue(TopBarLabelTextProperty);
            }
            set
            {
                SetValue(TopBarLabelTextProperty, value);
            }
        }

        //Bindable Property for setting label width in the topbar
        public static readonly BindableProperty TopBarLabelWidthProperty =
            BindableProperty.Create("TopBarLabelWidth", typeof(int), typeof(MyDataPage), App.ScreenWidth, BindingMode.TwoWay);

        /// <summary>
        /// App.ScreenWidth is read once, when the static field is initialised. A later change to
        /// ScreenWidth does not update this default.
        /// </summary>
        public int TopBarLabelWidth 
        {
            get
            {
                return (int)GetValue(TopBarLabelWidthProperty);
            }
            set
            {
                SetValue(TopBarLabelWidthProperty, value);
            }
        }

        public MyDataPage (NewIssue issue)
		{
			InitializeComponent ();
            // Hides the standard navigation bar. The top bar drawn from the bindable properties
            // above replaces it.
            NavigationPage.SetHasNavigationBar(this, false);

            //Adjust page if device is iOS or Android
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (App.IsIphoneX)
                {
                    // Starts from the platform's own safe-area insets and keeps their left and
                    // right values.
                    var defaultSafeArea = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
                    // The bottom inset is forced to 20 and the top to 0. The top gap is supplied
                    // instead by the 40-high top bar space set just below.
                    defaultSafeArea.Bottom = 20;
                    defaultSafeArea.Top = 0;
                    Padding = defaultSafeArea;

                    //Set Bindable properties
                    TopBarSpaceHeight = 40;
                    TopBarSpaceVisibility = true;
                }
                else //iPhone 5c/5/6/SE (Except X) change visibility of topbarspace and adjust the space height
                {
                    //Set Bindable properties
                    TopBarSpaceHeight = 20;
                    // On iPhones without the notch, a 20-high space is shown above the top bar.
                    TopBarSpaceVisibility = true;
                }
            }
            else //If platform is Android, send a bindable property to collapse the space on the pagetemplate
            {
                //Set Bindable properties
                TopBarSpaceVisibility = false;
            }

            //Set Bindable properties
            FirstButtonCommand = new Xamarin.Forms.Command(OnBackAction);

            //Change Topbarspace and Topbar background color
            TopBarSpaceColor = GeneralUtils.ChangeTopBarBackground();
            // Both colours use the same call, so the space and the bar match.
            TopBarColor = GeneralUtils.ChangeTopBarBackground();

            //Set page fields colors
            this.newIssue = issue;
            this.NameLabel.TextColor = StaticKeys.LABEL_TEXT_COLOR;
            this.NameEntry.TextColor = StaticKeys.LABEL_TEXT_COLOR;
            this.EmailLabel.TextColor = StaticKeys.LABEL_TEXT_COLOR;
            this.EmailEntry.TextColor = StaticKeys.LABEL_TEXT_COLOR;
            // The e-mail and telephone keyboards only change the on-screen layout. They do not
            // restrict what can be typed.
            this.EmailEntry.Keyboard = Keyboard.Email;
            this.PhoneLabel.TextColor = StaticKeys.LABEL_TEXT_COLOR;
            this.PhoneEntry.TextColor = StaticKeys.LABEL_TEXT_COLOR;
            this.PhoneEntry.Keyboard = Keyboard.Telephone;


            if (Device.RuntimePlatform == Device.iOS)
            {
                // The fixed height of 45 for the three entries applies only on iOS. Android keeps
                // the height from the XAML.
                this.NameEntry.HeightRequest = 45;
                this.EmailEntry.HeightRequest = 45;
                this.PhoneEntry.HeightRequest = 45;
            }

            //Set send button design and behavior
            this.SendButton.WidthRequest = 120;
            this.SendButton.HeightRequest = 50;
            this.SendButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
            this.SendButton.BorderWidth = 10;
            this.SendButton.CornerRadius = 1;
            this.SendButton.FontSize = 18;
            this.SendButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
            this.SendButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;


            //Preencher com os dados guardados no telemovel
            if (!string.IsNullOrEmpty(ConfigUtils.Name))
            {
                // Each field is filled only when its stored value is non-empty. Otherwise the
                // entry keeps whatever the XAML gave it.
                NameEntry.Text = ConfigUtils.Name;
            }

            if (!string.IsNullOrEmpty(ConfigUtils.Email))
            {
                EmailEntry.Text = ConfigUtils.Email;
            }

            if (!string.IsNullOrEmpty(ConfigUtils.Phone))
            {
                PhoneEntry.Text = ConfigUtils.Phone;
            }
        }

        //Method to pop page with our action
        public void OnBackAction()
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// The handler returns as soon as it has queued the alert or the send lambda. All later
        /// steps run asynchronously on the main thread.
        /// </summary>
        private void SendButtonClicked(object sender, EventArgs args)
        {
            // The connection is checked before validation, so an offline user sees only the
            // connection alert, even with empty fields.
            if (StaticMethods.CheckConnection() == false)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlert("Atenção", "Para utilizar esta funcionalidade terá de ter uma ligação ativa à Internet. Por favor, verifique a sua ligação.", "Ok");
                });

                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                // Null and whitespace-only text are both rejected. For example, "   " trims to ""
                // and shows the same alert as an untouched entry.
                if (NameEntry.Text != null)
                {
                    if (NameEntry.Text.Trim() == "")
                    {
                        await this.DisplayAlert("Atenção", "Introduza o nome do barco.", "Ok");
                        return;
                    }
                }
                else
                {
                    await this.DisplayAlert("Atenção", "Introduza o nome do barco.", "Ok");
                    return;
                }

                // Only emptiness is checked. The e-mail format is not validated here, and the
                // phone entry is not checked at all.
                if (EmailEntry.Text != null)
                {
                    if (EmailEntry.Text.Trim() == "")
                    {
                        await this.DisplayAlert("Atenção", "Introduza o seu e-mail.", "Ok");
                        return;
                    }
                }
                else
                {
                    await this.DisplayAlert("Atenção", "Introduza o seu e-mail.", "Ok");
                    return;
                }

                // The popup stays open for the whole request. Each of the three outcome branches
                // below closes all popups and resets App.IsWaitPopupOpen.
                WaitPopup wait = new WaitPopup("A enviar informação", false);
                await Navigation.PushPopupAsync(wait, true);

                decimal? latitude = (decimal?)newIssue.Latitude;
                decimal? longitude = (decimal?)newIssue.Longitude;

                // A stored ReportID of 0 means no earlier registration and is sent as null. The
                // phone is optional and may be null. Quantity must have a value, because .Value
                // throws InvalidOperationException otherwise. ResizedImage must also be non-null,
                // since its Length is read. The call runs off the main thread, and a failed call
                // gives null.
                string responseFromWebService = await StaticMethods.OffMainThread(() => App.IssuesManager.ReportIssueAndRegisterUser( ConfigUtils.ReportID == 0 ? (int?)null : ConfigUtils.ReportID, NameEntry.Text, EmailEntry.Text, "",PhoneEntry.Text, null,
                                                                                              newIssue.Subject, newIssue.Message, newIssue.FileName, newIssue.ResizedImage, "image/jpeg", newIssue.ResizedImage.Length,
                                                                                              latitude, longitude, newIssue.CategoryID, newIssue.Orientation, CrossDeviceInfo.Current.Id, newIssue.TypeID, newIssue.Quantity.Value));

                // A null or empty response, which includes a failed call, goes to the error branch
                // at the bottom.
                if (!string.IsNullOrEmpty(responseFromWebService))
                {
                    JObject reply = null;
                    try
                    {
                        // Invalid JSON is swallowed, leaving reply null. It then falls into the
                        // same "no Data" error path as a valid reply without the array.
                        reply = JObject.Parse(responseFromWebService);
                    }
                    catch (JsonReaderException)
                    {
                    }
                    // The indexer yields null for a missing key, and the "as" cast yields null
                    // when "Data" exists but is not an array.
                    var data = reply?["Data"] as JArray;
                    // Success is judged only by the presence of a "Data" array. A reply without
                    // one, or one that is not JSON, takes the same error path as an empty reply.
                    if (data != null)
                    {
                        await Navigation.PopAllPopupAsync(true);
                        App.IsWaitPopupOpen = false;

                        // The success alert is awaited before anything is stored, so the contact
                        // details are saved only after the user dismisses it.
                        await this.DisplayAlert("Informação", "Registo efetuado com sucesso", "OK");
                        // The first element's ReportedBy becomes the stored id. The next send
                        // passes this id instead of null, because only 0 maps to null.
                        ConfigUtils.ReportID = Convert.ToInt32(data[0]["ReportedBy"]);
                        ConfigUtils.Name = NameEntry.Text;
                        ConfigUtils.Email = EmailEntry.Text;
                        // A null phone is stored as "". The constructor's IsNullOrEmpty check then
                        // skips it on the next visit.
                        ConfigUtils.Phone = PhoneEntry.Text ?? "";

                        // Removes this page and any pages pushed before it, leaving only the root.
                        await Navigation.PopToRootAsync();
                    }
                    else
                    {
                        await Navigation.PopAllPopupAsync(true);
                        App.IsWaitPopupOpen = false;

                        // Failure keeps the user on this page with the entered data intact, so the
                        // send can be retried.
                        await this.DisplayAlert("Erro", "Não foi possível reportar a questão. Por favor tente mais tarde", "OK");
                    }
                }
                else
                {
                    // Same recovery as the branch above: close the popup, clear the flag and show
                    // the error alert.
                    await Navigation.PopAllPopupAsync(true);
                    App.IsWaitPopupOpen = false;

                    await this.DisplayAlert("Erro", "Não foi possível reportar a questão. Por favor tente mais tarde", "OK");
                }
            });
        }
    }
}
