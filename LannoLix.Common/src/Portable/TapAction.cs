/*
 * Describes one tappable action for a bindable layout: its label, icon, command string, placement
 * and appearance. The constructors and chainable Set methods fill in these values. Only
 * GridLength, SetIcon and SetColor raise PropertyChanged, so bound views learn of other changes
 * only when they read the values again. The colour is stored as given and read back faded by
 * Opacity.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using LannoLix.Util.Helpers;

namespace LannoLix.Portable
{
    public class TapAction : INotifyPropertyChanged
    {
        /// <summary>
        /// Leaves IsVisible false, GridLength Star and Opacity 1.
        /// </summary>
        public TapAction()
        {
        }

        public TapAction(GridLength gridLength)
        {
            GridLength = gridLength;
        }

        /// <summary>
        /// Visible, and sized to its content through GridLength.Auto.
        /// </summary>
        public TapAction(string label, ImageSource icon, string tapActionCommand)
        {
            Label = label;
            Icon = icon;
            Action = tapActionCommand;
            IsVisible = true;
            GridLength = GridLength.Auto;
        }

        /// <summary>
        /// A visible action is centred and expands horizontally; a hidden one is only centred.
        /// </summary>
        public TapAction(string label, ImageSource icon, string tapActionCommand, GridLength gridLength, bool isVisible = true)
        {
            Label = label;
            Icon = icon;
            Action = tapActionCommand;
            IsVisible = isVisible;
            GravityHorizontal = isVisible ? LayoutOptions.CenterAndExpand : LayoutOptions.Center;
            GridLength = gridLength;
        }

        public string Label { get; set; }

        public string Action { get; set; }

        public ImageSource Icon { get; set; }

        public Thickness IconMargin { get; set; } = new Thickness(4);

        private Color color = Color.Transparent;
        /// <summary>
        /// Read with its alpha scaled by the current Opacity. For example, at Opacity 0.5 an opaque
        /// colour reads with alpha 0.5.
        /// </summary>
        public Color Color
        {
            get
            {
                return color.MultiplyAlpha(Opacity);
            }
            set
            {
                color = value;
            }
        }
        public bool IsVisible { get; set; }

        public bool Animate { get; set; }

        public bool HasShadow { get; set; }

        public double TranslationX { get; set; }

        public double TranslationY { get; set; }

        public AnimationType AnimationType { get; set; } = AnimationType.NORMAL;

        /// <summary>
        /// Public fields back these properties, and writes through either one raise no change
        /// event.
        /// </summary>
        public LayoutOptions gravityVertical = LayoutOptions.Center;
        public LayoutOptions GravityVertical
        {
            get
            {
                return gravityVertical;
            }
            set
            {
                gravityVertical = value;
            }
        }
        public LayoutOptions gravityHorizontal = LayoutOptions.Center;
        public LayoutOptions GravityHorizontal
        {
            get
            {
                return gravityHorizontal;
            }
            set
            {
                gravityHorizontal = value;
            }
        }

        public double opacity = 1;
        public double Opacity
        {
            get
            {
                return opacity;
            }
            set
            {
                double val = value;
                // Values outside 0 to 1 are ignored, keeping the old opacity. For example, setting
                // 1.5 after 0.4 leaves 0.4. NaN fails both comparisons and is ignored too.
                if (val >= 0 && val <= 1)
                {
                    opacity = val;
                }
            }
        }

        public ActionCategory ActionCategory { get; set; }

        /// <summary>
        /// This is the only property whose setter raises PropertyChanged.
        /// </summary>
        GridLength gridLength = GridLength.Star;
        public GridLength GridLength
        {
            set
            {
                gridLength = value;
                OnPropertyChanged(nameof(GridLength));
            }
            get
            {
                return gridLength;
            }
        }

        /// <summary>
        /// Raises no change event, unlike SetIcon and SetColor.
        /// </summary>
        public TapAction SetLabel(string label)
        {
            Label = label;
            return this;
        }

        /// <summary>
        /// Raises the Icon change event that the plain property setter does not.
        /// </summary>
        public TapAction SetIcon(ImageSource icon)
        {
            Icon = icon;
            OnPropertyChanged(nameof(Icon));
            return this;
        }

        /// <summary>
        /// The per-side margin (left, top, right, bottom) is used only when top, right and bottom
        /// are all given. Otherwise left applies to all sides. For example, SetIconMargin(4, 2)
        /// gives 4 on every side.
        /// </summary>
        public TapAction SetIconMargin(int left, int top = int.MinValue, int right = int.MinValue, int bottom = int.MinValue)
        {
            if (top > int.MinValue && right > int.MinValue && bottom > int.MinValue) IconMargin = new Thickness(left, top, right, bottom);
            else IconMargin = new Thickness(left);
            return this;
        }

        public TapAction SetGridLength(GridLength gridLength)
        {
            GridLength = gridLength;
            return this;
        }

        /// <summary>
        /// Raises no change event.
        /// </summary>
        public TapAction SetIsVisible(bool isVisible)
        {
            IsVisible = isVisible;
            return this;
        }

        /// <summary>
        /// Stores the colour unscaled; bound readers get it back faded by the current Opacity.
        /// </summary>
        public TapAction SetColor(Color color)
        {
            Color = color;
            OnPropertyChanged(nameof(Color));
            return this;
        }

        /// <summary>
        /// Returns false and raises nothing when the new value equals the stored one under the
        /// default equality comparer. Otherwise it stores the value and runs onChanged before
        /// raising the event.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName]string propertyName = "", Action onChanged = null)
        {
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged implementation

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
