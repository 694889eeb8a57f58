/*
 * Organization-level localization that adds onboarding data typed as object and a venues page.
 */
namespace Forum.Models.AppConfig
{
    public class AppOrgLocalization : CommonLocalization
    {
        public object AppOnboardingJson { get; set; }
        public PageConfig VenuesPage { get; set; }
    }
}
