namespace Forum.Admin.Models
{
    /// <summary>
    /// One output image to generate, with its size, padding and platform options.
    /// </summary>
    public class ImageDefinition
    {
        /// <summary>
        /// Apply to these platforms only.
        /// </summary>
        public Platforms[] Platforms { get; set; }

        /// <summary>
        /// Relative path and file name.
        /// </summary>
        public string[] Path { get; set; }

        /// <summary>
        /// Width and Height distilled.
        /// This value will not change the resultant image size.
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Padding as a percentage of the overall size.
        /// </summary>
        public int Padding { get; set; }

        /// <summary>
        /// Resultant image width.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Padding as a percentage of the overall width.
        /// </summary>
        public int PaddingWidth { get; set; }

        /// <summary>
        /// Resultant image height.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Padding as a percentage of the overall height.
        /// </summary>
        public int PaddingHeight { get; set; }

        /// <summary>
        /// Transparency
        /// </summary>
        public bool Alpha { get; set; }

        /// <summary>
        /// Resolution
        /// </summary>
        public string Dpi { get; set; }

        /// <summary>
        /// Rounded corners
        /// </summary>
        public double Round { get; set; }

        /// <summary>
        /// Stretchable with top/left borders for content
        /// </summary>
        public bool NinePatch { get; set; }

        /// <summary>
        /// Expand Nine Patch
        /// </summary>
        public bool Expand { get; set; }

        /// <summary>
        /// Create Android Adaptive icon
        /// </summary>
        public bool Adaptive { get; set; }

        /// <summary>
        /// Override default path
        /// </summary>
        public string[] AdaptivePath { get; set; }

        /// <summary>
        /// Default false; these flags are set only for the outputs they apply to.
        /// </summary>
        public bool Storyboard { get; set; }
        public bool Excluded { get; set; }
    }
}
