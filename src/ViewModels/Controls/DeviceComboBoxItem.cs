using System.Collections.Generic;

namespace ScanUtilityLauncher.ViewModels.Controls
{
    /// <summary>
    /// Item of the product combo box; DisplayName is the device name.
    /// </summary>
    public class DeviceComboBoxItem : ControlViewModelBase
    {
        public int DeviceType { get; set; }

        public string LLDCaddisFilePath { get; set; }

        public string UICaddisFilePath { get; set; }

        /// <summary>
        /// The device's visible function buttons, in control-id order.
        /// </summary>
        public List<ButtonControlViewModel> FunctionButtons { get; set; } = new List<ButtonControlViewModel>();
    }
}
