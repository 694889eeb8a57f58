/*
 * Declares reading and setting the current CultureInfo, and listing the cultures a
 * ResourceManager's resources support.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace LannoLix.Common.Helpers
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);

        IEnumerable<CultureInfo> GetSupportedCulturesForResources(ResourceManager rm);
    }
}
