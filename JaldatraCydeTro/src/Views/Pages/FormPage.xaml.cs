/*
 * Shows a form for reporting an issue with a photo. The user picks a category and then a type,
 * enters a quantity and a message, and goes on to MyDataPage with a NewIssue built from those
 * inputs. When an existing Issue is passed in, the same page shows it read-only and offers a
 * button that opens its location on a MapPage. Categories and types come from
 * StaticMethods.typesDic after an asynchronous load: entries without a ParentID fill the category
 * picker, and their children fill the type picker. Coordinates start from the constructor
 * arguments and are replaced whenever a MapPage sends a "NewCoordinates" message.
 */
using Jaldatra.CydeTro.Models;
using Jaldatra.CydeTro.Utils;
using Plugin.Settings;
using System;
using System.Diagnostics.Contracts;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;


namespace Jaldatra.CydeTro.Views.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FormPage : ContentPage
	{
		/// <summary>
		/// Passed unchanged to NewIssue, so they may still be null when the form is submitted if no
		/// coordinates were supplied or received.
		/// </summary>
		double? _latitude = null;
		double? _longitude = null;
		/// <summary>
		/// The same bytes are shown in MainImage, handed to MapPage and attached to the NewIssue.
		/// </summary>
		byte[] _resizedImage = null;
		int _reporterID = 0;
		int? _radius = null;
		/// <summary>
		/// A non-null value puts the page in view mode: inputs are disabled, submitting is hidden,
		/// and both pickers are preselected by name.
		/// </summary>
		Issue _issue;

		/// <summary>
		/// The default is computed once, when the static field is initialised; the constructor
		/// assigns the same call's result again for each instance.
		/// </summary>
		public static readonly BindableProperty TopBarSpaceColorProperty =
			BindableProperty.Create("TopBarSpaceColor", typeof(Color), typeof(FormPage), GeneralUtils.ChangeTopBarBackground());

		public Color TopBarSpaceColor
		{
			get { return (Color)GetValue(TopBarSpaceColorProperty); }
			set { SetValue(TopBarSpaceColorProperty, value); }
		}

		public static readonly BindableProperty TopBarSpaceHeightProperty =
			BindableProperty.Create("TopBarSpaceHeight", typeof(int), typeof(FormPage), 20);

		public int TopBarSpaceHeight
		{
			get { return (int)GetValue(TopBarSpaceHeightProperty); }
			set { SetValue(TopBarSpaceHeightProperty, value); }
		}


		public static readonly BindableProperty TopBarColorProperty =
			BindableProperty.Create("TopBarColor", typeof(Color), typeof(FormPage), GeneralUtils.ChangeTopBarBackground());

		public Color TopBarColor
		{
			get { return (Color)GetValue(TopBarColorProperty); }
			set { SetValue(TopBarColorProperty, value); }
		}


        public static readonly BindableProperty TopBarSpaceVisibilityProperty =
			BindableProperty.Create("TopBarSpaceVisibility", typeof(bool), typeof(FormPage), false);

		public bool TopBarSpaceVisibility
		{
			get { return (bool)GetValue(TopBarSpaceVisibilityProperty); }
			set { SetValue(TopBarSpaceVisibilityProperty, value); }
		}


		public static readonly BindableProperty FirstButtonWidthProperty =
			BindableProperty.Create("FirstButtonWidth", typeof(int), typeof(FormPage), PageTemplateUtils.CalculateButtonWidth());

		public int FirstButtonWidth
		{
			get { return (int)GetValue(FirstButtonWidthProperty); }
			set { SetValue(FirstButtonWidthProperty, value); }
		}

		public static readonly BindableProperty FirstButtonCommandProperty =
			BindableProperty.Create("FirstButtonCommand", typeof(System.Windows.Input.ICommand), typeof(FormPage), null);

		public System.Windows.Input.ICommand FirstButtonCommand
		{
			get { return (System.Windows.Input.ICommand)GetValue(FirstButtonCommandProperty); }
			set { SetValue(FirstButtonCommandProperty, value); }
		}

		public static readonly BindableProperty TopBarLabelTextProperty =
			BindableProperty.Create("TopBarLabelText", typeof(string), typeof(FormPage), "");

		public string TopBarLabelText
		{
			get { return (string)GetValue(TopBarLabelTextProperty); }
			set { SetValue(TopBarLabelTextProperty, value); }
		}

		/// <summary>
		/// The default reads App.ScreenWidth at static initialisation, so it keeps the width known
		/// at that moment.
		/// </summary>
		public static readonly BindableProperty TopBarLabelWidthProperty =
			BindableProperty.Create("TopBarLabelWidth", typeof(int), typeof(FormPage), App.ScreenWidth);

		public int TopBarLabelWidth
		{
			get { return (int)GetValue(TopBarLabelWidthProperty); }
			set { SetValue(TopBarLabelWidthProperty, value); }
		}


		/// <summary>
		/// Kept in the same order as categoriesPicker.Items, so the picker's SelectedIndex is used
		/// directly as an index into this list.
		/// </summary>
		List<TypesWS> listCategories = new List<TypesWS>();

		/// <summary>
		/// Parallel to typesPicker.Items in the same way, and rebuilt each time the category
		/// changes.
		/// </summary>
		List<TypesWS> listTypes = new List<TypesWS>();

        public FormPage(byte[] resizedImage, Issue issue, double? latitude, double? longitude)
        {
            InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			if (Device.RuntimePlatform == Device.iOS)
			{
                // On iPhone X the bottom inset is forced to 20 and the top to 0, and a 40-high
                // spacer bar takes the top area instead; other iOS devices get a 20-high spacer,
                // and other platforms hide it.
                if (App.IsIphoneX)
                {
                    var insets = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());

                    insets.Bottom = 20;
                    insets.Top = 0;

                    this.Padding = insets;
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
            
            FirstButtonCommand = new Command(delegate () {
                OnBackAction();
            });

			TopBarSpaceColor = GeneralUtils.ChangeTopBarBackground();
			TopBarColor = GeneralUtils.ChangeTopBarBackground();

			CategoryLabel.TextColor = StaticKeys.LABEL_TEXT_COLOR;
			TypeLabel.TextColor = StaticKeys.LABEL_TEXT_COLOR;
			QuantityLabel.TextColor = StaticKeys.LABEL_TEXT_COLOR;
			MessageLabel.TextColor = StaticKeys.LABEL_TEXT_COLOR;


			if (Device.RuntimePlatform == Device.iOS)
			{
				categoriesPicker.HeightRequest = 45;
				typesPicker.HeightRequest = 45;
				QuantityEntry.HeightRequest = 45;
				MessageEditor.HeightRequest = 100;
			}

			QuantityEntry.Keyboard = Keyboard.Numeric;

			EditLocationButton.WidthRequest = 160;
			EditLocationButton.HeightRequest = 50;

			EditLocationButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
			EditLocationButton.BorderWidth = 10;
			EditLocationButton.CornerRadius = 1;
			EditLocationButton.FontSize = 18;
			EditLocationButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
			EditLocationButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;

			NextButton.WidthRequest = 160;
			NextButton.HeightRequest = 50;

			NextButton.BorderColor = StaticKeys.BUTTON_BACKGROUND_COLOR;
			NextButton.BorderWidth = 10;
			NextButton.CornerRadius = 1;
			NextButton.FontSize = 18;
			NextButton.TextColor = StaticKeys.BUTTON_TEXT_COLOR;
			NextButton.BackgroundColor = StaticKeys.BUTTON_BACKGROUND_COLOR;



            int? distaceInMeters = 100;
            string MessureUnit= "m";

            if (MessureUnit != "m")
                if (distaceInMeters != null)
					distaceInMeters *= 1000;

			this._radius = distaceInMeters;

            this._resizedImage = resizedImage;
			this._latitude = latitude;
			this._longitude = longitude;
            _issue = issue;


            // In view mode the thumbnail URL is shown, quantity is filled only when positive, and
            // NextButton is hidden so the issue cannot be submitted again.
            if (issue != null)
            {
				MainImage.Source = issue.PhotoThumbnailUrl;

				if (issue != null && issue.Quantity > 0)
					QuantityEntry.Text = issue.Quantity.ToString();

				categoriesPicker.IsEnabled = false;
				typesPicker.IsEnabled = false;
				QuantityEntry.IsEnabled = false;
				MessageEditor.Text = issue.Message;
				MessageEditor.IsEnabled = false;

				EditLocationButton.IsVisible = true;
				EditLocationButton.Text = "Ver localização";

				NextButton.IsVisible = false;


			}
			else
			{
				EditLocationButton.IsVisible = false;
			}


            // Set after the thumbnail, so a supplied image replaces the URL source.
            if (resizedImage != null)
            {
				MainImage.Source = ImageSource.FromStream(() => { return new MemoryStream(resizedImage); });
            }

			// GetCategories is async void, so the constructor finishes before categories arrive;
			// the title set next shows until the load completes.
			GetCategories();

			categoriesPicker.Title = "-- Selecione --";

			// The payload is read as latitude at index 0 and longitude at index 1; the values are
			// stored and are only used when the form is submitted.
			MessagingCenter.Subscribe<MapPage, double[]>(this, "NewCoordinates", (sender, coordinates) => {
				_latitude = coordinates[0];
				_longitude = coordinates[1];
			});
        }


        public void OnBackAction() {

			Navigation.PopAsync();
        }

		/// <summary>
		/// Rebuilds the type list for the selected category. An index of -1 leaves both the types
		/// list and the type picker empty. In view mode, the first type whose name matches the
		/// issue's TypeName, ignoring case, is selected.
		/// </summary>
		void PickerCategories_SelectedIndexChanged(System.Object sender, System.EventArgs e)
		{
			listTypes.Clear();
			typesPicker.Items.Clear();

			if (categoriesPicker.SelectedIndex >= 0)
			{

				var category = listCategories[categoriesPicker.SelectedIndex];

				// The list of children is copied with ToList before the loop adds items to the
				// picker.
				foreach (KeyValuePair<int, TypesWS> kv in StaticMethods.typesDic.Where(t => t.Value.ParentID == category.ID).ToList())
				{
					typesPicker.Items.Add(kv.Value.Name);
					listTypes.Add(kv.Value);
				}


				if (_issue != null)
				{
					int pos = 0;
					foreach (var item in typesPicker.Items) {
						if (item.ToUpper().Equals(_issue.TypeName.ToUpper()))
						{
							typesPicker.SelectedIndex = pos;
							return;
						}

						pos++;
					}
				}
			}
		}

		async void GetCategories()
		{
			// Waits for the shared type dictionary to be loaded before reading it.
			await StaticMethods.GetTypes();

			categoriesPicker.Items.Clear();
			categoriesPicker.Title = "-- Selecione --";

			// The dictionary's enumeration order decides the order of categories in the picker.
			foreach (KeyValuePair<int, TypesWS> kv in StaticMethods.typesDic)

			{
				if (kv.Value.ParentID == null)
				{
					categoriesPicker.Items.Add(kv.Value.Name);
					listCategories.Add(kv.Value);
				}
			}

			// In view mode, the first category whose name matches ParentName, ignoring case, is
			// preselected, and the loop stops at that match.
			if (_issue != null)
			{
				int pos = 0;
				foreach (var item in categoriesPicker.Items)
				{
					if (item.ToUpper().Equals(_issue.ParentName.ToUpper()))
					{
						categoriesPicker.SelectedIndex = pos;
						return;
					}

					pos++;
				}
			}
		}

		/// <summary>
		/// Acts only in view mode. Coordinates are parsed with the invariant culture, so "38.72"
		/// means 38.72 on any device. If a parse throws, that value stays 0.
		/// </summary>
		private async void EditLocationButtonClicked(object sender, EventArgs args)
		{
            if (_issue != null)
            {                
				double lat = 0;
				double longT = 0;

				try
				{
					lat = Double.Parse(_issue.Latitude, CultureInfo.InvariantCulture);
					longT = Double.Parse(_issue.Longitude, CultureInfo.InvariantCulture);
				}
				catch (Exception ex) { }

                bool editarLocalizacao = true;
				
                // MapPage is opened with the edit flag set to true.
                await Navigation.PushAsync(new MapPage(_resizedImage, lat, longT, editarLocalizacao), true);
            }
		}


		/// <summary>
		/// Checks run in order: category, then type, then quantity, and the first failure shows an
		/// alert and stops. For example, "  " is reported as missing, "-1" or "0" fails the
		/// greater-than-zero check, and "3" passes. decimal.Parse uses the current culture here.
		/// </summary>
		private async void NextButtonClicked(object sender, EventArgs args)
		{
			if (categoriesPicker.SelectedIndex >= 0)
			{
				if (typesPicker.SelectedIndex >= 0)
				{
					if (QuantityEntry.Text != null)
					{

						if (QuantityEntry.Text.Trim() == "")
						{
							await DisplayAlert("Atenção", "Introduza a quantidade", "Ok");
							return;
						}

						try
						{
							if (decimal.Parse(QuantityEntry.Text) <= 0)
							{
								await DisplayAlert("Atenção", "A quantidade tem de ser superior a zero.", "Ok");
								return;
							}
						}
						catch (Exception ex) 
						{
							// Text that is not a number, such as "abc", is asked for again.
							await DisplayAlert("Atenção", "Introduza a quantidade", "Ok");
							return;
						}
					}
					else
					{
						await DisplayAlert("Informação", "Introduza a quantidade", "Ok");
						return;
					}


					// The form continues only after all three checks pass, so both picker indices
					// are valid inside the called method.
					ContinueToPersonalDataForm(_latitude, _longitude);
				}
				else
				{
					await DisplayAlert("Informação", "Selecione um Tipo", "Ok");
				}

			}
			else
			{
				await DisplayAlert("Informação", "Selecione uma Categoria", "Ok");
			}
		}

		/// <summary>
		/// Looks up the selected category and type by picker index and reparses the quantity text
		/// that was already validated. The image file name is a fresh GUID with ".jpg" appended,
		/// and "android" is passed as a fixed string whatever the platform. The resulting NewIssue
		/// is handed to MyDataPage.
		/// </summary>
		private async void ContinueToPersonalDataForm(double? latitude, double? longitude)
        {

			TypesWS category = listCategories[categoriesPicker.SelectedIndex];
			TypesWS type = listTypes[typesPicker.SelectedIndex];

			var newIssue = new NewIssue("", MessageEditor.Text, _resizedImage,
										Guid.NewGuid().ToString() + ".jpg", latitude, longitude,
										category.ID, null, "android", type.ID, decimal.Parse(QuantityEntry.Text));

			await Navigation.PushAsync(new MyDataPage(newIssue));
		}

	}
}
