using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;
using Microsoft.Win32;
using ScanUtilityLauncher.Loggers;

namespace ScanUtilityLauncher.ViewModels.Commons
{
    /// <summary>
    /// Strings of the UI culture in force, and the display language that the user chose.
    /// </summary>
    public static class CurrentResourceLoader
    {
        /// <summary>
        /// The language of the neutral strings; the satellite assemblies hold the others.
        /// </summary>
        private const string NEUTRAL_LANGUAGE = "en-US";

        private const string LANGUAGE_KEY = @"SOFTWARE\Selnevel\ScanUtilityLauncher";
        private const string LANGUAGE_VALUE = "Language";

        private static readonly ResourceManager resourceManager =
            new ResourceManager("ScanUtilityLauncher.Resources.Strings", typeof(CurrentResourceLoader).Assembly);

        public static string GetString(string id)
        {
            return resourceManager.GetString(id, CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Gets the names of the cultures that have strings.
        /// </summary>
        public static List<string> GetSupportCultures()
        {
            var cultures = new List<string> { NEUTRAL_LANGUAGE };
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                // Only the culture's own satellite counts, not a parent's strings. Satellites load
                // from culture-named folders under the program's base folder; a culture without
                // one is not probed, as a failed satellite load is slow.
                if (culture.Name != NEUTRAL_LANGUAGE && Directory.Exists(Path.Combine(folder, culture.Name))
                    && resourceManager.GetResourceSet(culture, true, false) != null)
                {
                    cultures.Add(culture.Name);
                }
            }

            return cultures;
        }

        public static string GetStoredLanguage()
        {
            try
            {
                using (var regKey = Registry.CurrentUser.OpenSubKey(LANGUAGE_KEY, false))
                {
                    return (regKey?.GetValue(LANGUAGE_VALUE) as string) ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                return string.Empty;
            }
        }

        public static void SetStoredLanguage(string name)
        {
            try
            {
                using (var regKey = Registry.CurrentUser.CreateSubKey(LANGUAGE_KEY))
                {
                    regKey.SetValue(LANGUAGE_VALUE, name);
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }
        }

        /// <summary>
        /// Applies the stored language when it has strings, else the system's UI language when it
        /// has, else the neutral language.
        /// </summary>
        public static void InitializeCultureInfo()
        {
            var supportCultures = GetSupportCultures();
            string name = GetStoredLanguage();
            if (!supportCultures.Contains(name))
            {
                name = CultureInfo.InstalledUICulture.Name;
            }

            if (!supportCultures.Contains(name))
            {
                name = NEUTRAL_LANGUAGE;
            }

            var culture = new CultureInfo(name);
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        public static string GetUILanguage()
        {
            return CultureInfo.CurrentUICulture.Name;
        }
    }
}
