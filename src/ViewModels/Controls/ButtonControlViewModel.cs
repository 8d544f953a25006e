using System.Windows.Input;

namespace ScanUtilityLauncher.ViewModels.Controls
{
    /// <summary>
    /// Button: its caption and command.
    /// </summary>
    public class ButtonControlViewModel : ControlViewModelBase
    {
        public ICommand Command { get; set; }
    }
}
