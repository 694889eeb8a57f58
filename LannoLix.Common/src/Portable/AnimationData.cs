/*
 * Holds playback settings for one animation, named by the file passed to the constructor.
 */
namespace LannoLix.Portable
{
    public class AnimationData
    {
        private string animationFile { get; set; }
        public string AnimationFile { get { return animationFile; } set { animationFile = value; } }
        /// <summary>
        /// Opacity and scale default to 1; looping and autoplay default to on.
        /// </summary>
        public double Opacity { get; set; } = 1;
        public double Scale { get; set; } = 1;
        public bool Loop { get; set; } = true;
        public bool AutoPlay { get; set; } = true;

        public AnimationData(string jsonFileName)
        {
            AnimationFile = jsonFileName;
        }
    }
}
