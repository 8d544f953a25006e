/*
 * Tests CurrentResourceLoader against the satellites deployed with the test build and against the
 * registry value that stores the chosen language. xUnit creates a new instance for each test, so
 * the field initializers capture that test's starting language and UI culture, and Dispose
 * restores them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using ScanUtilityLauncher.ViewModels.Commons;
using Xunit;

namespace ScanUtilityLauncher.Tests
{
    /// <summary>
    /// The display language: the cultures with strings and the stored choice.
    /// Each test puts back the stored language and the UI culture.
    /// </summary>
    public sealed class LanguageTests : IDisposable
    {
        private readonly string storedLanguage = CurrentResourceLoader.GetStoredLanguage();
        private readonly CultureInfo uiCulture = Thread.CurrentThread.CurrentUICulture;

        public void Dispose()
        {
            CurrentResourceLoader.SetStoredLanguage(this.storedLanguage);
            // Null clears the process-wide default that InitializeCultureInfo sets, so threads
            // started later use the system culture again.
            CultureInfo.DefaultThreadCurrentUICulture = null;
            Thread.CurrentThread.CurrentUICulture = this.uiCulture;
        }

        [Fact]
        public void SupportedCulturesAreTheNeutralOneAndTheSatellites()
        {
            // Sorted because GetSupportCultures puts en-US first and then follows the order of
            // CultureInfo.GetCultures.
            Assert.Equal(new[] { "ar-SA", "en-US" }, CurrentResourceLoader.GetSupportCultures().OrderBy(name => name));
        }

        [Fact]
        public void StoredLanguageIsAppliedAtStart()
        {
            CurrentResourceLoader.SetStoredLanguage("ar-SA");
            Assert.Equal("ar-SA", CurrentResourceLoader.GetStoredLanguage());

            CurrentResourceLoader.InitializeCultureInfo();

            Assert.Equal("ar-SA", CurrentResourceLoader.GetUILanguage());
            // The OK text now comes from the ar-SA satellite rather than the neutral "OK".
            Assert.Equal("\u0645\u0648\u0627\u0641\u0642", CurrentResourceLoader.GetString("SUL_STRINGID_OK"));
        }

        [Fact]
        public void LanguageWithNoStringsFallsBackToEnglish()
        {
            // The test machine's own language has no strings either.
            CurrentResourceLoader.SetStoredLanguage("fr-FR");

            CurrentResourceLoader.InitializeCultureInfo();

            // fr-FR is not in the supported list and neither is the machine's language, so the
            // neutral en-US applies and the neutral string is returned.
            Assert.Equal("en-US", CurrentResourceLoader.GetUILanguage());
            Assert.Equal("OK", CurrentResourceLoader.GetString("SUL_STRINGID_OK"));
        }
    }
}
