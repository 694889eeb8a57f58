/*
 * Hosts a TK custom map inside a Xamarin.Forms ContentView and builds it from the MapOptions held
 * by a MapContentPageViewModel, which each constructor sets as the BindingContext. InitMapView
 * creates the map once and applies the options. It can make the map the Content, then adds the
 * option's lines, geofences and markers to the view model's Lines, Circles and Pins collections.
 * Most public methods forward to the view model. The map itself is used directly only for location
 * events, clearing bindings and fitting the visible region to positions.
 */
using ExtendedMap.Helpers;
using ExtendedMap.Models;
using ExtendedMap.ViewModels;
using System;
using System.Collections.Generic;
using TK.CustomMap;
using TK.CustomMap.Overlays;
using Xamarin.Forms.Maps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ExtendedMap.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MapContentView : ContentView
	{
		TKCustomMap MapView;
		/// <summary>
		/// Null when BindingContext is not a MapContentPageViewModel, so every call made through it
		/// with ?. then does nothing.
		/// </summary>
		private MapContentPageViewModel ViewModel => BindingContext as MapContentPageViewModel;
		public MapContentView()
		{
			InitializeComponent();
			BindingContext = new MapContentPageViewModel(new MapOptions());

			InitMapView(true);

		}

		public MapContentView(MapTilesOptions tilesOptions = null,
			Position? position = default(Position?),
			Distance? distance = default(Distance?))
		{
			InitializeComponent();
			BindingContext = new MapContentPageViewModel(new MapOptions(position, distance).SetMapTilesOptions(tilesOptions));

			InitMapView(true);

		}

		/// <summary>
		/// With init false the map is not built, so InitMapView or SetContenToMapView must be
		/// called later.
		/// </summary>
		public MapContentView(MapOptions options , bool init = true)
		{
			InitializeComponent();
			BindingContext = new MapContentPageViewModel(options);

			if(init)
				InitMapView(true);

		}

		public bool InitMapView(bool setContenToMapView = true)
		{
			// An existing map is kept as is, so drawing and the event subscription run only on the
			// first build; after CleariOSMapCache nulls MapView, the next call builds and draws
			// again.
			if (MapView != null)
				return true;

			if (ViewModel?.MapOptions == null)
				return false;

			try
			{
				var options = ViewModel?.MapOptions;
				MapView = TKMapHelper.CreateMapView(options, TKMapHelper.MapCenterType.Map);

				if (MapView == null)
					return false;

				TKMapHelper.SetMapOptions(MapView, options);
				
				if (setContenToMapView)
					Content = MapView;
				
				// Geofence pins go into Pins before marker pins because of this order.
				DrawLines(options.MapLines);
				DrawGeoFences(options.MapGeofences);
				DrawMarkers(options.MapMarkers);

				// ClearMapView is where this handler is removed.
				if (options.UseLocationUpdatesFromMap)
					this.MapView.UserLocationChanged += UserLocationChanged;

			}
			catch 
			{
				return false;
			}


			return true;

		}

		public void SetContenToMapView() {

			if (Content is TKCustomMap)
				return;


			// InitMapView already sets Content on a first build; the assignment below covers a map
			// that existed while Content held something else.
			if (InitMapView(true))
			{
				Content = MapView;
			}



		}

		public void CleariOSMapCache() {

			// Does nothing on other platforms; nulling MapView lets the next InitMapView create a
			// fresh map.
			if (Device.RuntimePlatform.Equals("iOS"))
			{
				ViewModel?.ClearAllMapData();
				MapView = null;
			}

		}

		public void ClearMapView()
		{
			if (MapView != null)
			{
				MapView.UserLocationChanged -= UserLocationChanged;
				TKMapHelper.ClearMapViewBindings(MapView);
			}

		}

		protected void UserLocationChanged(object sender, TKGenericEventArgs<Position> args)
		{
			var position = args.Value;
			// The map centers only when IsFollowingUser is true; a missing view model or options
			// counts as false.
			UpdateUserPosition(position, ViewModel?.MapOptions?.IsFollowingUser == true);

		}

		public void DrawMarkers(IEnumerable<MapMarker> mapMarkers)
		{
			if (mapMarkers == null)
				return;

			try
			{
				

				foreach (var marker in mapMarkers)
				{

					ViewModel?.Pins?.Add(TKMapHelper.MapMarkerToTKCustomMapPin(marker));

				}

			}
			catch (Exception ex)
			{
			}

		}

		public void DrawLines(IEnumerable<MapLine> mapLines)
		{
			if (mapLines == null)
				return;

			try
			{

				foreach (var line in mapLines)
				{
					ViewModel?.Lines?.Add(TKMapHelper.MapLineToTKPolyline(line));

				}

			}
			catch (Exception ex)
			{
			}

		}
		public void DrawLines(Position[] mapPositions)
		{
			if (mapPositions == null || mapPositions.Length == 0)
				return;

			try
			{

				if (ViewModel != null) {
					var lines = ViewModel.Lines;

					// Uses MapLine's default color and width, with the positions copied into a new
					// list.
					var polyline = new TKPolyline()
					{
						Color = Color.FromHex(MapLine.DefaultLineColorHex),
						LineWidth = MapLine.DefaultLineWidth,
						LineCoordinates = new List<Position>(mapPositions)
					};

					lines.Add(polyline);
				}


			}
			catch (Exception ex)
			{
			}

		}

		public void DrawGeoFences(IEnumerable<MapGeoFence> mapGeofence)
		{
			if (mapGeofence == null)
				return;

			try
			{
				

				foreach (var fence in mapGeofence)
				{
					ViewModel?.Circles?.Add(TKMapHelper.MapGeofenceToTKCircle(fence));
					// The circle is added even when no pin comes back for the fence; a null pin is
					// skipped.
					var geofence = TKMapHelper.MapGeofenceToTKCustomMapPin(fence);

					if (geofence != null)
						ViewModel?.Pins?.Add(geofence);

				}

			}
			catch (Exception ex)
			{
			}

		}

		public void UpdateUserMarkerDeviceCompassHeading(double deviceCompassHeading, ImageSource compassImage = null) {

			ViewModel?.UpdateUserMarkerDeviceCompassHeading(deviceCompassHeading, compassImage);
		}

		public void UpdateUserPosition(Position position, bool centerOnUser, Distance? zoomDistance = null, double accuracy = 0)
		{

			ViewModel?.UpdateUserPositionOnMap(position, centerOnUser, zoomDistance, accuracy);


		}

		public void UpdateMapCenterRegion(Position position, Distance? zoomDistance = null)
		{

			ViewModel?.CenterPositionOnMap(position, zoomDistance, true);

		}

		public void MoveToMapRegion(Position position, Distance? zoomDistance = null, bool animate = true)
		{
			ViewModel?.CenterPositionOnMap(position, zoomDistance, true ,animate);

		}

		public void FitMapSpanToPositions(IEnumerable<Position> listPositions, bool animate = true)
		{
			// Unlike the other methods, this goes straight to MapView, so InitMapView must have
			// built it first.
			MapView.FitMapRegionToPositions(listPositions, animate);

		}
	}
}
