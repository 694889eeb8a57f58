/*
 * Holds the settings for a map through chainable calls. The constructor fixes the radius, an
 * optional center span and the tile options. Each Set, Enable, Disable or Add method changes one
 * setting and returns the same instance, so calls can be chained. Lines, markers and geofences
 * live in observable collections that are created on first access. Flags and map type keep their
 * initializer defaults until a method changes them. Two ICommand properties hold callbacks
 * supplied by the caller.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms.Maps;
using Xamarin.Forms;
using System.Windows.Input;

namespace ExtendedMap.Models
{
    public class MapOptions
    {
        /// <summary>
        /// These backing fields stay null until the matching property getter first runs, and the
        /// Add methods go through the properties, so they never see null.
        /// </summary>
        private ObservableCollection<MapLine> mapLines;

        private ObservableCollection<MapMarker> mapMarkers;

        private ObservableCollection<MapGeoFence> mapGeofences;

        #region Read-Only Properties
        public MapTilesOptions TileOptions { get; private set; }
        /// <summary>
        /// Null unless a center was passed to the constructor or assigned directly. The span is
        /// built once from the radius at that moment and is not rebuilt when the radius changes
        /// later.
        /// </summary>
        public MapSpan MapCenter { get; set; }
        public MapMarker MapUserMarker { get; private set; }

        public ObservableCollection<MapLine> MapLines
        {
            get
            {
                // Creates the collection on first read, and again if the setter stored null, so
                // the getter always returns a usable collection; the other two collection
                // properties work the same way.
                if (this.mapLines == null)
                    this.mapLines = new ObservableCollection<MapLine>();
                return this.mapLines;
            }
            set
            {
                this.mapLines = value;
            }
        }

        public ObservableCollection<MapMarker> MapMarkers
        {
            get
            {
                if (this.mapMarkers == null)
                    this.mapMarkers = new ObservableCollection<MapMarker>();
                return this.mapMarkers;
            }
            set
            {
                this.mapMarkers = value;
            }
        }

        public ObservableCollection<MapGeoFence> MapGeofences
        {
            get
            {
                if (this.mapGeofences == null)
                    this.mapGeofences = new ObservableCollection<MapGeoFence>();
                return this.mapGeofences;
            }
            set
            {
                this.mapGeofences = value;
            }
        }
        #endregion

        #region Read-Write Optional Options
        public bool IsShowingUserPosition { get; private set; } = false;
        public bool IsPanningEnabled { get; private set; } = true;
        public bool IsZoomEnabled { get; private set; } = true;
        public bool IsFollowingUser { get; private set; } = false;
        public bool IsAnimatingRegionChanges { get; private set; } = true;
        public bool IsTrafficEnabled { get; private set; } = false;
        public bool IsMapControlsEnabled { get; private set; } = false;
        public bool IsMapLongClickEnabled { get; private set; } = false;
        public bool IsMapClickEnabled { get; private set; } = false;
        public bool IsMapMarkerClickEnabled { get; private set; } = false;

        public bool UseLocationUpdatesFromMap { get; } = false;

        public Distance MapSpanRadius { get; private set; } = Distance.FromMeters(180);

        public MapType MapType { get; private set; } = MapType.Street;
        #endregion

        public MapOptions(Xamarin.Forms.Maps.Position? mapCenter = null, Xamarin.Forms.Maps.Distance? mapSpanRadius = null, MapTilesOptions tileOptions = null)
        {
            // A null radius falls back to 180 metres, the same as the property initializer. The
            // radius is set first because the center span below is computed from it.
            MapSpanRadius = mapSpanRadius ?? Distance.FromMeters(180);

            if (mapCenter.HasValue)
                MapCenter = MapSpan.FromCenterAndRadius(mapCenter.Value, MapSpanRadius);

            TileOptions = tileOptions;
        }

        #region Setter Methods
        public MapOptions SetMapTilesOptions(MapTilesOptions mapTilesOptions)
        {
            TileOptions = mapTilesOptions;
            return this;
        }

        public MapOptions SetMapUserMarker(MapMarker mapMarker)
        {
            MapUserMarker = mapMarker;
            return this;
        }

        /// <summary>
        /// The value is read as kilometres unless InMeter is true: SetMapSpanRadius(2) gives 2 km
        /// and SetMapSpanRadius(500, true) gives 500 m. MapCenter keeps the span it already had.
        /// </summary>
        public MapOptions SetMapSpanRadius(double mapSpanRadius, bool InMeter = false)
        {
            MapSpanRadius = InMeter ? Distance.FromMeters(mapSpanRadius) : Distance.FromKilometers(mapSpanRadius);
            return this;
        }

        /// <summary>
        /// Passing false selects plain satellite; no method here sets the type back to Street.
        /// </summary>
        public MapOptions EnableSatelliteImages(bool hybrid = true)
        {
            MapType = hybrid ? MapType.Hybrid : MapType.Satellite;
            return this;
        }

        /// <summary>
        /// The flag stores the inverse of the argument, so DisablePanning(false) turns panning back
        /// on; DisableZoom and DisableAnimations behave the same way.
        /// </summary>
        public MapOptions DisablePanning(bool disable = true)
        {
            IsPanningEnabled = !disable;
            return this;
        }

        public MapOptions DisableZoom(bool disable = true)
        {
            IsZoomEnabled = !disable;
            return this;
        }

        public MapOptions FollowUser(bool follow = true)
        {
            IsFollowingUser = follow;
            return this;
        }

        public MapOptions ShowTraffic(bool enable = true)
        {
            IsTrafficEnabled = enable;
            return this;
        }

        public MapOptions ShowMapControls(bool enable = true)
        {
            IsMapControlsEnabled = enable;
            return this;
        }

        public MapOptions ShowMapUserPosition(bool show = true)
        {
            IsShowingUserPosition = show;
            return this;
        }

        public MapOptions DisableAnimations(bool disable = true)
        {
            IsAnimatingRegionChanges = !disable;
            return this;
        }

        public MapOptions EnableMapLongClick(bool enable = true)
        {
            IsMapLongClickEnabled = enable;
            return this;
        }

        public MapOptions EnableMapClick(bool enable = true)
        {
            IsMapClickEnabled = enable;
            return this;
        }

        public MapOptions EnableMapMarkerClick(bool enable = true)
        {
            IsMapMarkerClickEnabled = enable;
            return this;
        }

        public MapOptions AddMapLine(MapLine line)
        {
            MapLines.Add(line);
            return this;
        }

        public MapOptions AddMapLine(Position[] lines)
        {
            MapLines.Add(new MapLine(lines));
            return this;
        }

        public MapOptions AddMapMarker(MapMarker marker)
        {
            MapMarkers.Add(marker);
            return this;
        }

        public MapOptions AddMapMarker(Position position)
        {
            MapMarkers.Add(new MapMarker(position, null));
            return this;
        }

        public MapOptions AddMapGeoFence(MapGeoFence geofence)
        {
            MapGeofences.Add(geofence);
            return this;
        }

        public MapOptions AddMapGeoFence(Position position, double radius)
        {
            // The third argument is the count read before the add, so with two fences already
            // present the new one receives 2. After removals, later counts can repeat values
            // handed out earlier.
            MapGeofences.Add(new MapGeoFence(position, radius, MapGeofences.Count));
            return this;
        }

        #endregion

        #region Command Bindings

        /// <summary>
        /// Both commands are stored exactly as given, and nothing in this class executes them.
        /// </summary>
        public ICommand MapCallbackCommand { get; set; }
        public ICommand MapChangedCommand { get; set; }

        public MapOptions SetMapCallbackCommand(ICommand command)
        {
            this.MapCallbackCommand = command;
            return this;
        }

        public MapOptions SetMapChangedCommand(ICommand command)
        {
            this.MapChangedCommand = command;
            return this;
        }
        #endregion
    }
}
