/*
 * Builds a TK.CustomMap map control from the app's map models, picks its starting region and
 * converts markers, lines and geofences into the library's pin, polyline and circle types.
 * CreateMapView turns a centre and distance into MapOptions. GetMapSpanFromMapOptionsData then
 * chooses a span and RegisterMapViewBindings ties the map's properties to names on its binding
 * context. Spans fitted to several points use the GeoCodeCalc great-circle distance across their
 * bounding box. SetMapOptions applies display flags and tile settings to an existing map. Marker
 * IDs built by CreateMarkerLabelTag are reduced back to their display id when a pin is turned back
 * into a marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Xamarin.Forms;
using Xamarin.Forms.Maps;

using TK.CustomMap;
using TK.CustomMap.Overlays;


using ExtendedMap.Models;

namespace ExtendedMap.Helpers
{
	public static class TKMapHelper
	{
		public enum GeoCodeCalcMeasurement : int
		{
			Miles = 0,
			Kilometers = 1
		}

		static public class GeoCodeCalc
		{
			/// <summary>
			/// The distance result scales linearly with whichever radius is chosen.
			/// </summary>
			public const double EarthRadiusInMiles = 3956.0;
			public const double EarthRadiusInKilometers = 6367.0;

			public static double ToRadian(double val)
			{ 
				// Example: 180 degrees gives π radians.
				return (Math.PI / 180) * val;
			}

			public static double DiffRadian(double val1, double val2)
			{
				// The result is the second angle minus the first, in radians.
				return ToRadian(val2) - ToRadian(val1);
			}

			public static double CalcDistance(double lat1, double lng1, double lat2, double lng2)
			{
				// Without a unit the distance is in miles.
				return CalcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.Miles);
			}


			public static double CalcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
			{
				double radius = GeoCodeCalc.EarthRadiusInMiles;

				if (m == GeoCodeCalcMeasurement.Kilometers) 
				{
					radius = GeoCodeCalc.EarthRadiusInKilometers;
				}

				// Haversine formula: a = sin²(Δlat/2) + cos(lat1)·cos(lat2)·sin²(Δlng/2), and the
				// distance is 2R·asin(√a). Math.Min keeps the asin argument at or below 1 when
				// rounding pushes √a slightly past it. Example: (0,0) to (0,1) in kilometres gives
				// √a ≈ 0.008727, so 2 × 6367 × 0.008727 ≈ 111.1 km.
				return radius * 2 * Math.Asin( Math.Min(1, Math.Sqrt( ( Math.Pow(Math.Sin((DiffRadian(lat1, lat2)) / 2.0), 2.0) + Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Pow(Math.Sin((DiffRadian(lng1, lng2)) / 2.0), 2.0) )) ));
			}
		}

		/// <summary>
		/// Says which content the starting span is fitted to; GetMapSpanFromMapOptionsData moves to
		/// another value when the chosen one yields no span.
		/// </summary>
		public enum MapCenterType : int
		{
			Map = 0,
			User = 1,
			Markers = 2,
			Lines = 3,
			Geofences = 4,
			All = 5
		}

		//FILTER TAGS START
		public static string TK_MAP_MARKER_TAG_USER = "#TK_MAP_MARKER_TAG_USER";
		//FILTER TAGS END

		public static string TK_MAP_MARKER_TAG_LABEL = "#TK_MAP_MARKER_TAG_LABEL";

		public static string TK_MAP_MARKER_TAG_VALUE_DELIMITER = ":";

		public static string CreateMarkerLabelTag( string label, int displayId ) 
		{
			// Example: label "Home" with displayId 3 gives "#TK_MAP_MARKER_TAG_LABEL:Home:3".
			return string.Format( "{0}{1}{2}{3}{4}", TKMapHelper.TK_MAP_MARKER_TAG_LABEL, TKMapHelper.TK_MAP_MARKER_TAG_VALUE_DELIMITER, label, TKMapHelper.TK_MAP_MARKER_TAG_VALUE_DELIMITER, displayId.ToString() );
		}

		public static string CreateMarkerUserTag( int zOrder = 1) 
		{
			// Example: the default zOrder 1 gives "#TK_MAP_MARKER_TAG_USER:1".
			return String.Format( "{0}{1}{2}", TKMapHelper.TK_MAP_MARKER_TAG_USER, TKMapHelper.TK_MAP_MARKER_TAG_VALUE_DELIMITER, zOrder );
		}

		public static View GetMapView( Position? mapCenterPosition = null, Distance? distance = null )
		{
			return TKMapHelper.CreateMapView( mapCenterPosition, distance);
		}

		public static TKCustomMap CreateMapView( Position? mapCenterPosition = null, Distance? distance = null) 
		{
			// Centre and distance are wrapped in MapOptions and centred with the Map type.
			return TKMapHelper.CreateMapView( new MapOptions(mapCenterPosition, distance));
		}

		public static TKCustomMap CreateMapView( MapOptions mapOptions, MapCenterType mapCenterType = MapCenterType.Map )
		{
			// Null options give a null map instead of an exception.
			if (mapOptions == null) {
				return null;
			} else {
				// The span is computed first because the constructor takes it; bindings are added
				// once the map exists.
				TKCustomMap map = new TKCustomMap( TKMapHelper.GetMapSpanFromMapOptionsData( mapOptions, mapCenterType ) );
				TKMapHelper.RegisterMapViewBindings( map );
				return map;
			}
		}

		/// <returns>The map span from options.</returns>
		/// <param name="options">Options.</param>
		/// <param name="type">Type.</param>
		public static MapSpan GetMapSpanFromMapOptionsData( MapOptions options, MapCenterType type = MapCenterType.Map ) 
		{
			// The list is reused on each pass of the loop, so it is cleared before each attempt.
			List<Position> positions = new List<Position>();
			MapSpan center = null;

			// The loop repeats with a fallback type until a span is found; every fallback path
			// ends at All, and a failed All sets the world-scale span, so the loop ends.
			while ( center == null ) 
			{
				positions.Clear();
				switch (type)
				{
				case MapCenterType.Map:
					if ( TKMapHelper.IsValidGeoPosition( options.MapCenter?.Center ) )
					{
						center = options.MapCenter;
					}
					break;
				case MapCenterType.User:
					if ( TKMapHelper.IsValidGeoPosition( options.MapUserMarker?.Position ) )
					{
						center = MapSpan.FromCenterAndRadius( options.MapUserMarker.Position, options.MapSpanRadius );
					}
					break;
				case MapCenterType.Markers:
					foreach( var marker in options.MapMarkers )
					{
						positions.Add( marker.Position );
					}
					// Point-based types need more than one position, so a single marker yields no
					// span here and the fallback logic takes over.
					if ( positions.Count > 1 )
					{
						center = TKMapHelper.CalculateCenterData( positions );
					}
					break;
				case MapCenterType.Lines:
					foreach( var line in options.MapLines )
					{
						foreach( var position in line.Coordinates ) 
						{
							positions.Add( position );
						}
					}
					if ( positions.Count > 1 )
					{
						center = TKMapHelper.CalculateCenterData( positions );
					}
					break;

				case MapCenterType.Geofences:
					foreach( var geofence in options.MapGeofences )
					{
						positions.Add( geofence.Center );
					}
					if ( positions.Count > 1 )
					{
						center = TKMapHelper.CalculateCenterData( positions );
					}
					break;
				case MapCenterType.All:
					// All combines the user marker (if valid), every marker, every line coordinate
					// and every geofence centre.
					if ( TKMapHelper.IsValidGeoPosition( options.MapUserMarker?.Position ) ) 
					{
						positions.Add( options.MapUserMarker.Position );
					}
					foreach( var marker in options.MapMarkers )
					{
						positions.Add( marker.Position );
					}
					foreach( var line in options.MapLines ) 
					{
						foreach( var linePos in line.Coordinates )
						{
							positions.Add( linePos );
						}
					}
					foreach( var geofence in options.MapGeofences )
					{
						positions.Add( geofence.Center );
					}
					if ( positions.Count > 1 )
					{
						center = TKMapHelper.CalculateCenterData( positions );
					}
					break;
				}
				if ( center == null )
				{
					// Example: Map with an invalid centre goes to User; with no valid user marker
					// and three markers it goes to Markers; if only one marker exists, Markers
					// fails and All is tried next.
					if (type == MapCenterType.Map)
					{
						type = MapCenterType.User;
					}
					else if ( options.MapMarkers.Count > 0 && ( type != MapCenterType.Markers ) ) 
					{
						type = MapCenterType.Markers;
					}
					else if (type != MapCenterType.All) 
					{
						type = MapCenterType.All;
					}
					else 
					{
						// Last resort: centred on (0,0) with a 10000 km radius.
						center = MapSpan.FromCenterAndRadius( new Position(0,0), Distance.FromKilometers(10000) );
					}
				}
			}

			return center;
		}

		/// <summary>
		/// Centre is the midpoint of the bounding box of the positions; the radius is the full
		/// diagonal from (minLat,minLong) to (maxLat,maxLong) in kilometres. Min and Max throw on
		/// an empty list, and the callers in this class pass at least two positions.
		/// </summary>
		public static MapSpan CalculateCenterData( List<Position> positions )
		{
			List<double> lats = new List<double>();
			List<double> lons = new List<double>();

			foreach( var position in positions ) 
			{
				lats.Add( position.Latitude );
				lons.Add( position.Longitude );
			}

			var minLat = lats.Min();
			var maxLat = lats.Max();
			var minLong = lons.Min();
			var maxLong = lons.Max();

			double latCenter = ( minLat + maxLat ) / 2;
			double lonCenter = ( minLong + maxLong ) / 2;

			var dist = TKMapHelper.GeoCodeCalc.CalcDistance( minLat, minLong, maxLat, maxLong, TKMapHelper.GeoCodeCalcMeasurement.Kilometers );

			return MapSpan.FromCenterAndRadius( new Position( latCenter, lonCenter ), Distance.FromKilometers( dist ) );
		}		

		public static TKCustomMap RegisterMapViewBindings( TKCustomMap mapView ) 
		{
			// Each binding path must exist on the binding context for it to take effect; note that
			// polylines bind to "Lines" and pin drag end binds to "DragEndCommand".
			mapView.SetBinding( TKCustomMap.CustomPinsProperty, "Pins" );
			mapView.SetBinding( TKCustomMap.MapClickedCommandProperty, "MapClickedCommand" );
			mapView.SetBinding( TKCustomMap.MapLongPressCommandProperty, "MapLongPressCommand" );
			mapView.SetBinding( TKCustomMap.PinSelectedCommandProperty, "PinSelectedCommand" );
			mapView.SetBinding( TKCustomMap.SelectedPinProperty, "SelectedPin" );
			mapView.SetBinding( TKCustomMap.RoutesProperty, "Routes" );
			mapView.SetBinding( TKCustomMap.PinDragEndCommandProperty, "DragEndCommand" );
			mapView.SetBinding( TKCustomMap.CirclesProperty, "Circles" );
			mapView.SetBinding( TKCustomMap.CalloutClickedCommandProperty, "CalloutClickedCommand" );
			mapView.SetBinding( TKCustomMap.PolylinesProperty, "Lines" );
			mapView.SetBinding( TKCustomMap.PolygonsProperty, "Polygons" );
			mapView.SetBinding( TKCustomMap.MapRegionProperty, "MapRegion" );
			mapView.SetBinding( TKCustomMap.RouteCalculationFinishedCommandProperty, "RouteCalculationFinishedCommand" );

			mapView.SetBinding( TKCustomMap.TilesUrlOptionsProperty, "TilesUrlOptions" );

			mapView.SetBinding( TKCustomMap.MapFunctionsProperty, "MapFunctions" );

			return mapView;
		}

		public static TKCustomMap ClearMapViewBindings( TKCustomMap mapView ) 
		{
			// ClearValue removes the binding and returns each property to its default.
			mapView.ClearValue( TKCustomMap.CustomPinsProperty );
			mapView.ClearValue( TKCustomMap.MapClickedCommandProperty );
			mapView.ClearValue( TKCustomMap.MapLongPressCommandProperty );
			mapView.ClearValue( TKCustomMap.PinSelectedCommandProperty );
			mapView.ClearValue( TKCustomMap.SelectedPinProperty );
			mapView.ClearValue( TKCustomMap.RoutesProperty );
			mapView.ClearValue( TKCustomMap.PinDragEndCommandProperty );
			mapView.ClearValue( TKCustomMap.CirclesProperty );
			mapView.ClearValue( TKCustomMap.CalloutClickedCommandProperty );
			mapView.ClearValue( TKCustomMap.PolylinesProperty );
			mapView.ClearValue( TKCustomMap.PolygonsProperty );
			mapView.ClearValue( TKCustomMap.MapRegionProperty );
			mapView.ClearValue( TKCustomMap.RouteCalculationFinishedCommandProperty );

			mapView.ClearValue( TKCustomMap.TilesUrlOptionsProperty );

			return mapView;
		}

		public static void SetMapOptions( TKCustomMap mapView, MapOptions options ) 
		{
			//SET Tile Overlay Data
			if (options.TileOptions != null)
			{
				// The tile URL template is converted to string.Format placeholders before being
				// handed to the library.
				mapView.TilesUrlOptions = new TKTileUrlOptions( TKMapHelper.TilesUrlToTKTilesUrl( options.TileOptions.TilesUrl ),
					options.TileOptions.TileWidth, 
					options.TileOptions.TileHeight, 
					options.TileOptions.MinimumZoomLevel,
					options.TileOptions.MaximumZoomLevel );
			}
			else 
			{
				// Setting null removes any tile overlay set by an earlier call.
				mapView.TilesUrlOptions = null;
			}

			//Set the Map's Properties
			mapView.IsShowingUser = options.IsShowingUserPosition;
			mapView.HasScrollEnabled = options.IsPanningEnabled;
			mapView.HasZoomEnabled = options.IsZoomEnabled;
			mapView.IsRegionChangeAnimated = options.IsAnimatingRegionChanges;
			mapView.MapType = options.MapType;
			mapView.ShowTraffic = options.IsTrafficEnabled;
		}

		public static string TilesUrlToTKTilesUrl( string url ) 
		{
			// Maps {x}, {y} and {z} in either case to {0}, {1} and {2}; for example
			// "tiles/{z}/{x}/{y}.png" becomes "tiles/{2}/{0}/{1}.png". A null URL returns null.
			if ( url != null )
				return url.Replace("{z}","{2}").Replace("{x}","{0}").Replace("{y}","{1}").Replace("{Z}","{2}").Replace("{X}","{0}").Replace("{Y}","{1}");
			return null;
		}

		public static TKCustomMapPin MapMarkerToTKCustomMapPin( MapMarker marker ) 
		{
			// Copies field by field; ShowInfoPopup maps to ShowCallout and IsInfoPopupClickable
			// maps to IsCalloutClickable.
			var pin = new TKCustomMapPin
			{
				Position = marker.Position,
				Image = marker.Image,
				Anchor = marker.Anchor,
				Title = marker.Title,
				Subtitle = marker.Subtitle,
				ID = marker.ID,
				ShowCallout = marker.ShowInfoPopup,
				IsVisible = marker.IsVisible,
				IsDraggable = marker.IsDraggable,
				IsCalloutClickable = marker.IsInfoPopupClickable,
				DefaultPinColor = marker.DefaultMarkerColor,
				Rotation = marker.Rotation
			};

			return pin;
		}


		public static MapMarker TKCustomMapPinToMapMarker( TKCustomMapPin pin )
		{
			string markerID = pin.ID;
			// IDs made by CreateMarkerLabelTag are reduced to their third colon-separated segment,
			// the display id: "#TK_MAP_MARKER_TAG_LABEL:Home:3" becomes "3". Any other ID is kept
			// unchanged.
			if ( !String.IsNullOrWhiteSpace(pin.ID) && pin.ID.StartsWith(TK_MAP_MARKER_TAG_LABEL) ) 
			{
				markerID = pin.ID.Split( new char[] { ':' } )[2];

			}
			return new MapMarker( pin.Position, pin.Image, markerID, pin.Anchor, pin.IsVisible ).SetInfoPopup(pin.Title,pin.Subtitle,pin.IsCalloutClickable,pin.ShowCallout).SetDefaultMarkerColor(pin.DefaultPinColor).SetRotation(pin.Rotation).EnableDraggableMarker(pin.IsDraggable);
		}

		public static TKPolyline MapLineToTKPolyline( MapLine line )
		{
			TKPolyline polyline = new TKPolyline();
			polyline.Color = line.Color;
			polyline.LineWidth = line.Width;
			// A new list is built, so later changes to the line's collection do not alter the
			// polyline.
			polyline.LineCoordinates = new List<Position>( line.Coordinates );
			return polyline;
		}

		internal static TKCircle MapGeofenceToTKCircle( MapGeoFence geofence )
		{
			// A null geofence gives a null circle.
			if (geofence == null) { return null; }
			var circle = new TKCircle
			{
				Center = geofence.Center,
				Radius = geofence.Radius
			};
			circle.Color = geofence.FillColor;
			circle.StrokeColor = geofence.StrokeColor;
			circle.StrokeWidth = geofence.StrokeWidth;
			return circle;
		}

		internal static TKCustomMapPin MapGeofenceToTKCustomMapPin( MapGeoFence geofence )
		{
			// Returns null when the geofence or its marker is missing. The pin sits at the
			// geofence centre and takes the stroke colour, overriding the marker's own position
			// and colour.
			if ( geofence?.Marker == null ) { return null; }
			var pin = TKMapHelper.MapMarkerToTKCustomMapPin( geofence.Marker );
			pin.Position = geofence.Center;
			pin.DefaultPinColor = geofence.StrokeColor;
			return pin;
		}

		//Normalizes based upon the Platform
		public static float PlatformNormalizeStrokeWidth( float defaultWidth, float? strokeWidth = null )
		{
			// Examples: a width of 1 is doubled to 2, which gives 1 on iOS and 4 elsewhere; a
			// width of 3 gives 1.5 on iOS and 6 elsewhere. A zero or negative width gives 1 on iOS
			// and 4 elsewhere.
			float sw = strokeWidth ?? defaultWidth;

			if ( sw > 0 )
			{
				if ( sw <= 2 )
				{
					sw = sw * 2;
				}
				if ( Device.RuntimePlatform.Equals ("iOS") )
				{
					sw = sw / 2;
				}
				else
				{
					sw = sw * 2;
				}
			}
			else 
			{
				sw = Device.RuntimePlatform.Equals ("iOS") ? 1 : 4;
			}
			return sw;
		}

		public static bool IsValidGeoPosition( Position? position ) 
		{
			// A missing position counts as invalid.
			if (!position.HasValue) 
			{
				return false;
			}
			else 
			{				
				var p = position.GetValueOrDefault();
				return TKMapHelper.IsValidGeoPosition( p.Latitude, p.Longitude );
			}
		}

		/// <summary>
		/// Determines whether this instance is valid geo position the specified latitude longitude.
		/// </summary>
		/// <returns><c>true</c> if this instance is valid geo position the specified latitude longitude; otherwise, <c>false</c>.</returns>
		/// <param name="latitude">Latitude.</param>
		/// <param name="longitude">Longitude.</param>
		public static bool IsValidGeoPosition( double? latitude, double? longitude )
		{
			// Rejects missing values, points near (0,0) and out-of-range coordinates. The int
			// casts truncate, so any point with both coordinates strictly between -1 and 1, such
			// as (0.5, -0.7), is also rejected.
			if ( (!latitude.HasValue) || (!longitude.HasValue) )
			{
				return false;
			} 
			else if ( ((int)latitude == 0) && ((int)longitude == 0))
			{
				return false;
			}
			else if ( (latitude < -90) || latitude > 90 )
			{
				return false;
			}
			else if ( (longitude < -180) || (longitude > 180) )
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}

}
