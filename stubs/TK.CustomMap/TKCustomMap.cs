// Stand-in for TK.CustomMap.TKCustomMap: a Xamarin.Forms.Maps.Map that keeps the pins, lines,
// circles, polygons, routes, tile overlay and region bound to it. The host (launcher or test)
// taps the map, a pin or a callout through the public Tap methods, which run the bound commands
// as the real map's renderer would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using TK.CustomMap.Overlays;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace TK.CustomMap
{
    public class TKCustomMap : Map
    {
        public static readonly BindableProperty CustomPinsProperty = Create<IEnumerable<TKCustomMapPin>>(nameof(CustomPins));
        public static readonly BindableProperty SelectedPinProperty = Create<TKCustomMapPin>(nameof(SelectedPin), BindingMode.TwoWay);
        public static readonly BindableProperty PolylinesProperty = Create<IEnumerable<TKPolyline>>(nameof(Polylines));
        public static readonly BindableProperty CirclesProperty = Create<IEnumerable<TKCircle>>(nameof(Circles));
        public static readonly BindableProperty PolygonsProperty = Create<IEnumerable<TKPolygon>>(nameof(Polygons));
        public static readonly BindableProperty RoutesProperty = Create<IEnumerable<TKRoute>>(nameof(Routes));
        public static readonly BindableProperty MapRegionProperty = Create<MapSpan>(nameof(MapRegion), BindingMode.TwoWay);
        public static readonly BindableProperty TilesUrlOptionsProperty = Create<TKTileUrlOptions>(nameof(TilesUrlOptions));
        public static readonly BindableProperty MapFunctionsProperty = Create<object>("MapFunctions", BindingMode.OneWayToSource);
        public static readonly BindableProperty MapClickedCommandProperty = Create<ICommand>(nameof(MapClickedCommand));
        public static readonly BindableProperty MapLongPressCommandProperty = Create<ICommand>(nameof(MapLongPressCommand));
        public static readonly BindableProperty PinSelectedCommandProperty = Create<ICommand>(nameof(PinSelectedCommand));
        public static readonly BindableProperty PinDragEndCommandProperty = Create<ICommand>(nameof(PinDragEndCommand));
        public static readonly BindableProperty CalloutClickedCommandProperty = Create<ICommand>(nameof(CalloutClickedCommand));
        public static readonly BindableProperty RouteCalculationFinishedCommandProperty = Create<ICommand>(nameof(RouteCalculationFinishedCommand));
        public static readonly BindableProperty ShowTrafficProperty = Create<bool>(nameof(ShowTraffic));
        public static readonly BindableProperty IsRegionChangeAnimatedProperty = Create<bool>(nameof(IsRegionChangeAnimated));

        static BindableProperty Create<T>(string name, BindingMode mode = BindingMode.OneWay) =>
            BindableProperty.Create(name, typeof(T), typeof(TKCustomMap), default(T), mode);

        /// <summary>
        /// The map starts showing the region.
        /// </summary>
        public TKCustomMap(MapSpan region)
        {
            MapRegion = region;
        }

        /// <summary>
        /// Raised while IsShowingUser is on, when the host reports where the user is.
        /// </summary>
        public event EventHandler<TKGenericEventArgs<Position>> UserLocationChanged;

        public IEnumerable<TKCustomMapPin> CustomPins
        {
            get { return (IEnumerable<TKCustomMapPin>)GetValue(CustomPinsProperty); }
            set { SetValue(CustomPinsProperty, value); }
        }

        public TKCustomMapPin SelectedPin
        {
            get { return (TKCustomMapPin)GetValue(SelectedPinProperty); }
            set { SetValue(SelectedPinProperty, value); }
        }

        public IEnumerable<TKPolyline> Polylines
        {
            get { return (IEnumerable<TKPolyline>)GetValue(PolylinesProperty); }
            set { SetValue(PolylinesProperty, value); }
        }

        public IEnumerable<TKCircle> Circles
        {
            get { return (IEnumerable<TKCircle>)GetValue(CirclesProperty); }
            set { SetValue(CirclesProperty, value); }
        }

        public IEnumerable<TKPolygon> Polygons
        {
            get { return (IEnumerable<TKPolygon>)GetValue(PolygonsProperty); }
            set { SetValue(PolygonsProperty, value); }
        }

        public IEnumerable<TKRoute> Routes
        {
            get { return (IEnumerable<TKRoute>)GetValue(RoutesProperty); }
            set { SetValue(RoutesProperty, value); }
        }

        /// <summary>
        /// The region shown; bound two-way, so the app learns of region changes.
        /// </summary>
        public MapSpan MapRegion
        {
            get { return (MapSpan)GetValue(MapRegionProperty); }
            set { SetValue(MapRegionProperty, value); }
        }

        public TKTileUrlOptions TilesUrlOptions
        {
            get { return (TKTileUrlOptions)GetValue(TilesUrlOptionsProperty); }
            set { SetValue(TilesUrlOptionsProperty, value); }
        }

        public ICommand MapClickedCommand
        {
            get { return (ICommand)GetValue(MapClickedCommandProperty); }
            set { SetValue(MapClickedCommandProperty, value); }
        }

        public ICommand MapLongPressCommand
        {
            get { return (ICommand)GetValue(MapLongPressCommandProperty); }
            set { SetValue(MapLongPressCommandProperty, value); }
        }

        public ICommand PinSelectedCommand
        {
            get { return (ICommand)GetValue(PinSelectedCommandProperty); }
            set { SetValue(PinSelectedCommandProperty, value); }
        }

        public ICommand PinDragEndCommand
        {
            get { return (ICommand)GetValue(PinDragEndCommandProperty); }
            set { SetValue(PinDragEndCommandProperty, value); }
        }

        public ICommand CalloutClickedCommand
        {
            get { return (ICommand)GetValue(CalloutClickedCommandProperty); }
            set { SetValue(CalloutClickedCommandProperty, value); }
        }

        public ICommand RouteCalculationFinishedCommand
        {
            get { return (ICommand)GetValue(RouteCalculationFinishedCommandProperty); }
            set { SetValue(RouteCalculationFinishedCommandProperty, value); }
        }

        public bool ShowTraffic
        {
            get { return (bool)GetValue(ShowTrafficProperty); }
            set { SetValue(ShowTrafficProperty, value); }
        }

        public bool IsRegionChangeAnimated
        {
            get { return (bool)GetValue(IsRegionChangeAnimatedProperty); }
            set { SetValue(IsRegionChangeAnimatedProperty, value); }
        }

        /// <summary>
        /// Shows the smallest region that holds every position: the middle of their bounding box,
        /// with half its diagonal as radius. Nothing changes for no positions.
        /// </summary>
        public void FitMapRegionToPositions(IEnumerable<Position> positions, bool animate = false)
        {
            var list = positions?.ToList();
            if (list == null || list.Count == 0)
                return;

            var south = list.Min(p => p.Latitude);
            var north = list.Max(p => p.Latitude);
            var west = list.Min(p => p.Longitude);
            var east = list.Max(p => p.Longitude);
            var center = new Position((south + north) / 2, (west + east) / 2);
            MapRegion = MapSpan.FromCenterAndRadius(center, Distance.FromMeters(MetersBetween(new Position(south, west), new Position(north, east)) / 2));
        }

        /// <summary>
        /// The person taps the map at the position.
        /// </summary>
        public void TapMap(Position position) => Run(MapClickedCommand, position);

        /// <summary>
        /// The person presses the map long at the position.
        /// </summary>
        public void LongPressMap(Position position) => Run(MapLongPressCommand, position);

        /// <summary>
        /// The person taps a visible pin: it becomes the selected pin and PinSelectedCommand runs.
        /// </summary>
        public void TapPin(TKCustomMapPin pin)
        {
            if (pin == null || !pin.IsVisible)
                return;
            SelectedPin = pin;
            Run(PinSelectedCommand, pin);
        }

        /// <summary>
        /// The person taps the callout of a pin; only clickable callouts run CalloutClickedCommand.
        /// </summary>
        public void TapCallout(TKCustomMapPin pin)
        {
            if (pin != null && pin.IsCalloutClickable)
                Run(CalloutClickedCommand, pin);
        }

        /// <summary>
        /// The map's location service reports where the user is.
        /// </summary>
        public void ReportUserLocation(Position position)
        {
            if (IsShowingUser)
                UserLocationChanged?.Invoke(this, new TKGenericEventArgs<Position>(position));
        }

        static void Run(ICommand command, object parameter)
        {
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
        }

        /// <summary>
        /// Great-circle distance in metres.
        /// </summary>
        static double MetersBetween(Position a, Position b)
        {
            const double earthRadius = 6371000;
            double rad(double degrees) => degrees * Math.PI / 180;
            var dLat = rad(b.Latitude - a.Latitude);
            var dLon = rad(b.Longitude - a.Longitude);
            var h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(rad(a.Latitude)) * Math.Cos(rad(b.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 2 * earthRadius * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
