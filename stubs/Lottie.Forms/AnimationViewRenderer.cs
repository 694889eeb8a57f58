// Stand-in for Lottie.Forms.Droid.AnimationViewRenderer (the Android part of Lottie.Forms): its
// start-up call; the headless host draws no animation.
namespace Lottie.Forms.Droid
{
    public static class AnimationViewRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static void Init()
        {
            IsInitialized = true;
        }
    }
}
