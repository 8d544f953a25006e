/*
 * Tests the path from a button's command, through MainWindowViewModel's start logic, to the scan
 * utility program, whose appended command line in env.ScanUtilityLogPath shows how it was started.
 * Shown counts ShowSubWindowEvent, which is raised on the calling thread right after a successful
 * start. Closed is set by CloseSubWindowEvent, which arrives from another thread when the program
 * exits, so tests wait on it with a time limit before reading the log.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using ScanUtilityLauncher.ViewModels;
using ScanUtilityLauncher.ViewModels.Commons;
using ScanUtilityLauncher.ViewModels.Controls;
using Xunit;

namespace ScanUtilityLauncher.Tests
{
    /// <summary>
    /// The settings and function buttons start the stand-in scan utility.
    /// </summary>
    public class ScanUtilityStartTests
    {
        private sealed class SubWindowEvents
        {
            public int Shown;
            /// <summary>
            /// A ManualResetEvent stays set until Reset, so an exit that happens before WaitOne is
            /// not missed.
            /// </summary>
            public readonly ManualResetEvent Closed = new ManualResetEvent(false);

            public SubWindowEvents(MainWindowViewModel viewModel)
            {
                viewModel.ShowSubWindowEvent += (sender, e) => this.Shown++;
                viewModel.CloseSubWindowEvent += (sender, e) => this.Closed.Set();
            }
        }

        private static MainWindowViewModel initialize(TestEnvironment env)
        {
            // Each device has one visible button, which lets the tests below use
            // FunctionButtons.Single().
            env.AddDevice(true, "ijkey", "Scanner B", "327744=4620", "button=7,4000");
            env.AddDevice(false, "epkey", "Scanner A", "327744=4622", "button=5,4000");
            return env.CreateMainWindowViewModel();
        }

        private static DeviceComboBoxItem device(MainWindowViewModel viewModel, int index)
        {
            var comboBox = (ComboBoxControlViewModel<DeviceComboBoxItem>)viewModel.DeviceComboBox;
            // Setting CurrentValue is what makes the settings command act on this device.
            comboBox.CurrentValue = comboBox.Items[index];
            return comboBox.CurrentValue;
        }

        [Fact]
        public void SettingsStartsThePreferencesAndTheSubWindowFollowsTheProgram()
        {
            using (var env = new TestEnvironment())
            {
                var viewModel = initialize(env);
                var events = new SubWindowEvents(viewModel);
                device(viewModel, 1);

                // The settings command passes the selected device, Scanner B, to
                // ShowPreferencesDialog.
                viewModel.SettingsCommand.Execute(null);

                Assert.Equal(1, events.Shown);
                Assert.True(events.Closed.WaitOne(TimeSpan.FromSeconds(30)));
                // -o=Preferences stands where a function button passes its -s= scan mode.
                Assert.EndsWith("ScanUtility.exe -f=SULA -o=Preferences \"-d=Scanner B\"\n", env.ReadLog(env.ScanUtilityLogPath));
            }
        }

        [Fact]
        public void FunctionButtonsScanInTheirModeWithTheAppNameForIJOnly()
        {
            using (var env = new TestEnvironment())
            {
                var viewModel = initialize(env);
                var events = new SubWindowEvents(viewModel);

                // Each press waits for the program to exit before the next one, so the log lines
                // come in press order and the second press does not find the first program still
                // running.
                device(viewModel, 1).FunctionButtons.Single().Command.Execute(null);
                Assert.True(events.Closed.WaitOne(TimeSpan.FromSeconds(30)));
                // Reset so that the second wait sees only the second program's exit.
                events.Closed.Reset();
                device(viewModel, 0).FunctionButtons.Single().Command.Execute(null);
                Assert.True(events.Closed.WaitOne(TimeSpan.FromSeconds(30)));

                Assert.Equal(2, events.Shown);
                var lines = env.ReadLog(env.ScanUtilityLogPath).Split('\n');
                Assert.EndsWith("ScanUtility.exe -f=SULA -s=7 \"-d=Scanner B\"", lines[0]);
                // Only Scanner B's line carries -f=SULA; both lines pass the button's key as -s=
                // and the product name as -d=.
                Assert.EndsWith("ScanUtility.exe -s=5 \"-d=Scanner A\"", lines[1]);
            }
        }

        [Fact]
        public void BusyScanUtilityStartsNothing()
        {
            using (var env = new TestEnvironment())
            using (var taken = new ManualResetEvent(false))
            using (var release = new ManualResetEvent(false))
            {
                var viewModel = initialize(env);
                var events = new SubWindowEvents(viewModel);
                // A Mutex can be released only by the thread that owns it, so a separate thread
                // takes it, signals taken, and holds it until release is set.
                var holder = new Thread(() =>
                {
                    // While this named mutex is held, the launcher reports the scan utility busy.
                    using (var mutex = new Mutex(true, "jp.co.selnevel.scangear.scanutility.mutexByCat1"))
                    {
                        taken.Set();
                        release.WaitOne();
                        mutex.ReleaseMutex();
                    }
                });
                holder.Start();
                // Execute must run only once the mutex is held.
                taken.WaitOne();
                try
                {
                    viewModel.SettingsCommand.Execute(null);
                }
                finally
                {
                    // Set in finally so the holder thread ends and Join returns even if Execute
                    // throws.
                    release.Set();
                    holder.Join();
                }

                Assert.Equal(0, events.Shown);
                Assert.Equal(CurrentResourceLoader.GetString("SUL_STRINGID_SCANUTILITY_BUSY"), env.MessageWindow.Message);
                // No log file means the program was never started.
                Assert.False(File.Exists(env.ScanUtilityLogPath));
            }
        }

        [Fact]
        public void MissingProgramShowsTheError()
        {
            using (var env = new TestEnvironment())
            {
                var viewModel = initialize(env);
                var events = new SubWindowEvents(viewModel);
                // Points the registered program path at a file that does not exist. The start then
                // fails with Configuration, which the view model maps to the not-installed
                // message.
                env.SetAppPath(TestEnvironment.IJ_FOLDER, Path.Combine(env.Root, "missing.exe"));

                device(viewModel, 1).FunctionButtons.Single().Command.Execute(null);

                Assert.Equal(0, events.Shown);
                Assert.True(env.MessageWindow.IsVisible);
                Assert.Equal(CurrentResourceLoader.GetString("SUL_STRINGID_ERROR_SU_NOT_INSTALLED"), env.MessageWindow.Message);
            }
        }
    }
}
