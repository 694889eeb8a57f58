/*
 * Feeds a two-venue customer and its English and German app texts through the admin model
 * converter. Venues and localisations are validated before the app configuration is built, and the
 * test then checks the colours, resolved image paths and per-locale titles in the result. A second
 * test checks that a venue offering neither an explore page nor a map page is refused with a
 * single error that names it.
 */
using System.Collections.Generic;
using System.Linq;
using Forum.Admin.Models;
using Xunit;
using Convert = Forum.Models.Convert;

namespace LannoLix.Tests.ForumModels
{
    public class ConvertTests
    {
        /// <summary>
        /// Harbour has colours of its own and the explore page; Castle has no colours and only the
        /// map page, so its colours must come from the customer.
        /// </summary>
        private static Customer CreateCustomer()
        {
            var customer = new Customer
            {
                Name = "Acme Museums",
                ForumDomain = "http://127.0.0.1:5080/",
                BasePath = "file:///data/acme",
                ColourPrimary = "112233",
                ColourPrimaryDark = "001122",
                ColourAccent = "ff8800",
                ColourMenuBackground = "fafafa"
            };
            customer.Venues.Add(new Venue { Id = 1, Name = "Harbour", ColourPrimary = "aa0000", ColourPrimaryDark = "550000", ColourAccent = "00aa00", ShowExplorePage = true });
            customer.Venues.Add(new Venue { Id = 2, Name = "Castle", ShowMapPage = true });
            return customer;
        }

        /// <summary>
        /// Every venue gets an English localisation with images and a German one without images, so
        /// the German entries check texts alone.
        /// </summary>
        private static AppConfiguration CreateApp()
        {
            var app = new AppConfiguration { PackageName = "com.acme.guide", DefaultLocale = "en" };
            app.Localizations.Add(new AppLocalization { Locale = "en", AppName = "Acme Guide", MainMenuTitle = "Menu", EnterTitle = "Welcome", LogoImage = new Image { Url = "logo.png" } });
            app.Localizations.Add(new AppLocalization { Locale = "de", AppName = "Acme Führer", MainMenuTitle = "Menü", EnterTitle = "Willkommen" });
            foreach (var venueId in new[] { 1, 2 })
            {
                var image = new Image { Url = "venue" + venueId + ".png" };
                app.VenueLocalizations.Add(new AppVenueLocalization { VenueId = venueId, Locale = "en", MainPageTitle = "Guide " + venueId, GuidePage = new PageLocalization { MenuTitle = "Guide" }, IconImage = image, FeatureImage = image, LogoImage = image });
                app.VenueLocalizations.Add(new AppVenueLocalization { VenueId = venueId, Locale = "de", MainPageTitle = "Führung " + venueId, GuidePage = new PageLocalization { MenuTitle = "Führung" } });
            }
            return app;
        }

        [Fact]
        public void CreateAppConfiguration_GivesVenueColoursAndTextsPerLocale()
        {
            var customer = CreateCustomer();
            var app = CreateApp();
            var errors = new List<string>();
            foreach (var venue in customer.Venues)
                Assert.True(Convert.ValidateVenue(customer, venue, errors.Add, null));
            Assert.True(Convert.ValidateLocalizations(customer, app, errors.Add, null));

            // The resolver joins the customer's base path with each image URL.
            var config = Convert.CreateAppConfiguration(customer, app, (url, c) => Convert.ResolvePath(c.BasePath, url));

            Assert.Empty(errors);
            var venues = config.AppOrganization.VenueConfigurations;
            // Stored colours have no hash sign; the configuration gives them as "#aa0000" and so
            // on, and Castle, which has none, takes the customer's "#112233", "#001122" and
            // "#ff8800".
            Assert.Equal(new[] { "#aa0000", "#550000", "#00aa00" }, new[] { venues[0].PrimaryColor, venues[0].PrimaryDarkColor, venues[0].AccentColor });
            Assert.Equal(new[] { "#112233", "#001122", "#ff8800" }, new[] { venues[1].PrimaryColor, venues[1].PrimaryDarkColor, venues[1].AccentColor });
            Assert.Equal(new[] { "file:///data/acme/logo.png", "file:///data/acme/venue2.png" }, new[] { config.AppOrganization.LogoImage, venues[1].LogoImage });

            var de = config.AppOrganization.Localizations.Single(l => l.LocaleCode == "de");
            // The German venues page title comes from the customer's name, Acme Museums.
            Assert.Equal(new[] { "Acme Führer", "Menü", "Willkommen", "Acme Museums" }, new[] { de.Name, de.MainMenuPage.PageInfoTitle, de.EnterTitle, de.VenuesPage.PageInfoTitle });
            var castleDe = venues[1].Localizations.Single(l => l.LocaleCode == "de");
            // Castle's German name stays the venue name, its guides menu title comes from the
            // guide page's menu title, and its page title comes from the main page title, Führung
            // 2.
            Assert.Equal(new[] { "Castle", "Führung", "Führung 2" }, new[] { castleDe.Name, castleDe.GuidesPage.MenuItemConfig.Title, castleDe.GuidesPage.PageInfoTitle });
            Assert.Equal("Guide 1", venues[0].Localizations.Single(l => l.LocaleCode == "en").GuidesPage.PageInfoTitle);
        }

        [Fact]
        public void ValidateVenue_RefusesVenueWithoutExploreOrMapPage()
        {
            var customer = CreateCustomer();
            var venue = new Venue { Id = 3, Name = "Tower" };
            var errors = new List<string>();

            Assert.False(Convert.ValidateVenue(customer, venue, errors.Add, null));
            Assert.Contains("Tower", Assert.Single(errors));
        }
    }
}
