namespace Forum.Models
{
    /// <summary>
    /// Helpers shared by the app and the web client.
    /// </summary>
    public static class SharedHelpers
    {
        /// <summary>
        /// A colour is light when its relative luminance (ITU-R BT.709 weights) is above the
        /// threshold. Channels run from 0 to 1 when normalized, otherwise from 0 to 255.
        /// </summary>
        public static bool IsLightColor(double r, double g, double b, bool normalized, double luminanceThreshold)
        {
            var scale = normalized ? 1d : 255d;
            var luminance = (SharedConstants.Luminance_Threshold_Red_Color * r
                + SharedConstants.Luminance_Threshold_Green_Color * g
                + SharedConstants.Luminance_Threshold_Blue_Color * b) / scale;
            return luminance > luminanceThreshold;
        }
    }
}
