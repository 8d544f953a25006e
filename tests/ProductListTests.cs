/*
 * Tests how MainWindowViewModel fills the product combo box from the devices that TestEnvironment
 * registers. It then checks what the view model does with the selection: the usage counts it
 * sends, the device values it logs and the product it stores on close. Each test builds and
 * disposes its own TestEnvironment and gets view models from env.CreateMainWindowViewModel, which
 * has already run Initialize, as the filled DeviceComboBox shows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using ScanUtilityLauncher.Constants;
using ScanUtilityLauncher.Models;
using ScanUtilityLauncher.ViewModels.Commons;
using ScanUtilityLauncher.ViewModels.Controls;
using Xunit;

namespace ScanUtilityLauncher.Tests
{
    /// <summary>
    /// The product list on the stand-in driver: enumeration, selection and the stored product.
    /// </summary>
    public class ProductListTests
    {
        /// <summary>
        /// Registers the two devices out of name order, so a sorted list must put Scanner A first.
        /// Scanner B's three button entries let the tests check both the hiding and the ordering of
        /// function buttons.
        /// </summary>
        private static void addDevices(TestEnvironment env)
        {
            env.AddDevice(true, "ijkey", "Scanner B", "327744=4620", "327714=5101", "65562=5500", "65559=2024",
                "65560=5050", "131091=devname", "131092=mantype", "button=10,4000", "button=3,4001", "button=7,4002");
            env.AddDevice(false, "epkey", "Scanner A", "327744=4622", "button=5,4000");
        }

        /// <summary>
        /// DeviceComboBox is typed as the base class; a successful Initialize stores a
        /// ComboBoxControlViewModel&lt;DeviceComboBoxItem&gt; there, and after a failed one it is
        /// null.
        /// </summary>
        private static ComboBoxControlViewModel<DeviceComboBoxItem> comboBox(ViewModels.MainWindowViewModel viewModel)
        {
            return (ComboBoxControlViewModel<DeviceComboBoxItem>)viewModel.DeviceComboBox;
        }

        [Fact]
        public void InitializeListsTheDriversScannersInNameOrder()
        {
            using (var env = new TestEnvironment())
            {
                addDevices(env);

                var devices = comboBox(env.CreateMainWindowViewModel());

                // Scanner A comes first although it was added second.
                Assert.Equal(new[] { "Scanner A", "Scanner B" }, devices.Items.Select(item => item.DisplayName));
                Assert.Equal(new[] { 4622, 4620 }, devices.Items.Select(item => item.DeviceType));
                // Each caddis path is the device's key under env.Root, with .lld or .ui appended.
                Assert.Equal(Path.Combine(env.Root, "epkey.lld"), devices.Items[0].LLDCaddisFilePath);
                Assert.Equal(Path.Combine(env.Root, "ijkey.ui"), devices.Items[1].UICaddisFilePath);
                // No product is stored yet, so Initialize falls back to the first item.
                Assert.Same(devices.Items[0], devices.CurrentValue);
                // A hidden message window means Initialize reported no error.
                Assert.False(env.MessageWindow.IsVisible);

                var deviceList = new List<DeviceInfo>();
                // A second model reads the driver again so the raw ButtonInfo can be checked;
                // deviceList[1] is Scanner B because GetDevices returns the same name order.
                Assert.Equal(EnumErrorResult.None, new ScanUtilityModel(TestEnvironment.AppName).GetDevices(deviceList));
                Assert.Equal(new Dictionary<int, bool> { { 10, true }, { 3, false }, { 7, true } }, deviceList[1].ButtonInfo);
                // Only buttons marked true become function buttons, here 10 and 7 but not 3. They
                // are ordered by their int key, so 7 comes before 10, although as strings "10"
                // would sort first.
                Assert.Equal(new[] { "7", "10" }, devices.Items[1].FunctionButtons.Select(button => button.DisplayName));
            }
        }

        [Fact]
        public void NoScannerHidesTheWindowAndShowsTheError()
        {
            using (var env = new TestEnvironment())
            {
                var deviceList = new List<DeviceInfo>();
                // With no device registered, the driver reports NotInstalled, which Initialize
                // maps to the no-scanner message rather than the general error.
                Assert.Equal(EnumErrorResult.NotInstalled, new ScanUtilityModel(TestEnvironment.AppName).GetDevices(deviceList));

                var viewModel = env.CreateMainWindowViewModel();

                Assert.False(viewModel.IsVisible);
                Assert.True(env.MessageWindow.IsVisible);
                Assert.Equal(CurrentResourceLoader.GetString("SUL_STRINGID_ERROR_NO_SCANNER"), env.MessageWindow.Message);
                var closed = false;
                // Assigned after the message was shown; the OK action reads WindowCloseAction only
                // when it runs, so this later assignment still takes effect.
                env.MessageWindow.WindowCloseAction = () => closed = true;
                env.MessageWindow.OkCommand.Execute(null);
                Assert.True(closed);
            }
        }

        [Fact]
        public void SelectionSendsTheUsageCountsAndClearsThem()
        {
            using (var env = new TestEnvironment())
            {
                addDevices(env);
                var viewModel = env.CreateMainWindowViewModel();
                var devices = comboBox(viewModel);
                // Selects Scanner B, so both sends below name it.
                devices.CurrentValue = devices.Items[1];

                viewModel.selectionChangedALMDataUpdate();
                viewModel.changeLanguageALMCount();

                // The first pair comes from the selection and carries the boot count that
                // Initialize added. The second comes from the language change, and its boot count
                // is back to 0, so each send clears the counts it sent.
                Assert.Equal("InitializeALM device=Scanner B app=SULA length=4 version=2,1,0\nSetSULAALMCount 1001=1 1002=0 1003=0\n"
                    + "InitializeALM device=Scanner B app=SULA length=4 version=2,1,0\nSetSULAALMCount 1001=0 1002=0 1003=1\n",
                    env.ReadLog(env.AlmLogPath));
            }
        }

        [Fact]
        public void EPDeviceSendsTheUsageCountsOnlyWhileItsFlagIsSet()
        {
            using (var env = new TestEnvironment())
            {
                addDevices(env);
                // Scanner A is selected as the first item, and while the flag is 0 its selection
                // sends nothing.
                env.SetEPAlmFlag(0);
                env.CreateMainWindowViewModel().selectionChangedALMDataUpdate();
                Assert.Equal(string.Empty, env.ReadLog(env.AlmLogPath));

                env.SetEPAlmFlag(1);
                // A fresh view model counts its own boot, and the log was empty before, so it
                // holds exactly one pair with 1001=1.
                env.CreateMainWindowViewModel().selectionChangedALMDataUpdate();
                Assert.Equal("InitializeALM device=Scanner A app=SULA length=4 version=2,1,0\nSetSULAALMCount 1001=1 1002=0 1003=0\n",
                    env.ReadLog(env.AlmLogPath));
            }
        }

        [Fact]
        public void WritePEDevTYPInfoLogsTheSelectedDevicesValues()
        {
            using (var env = new TestEnvironment())
            {
                addDevices(env);
                var viewModel = env.CreateMainWindowViewModel();
                comboBox(viewModel).CurrentValue = comboBox(viewModel).Items[1];
                // The listener is added around this single call and removed in finally, so it
                // gathers only this call's output and does not stay registered for other tests.
                var listener = new CapturingListener();
                Trace.Listeners.Add(listener);
                try
                {
                    viewModel.WritePEDevTYPInfo();
                }
                finally
                {
                    Trace.Listeners.Remove(listener);
                }

                // The logger names the caller from a Windows source path; built here that name is
                // the checkout's path, so only the member name and the values are checked.
                Assert.Contains(".WritePEDevTYPInfo, ", listener.Text.ToString());
                // These are the values that addDevices gave Scanner B.
                Assert.Contains("] DeviceName=Scanner B, DeviceType=4620, Soho=5101, Lfp=5500, LLDYear=2024, WebManual=5050, "
                    + "ManualInstall=4730, WebManualDev=devname, WebManualTyp=mantype", listener.Text.ToString());
            }
        }

        [Fact]
        public void ClosingStoresTheSelectedDeviceForTheNextStart()
        {
            using (var env = new TestEnvironment())
            {
                addDevices(env);
                var viewModel = env.CreateMainWindowViewModel();
                comboBox(viewModel).CurrentValue = comboBox(viewModel).Items[1];

                // OnClosed stores Scanner B's name; the next view model's Initialize finds that
                // name among the items and selects it instead of the first.
                viewModel.OnClosed(null, EventArgs.Empty);

                Assert.Equal("Scanner B", comboBox(env.CreateMainWindowViewModel()).CurrentValue.DisplayName);
            }
        }

        /// <summary>
        /// Collects everything written through Trace while it is registered; Write and WriteLine
        /// are the two members a TraceListener must override.
        /// </summary>
        private sealed class CapturingListener : TraceListener
        {
            public StringBuilder Text { get; } = new StringBuilder();

            public override void Write(string message)
            {
                this.Text.Append(message);
            }

            public override void WriteLine(string message)
            {
                this.Text.AppendLine(message);
            }
        }
    }
}
