/*
 * Builds the map view from map options on the main loop and checks what reaches the underlying
 * custom map: the pins in marker order, the popup title, one polyline, the region chosen and how
 * pin taps reach the callback command. The second test shows that when no centre is given, the
 * region follows the user marker and the given span.
 */
using System.Linq;
using ExtendedMap.Models;
using ExtendedMap.Views;
using TK.CustomMap;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace LannoLix.Tests.ExtendedMap
{
    /// <summary>The map view through its own code on the headless Forms platform.</summary>
    [Collection("MainLoop")]
    public class MapContentViewTests
    {
        public MapContentViewTests()
        {
            Forms.Init(null, null);
        }

        [Fact]
        public void ShowsMarkersAndRouteCentredOnThemAndPassesPinTaps()
        {
            MapAction tapped = null;
            var gallery = new Position(59.90, 10.70);
            var harbour = new Position(59.94, 10.78);
            var options = new MapOptions()
                .AddMapMarker(new MapMarker(gallery, id: "gallery").SetInfoPopup("Gallery", "Room 1"))
                .AddMapMarker(new MapMarker(harbour, id: "harbour"))
                .AddMapLine(new[] { gallery, new Position(59.92, 10.74), harbour })
                .EnableMapMarkerClick()
                .SetMapCallbackCommand(new Command<MapAction>(action => tapped = action));

            // The view is built on the main loop, as are the pin taps later in the test.
            var view = MainLoop.Invoke(() => new MapContentView(options));

            var map = Assert.IsType<TKCustomMap>(view.Content);
            Assert.Equal(new[] { "gallery", "harbour" }, map.CustomPins.Select(p => p.ID));
            Assert.Equal("Gallery", map.CustomPins.First().Title);
            Assert.Equal(3, Assert.Single(map.Polylines).LineCoordinates.Count);
            // The expected centre is the midpoint of the two markers, (59.90 + 59.94) / 2 = 59.92
            // and (10.70 + 10.78) / 2 = 10.74, compared to six decimals.
            Assert.Equal(59.92, map.MapRegion.Center.Latitude, 6);
            Assert.Equal(10.74, map.MapRegion.Center.Longitude, 6);
            Assert.InRange(map.MapRegion.Radius.Meters, 6000, 7000);

            MainLoop.Invoke(() => map.TapPin(map.CustomPins.Last()));

            // The tap reaches tapped only because marker clicks were enabled and a callback
            // command was set that stores the action.
            Assert.Equal(MapActionType.MarkerClicked, tapped.Type);
            Assert.Equal("harbour", Assert.IsType<MapMarker>(tapped.Args).ID);
        }

        [Fact]
        public void WithoutACentreTheMapCentresOnTheUserAtTheSpanRadius()
        {
            var user = new Position(48.2, 16.37);
            // A null centre with a 500 m span; the far marker lies about 0.1 degree away and must
            // not pull the centre towards it.
            var options = new MapOptions(null, Distance.FromMeters(500))
                .SetMapUserMarker(new MapMarker(user, id: "me"))
                .AddMapMarker(new MapMarker(new Position(48.3, 16.5), id: "far"));

            var view = MainLoop.Invoke(() => new MapContentView(options));

            var map = Assert.IsType<TKCustomMap>(view.Content);
            Assert.Equal(user, map.MapRegion.Center);
            Assert.Equal(500, map.MapRegion.Radius.Meters);
            Assert.Contains(map.CustomPins, p => p.ID == "me" && p.Position.Equals(user));
        }
    }
}
