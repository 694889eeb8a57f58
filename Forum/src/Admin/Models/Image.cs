/*
 * An image reference with a URL, a background colour and an anchor position.
 */
using System;

namespace Forum.Admin.Models
{
    [Flags]
    public enum Anchor
    {
        None = 0,
        Top = 1,
        Left = 2,
        Bottom = 4,
        Right = 8,
        /// <summary>
        /// Each corner adds two edges, for example TopLeft = 1 + 2 = 3.
        /// </summary>
        TopLeft = Top + Left,
        BottomLeft = Bottom + Left,
        TopRight = Top + Right,
        BottomRight = Bottom + Right
    }

    public class Image
    {
        public int Id { get; set; }
        public string Url { get; set; }
        public string BackgroundColour { get; set; }
        public Anchor Anchor { get; set; }
    }
}
