/*
 * Holds a screen's width, height and density, and answers size and orientation questions from
 * them. Sizes come back in raw units, or divided by density when asked. For example, 1080×1920 at
 * density 3 gives a largest size of 640 and a smallest size of 360.
 */
namespace LannoLix.Common.Helpers
{
    public struct DeviceScreenInfo
    {
        public double LargestScreenSize(bool inDensityPixels = false)
        {
            // A density of zero or less skips the division, so raw units are returned even when
            // density units were asked for.
            if (inDensityPixels && Density > 0)
                return (Width > Height ? Width / Density : Height / Density);
            return (Width > Height ? Width : Height);
        }

        public double SmallestScreenSize(bool inDensityPixels = false)
        {
            if (inDensityPixels && Density > 0)
                return (Width < Height ? Width / Density : Height / Density);
            return (Width < Height ? Width : Height);
        }

        /// <summary>
        /// This is false for a square screen, because a tie counts as landscape.
        /// </summary>
        public bool IsPortrait()
        {
            return Height > Width;
        }

        public DeviceScreenInfo(double width, double height, double density) : this()
        {
            Width = width;
            Height = height;
            Density = density;
        }

        public double Width { get; }

        public double Height { get; }

        public double Density { get; }

        public override string ToString() => $"{nameof(Height)}: {Height}, {nameof(Width)}: {Width}, {nameof(Density)}: {Density}";
    }
}
