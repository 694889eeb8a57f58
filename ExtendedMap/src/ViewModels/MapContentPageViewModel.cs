using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ExtendedMap.Helpers;
using ExtendedMap.Models;
using TK.CustomMap;
using TK.CustomMap.Overlays;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ExtendedMap.ViewModels
{
    /// <summary>
    /// Binding context of the map (see TKMapHelper.RegisterMapViewBindings): holds the pins, lines
    /// and circles drawn, the region shown and the tile overlay, draws and moves the user marker,
    /// and turns map and marker taps into MapActions on MapOptions.MapCallbackCommand and region
    /// changes into MapOptions.MapChangedCommand.
    /// </summary>
    public class MapContentPageViewModel : INotifyPropertyChanged
    {
        TKCustomMapPin userPin;

        public MapContentPageViewModel(MapOptions mapOptions)
        {
            MapOptions = mapOptions ?? new MapOptions();

            mapRegion = TKMapHelper.GetMapSpanFromMapOptionsData(MapOptions);

            var tiles = MapOptions.TileOptions;
            if (tiles != null)
                TilesUrlOptions = new TKTileUrlOptions(TKMapHelper.TilesUrlToTKTilesUrl(tiles.TilesUrl), tiles.TileWidth, tiles.TileHeight, tiles.MinimumZoomLevel, tiles.MaximumZoomLevel);

            AddUserPin();

            MapClickedCommand = new Command<Position>(p => SendMapAction(MapOptions.IsMapClickEnabled, MapActionType.MapClicked, p));
            MapLongPressCommand = new Command<Position>(p => SendMapAction(MapOptions.IsMapLongClickEnabled, MapActionType.MapLongPress, p));
            PinSelectedCommand = new Command<TKCustomMapPin>(pin => SendMarkerAction(MapActionType.MarkerClicked, pin));
            CalloutClickedCommand = new Command<TKCustomMapPin>(pin => SendMarkerAction(MapActionType.MarkerPopupInfoClicked, pin));
        }

        public MapOptions MapOptions { get; }

        public ObservableCollection<TKCustomMapPin> Pins { get; } = new ObservableCollection<TKCustomMapPin>();
        public ObservableCollection<TKPolyline> Lines { get; } = new ObservableCollection<TKPolyline>();
        public ObservableCollection<TKCircle> Circles { get; } = new ObservableCollection<TKCircle>();

        public TKTileUrlOptions TilesUrlOptions { get; }

        public ICommand MapClickedCommand { get; }
        public ICommand MapLongPressCommand { get; }
        public ICommand PinSelectedCommand { get; }
        public ICommand CalloutClickedCommand { get; }

        MapSpan mapRegion;
        /// <summary>
        /// The region the map shows. Every change, by the user or by the code, is passed on to
        /// MapOptions.MapChangedCommand.
        /// </summary>
        public MapSpan MapRegion
        {
            get { return mapRegion; }
            set
            {
                if (value == null || Equals(mapRegion, value)) return;
                mapRegion = value;
                OnPropertyChanged();
                MapOptions.MapChangedCommand?.Execute(value);
            }
        }

        void SendMapAction(bool enabled, MapActionType type, object args)
        {
            if (enabled)
                MapOptions.MapCallbackCommand?.Execute(new MapAction(type, args));
        }

        /// <summary>
        /// Taps on the user marker are not passed on.
        /// </summary>
        void SendMarkerAction(MapActionType type, TKCustomMapPin pin)
        {
            if (pin == null || pin == userPin) return;
            SendMapAction(MapOptions.IsMapMarkerClickEnabled, type, TKMapHelper.TKCustomMapPinToMapMarker(pin));
        }

        void AddUserPin()
        {
            if (MapOptions.MapUserMarker == null) return;
            userPin = TKMapHelper.MapMarkerToTKCustomMapPin(MapOptions.MapUserMarker);
            Pins.Add(userPin);
        }

        /// <summary>
        /// Replaces the drawn user pin with one made from the user marker as it is now.
        /// </summary>
        void RedrawUserPin()
        {
            if (MapOptions.MapUserMarker == null) return;
            var index = userPin != null ? Pins.IndexOf(userPin) : -1;
            userPin = TKMapHelper.MapMarkerToTKCustomMapPin(MapOptions.MapUserMarker);
            if (index >= 0) Pins[index] = userPin;
            else Pins.Add(userPin);
        }

        /// <summary>
        /// Removes every drawn pin, line and circle; the user marker is drawn again.
        /// </summary>
        public void ClearAllMapData()
        {
            Pins.Clear();
            Lines.Clear();
            Circles.Clear();
            userPin = null;
            AddUserPin();
        }

        /// <summary>
        /// Turns the user marker to the compass heading (degrees), with the given image when one is
        /// passed.
        /// </summary>
        public void UpdateUserMarkerDeviceCompassHeading(double deviceCompassHeading, ImageSource compassImage = null)
        {
            var marker = MapOptions.MapUserMarker;
            if (marker == null) return;
            marker.SetRotation(deviceCompassHeading);
            if (compassImage != null) marker.Image = compassImage;
            RedrawUserPin();
        }

        /// <summary>
        /// Moves the user marker to the position and shows it; with centerOnUser the map is centred
        /// on it at the zoom distance (or the current radius). Invalid positions are ignored.
        /// </summary>
        public void UpdateUserPositionOnMap(Position position, bool centerOnUser, Distance? zoomDistance = null, double accuracy = 0)
        {
            if (!TKMapHelper.IsValidGeoPosition(position)) return;

            var marker = MapOptions.MapUserMarker;
            if (marker != null)
            {
                marker.Position = position;
                marker.IsVisible = true;
                RedrawUserPin();
            }

            if (centerOnUser)
                CenterPositionOnMap(position, zoomDistance);
        }

        /// <summary>
        /// Shows the region around the position with the zoom distance as radius, or the current
        /// radius when none is given. With ignoreInvalidPosition, invalid positions (0,0 or out of
        /// range) are ignored. The map animates the change when MapOptions allows it.
        /// </summary>
        public void CenterPositionOnMap(Position position, Distance? zoomDistance = null, bool ignoreInvalidPosition = true, bool animate = true)
        {
            if (ignoreInvalidPosition && !TKMapHelper.IsValidGeoPosition(position)) return;
            var radius = zoomDistance ?? MapRegion?.Radius ?? MapOptions.MapSpanRadius;
            MapRegion = MapSpan.FromCenterAndRadius(position, radius);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
