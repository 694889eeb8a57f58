/*
 * Fetches display maps for the current venue, filtered by language, audience, visible beacon
 * minors and exhibition, and caches the result on LannoLixImpl. It picks a selected map only when
 * the result is unambiguous. On success it returns the map list, and on failure it returns null
 * and leaves the cached state as it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using LannoLix.Common.Data;
using LannoLix.Common.Data.Queries;

using Forum.Models.Guide;

namespace LannoLix.Common.Helpers
{
    public static class DisplayMapHelper
    {
        #region Public Methods

        public static async Task<ICollection<DisplayMap>> UpdateDisplayeMaps (IEnumerable<ushort> beaconsIds = null,
                int? langId = null, int? audId = null, int? exhibitionId = null, bool defaultToFirst = false)
        {
            ForumWebApiResponse response = await LannoLixImpl.GetWebApiManager ().GetMaps (new GetMapsByBeaconsQuery () {
                LanguageId = langId,
                AudienceId = audId,
                VenueId = LannoLixImpl.CurrentAppConfig?.Id,
                VisibleBeaconMinors = beaconsIds,
                ExhibitionId = exhibitionId
            });
            var result = response;
            if (result.Success) {
                var maps = (IList<DisplayMap>)result.Data;
                // This is stored even when it is null or empty, but in that case
                // SelectedDisplayMap is not changed.
                LannoLixImpl.DisplayMapsList = maps;
                if (maps != null && maps.Any ()) {
                    // A single map is auto-selected only if the caller gave a filter (an
                    // exhibition or beacons) or asked for defaultToFirst. Example: one map with
                    // all arguments null and defaultToFirst false clears the selection. Two or
                    // more maps always clear it.
                    if (maps.Count () == 1 && ((exhibitionId != null || beaconsIds != null) || defaultToFirst)) {
                        LannoLixImpl.SelectedDisplayMap = maps.FirstOrDefault ();
                        var currentMap = LannoLixImpl.SelectedDisplayMap;
                        // The displays are narrowed to those matching the requested language and
                        // audience, so only matching displays remain on the selected map.
                        if (currentMap?.Displays != null && currentMap.Displays.Any ())
                            LannoLixImpl.SelectedDisplayMap.Displays =
                                currentMap.Displays.Where (x => x.MatchedLanguageAndAudience);

                    } else
                        LannoLixImpl.SelectedDisplayMap = null;
                }
                return maps;
            }
            return null;
        }

        #endregion
    }
}
