using ScanUtilityLauncher.ViewModels.Commons;

namespace ScanUtilityLauncher.ViewModels.Controls
{
    /// <summary>
    /// Base of the view models of controls and their items.
    /// </summary>
    public class ControlViewModelBase : ViewModelBase
    {
        public string DisplayName { get; set; } = string.Empty;
    }
}
