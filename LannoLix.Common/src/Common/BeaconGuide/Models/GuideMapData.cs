/*
 * Holds the configuration and live view state for a guide map: the display map, its tile provider,
 * the interaction flags, the marker icons, the zoom radii and a centre point. Every setter returns
 * the same instance, so callers can chain the calls in any order. The centre lives in two shared
 * fields that both the image and the geographic setters overwrite, so whichever setter runs last
 * wins. OnMapChanged, reached through MapChangedCommand, writes the reported span back into the
 * current zoom radius and the centre.
 */
using LannoLix.Common.Models;
using Forum.Models;
using Forum.Models.Guide;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Windows.Input;

namespace LannoLix.Common.BeaconGuide.Models
{
    /// <summary>
    /// This is a wrapper for <see cref="DisplayMap"/> class with additional map properties
    /// </summary>
    public class GuideMapData
    {
        /// <summary>
        /// Fallback default radius in metres, used only when MapDefaultZoomRadius gets null from
        /// the map.
        /// </summary>
        private double mapDefaultZoomRadius = 50.0;
        /// <summary>
        /// Zero means no current zoom is set yet; MapCurrentZoomRadius then reports the default
        /// instead.
        /// </summary>
        private double mapCurrentZoomRadius = 0.0;
        private double horizontalCenter = 0.0;
        private double verticalCenter = 0.0;

        public DisplayMap Map { get; private set; }
        public MapTileProvider MapTileProvider { get; private set; }
        /// <summary>
        /// True when Map, its Image or the image URL is null, or when the URL is blank or
        /// whitespace.
        /// </summary>
        public bool IsImageSourceMap => string.IsNullOrWhiteSpace(Map?.Image?.Url);
        public bool IsFollowingUser { get; private set; } = false;
        public bool IsMapPanningAllowed { get; private set; } = false;
        public bool IsMapZoomingAllowed { get; private set; } = false;
        public bool IsMapMarkerClickable { get; private set; } = false;
        public double MapDefaultZoomRadius => Map?.DefaultZoomLevel ?? mapDefaultZoomRadius;
        /// <summary>
        /// With nothing set, the result is the default, for example 50 when no map level applies;
        /// SetCurrentMapZoomRadius(0) restores this fallback.
        /// </summary>
        public double MapCurrentZoomRadius => mapCurrentZoomRadius > 0.0 ? mapCurrentZoomRadius : MapDefaultZoomRadius;
        public double MapInitZoomRadius { get; private set; } = 0;
        public int? MapLanguageId { get; internal set; }
        public int? MapAudienceId { get; internal set; }
        /// <summary>
        /// Yields latitude then longitude from the shared centre fields, as a new array on each
        /// read.
        /// </summary>
        public double[] GeoMapCenter => new double[] { verticalCenter, horizontalCenter };
        /// <summary>
        /// Reads the same fields as GeoMapCenter in the reverse order, giving x then y.
        /// </summary>
        public double[] ImageCenter => new double[] { horizontalCenter, verticalCenter };


        public string MapBeaconMarkerIcon { get; internal set; } = string.Empty;
        public string MapGeofenceMarkerIcon { get; internal set; } = string.Empty;
        public string MapUserMarkerIcon { get; internal set; } = string.Empty;
        public string MapCreatedByGuestIcon { get; internal set; } = string.Empty;

        public GuideMapData()
        {
        }

        public GuideMapData SetMapIsFollowingUser(bool follow = true)
        {
            IsFollowingUser = follow;
            return this;
        }
        
        public GuideMapData SetMapPanningAllowed(bool isAllowed = true)
        {
            IsMapPanningAllowed = isAllowed;
            return this;
        }

        public GuideMapData SetMapZoomingAllowed(bool isAllowed = true)
        {
            IsMapZoomingAllowed = isAllowed;
            return this;
        }

        public GuideMapData SetMapMarkerClickable(bool isClickable = true)
        {
            IsMapMarkerClickable = isClickable;
            return this;
        }

        public GuideMapData SetMapTilesProvider(MapTileProvider tilesProvider)
        {
            MapTileProvider = tilesProvider;
            return this;
        }

        public GuideMapData SetDisplayMap(DisplayMap displayMap)
        {
            Map = displayMap;
            return this;
        }

        public GuideMapData SetDefaultMapZoomRadius(double meters)
        {
            mapDefaultZoomRadius = meters;
            return this;
        }

        public GuideMapData SetInitMapZoomRadius(double meters)
        {
            MapInitZoomRadius = meters;
            return this;
        }

        public GuideMapData SetCurrentMapZoomRadius(double meters)
        {
            mapCurrentZoomRadius = meters;
            return this;
        }

        public GuideMapData SetMapBeaconIcon(string icon)
        {
            MapBeaconMarkerIcon = icon;
            return this;
        }

        public GuideMapData SetMapGeofenceIcon(string icon)
        {
            MapGeofenceMarkerIcon = icon;
            return this;
        }

        public GuideMapData SetMapUserIcon(string icon)
        {
            MapUserMarkerIcon = icon;
            return this;
        }

        public GuideMapData SetCreatedByGuestIcon(string icon)
        {
            MapCreatedByGuestIcon = icon;
            return this;
        }

        /// <summary>
        /// X goes to the same field as longitude and y to the same field as latitude, so this
        /// replaces any geographic centre set earlier.
        /// </summary>
        public GuideMapData SetImageCenterPosition(double x, double y)
        {
            horizontalCenter = x;
            verticalCenter = y;
            return this;
        }

        public GuideMapData SetMapCenterPosition(double lat, double lng)
        {
            verticalCenter = lat;
            horizontalCenter = lng;
            return this;
        }

        public GuideMapData SetMapCenterPosition(LatLngPosition position)
        {
            // A null position leaves the current centre unchanged and still returns this.
            if (position != null)
            {
                verticalCenter = position.Latitude;
                horizontalCenter = position.Longitude;
            }
            return this;
        }

        public ICommand MapCallbackCommand { get; private set; }

        public GuideMapData SetMapCallback(ICommand callback)
        {
            MapCallbackCommand = callback;
            return this;
        }

        #region Map Events 

        /// <summary>
        /// Each read builds a new Command bound to OnMapChanged.
        /// </summary>
        public ICommand MapChangedCommand => new Command(OnMapChanged);

        public void OnMapChanged(object args)
        {
            if (args is MapSpan mapSpan)
            {
                // Only a span with a positive radius updates the state; a zero-radius span leaves
                // the previous zoom and centre in place.
                if (mapSpan != null && mapSpan.Radius.Meters > 0.0)
                {
                    SetCurrentMapZoomRadius(mapSpan.Radius.Meters);
                    SetMapCenterPosition(mapSpan.Center.Latitude, mapSpan.Center.Longitude);
                }
            }
        }
        #endregion
    }
}
