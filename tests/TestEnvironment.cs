using System;
using System.IO;
using Microsoft.Win32;
using ScanUtilityLauncher.ViewModels;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ScanUtilityLauncher.Tests
{
    /// <summary>
    /// A temp folder made the current directory and the user's settings folder, the stand-in
    /// driver's files and the registry keys of its devices; all removed on Dispose.
    /// </summary>
    public sealed class TestEnvironment : IDisposable
    {
        public const string AppName = "SULA";
        public const string IJ_FOLDER = @"Selnevel\IJ Scan Utility";
        public const string EP_FOLDER = @"Selnevel\MF Scan Utility 2";
        private const string IJ_DEVICES_KEY = @"SOFTWARE\Selnevel\ScanGear\Devices\";
        private const string EP_DEVICES_KEY = @"SOFTWARE\Selnevel\SateraMFP1\ScanGear\11.3\Devices\";

        /// <summary>
        /// stubs/bin, where stubs/build.sh puts the built stand-ins.
        /// </summary>
        public static readonly string StubDirectory =
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs", "bin"));

        private readonly string previousDirectory = Directory.GetCurrentDirectory();

        public TestEnvironment()
        {
            this.Root = Path.Combine(Path.GetTempPath(), "sul-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(this.Root, "config"));
            Directory.SetCurrentDirectory(this.Root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(this.Root, "config"));
            Environment.SetEnvironmentVariable("ISE_STUB_DEVICES", Path.Combine(this.Root, "devices.txt"));
            Environment.SetEnvironmentVariable("UIC_STUB_ALM_LOG", this.AlmLogPath);
            Environment.SetEnvironmentVariable("SCANUTILITY_STUB_LOG", this.ScanUtilityLogPath);
            File.WriteAllText("devices.txt", string.Empty);
        }

        public string Root { get; }

        public string AlmLogPath => Path.Combine(this.Root, "alm.log");

        public string ScanUtilityLogPath => Path.Combine(this.Root, "scanutility.log");

        public MessageWindowViewModel MessageWindow { get; } = new MessageWindowViewModel();

        /// <summary>
        /// Registers a device of the IJ or the EP scan utility, reported by the driver, with its
        /// LLD caddis file holding the given lines; both scan utilities are the stand-in program.
        /// The UIC stand-in goes where the model loads it from, relative to the current directory.
        /// </summary>
        public void AddDevice(bool ij, string key, string name, params string[] lldLines)
        {
            string folder = (ij ? IJ_FOLDER : EP_FOLDER).Replace('\\', '/');
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(StubDirectory, "UIC.dll"), Path.Combine(folder, "UIC.dll"), true);
            File.WriteAllText(key + ".ui", string.Empty);
            File.WriteAllLines(key + ".lld", lldLines);
            File.AppendAllText("devices.txt", name + "\n");
            using (var regKey = Registry.LocalMachine.CreateSubKey((ij ? IJ_DEVICES_KEY : EP_DEVICES_KEY) + key))
            {
                regKey.SetValue("ProductName", name);
                // Full paths: the model joins them to the system and program folders, which are
                // empty under Mono.
                regKey.SetValue("CaddisLLDPath", Path.Combine(this.Root, key + ".lld"));
                regKey.SetValue("CaddisUIPath", Path.Combine(this.Root, key + ".ui"));
            }

            this.SetAppPath(IJ_FOLDER, Path.Combine(StubDirectory, "ScanUtility.exe"));
            this.SetAppPath(EP_FOLDER, Path.Combine(StubDirectory, "ScanUtility.exe"));
        }

        public void SetAppPath(string folder, string path)
        {
            using (var regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\" + folder))
            {
                regKey.SetValue("AppPath", path);
            }
        }

        public void SetEPAlmFlag(int value)
        {
            using (var regKey = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\" + EP_FOLDER))
            {
                regKey.SetValue("ALM", value);
            }
        }

        /// <summary>
        /// The main window's view model, joined as MainWindow joins it, and initialized.
        /// </summary>
        public MainWindowViewModel CreateMainWindowViewModel()
        {
            var viewModel = new MainWindowViewModel(AppName) { MessageWindowViewModel = this.MessageWindow };
            viewModel.Initialize();
            return viewModel;
        }

        public string ReadLog(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(this.previousDirectory);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Selnevel", false);
            Directory.Delete(this.Root, true);
        }
    }
}
