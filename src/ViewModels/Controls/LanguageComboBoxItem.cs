namespace ScanUtilityLauncher.ViewModels.Controls
{
    /// <summary>
    /// Item of the display-language combo box.
    /// </summary>
    public class LanguageComboBoxItem : ControlViewModelBase
    {
        public string CultureInfoName { get; set; }

        public string ThreeLetterLangCd { get; set; }
    }
}
