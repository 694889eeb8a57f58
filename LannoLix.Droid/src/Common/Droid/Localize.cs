using LannoLix.Common.Helpers;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(LannoLix.Common.Droid.Localize))]
namespace LannoLix.Common.Droid
{
    /// <summary>
    /// Android side of ILocalize: the app culture and the cultures a resource manager has
    /// resources for (the neutral resources count as the invariant culture).
    /// </summary>
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        public IEnumerable<CultureInfo> GetSupportedCulturesForResources(ResourceManager rm)
        {
            return CultureInfo.GetCultures(CultureTypes.AllCultures).Where(c => rm.GetResourceSet(c, true, false) != null).ToList();
        }
    }
}
