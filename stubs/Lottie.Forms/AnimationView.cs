// Stand-in for Lottie.Forms.AnimationView: a view that plays a Lottie animation file. Nothing is
// drawn on the headless host; the view keeps which animation plays and whether it is playing.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty = BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView),
            propertyChanged: (b, o, n) => ((AnimationView)b).StartIfAutoPlay());

        public static readonly BindableProperty LoopProperty = BindableProperty.Create(nameof(Loop), typeof(bool), typeof(AnimationView), false);

        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), false,
            propertyChanged: (b, o, n) => ((AnimationView)b).StartIfAutoPlay());

        public static readonly BindableProperty IsPlayingProperty = BindableProperty.Create(nameof(IsPlaying), typeof(bool), typeof(AnimationView), false);

        /// <summary>
        /// The animation file's name.
        /// </summary>
        public string Animation
        {
            get { return (string)GetValue(AnimationProperty); }
            set { SetValue(AnimationProperty, value); }
        }

        public bool Loop
        {
            get { return (bool)GetValue(LoopProperty); }
            set { SetValue(LoopProperty, value); }
        }

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        public bool IsPlaying
        {
            get { return (bool)GetValue(IsPlayingProperty); }
            private set { SetValue(IsPlayingProperty, value); }
        }

        /// <summary>
        /// Plays the animation, if one is set.
        /// </summary>
        public void Play()
        {
            IsPlaying = !string.IsNullOrEmpty(Animation);
        }

        void StartIfAutoPlay()
        {
            if (AutoPlay)
                Play();
        }
    }
}
