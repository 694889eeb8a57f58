/*
 * Values are powers of two, so combinations such as Card | Dark = 5 stay distinct.
 */
namespace Forum.Admin.Models
{
    public enum GuideLayout
    {
        Card = 1,
        Dark = 4,
        TitleBar = 8
    }
}
