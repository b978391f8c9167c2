/*
 * Lays out a 24 by 24 image beside a label and keeps both in step with bindable properties. Each
 * property's change callback writes straight into the label or picks the image again, so the inner
 * controls hold no state beyond what the properties hold.
 */
using System;
using Xamarin.Forms;

namespace Jaldatra.CydeTro.Views.CustomViews
{
    /// <summary>
    /// Check box with an image and a text. A tap toggles Checked; CheckedChanged reports each
    /// change, made by a tap or by code.
    /// </summary>
    public class Checkbox : ContentView
    {
        /// <summary>
        /// Each callback casts bindable back to Checkbox and copies the new value into the private
        /// label, so a value set in XAML or by a binding reaches the screen with no further code.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Checkbox), null,
                                    propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).textLabel.Text = (string)newValue);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(Checkbox), Color.Default,
                                    propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).textLabel.TextColor = (Color)newValue);

        /// <summary>
        /// The default is written as 14.0 because BindableProperty.Create rejects a default whose
        /// type is not the declared double; an int 14 would throw when the class is first used.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(Checkbox), 14.0,
                                    propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).textLabel.FontSize = (double)newValue);

        public static readonly BindableProperty FontFamilyProperty =
            BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(Checkbox), null,
                                    propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).textLabel.FontFamily = (string)newValue);

        /// <summary>
        /// propertyChanged runs only when the stored value really changes, so setting Checked to
        /// the value it already has neither swaps the image nor raises CheckedChanged.
        /// </summary>
        public static readonly BindableProperty CheckedProperty =
            BindableProperty.Create(nameof(Checked), typeof(bool), typeof(Checkbox), false,
                                    propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).OnCheckedChanged());

        /// <summary>
        /// Image and ImageSelected both refresh the image on screen, so either one may be set
        /// before or after Checked.
        /// </summary>
        public static readonly BindableProperty ImageProperty =
            BindableProperty.Create(nameof(Image), typeof(ImageSource), typeof(Checkbox), null,
                                    propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).UpdateImage());

        public static readonly BindableProperty ImageSelectedProperty =
            BindableProperty.Create(nameof(ImageSelected), typeof(ImageSource), typeof(Checkbox), null,
                                    propertyChanged: (bindable, oldValue, newValue) => ((Checkbox)bindable).UpdateImage());

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }

        public string FontFamily
        {
            get { return (string)GetValue(FontFamilyProperty); }
            set { SetValue(FontFamilyProperty, value); }
        }

        public bool Checked
        {
            get { return (bool)GetValue(CheckedProperty); }
            set { SetValue(CheckedProperty, value); }
        }

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public ImageSource ImageSelected
        {
            get { return (ImageSource)GetValue(ImageSelectedProperty); }
            set { SetValue(ImageSelectedProperty, value); }
        }

        public event EventHandler CheckedChanged;

        /// <summary>
        /// Field initialisers run before the constructor body, so both controls exist when Content
        /// is built and when a property callback first writes into them.
        /// </summary>
        readonly Image checkImage = new Image { WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center };
        readonly Label textLabel = new Label { VerticalOptions = LayoutOptions.Center };

        public Checkbox()
        {
            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Children = { checkImage, textLabel }
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            // The tap goes through the Checked setter, so it takes the same path as a change made
            // in code; the recogniser sits on the whole view, so tapping the text also toggles the
            // box.
            tapGestureRecognizer.Tapped += (sender, e) => Checked = !Checked;
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        void OnCheckedChanged()
        {
            // The image is swapped before the event, so a handler that reads the screen already
            // sees the new state.
            UpdateImage();
            CheckedChanged?.Invoke(this, EventArgs.Empty);
        }

        void UpdateImage()
        {
            // When the source for the current state is unset, nothing is drawn; for example,
            // Checked is true and only Image was given.
            checkImage.Source = Checked ? ImageSelected : Image;
        }
    }
}
