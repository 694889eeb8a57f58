/*
 * Page localization preset to menu section 2, order 0.
 */
namespace Forum.Admin.Models
{
    public class BottomPageLocalization : PageLocalization
    {
        public BottomPageLocalization()
        {
            MenuSection = 2;
            Order = 0;
        }
    }
}
