/*
 * Builds the About dialog's state: a version text made from a fixed launcher version plus the
 * product versions of files found for two device types, automation names for the OK and Cancel
 * buttons, and a language combo box filled from the supported cultures. Initialize needs
 * MessageWindowViewModel set first, because an empty culture list hides this view model and shows
 * an error through that message window. SaveSelectedLanguage writes the chosen culture back to
 * storage and depends on the combo box that Initialize builds.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ScanUtilityLauncher.Constants;
using ScanUtilityLauncher.Localization;
using ScanUtilityLauncher.Loggers;
using ScanUtilityLauncher.ViewModels.Commons;
using ScanUtilityLauncher.ViewModels.Controls;

namespace ScanUtilityLauncher.ViewModels
{
    public class AboutWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// Product names for About dialog.
        /// </summary>
        private const string SUL_PRODUCTNAME = "Scan Utility";
        private const string IJSU_PRODUCTNAME = "IJ Scan Utility";
        private const string EPSU_PRODUCTNAME = "MF Scan Utility2";

        /// <summary>
        /// Joins the native language name and the drop-down name, e.g. native name N and item name
        /// M give "N (M)"; for Arabic the "(" is later given a right-to-left mark.
        /// </summary>
        private const string LANGUAGE_NAME_FORMAT = "{0} ({1})";

        #region Properties

        /// <summary>
        /// Looked up on every read rather than cached.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                return CurrentResourceLoader.GetString("SUL_STRINGID_SCANUTILITY_TITLE");
            }
        }

        public string OkButtonContent
        {
            get
            {
                return CurrentResourceLoader.GetString("SUL_STRINGID_OK");
            }
        }

        public string CancelButtonContent
        {
            get
            {
                return CurrentResourceLoader.GetString("SUL_STRINGID_CANCEL");
            }
        }

        /// <summary>
        /// Stays empty if building the version text throws; the button automation names then start
        /// with ". ".
        /// </summary>
        public string AboutInfo { get; set; } = string.Empty;

        public string OkButtonAutomationName { get; set; } = string.Empty;

        public string CancelButtonAutomationName { get; set; } = string.Empty;

        /// <summary>
        /// Set to a ComboBoxControlViewModel&lt;LanguageComboBoxItem&gt; by Initialize when
        /// cultures exist; this class does not assign it otherwise.
        /// </summary>
        public ControlViewModelBase LanguageComboBox { get; set; }

        /// <summary>
        /// Must be set before Initialize: the empty-culture branch shows its error through it.
        /// </summary>
        public MessageWindowViewModel MessageWindowViewModel { get; set; }

        /// <summary>
        /// Snapshot of the selection when the dialog opened; the window compares it by reference
        /// with the final selection to decide whether the language changed.
        /// </summary>
        public object OpenedCurrentComboValue { get; set; }

        #endregion

        #region Constructor
        public AboutWindowViewModel()
        {
            // Nothing to do.
        }
        #endregion

        #region Initialize

        /// <summary>
        /// The about text is computed before the automation names, which embed it, and the combo
        /// box comes last.
        /// </summary>
        public void Initialize()
        {
            string about = string.Empty;
            try
            {
                //generate about.
                string version = "2.0.3.7";
                // Each call adds text only when that device type's file exists and has a non-empty
                // product version; otherwise it adds an empty string, so the version may stay the
                // fixed number alone.
                version += this.GetSUVersionString(UicDefinitions.SU_DEVICE_TYPE_MFP);
                version += this.GetSUVersionString(UicDefinitions.SU_DEVICE_TYPE_EP_MFP);
                // The resource format receives the product name, the year range and the combined
                // version as format arguments 0, 1 and 2.
                about = string.Format(CurrentResourceLoader.GetString("IDS_STRINGID_ABOUT"), SUL_PRODUCTNAME, "2012-2024", version);
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
                about = string.Empty;
            }
            this.AboutInfo = about;

            // Screen readers hear the whole about text before the button label, e.g. about text A
            // and label OK give "A. OK".
            this.OkButtonAutomationName = about + ". " + this.OkButtonContent;
            this.CancelButtonAutomationName = about + ". " + this.CancelButtonContent;

            this.createLanguageComboBox();
        }

        #endregion

        #region Public Method

        /// <summary>
        /// Save the selected language.
        /// </summary>
        public void SaveSelectedLanguage()
        {
            // The cast gives null for any other combo box type and CurrentValue is read without a
            // check, so this needs the combo box built from a non-empty culture list.
            CurrentResourceLoader.SetStoredLanguage(
                    (this.LanguageComboBox as ComboBoxControlViewModel<LanguageComboBoxItem>).CurrentValue.CultureInfoName);
        }
        #endregion  

        #region Private Method

        /// <summary>
        /// Creates the language combo box.
        /// </summary>
        private void createLanguageComboBox()
        {
            var viewModel = new ComboBoxControlViewModel<LanguageComboBoxItem>();
            viewModel.DisplayName = CurrentResourceLoader.GetString("SUL_STRINGID_LANGUAGE_NAME");
            viewModel.Items = new ObservableCollection<LanguageComboBoxItem>();

            // Get language info from resource manager.
            var supportCultures = CurrentResourceLoader.GetSupportCultures();
            // A null or empty list takes the error branch below instead of building an empty combo
            // box.
            if (supportCultures != null && supportCultures.Count > 0)
            {
                foreach (var lng in supportCultures)
                {
                    var comboboxItem = new LanguageComboBoxItem();
                    // Both names are looked up by appending the culture name to fixed resource
                    // keys, one pair per culture.
                    string dispName = string.Format(
                        LANGUAGE_NAME_FORMAT,
                        CurrentResourceLoader.GetString(string.Format("SUL_STRINGID_NATIVELANG_{0}", lng)),
                        CurrentResourceLoader.GetString(string.Format("SUL_DROPDOWN_ITEMID_LANG_{0}", lng)));
                    // Reads the static flag left by the most recent LocalizationInfo, so it
                    // reflects the language at the time that object was built.
                    if (LocalizationInfo.IsArabic)
                    {
                        // Inserts a space and the Unicode right-to-left mark before the
                        // parenthesis so the bracketed part keeps its place in right-to-left text.
                        dispName = dispName.Replace("(", " \u200F(");
                    }
                    comboboxItem.DisplayName = dispName;
                    comboboxItem.CultureInfoName = lng;
                    // Cultures missing from the table get an empty code, so they sort ahead of
                    // every known language.
                    comboboxItem.ThreeLetterLangCd = this.GetThreeLetterLangCd(lng);

                    viewModel.Items.Add(comboboxItem);
                }

                // Sort by three letter language code.
                viewModel.Items = new ObservableCollection<LanguageComboBoxItem>(viewModel.Items.OrderBy(item => item.ThreeLetterLangCd));

                string selectedLanguage = CurrentResourceLoader.GetStoredLanguage();
                if (!string.IsNullOrEmpty(selectedLanguage))
                {
                    // A stored name matching no item leaves CurrentValue null here, which the next
                    // check replaces with the first item.
                    viewModel.CurrentValue = viewModel.Items.FirstOrDefault(x => x.CultureInfoName == selectedLanguage);
                }

                if (viewModel.CurrentValue == null)
                {
                    // Falls back to the first item in sorted order, e.g. an empty stored language
                    // selects the culture with the smallest code.
                    viewModel.CurrentValue = viewModel.Items.FirstOrDefault();
                }

                this.LanguageComboBox = viewModel;
                // Same object as CurrentValue, so a later comparison by reference notices any
                // different pick.
                this.OpenedCurrentComboValue = viewModel.CurrentValue;
            }
            else
            {
                // A hidden view model makes the window's Loaded handler close the dialog and give
                // the message window to the dialog's owner.
                this.IsVisible = false;
                string message = CurrentResourceLoader.GetString("IDS_STRINGID_ERROR_CONTENTS02");
                string button = CurrentResourceLoader.GetString("SUL_STRINGID_OK");
                // OK closes the message window through the action its creator supplied; while that
                // window has an owner, its closing handler turns the close into a hide.
                Action onClick = new Action(() =>
                {
                    this.MessageWindowViewModel.WindowCloseAction?.Invoke();
                });
                this.MessageWindowViewModel.ShowDialogMessage(message, EnumMessageType.Error, button, onClick);
            }
        }

        /// <summary>
        /// Gets the three letter language code for the specified language code.
        /// </summary>
        /// <param name="strLang">language code</param>
        /// <returns>3-letter language code</returns>
        private string GetThreeLetterLangCd(string strLang)
        {
            string strTermLang = strLang;

            // Maps culture names to three-letter codes, used here as the sort key; "pt" is matched
            // without a region, and any culture not listed yields an empty string.
            switch (strLang)
            {
                case "ar-SA":
                    strTermLang = "ARA";
                    break;
                case "bg-BG":
                    strTermLang = "BGR";
                    break;
                case "zh-CN":
                    strTermLang = "CHS";
                    break;
                case "zh-TW":
                    strTermLang = "CHT";
                    break;
                case "hr-HR":
                    strTermLang = "HRV";
                    break;
                case "cs-CZ":
                    strTermLang = "CSY";
                    break;
                case "da-DK":
                    strTermLang = "DAN";
                    break;
                case "nl-NL":
                    strTermLang = "NLD";
                    break;
                case "en-US":
                    strTermLang = "ENU";
                    break;
                case "et-EE":
                    strTermLang = "ETI";
                    break;
                case "fi-FI":
                    strTermLang = "FIN";
                    break;
                case "fr-FR":
                    strTermLang = "FRA";
                    break;
                case "de-DE":
                    strTermLang = "DEU";
                    break;
                case "el-GR":
                    strTermLang = "ELL";
                    break;
                case "hu-HU":
                    strTermLang = "HUN";
                    break;
                case "id-ID":
                    strTermLang = "IND";
                    break;
                case "it-IT":
                    strTermLang = "ITA";
                    break;
                case "ja-JP":
                    strTermLang = "JPN";
                    break;
                case "ko-KR":
                    strTermLang = "KOR";
                    break;
                case "lv-LV":
                    strTermLang = "LVI";
                    break;
                case "lt-LT":
                    strTermLang = "LTH";
                    break;
                case "nb-NO":
                    strTermLang = "NOR";
                    break;
                case "pl-PL":
                    strTermLang = "PLK";
                    break;
                case "pt":
                    strTermLang = "PTB";
                    break;
                case "ro-RO":
                    strTermLang = "ROM";
                    break;
                case "ru-RU":
                    strTermLang = "RUS";
                    break;
                case "sk-SK":
                    strTermLang = "SKY";
                    break;
                case "sl-SI":
                    strTermLang = "SLV";
                    break;
                case "es-ES":
                    strTermLang = "ESP";
                    break;
                case "sv-SE":
                    strTermLang = "SVE";
                    break;
                case "th-TH":
                    strTermLang = "THA";
                    break;
                case "tr-TR":
                    strTermLang = "TRK";
                    break;
                case "uk-UA":
                    strTermLang = "UKR";
                    break;
                case "vi-VN":
                    strTermLang = "VIT";
                    break;
                case "ca-ES":
                    strTermLang = "CAT";
                    break;
                case "eu-ES":
                    strTermLang = "EUS";
                    break;
                case "ms-MY":
                    strTermLang = "MAL";
                    break;
                default:
                    strTermLang = "";
                    break;
            }

            return strTermLang;
        }

        /// <summary>
        /// Get details of the version of the installed software.
        /// </summary>
        private string GetSUVersionString(int deviceType)
        {
            string versionString = string.Empty;
            // The path comes from the registry helper for the given device type; a missing file
            // gives an empty result without reading version info.
            string filePath = Registries.GetAppFilePath(deviceType);

            if (File.Exists(filePath))
            {
                try
                {
                    string productName = IJSU_PRODUCTNAME;
                    // The EP device type uses the second product name; any other type uses the
                    // first.
                    if (UicDefinitions.SU_DEVICE_TYPE_EP_MFP == deviceType) {
                        productName = EPSU_PRODUCTNAME;
                    }
                    // ProductVersion can be null or empty when the file carries no version
                    // resource; then no text is added.
                    string ver = FileVersionInfo.GetVersionInfo(filePath).ProductVersion;
                    if (!string.IsNullOrEmpty(ver))
                    {
                        versionString = string.Format(CurrentResourceLoader.GetString("IDS_STRINGID_ABOUT_SU_VERSION"), productName, ver);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, such as an unreadable file or a bad format string, is logged
                    // and an empty string is returned, so one device type cannot break the about
                    // text.
                    Logger.WriteError(ex);
                }
            }
            return versionString;
        }

        #endregion
    }
}
