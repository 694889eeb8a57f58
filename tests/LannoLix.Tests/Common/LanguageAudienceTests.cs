/*
 * Pins down which content language and audience LannoLixImpl makes current when a guide
 * configuration is applied. A stored choice comes first. Otherwise a language that suits the
 * device's UI culture is taken, and otherwise English; a lone language or audience is always
 * taken. Of two audiences with nothing stored, none is picked. The constructor clears both stored
 * ids under the current configuration's preference key, so every test starts with no choice.
 * Dispose puts back the UI culture the test changed; xUnit calls it after each test on that test's
 * own instance.
 */
using System;
using System.Globalization;
using Forum.Models.Guide;
using LannoLix.Common;
using LannoLix.Common.Helpers;
using LannoLix.Util.Helpers;
using Xamarin.Forms;
using Xunit;

namespace LannoLix.Tests.Common
{
    /// <summary>
    /// Content language and audience as a guide configuration makes them current
    /// (AppConfigHelper.SetLanguagesAndAudienceFromConfig).
    /// </summary>
    [Collection("MainLoop")]
    public class LanguageAudienceTests : IDisposable
    {
        /// <summary>
        /// Captured when xUnit creates the instance, before the test changes the culture, so
        /// Dispose can restore it.
        /// </summary>
        readonly CultureInfo culture = CultureInfo.CurrentUICulture;

        static readonly Language English = new Language { Id = 1, Name = "English", IsoCode = "en" };
        static readonly Language Bokmal = new Language { Id = 2, Name = "Norsk", IsoCode = "nb-NO" };
        static readonly Language German = new Language { Id = 3, Name = "Deutsch", IsoCode = "de" };
        static readonly Audience Adults = new Audience { Id = 1, Name = "Adults" };
        static readonly Audience Children = new Audience { Id = 2, Name = "Children" };

        public LanguageAudienceTests()
        {
            Forms.Init(null, null);
            Settings.SetGuideLanguageSelectedId(LannoLixImpl.ConfigPreferenceKey(Constants.LANGUAGE_SELECTED_ID_KEY), null);
            Settings.SetGuideAudienceSelectedId(LannoLixImpl.ConfigPreferenceKey(Constants.AUDIENCE_SELECTED_ID_KEY), null);
        }

        public void Dispose()
        {
            CultureInfo.CurrentUICulture = culture;
        }

        /// <summary>
        /// Every configuration applied through here offers two audiences, so an audience is only
        /// made current when one is stored.
        /// </summary>
        static void Apply(string deviceCulture, params Language[] languages)
        {
            CultureInfo.CurrentUICulture = new CultureInfo(deviceCulture);
            LannoLixImpl.ApplyGuideConfiguration(new Configuration { Languages = languages, Audiences = new[] { Adults, Children } });
        }

        [Fact]
        public void StoredChoiceComesFirst()
        {
            // The stored ids point at the second language and the second audience, so the
            // assertions can tell them apart from a first-in-list pick. German wins even though
            // the device culture is English and English is offered.
            Settings.SetGuideLanguageSelectedId(LannoLixImpl.ConfigPreferenceKey(Constants.LANGUAGE_SELECTED_ID_KEY), German.Id);
            Settings.SetGuideAudienceSelectedId(LannoLixImpl.ConfigPreferenceKey(Constants.AUDIENCE_SELECTED_ID_KEY), Children.Id);
            Apply("en-US", English, German);
            Assert.Same(German, LannoLixImpl.ContentLanguage);
            Assert.Same(Children, LannoLixImpl.ContentAudience);
        }

        [Fact]
        public void OnlyLanguageAndAudienceAreTaken()
        {
            // With a single language the French device culture plays no part. With nothing to
            // choose from, IsLanguageSelectionAvailable is false.
            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            LannoLixImpl.ApplyGuideConfiguration(new Configuration { Languages = new[] { German }, Audiences = new[] { Adults } });
            Assert.Same(German, LannoLixImpl.ContentLanguage);
            Assert.Same(Adults, LannoLixImpl.ContentAudience);
            Assert.False(LannoLixImpl.IsLanguageSelectionAvailable());
        }

        [Fact]
        public void NynorskDeviceGetsBokmal()
        {
            // A Nynorsk device has no exact match between English and Bokmal (nb-NO), yet it gets
            // Bokmal. The pick is also stored, as the last assertion reads it back under the same
            // key.
            Apply("nn-NO", English, Bokmal);
            Assert.Same(Bokmal, LannoLixImpl.ContentLanguage);
            // Two audiences and no stored choice leave the audience unset.
            Assert.Null(LannoLixImpl.ContentAudience);
            Assert.Equal(Bokmal.Id, Settings.GetGuideLanguageSelectedId(LannoLixImpl.ConfigPreferenceKey(Constants.LANGUAGE_SELECTED_ID_KEY)));
        }

        [Fact]
        public void OtherDeviceCultureFallsBackToEnglish()
        {
            // Neither language matches French, so English is taken although German comes first in
            // the list. With two languages, selection is available.
            Apply("fr-FR", German, English);
            Assert.Same(English, LannoLixImpl.ContentLanguage);
            Assert.True(LannoLixImpl.IsLanguageSelectionAvailable());
        }

        [Fact]
        public void ConfigurationWithoutLanguagesIsRefused()
        {
            // xUnit's Assert.Throws accepts exactly Exception, not a subclass, so the refusal must
            // throw that type. The next assertion also requires that no language left by an
            // earlier test stays current afterwards.
            Assert.Throws<Exception>(() => LannoLixImpl.ApplyGuideConfiguration(new Configuration { Languages = new Language[0] }));
            Assert.Null(LannoLixImpl.ContentLanguage);
        }
    }
}
