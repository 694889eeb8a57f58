/*
 * A tappable checkbox view that lays out a 28-unit cached image beside a gray label in a grid.
 * Tapping the view while it is enabled flips the nullable Checked value. Its bindable-property
 * callback then swaps the image between ImageChecked at full opacity and ImageUnchecked at half
 * opacity, and the setter raises CheckedChanged before the tap handler raises Clicked. Text flows
 * through its bindable property into the label. A binding context change redraws the image from
 * the current Checked value, treating null as unchecked.
 */
using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace LannoLix.Util.Controls
{
    public class Checkbox : ContentView
    {
        /// <summary>
        /// TwoWay, so a tap that sets Checked writes back to a bound source. CheckedValueChanged
        /// runs only when the stored value actually changes.
        /// </summary>
        public static BindableProperty CheckedProperty = BindableProperty.Create("Checked", typeof(bool?), typeof(Checkbox), default(bool?), BindingMode.TwoWay, propertyChanged: CheckedValueChanged);
        public static BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Checkbox), default(string), BindingMode.TwoWay, propertyChanged: TextValueChanged);
        public static readonly BindableProperty ImageCheckedProperty = BindableProperty.Create("ImageChecked", typeof(ImageSource), typeof(Checkbox), default(ImageSource), BindingMode.OneWay);
        public static readonly BindableProperty ImageUncheckedProperty = BindableProperty.Create("ImageUnchecked", typeof(ImageSource), typeof(Checkbox), default(ImageSource), BindingMode.OneWay);

        private bool _IsEnabled = true;

        protected Grid ContentGrid;
        protected ContentView ContentContainer;
        public Label TextContainer;
        protected CachedImage ImageContainer;

        public Checkbox()
        {
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TapGestureOnTapped;

            GestureRecognizers.Add(tapGesture);

            ContentGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            ContentGrid.ColumnSpacing = 8;
            ContentGrid.RowSpacing = 0;
            ContentGrid.Padding = 0;
            ContentGrid.Margin = 0;
            // Two equal star columns, so the image and the text area each get half of the width.
            // The image stays in the default column 0.
            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            ContentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ImageContainer = new CachedImage
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
            };

            ImageContainer.HeightRequest = 28;
            ImageContainer.WidthRequest = 28;
            ContentGrid.Children.Add(ImageContainer);

            ContentContainer = new ContentView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // Places the label's container in the second column; without this it would overlap the
            // image in column 0.
            Grid.SetColumn(ContentContainer, 1);

            TextContainer = new Label
            {
                TextColor = Color.Gray,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            ContentContainer.Content = TextContainer;

            ContentGrid.Children.Add(ContentContainer);

            Content = ContentGrid;
            BackgroundColor = Color.Transparent;
        }

        public bool? Checked
        {
            get
            {
                // GetValue returns an object, so null is checked first, because unboxing null to
                // bool would throw.
                if (GetValue(CheckedProperty) == null)
                    return null;
                return (bool)GetValue(CheckedProperty);
            }
            set
            {
                SetValue(CheckedProperty, value);
                // Values set through SetValue by a binding reach only CheckedValueChanged.
                // CheckedChanged is raised only when this CLR setter is used.
                OnPropertyChanged("Checked");
                RaiseCheckedChanged();
            }
        }

        private static void CheckedValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var checkbox = bindable as Checkbox;
            if (checkbox != null)
                checkbox.UpdateCheckbox((newValue != null) && ((bool)newValue));
        }

        /// <summary>
        /// Works on whatever the Image property currently returns, so it depends on ImageChecked
        /// and ImageUnchecked already being set; a null source leaves the image empty.
        /// </summary>
        private void UpdateCheckbox(bool IsChecked)
        {
            Image.Source = null;
            if (IsChecked)
            {
                Image.Opacity = 1;
                Image.Source = ImageChecked;
            }
            else
            {
                Image.Opacity = 0.5;
                Image.Source = ImageUnchecked;
            }
        }

        public class CheckedEventArgs : EventArgs
        {
            public CheckedEventArgs(bool? isChecked)
            {
                this.IsChecked = isChecked;
            }

            public bool? IsChecked { get; }
        }

        public delegate void CheckedEventHandler(object sender, CheckedEventArgs e);

        public event CheckedEventHandler CheckedChanged;

        private void RaiseCheckedChanged()
        {
            // Checked is read after SetValue, so the args carry the new value, for example true
            // after a tap on an unchecked box.
            CheckedChanged?.Invoke(this, new CheckedEventArgs(Checked));
        }

        public bool IsCheckboxEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value;
                OnPropertyChanged("IsCheckboxEnabled");
                // Dims the whole control and also disables it. The tap handler checks the flag as
                // well before toggling.
                Opacity = value ? 1 : 0.5;
                IsEnabled = value;
            }
        }

        public event EventHandler Clicked;

        private void TapGestureOnTapped(object sender, EventArgs eventArgs)
        {
            if (IsCheckboxEnabled)
            {
                // Null and false both become true, and true becomes false, so a tap never leaves
                // the value null.
                Checked = !(Checked ?? false);
                Clicked?.Invoke(this, new EventArgs());
            }
        }

        private static void TextValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((Checkbox)bindable).TextContainer.Text = (string)newValue;
        }

        public event EventHandler TextChanged;

        private void RaiseTextChanged()
        {
            TextChanged?.Invoke(this, EventArgs.Empty);
        }

        public CachedImage Image
        {
            get
            {
                return ImageContainer;
            }
            set
            {
                // Replacing this only swaps the field. The grid keeps showing the original image,
                // while UpdateCheckbox then writes to the new one.
                ImageContainer = value;
            }
        }

        public ImageSource ImageChecked
        {
            get { return (ImageSource)GetValue(ImageCheckedProperty); }
            set
            {
                SetValue(ImageCheckedProperty, value);
                OnPropertyChanged("ImageChecked");
            }
        }

        public ImageSource ImageUnchecked
        {
            get { return (ImageSource)GetValue(ImageUncheckedProperty); }
            set
            {
                SetValue(ImageUncheckedProperty, value);
                OnPropertyChanged("ImageUnchecked");
            }
        }

        /// <summary>
        /// Resyncs the image when the context changes, since a Checked value that stays the same
        /// would not trigger CheckedValueChanged.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var check = false;
            if (this.Checked != null)
            {
                check = (bool)this.Checked;
            }
            UpdateCheckbox(check);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);
                OnPropertyChanged("Text");
                RaiseTextChanged();
            }
        }
    }
}
