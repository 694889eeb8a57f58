// Stand-in for FFImageLoading.Transformations: tint, crop and blur, kept as settings (the host
// draws no pixels); each names itself by its parameters.
using System.Globalization;
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    /// <summary>Colours the image with HexColor; with EnableSolidColor every visible pixel takes that colour.</summary>
    public class TintTransformation : ITransformation
    {
        public string HexColor { get; set; }

        public bool EnableSolidColor { get; set; }

        public string Key => $"TintTransformation,{HexColor},{EnableSolidColor}";
    }

    /// <summary>Cuts out a part of the image: zoom, offsets and the width/height ratio of the cut.</summary>
    public class CropTransformation : ITransformation
    {
        public CropTransformation()
            : this(1, 0, 0, 1, 1)
        {
        }

        public CropTransformation(double zoomFactor, double xOffset, double yOffset, double cropWidthRatio, double cropHeightRatio)
        {
            ZoomFactor = zoomFactor;
            XOffset = xOffset;
            YOffset = yOffset;
            CropWidthRatio = cropWidthRatio;
            CropHeightRatio = cropHeightRatio;
        }

        public double ZoomFactor { get; set; }

        public double XOffset { get; set; }

        public double YOffset { get; set; }

        public double CropWidthRatio { get; set; }

        public double CropHeightRatio { get; set; }

        public string Key => string.Format(CultureInfo.InvariantCulture, "CropTransformation,{0},{1},{2},{3},{4}", ZoomFactor, XOffset, YOffset, CropWidthRatio, CropHeightRatio);
    }

    /// <summary>Blurs the image over Radius pixels.</summary>
    public class BlurredTransformation : ITransformation
    {
        public BlurredTransformation()
            : this(20)
        {
        }

        public BlurredTransformation(double radius)
        {
            Radius = radius;
        }

        public double Radius { get; set; }

        public string Key => string.Format(CultureInfo.InvariantCulture, "BlurredTransformation,{0}", Radius);
    }
}
