/*
 * Hosts the launcher's main window. The constructor either runs an uninstall and closes at once,
 * or sets up culture, flow direction, a shared message window and the view model's sub-window
 * events. Once loaded, a visible view model gets a separator and an About item appended to the
 * system menu, and a window hook catches that item to open the About dialog modally. A language
 * change confirmed in that dialog is reported back to the view model, and device selection changes
 * are forwarded to it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using ScanUtilityLauncher.Constants;
using ScanUtilityLauncher.Localization;
using ScanUtilityLauncher.Loggers;
using ScanUtilityLauncher.ViewModels;
using ScanUtilityLauncher.ViewModels.Controls;
using ScanUtilityLauncher.ViewModels.Commons;

namespace ScanUtilityLauncher.Views
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Constants

        private readonly int MF_BYPOSITION = 0x400;
        private readonly int MF_SEPARATOR = 0x800;
        /// <summary>
        /// Shared id: InsertMenu gives it to the About item and WndProc compares the system
        /// command's wParam against it.
        /// </summary>
        private readonly IntPtr ABOUT_MENU_ITEM_ID = new IntPtr(1000);
        private readonly int WM_SYSCOMMAND = 0x0112;
        #endregion

        #region Local variables

        private MessageWindow _messageWindow;
        private SubWindow _subWindow;
        private LocalizationInfo _localizationInfo;

        #endregion

        /// <summary>
        /// Initializes a new instance of the MainWindow class.
        /// </summary>
        public MainWindow(string[] startupOption)
        {
            //Set paramater.
            var viewModel = new MainWindowViewModel(startupOption[0]);

            // In case of uninstallation, The window will not be displayed.
            if ("uninstall".Equals(startupOption[1]))
            {
                // Needs at least two startup options; the second selects uninstall, which runs
                // before InitializeComponent so no UI, culture or message window is set up.
                viewModel.Uninstall();
                this.Close();
                return;
            }
            this.InitializeComponent();

            // Runs before LocalizationInfo reads the UI language and sets the static Arabic flag.
            CurrentResourceLoader.InitializeCultureInfo();

            this._localizationInfo = new LocalizationInfo();

            // Create sub window.
            this._messageWindow = new MessageWindow();
            var msgViewModel = new ViewModels.MessageWindowViewModel();
            // While the message window has an owner, closing through this action becomes a hide,
            // so the one instance can be shown again.
            msgViewModel.WindowCloseAction = new System.Action(this._messageWindow.Close);
            this._messageWindow.DataContext = msgViewModel;

            // Set message window view model.
            viewModel.MessageWindowViewModel = msgViewModel;

            // Initialize.
            viewModel.Initialize();

            this.DataContext = viewModel;
            
            this.Closed += viewModel.OnClosed;
            viewModel.ShowSubWindowEvent += new EventHandler(this.showSubWindow);
            viewModel.CloseSubWindowEvent += new EventHandler(this.closeSubWindow);
            // Closing the message window also closes any open sub window, through the same handler
            // the view model's close event uses.
            this._messageWindow.Closing += new System.ComponentModel.CancelEventHandler(this.closeSubWindow);
            this.PreviewKeyDown += new KeyEventHandler(keyDown);
            // Applied to the main window and the message window here; the About dialog receives it
            // in WndProc.
            this.FlowDirection = this._localizationInfo.PageFlowDirection;
            this._messageWindow.FlowDirection = this._localizationInfo.PageFlowDirection;
        }

        /// <summary>
        /// "MainWindow" loaded event.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as MainWindowViewModel;
            // A hidden view model makes the window close right after loading instead of staying
            // open.
            if (viewModel != null && viewModel.IsVisible)
            {
                // Set owner view.
                this._messageWindow.Owner = this;
                this.updateContextMenu(viewModel.AboutDialogMenu);

            }
            else
            {
                this.Close();
            }
        }

        private void updateContextMenu(string aboutDialogMenu)
        {
            try
            {
                // The handle is valid here because Loaded comes after the native window exists.
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                HwndSource source = HwndSource.FromHwnd(hwnd);
                IntPtr hMenu = NativeMethods.GetSystemMenu(hwnd, false);
                // Position -1 with MF_BYPOSITION appends at the end, so the separator and then the
                // About item follow the existing system menu entries.
                NativeMethods.InsertMenu(hMenu, -1, MF_BYPOSITION | MF_SEPARATOR, IntPtr.Zero, string.Empty);
                NativeMethods.InsertMenu(hMenu, -1, MF_BYPOSITION, ABOUT_MENU_ITEM_ID, aboutDialogMenu);
                source.AddHook(new HwndSourceHook(WndProc));
            }
            catch(Exception ex)
            {
                // Any failure is logged and the window keeps working without the About item.
                Logger.WriteError(ex);
            }
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            try
            {
                // Only a system command carrying the About id is handled; every other message
                // returns zero with handled left false, so WPF processes it as usual.
                if (msg == WM_SYSCOMMAND)
                {
                    if (wparam == ABOUT_MENU_ITEM_ID)
                    {
                        //AboutWindow.
                        var dialogContents = new AboutWindow()
                        {
                            FlowDirection = this._localizationInfo.PageFlowDirection,
                            Owner = this
                        };
                        // Copies the dialog's flow direction to its message window before showing.
                        dialogContents.Initialize();
                        // Blocks until the dialog closes, so the language-change flag read next is
                        // final.
                        dialogContents.ShowDialog();

                        var viewModel = this.DataContext as MainWindowViewModel;                        
                        if (dialogContents.GetLanguageChange())
                        {
                            // Both calls run only when OK was pressed with a selection different
                            // from the one shown at opening.
                            viewModel.changeLanguageALMCount();
                            viewModel.LanguageChangedMessage();
                        }
                        handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.WriteError(ex);
            }

            return IntPtr.Zero;
        }

        //Open SubWindow.
        private void showSubWindow(object sender, EventArgs e)
        {
            // A new SubWindow is created for each event and shown modally, so this handler blocks
            // until it closes; the field keeps the latest one for closeSubWindow.
            this._subWindow = new SubWindow();
            this._subWindow.ShowDialog();
        }

        //Close SubWindow.
        private void closeSubWindow(object sender, EventArgs e)
        {
            if (this._subWindow != null)
            {
                // Invoke marshals the close onto this window's UI thread, whichever thread raised
                // the event.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    this._subWindow.Close();
                }));
            }
        }

        private void keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void DeviceSelectComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var viewModel = this.DataContext as MainWindowViewModel;

            //Outputs device information
            int currentDevType = (viewModel.DeviceComboBox as ComboBoxControlViewModel<DeviceComboBoxItem>).CurrentValue.DeviceType;
            // The device type comes from the selected combo item; only the MFP and SFS types write
            // extra device info, while the data update below runs for every selection.
            if (UicDefinitions.SU_DEVICE_TYPE_MFP.Equals(currentDevType) || UicDefinitions.SU_DEVICE_TYPE_SFS.Equals(currentDevType))
            {
                viewModel.WritePEDevTYPInfo();
            }

            viewModel.selectionChangedALMDataUpdate();
        }

        /// <summary>
        /// Win32 imports for reading the window's system menu and inserting items; InsertMenu takes
        /// Unicode strings so localized menu text is kept.
        /// </summary>
        private class NativeMethods
        {
            [System.Runtime.InteropServices.DllImport("user32.dll")]
            internal static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

            [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            internal static extern bool InsertMenu(IntPtr hMenu, int wPosition, int wFlags, IntPtr wIDNewItem, string lpNewItem);
        }
    }
}
