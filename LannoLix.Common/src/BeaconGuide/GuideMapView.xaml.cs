/*
 * Builds a map view for a guide from the GuideMapData inside a GuideViewItem, and keeps the user's
 * marker in step with device position and compass events. CreateMapOptions runs before the base
 * constructor. It turns tile settings, beacon and location displays, routes and the map type into
 * MapOptions, then picks a start center if none is valid yet. StartUpdatingMapView and
 * StopUpdatingMapView form a pair. Start sets IsMapReady and subscribes to position and compass
 * events, and Stop clears the flag and unsubscribes. Both event handlers check IsMapReady, so
 * events that arrive outside that window are dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Maps;
using ExtendedMap.Helpers;
using ExtendedMap.Models;
using ExtendedMap.Views;

using Plugin.Compass;
using Plugin.Compass.Abstractions;

using Forum.Models.Guide;
using LannoLix.Portable;
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Common.BeaconGuide.Models;
using LannoLix.Common.Resources;

namespace LannoLix.BeaconGuide
{
	public class GuideMapView : MapContentView
	{
        //#===========================================#

        private GuideViewItem guideViewItem;

        /// <summary>
        /// Set true only in StartUpdatingMapView when InitMapView reports work to do, and false in
        /// StopUpdatingMapView.
        /// </summary>
        private bool IsMapReady;

        //#===========================================#

        public GuideMapView () : base()
		{
            // The base gets no map options here, and the field holds an empty item.
            guideViewItem = new GuideViewItem();
        }

        /// <summary>
        /// CreateMapOptions is static because it runs before this constructor body. A null item is
        /// replaced by an empty one just for building the options.
        /// </summary>
        public GuideMapView (GuideViewItem guideViewItem) : base( CreateMapOptions((guideViewItem ?? new GuideViewItem()).MapData), false )
        {
            if( guideViewItem == null ) guideViewItem = new GuideViewItem();

            this.guideViewItem = guideViewItem;

            // The position subscription starts here already. IsMapReady stays false until
            // StartUpdatingMapView, so events before that are ignored.
            RegisterUserGeoPositionChanges();
        }

        static ExtendedMap.Models.MapOptions CreateMapOptions( GuideMapData mapData )
        {
            var liTargetPositions = new List<Position>();

            MapTilesOptions mapTilesOptions = null;
            // Without a tile provider, null tile options are passed on.
            if (mapData.MapTileProvider != null)
            {
                mapTilesOptions = new MapTilesOptions().SetTilesUrl(mapData.MapTileProvider.TileUrl)
                                                       .SetTilesZoomRange(mapData.MapTileProvider.MinZoomLevel, mapData.MapTileProvider.MaxZoomLevel)
                                                       .SetTilesSize(mapData.MapTileProvider.TileWidth, mapData.MapTileProvider.TileHeight);
            }

            var mapOptions = new MapOptions().SetMapTilesOptions(mapTilesOptions)
                                            .SetMapSpanRadius(mapData.MapCurrentZoomRadius, true) // animate to valid start position of user
                                            .FollowUser(mapData.IsFollowingUser)
                                            .SetMapCallbackCommand(mapData.MapCallbackCommand)
                                            .SetMapChangedCommand(mapData.MapChangedCommand)
                                            .EnableMapMarkerClick(mapData.IsMapMarkerClickable);

            // The user marker is only added when an icon is set. It is hidden at default(Position)
            // until a valid current position exists. The (0.5, 0.5) anchor centers the icon on the
            // point.
            if ( !string.IsNullOrWhiteSpace(mapData?.MapUserMarkerIcon) )
            {
                var userPosition = default(Position);
                var isVisibleUserMarker = false;

                if ( LannoLixImpl.CurrentUserPosition != null )
                {
                    if ( TKMapHelper.IsValidGeoPosition(LannoLixImpl.CurrentUserPosition?.Latitude, LannoLixImpl.CurrentUserPosition?.Longitude) )
                    {
                        isVisibleUserMarker = true;
                        userPosition = new Position(LannoLixImpl.CurrentUserPosition.Latitude, LannoLixImpl.CurrentUserPosition.Longitude);
                    }
                }

                mapOptions.SetMapUserMarker(new ExtendedMap.Models.MapMarker( userPosition,
                                                                              mapData?.MapUserMarkerIcon,
                                                                              TKMapHelper.CreateMarkerUserTag(1),
                                                                              new Point(0.5d, 0.5d),
                                                                              isVisibleUserMarker ));
            }

            if ( mapData?.Map != null )
            {
                if ( mapData?.Map?.Displays != null )
                {
                    foreach ( var mapDisplay in mapData?.Map?.Displays )
                    {
                        // Y is used as latitude and X as longitude.
                        var position = new Position(mapDisplay.Y, mapDisplay.X);

                        // A missing Order becomes -1. For example, Order 3 with DisplayId 17 gives
                        // the tag from CreateMarkerLabelTag("3", 17), while a null Order gives
                        // just "17". An explicit Order of -1 is labeled the same way as a missing
                        // one, and Order 0 still gets a tag.
                        var orderID = mapDisplay.Order.HasValue ? mapDisplay.Order.GetValueOrDefault() : -1;
                        var xlabel = orderID > -1 ? TKMapHelper.CreateMarkerLabelTag(orderID.ToString(), mapDisplay.DisplayId) : mapDisplay.DisplayId.ToString();

                        // A null radius counts as 0.
                        var radius = mapDisplay.Radius.GetValueOrDefault();

                        // Only beacons and locations are drawn and added to liTargetPositions, and
                        // any other display type is skipped.
                        switch ( mapDisplay.Type )
                        {
                            case Forum.Models.DisplayType.Beacon:
                                liTargetPositions.Add(position);

                                var beaconMarker = new ExtendedMap.Models.MapMarker(position, mapData.MapBeaconMarkerIcon, xlabel, null, true);

                                // A beacon with a positive radius becomes a red geofence that
                                // carries the marker. Otherwise only the marker is drawn.
                                if (radius > 0)
                                {
                                    var beaconGeofence = new MapGeoFence(position, radius) { FillColor = Color.Red.MultiplyAlpha(0.3d), StrokeColor = Color.Red.MultiplyAlpha(0.6d) };
                                    beaconGeofence.SetGeofenceMarker(beaconMarker);
                                    mapOptions.AddMapGeoFence(beaconGeofence);
                                }
                                else
                                {
                                    mapOptions.AddMapMarker(beaconMarker);
                                }

                                break;

                            case Forum.Models.DisplayType.Location:
                                liTargetPositions.Add(position);

                                // A location always becomes a geofence, even with radius 0.
                                // Guest-created ones get the guest icon and a purple fill, and the
                                // rest use the default geofence styling.
                                var gpsMarker = new ExtendedMap.Models.MapMarker(position, mapDisplay.CreatedByGuest ? mapData.MapCreatedByGuestIcon : mapData.MapGeofenceMarkerIcon, xlabel, null, true);

                                var geofence = mapDisplay.CreatedByGuest ? new MapGeoFence(position, radius) { FillColor = Color.Purple.MultiplyAlpha(0.2d),
                                                                                                               StrokeColor = Color.Purple.MultiplyAlpha(0.4d) }
                                                                         : new MapGeoFence(position, radius);

                                geofence.SetGeofenceMarker(gpsMarker);
                                mapOptions.AddMapGeoFence(geofence);
                                break;
                        }
                    }
                }

                if ( mapData?.Map?.Routes != null )
                {
                    foreach ( var mapRoute in mapData?.Map?.Routes )
                    {
                        if ( mapRoute.Points != null )
                        {
                            // The array is sized from Points.Count, so it is filled exactly by the
                            // loop below.
                            var positionList = new Position[mapRoute.Points.Count];

                            var i = 0;
                            foreach ( var item in mapRoute.Points )
                            {
                                var position = new Position(item.Y, item.X);

                                // i is incremented after the store, so it now holds how many
                                // points have been processed. For a 3-point route, i == 1 at the
                                // first point gives the start marker and i == 3 gives the stop
                                // marker, and the middle point gets none. A 1-point route hits
                                // only the i == 1 branch, so it gets a start marker and no stop
                                // marker.
                                positionList[i++] = position;

                                if ( i == 1 ) // only first coordinate for CustomMap
                                {
                                    mapOptions.AddMapMarker(new ExtendedMap.Models.MapMarker(position, null).SetDefaultMarkerColor(Color.FromHex(mapRoute.Color)) // Xamarin CustomMap
                                                                                                            .SetInfoPopup(TextRes.Label_Action_Start, mapRoute.Name)); // Xamarin CustomMap
                                }
                                else if ( i == mapRoute.Points.Count )
                                {
                                    mapOptions.AddMapMarker(new ExtendedMap.Models.MapMarker(position, null).SetDefaultMarkerColor(Color.FromHex(mapRoute.Color)) // Xamarin CustomMap
                                                                                                            .SetInfoPopup(TextRes.Label_Action_Item_Stop, mapRoute.Name)); // Xamarin CustomMap
                                }
                            }

                            // The line uses all points of the route. Route points are not added to
                            // liTargetPositions, so they take no part in the center chosen below.
                            mapOptions.AddMapLine(new ExtendedMap.Models.MapLine(positionList, Color.FromHex(mapRoute.Color), mapRoute.Width)); // Xamarin CustomMap
                        }
                    }
                }

                if ( mapData?.Map?.Type == Forum.Models.DisplayMapType.Satellite ) mapOptions.EnableSatelliteImages(); // Xamarin CustomMap
            }

            //# Set Map options span
            if ( !TKMapHelper.IsValidGeoPosition(mapOptions.MapCenter?.Center) )
            {
                // check if we have a geo center for new center region
                if ( TKMapHelper.IsValidGeoPosition(mapData.GeoMapCenter[0], mapData.GeoMapCenter[1]) )
                {
                    // GeoMapCenter[0] is latitude and [1] is longitude, and the radius comes from
                    // the span set earlier through SetMapSpanRadius.
                    mapOptions.MapCenter = MapSpan.FromCenterAndRadius(new Position(mapData.GeoMapCenter[0], mapData.GeoMapCenter[1]),
                                                                          mapOptions.MapSpanRadius);
                }
                // check for several marker positions
                else if ( liTargetPositions.Count > 1 )
                {
                    // With two or more beacon or location positions, the helper derives a center
                    // from all of them.
                    mapOptions.MapCenter = TKMapHelper.CalculateCenterData(liTargetPositions);
                }
                else // first marker position is center position
                {
                    // With zero or one target position, the helper picks the span from the markers
                    // in the options.
                    mapOptions.MapCenter = TKMapHelper.GetMapSpanFromMapOptionsData(mapOptions, TKMapHelper.MapCenterType.Markers);
                }
            }

            return mapOptions;
        }

        public void StartUpdatingMapView()
        {
            if ( guideViewItem?.MapData != null )
            {
                // Everything below runs only when InitMapView(true) reports that the map needs
                // updating.
                var needsUpdating = this.InitMapView(true);

                if ( needsUpdating )
                {
                    IsMapReady = true;

                    RegisterUserGeoPositionChanges();
                    // The current position is pushed at once, so the user marker does not wait for
                    // the next position event.
                    UpdateUserPosition( LannoLixImpl.CurrentUserPosition );

                    // The compass only starts when the device supports it and the map asks for
                    // user orientation.
                    if( CrossCompass.IsSupported && ( guideViewItem?.MapData?.Map?.ShowUserOrientation == true ) )
                    {
                        LannoLixImpl.TrackEventMessage("CrossCompass Is Supported");

                        // Removing before adding keeps repeated Start calls from attaching the
                        // handler twice. The same pattern is used in
                        // RegisterUserGeoPositionChanges.
                        CrossCompass.Current.CompassChanged -= OnDeviceCompassHeadingChanged;
                        CrossCompass.Current.CompassChanged += OnDeviceCompassHeadingChanged;

                        CrossCompass.Current.Start( SensorSpeed.Ui ); // don't update to much 
                    }
                }
            }
        }

        public void RegisterUserGeoPositionChanges()
        {
            LannoLixImpl.UserPositionChanged -= OnUserPositionChanged;
            LannoLixImpl.UserPositionChanged += OnUserPositionChanged;
        }

        public void StopUpdatingMapView()
        {
            if( guideViewItem?.MapData != null )
            {
                // IsMapReady is only cleared when map data exists. Position and compass handlers
                // are removed in every case.
                IsMapReady = false;
            }

            LannoLixImpl.UserPositionChanged -= OnUserPositionChanged;

            if( CrossCompass.IsSupported )
            {
                CrossCompass.Current.CompassChanged -= OnDeviceCompassHeadingChanged;
                // The compass is stopped whenever it is supported, whether or not
                // StartUpdatingMapView started it.
                CrossCompass.Current.Stop();
            }
        }

        public void RemoveAllDrawnMapData()
        {
            CleariOSMapCache();
        }

        //#===========================================#

        protected void OnDeviceCompassHeadingChanged(object sender, CompassChangedEventArgs args)
        {
            // The heading is applied to the user marker with the direction-marker icon, but only
            // while the map is ready.
            if ( IsMapReady ) UpdateUserMarkerDeviceCompassHeading(args.Heading, Constants.ICON_MAP_USER_DIRECTION_MARKER);
        }

        protected void OnUserPositionChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only notifications whose property name is "UserPositionChanged" move the marker.
            if ( args.PropertyName.Equals( nameof( LannoLixImpl.UserPositionChanged ) ) )
            {
                if ( IsMapReady ) UpdateUserPosition(LannoLixImpl.CurrentUserPosition);
            }
        }

        private void UpdateUserPosition(Plugin.Geolocator.Abstractions.Position position)
        {
            // Null or invalid fixes are dropped before any map work is queued.
            if ( position == null ||
                 !TKMapHelper.IsValidGeoPosition(position?.Latitude, position?.Longitude) )
            {
                return;
            }

            // The marker and region updates are queued on the UI thread.
            Device.BeginInvokeOnMainThread(()=> {

                var gpsPosition = new Xamarin.Forms.Maps.Position(position.Latitude, position.Longitude);
                // By default the marker update keeps the current zoom radius.
                var currentDistance = Distance.FromMeters(guideViewItem.MapData.MapCurrentZoomRadius);

                if ( guideViewItem?.MapData?.IsFollowingUser == true )
                {
                    // The recentering zoom applies only while zooming is allowed and the init
                    // radius is still positive. Setting the init radius to 0 below turns it off
                    // for later fixes.
                    if ( guideViewItem.MapData.IsMapZoomingAllowed && guideViewItem.MapData.MapInitZoomRadius > 0.0d )
                    {
                        currentDistance = Distance.FromMeters(guideViewItem.MapData.MapDefaultZoomRadius);
                        guideViewItem.MapData.SetCurrentMapZoomRadius( currentDistance.Meters );

                        UpdateMapCenterRegion( gpsPosition, currentDistance );

                        // stop change map center if currentDistance is reached -> enable for maps with zoomEnabled = false ... and allow drag movemement by user
                        if ( (int) guideViewItem.MapData.MapCurrentZoomRadius == (int) guideViewItem.MapData.MapDefaultZoomRadius )
                        {
                            guideViewItem.MapData.SetInitMapZoomRadius(0.0d);
                        }
                    }
                }

                // The follow flag, the chosen distance and the fix accuracy go to the base
                // overload that moves the user marker.
                UpdateUserPosition(gpsPosition, guideViewItem?.MapData?.IsFollowingUser == true, currentDistance, position.Accuracy);
            });
        }
    }
}
