/*
 * A white panel, hidden at first, that shows an image and a word-wrapped text label stacked inside
 * a scroll view. The bindable TextSource and ImageSource properties pass each new value to the
 * label and image through their change callbacks. OnSizeAllocated switches the stack's orientation
 * whenever the allocated size changes: wider-than-tall sizes place the image beside the text, and
 * portrait or square sizes place it above.
 */
using Xamarin.Forms;

namespace LannoLix.Common.Controls
{
    public class BlockContentView : ContentView
    {
        private Image BlockImage;
        private Label BlockLabel;

        /// <summary>
        /// The last size seen by OnSizeAllocated. Both start at zero, so the first non-zero
        /// allocation counts as a change and sets the orientation.
        /// </summary>
        private double width;
        private double height;

        StackLayout ContentLayout;

       

        /// <summary>
        /// The default is an empty string. The change callback runs only when the value actually
        /// changes, so the placeholder text set in the constructor stays until TextSource is set to
        /// some other string.
        /// </summary>
        private static readonly BindableProperty TextProperty =
                    BindableProperty.Create(propertyName: nameof(TextSource),
                                            returnType: typeof(string),
                                            declaringType: typeof(BlockContentView),
                                            defaultValue: string.Empty,
                                            defaultBindingMode: BindingMode.TwoWay,
                                            propertyChanged: TitleTextPropertyChanged);
        

        private static readonly BindableProperty ImageProperty =
                    BindableProperty.Create(propertyName: nameof(ImageSource),
                                            returnType: typeof(ImageSource),
                                            declaringType: typeof(BlockContentView),
                                            defaultValue: null,
                                            defaultBindingMode: BindingMode.TwoWay,
                                            propertyChanged: ImageSourcePropertyChanged);
        
        private static void TitleTextPropertyChanged(BindableObject bindable,object oldValue,object newValue)
        {
            var control = bindable as BlockContentView;

            // A null new value is not a string, so clearing TextSource leaves the label showing
            // its previous text.
            if (control is BlockContentView conento && newValue is string mess){
                conento.BlockLabel.Text = mess;
            }
        }

        public ImageSource ImageSource {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public string TextSource {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        private static void ImageSourcePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = bindable as BlockContentView;
            // In the same way, setting ImageSource to null does not clear the image: the last
            // source, or the bundled default picture, stays shown.
            if (control is BlockContentView conento && newValue is ImageSource source)
            {
                conento.BlockImage.Source = source;
            }

        }

        public BlockContentView()
        {

            // The panel stays hidden until a caller sets IsVisible.
            IsVisible = false;
            BackgroundColor = Color.White;

            // A fixed 150×150 image with a bundled default picture, scaled to fit without
            // cropping.
            BlockImage = new Image
            {

                WidthRequest = 150,
                HeightRequest = 150,
                Source = "message_center_small.png",
                Aspect = Aspect.AspectFit
            }; 


            BlockLabel = new Label
            {
                WidthRequest = 400,
                LineBreakMode = LineBreakMode.WordWrap,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "This is an unread block display"
            };

             ContentLayout = new StackLayout
            {

                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,

                Padding = new Thickness(16),
                Spacing = 8,
                Children = {
                        BlockImage,
                        BlockLabel
                }

            };


            //View will scroll if it can't fit on the screen
            Content = new ScrollView
            {
                Content = ContentLayout
            };
        }


        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width != this.width || height != this.height)
            {
                this.width = width;
                this.height = height;

                // Wider than tall means landscape. For example, 800×480 lays the image and label
                // side by side, while 480×800 or a 500×500 square stacks them vertically.
                if (width > height)
                {
                    ContentLayout.Orientation = StackOrientation.Horizontal;
                }
                else
                {
                    ContentLayout.Orientation = StackOrientation.Vertical;
                }
            }
        }
    }
}
