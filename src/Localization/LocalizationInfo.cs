/*
 * Reads the UI language when constructed and switches to right-to-left only for "ar-SA"; every
 * other language gives left-to-right.
 */
using System.Windows;
using ScanUtilityLauncher.ViewModels.Commons;
using ScanUtilityLauncher.Loggers;

namespace ScanUtilityLauncher.Localization
{
    public class LocalizationInfo
    {
        /// <summary>
        /// Static, so each new instance overwrites it for every reader, such as the About dialog's
        /// language list.
        /// </summary>
        public static bool IsArabic { get; private set; } = false;
        public FlowDirection PageFlowDirection { get; private set; } = FlowDirection.LeftToRight;

        public LocalizationInfo()
        {
            string selectedLanguage = CurrentResourceLoader.GetUILanguage();
            
            // If Arabic flow changes to RTL
            if (selectedLanguage == "ar-SA")
            {              
                IsArabic = true;
            }
            else
            {
                IsArabic = false;
            }
            PageFlowDirection = IsArabic ? FlowDirection.RightToLeft : FlowDirection.LeftToRight;
        }
    }
}
