using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using ScanUtilityLauncher.Constants;
using ScanUtilityLauncher.Loggers;
using ScanUtilityLauncher.Models;
using ScanUtilityLauncher.ViewModels.Commons;
using ScanUtilityLauncher.ViewModels.Controls;
using static ScanUtilityLauncher.Constants.UicDefinitions;

namespace ScanUtilityLauncher.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        #region Variables

        private readonly ScanUtilityModel model;

        /// <summary>
        /// The devices that the driver reported, in name order.
        /// </summary>
        private readonly List<DeviceInfo> deviceList = new List<DeviceInfo>();

        #endregion

        #region Constructor
        public MainWindowViewModel(string appName)
        {
            this.model = new ScanUtilityModel(appName);
            this.model.ScanUtilityProcessExited = (sender, e) => this.CloseSubWindowEvent?.Invoke(this, EventArgs.Empty);
            this.SettingsCommand = new RelayCommand(() =>
            {
                var device = this.selectedDevice();
                this.startScanUtility(() => this.model.ShowPreferencesDialog(device.DisplayName, device.DeviceType));
            });
        }
        #endregion

        #region Events

        /// <summary>
        /// Raised once the scan utility has started; the window then shows the sub window.
        /// </summary>
        public event EventHandler ShowSubWindowEvent;

        /// <summary>
        /// Raised when the scan utility has exited, from another thread.
        /// </summary>
        public event EventHandler CloseSubWindowEvent;

        #endregion

        #region Properties

        public MessageWindowViewModel MessageWindowViewModel { get; set; }

        public ControlViewModelBase DeviceComboBox { get; private set; }

        public string AboutDialogMenu
        {
            get
            {
                return CurrentResourceLoader.GetString("SUL_STRINGID_ABOUT_MENU");
            }
        }

        public string SettingsTitle
        {
            get
            {
                return CurrentResourceLoader.GetString("SUL_STRINGID_SETTINGS_TITLE");
            }
        }

        public string SettingsButtonContent
        {
            get
            {
                return CurrentResourceLoader.GetString("SUL_STRINGID_SETTINGS");
            }
        }

        public ICommand SettingsCommand { get; }

        #endregion

        #region Public Method

        /// <summary>
        /// Counts the boot and fills the product combo box with the driver's devices; on failure
        /// the window is hidden and the error is shown.
        /// </summary>
        public void Initialize()
        {
            this.model.SettingCommonUserSettingPath();
            this.model.m_ALMDatas[ALMDefinitions.SULA_BOOT_IDX].count++;

            var result = this.model.GetDevices(this.deviceList);
            if (result != EnumErrorResult.None)
            {
                this.IsVisible = false;
                this.showMessage(result == EnumErrorResult.NotInstalled ? "SUL_STRINGID_ERROR_NO_SCANNER" : "IDS_STRINGID_ERROR_CONTENTS02",
                    EnumMessageType.Error);
                return;
            }

            var viewModel = new ComboBoxControlViewModel<DeviceComboBoxItem>();
            viewModel.DisplayName = CurrentResourceLoader.GetString("SUL_STRINGID_PRODUCT_NAME");
            viewModel.Items = new ObservableCollection<DeviceComboBoxItem>(this.deviceList.Select(this.createDeviceComboBoxItem));

            string storedDevice = this.model.GetStoredDevice();
            viewModel.CurrentValue = viewModel.Items.FirstOrDefault(item => item.DisplayName == storedDevice)
                ?? viewModel.Items.FirstOrDefault();

            this.DeviceComboBox = viewModel;
        }

        /// <summary>
        /// Removes the per-user settings on uninstallation.
        /// </summary>
        public void Uninstall()
        {
            this.model.DeleteCommonUserSettingDirectory();
        }

        /// <summary>
        /// Stores the selected product when the main window closes.
        /// </summary>
        public void OnClosed(object sender, EventArgs e)
        {
            this.model.OnClosed(this.selectedDevice()?.DisplayName);
        }

        public void selectionChangedALMDataUpdate()
        {
            this.model.ALMDataUpdate(this.selectedDevice());
        }

        public void changeLanguageALMCount()
        {
            this.model.m_ALMDatas[ALMDefinitions.SULA_LANG_CHANG_IDX].count++;
            this.model.ALMDataUpdate(this.selectedDevice());
        }

        public void LanguageChangedMessage()
        {
            this.showMessage("SUL_STRINGID_LANGUAGE_CHANGED", EnumMessageType.Information);
        }

        /// <summary>
        /// Outputs device information of the selected product.
        /// </summary>
        public void WritePEDevTYPInfo()
        {
            var name = this.selectedDevice()?.DisplayName;
            var device = this.deviceList.FirstOrDefault(item => item.DeviceName == name);
            if (device != null)
            {
                Logger.WriteInformation(string.Format(CultureInfo.InvariantCulture,
                    "DeviceName={0}, DeviceType={1}, Soho={2}, Lfp={3}, LLDYear={4}, WebManual={5}, ManualInstall={6}, WebManualDev={7}, WebManualTyp={8}",
                    device.DeviceName, device.DeviceType, device.Soho, device.Lfp, device.LLDYear,
                    device.WebManual, device.ManualInstall, device.WebManualDev, device.WebManualTyp));
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Creates the product combo box item with the device's visible function buttons; a
        /// button's caption and scan mode are its control id, the value shared with the driver and
        /// the scan utility.
        /// </summary>
        private DeviceComboBoxItem createDeviceComboBoxItem(DeviceInfo device)
        {
            var item = new DeviceComboBoxItem()
            {
                DisplayName = device.DeviceName,
                DeviceType = device.DeviceType,
                LLDCaddisFilePath = device.LLDCaddisFilePath,
                UICaddisFilePath = device.UICaddisFilePath,
            };
            foreach (var button in device.ButtonInfo.Where(button => button.Value).OrderBy(button => button.Key))
            {
                string scanMode = button.Key.ToString(CultureInfo.InvariantCulture);
                item.FunctionButtons.Add(new ButtonControlViewModel()
                {
                    DisplayName = scanMode,
                    Command = new RelayCommand(() => this.startScanUtility(() => this.model.Scan(scanMode, item.DisplayName, item.DeviceType))),
                });
            }

            return item;
        }

        /// <summary>
        /// Starts the scan utility when it is free; the sub window shows while it runs.
        /// </summary>
        private void startScanUtility(Func<EnumErrorResult> start)
        {
            if (!this.model.CheckMutex())
            {
                this.showMessage("SUL_STRINGID_SCANUTILITY_BUSY", EnumMessageType.Error);
                return;
            }

            var result = start();
            if (result == EnumErrorResult.None)
            {
                this.ShowSubWindowEvent?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                this.showMessage(result == EnumErrorResult.Configuration ? "SUL_STRINGID_ERROR_SU_NOT_INSTALLED" : "IDS_STRINGID_ERROR_CONTENTS02",
                    EnumMessageType.Error);
            }
        }

        private DeviceComboBoxItem selectedDevice()
        {
            return (this.DeviceComboBox as ComboBoxControlViewModel<DeviceComboBoxItem>)?.CurrentValue;
        }

        /// <summary>
        /// Shows a message whose OK closes the message window.
        /// </summary>
        private void showMessage(string stringId, EnumMessageType messageType)
        {
            this.MessageWindowViewModel.ShowDialogMessage(
                CurrentResourceLoader.GetString(stringId),
                messageType,
                CurrentResourceLoader.GetString("SUL_STRINGID_OK"),
                () => this.MessageWindowViewModel.WindowCloseAction?.Invoke());
        }

        #endregion
    }
}
