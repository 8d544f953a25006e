/*
 * Exercises the per-user settings that ScanUtilityModel keeps under the temp config folder set up
 * by TestEnvironment. One test stores a device with OnClosed, runs Uninstall, and expects the
 * folder gone. The other checks the stored device in three states: empty at first, then the name
 * saved in UICOM.xml, then a hand-written UICOM.DAT record, which is used only after the XML file
 * is deleted.
 */
using System.IO;
using System.Linq;
using System.Text;
using ScanUtilityLauncher.Models;
using ScanUtilityLauncher.ViewModels;
using Xunit;

namespace ScanUtilityLauncher.Tests
{
    /// <summary>
    /// The per-user settings folder: the stored product and the uninstall clean-up.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void UninstallRemovesTheSettingsFolder()
        {
            using (var env = new TestEnvironment())
            {
                var model = new ScanUtilityModel(TestEnvironment.AppName);
                model.SettingCommonUserSettingPath();
                model.OnClosed("Scanner A");
                // Read before Uninstall, because once the file is gone, the Single in settingsFile
                // would throw instead of giving a path.
                string settingsFolder = settingsFile(env).DirectoryName;

                new MainWindowViewModel(TestEnvironment.AppName).Uninstall();

                Assert.False(Directory.Exists(settingsFolder));
            }
        }

        [Fact]
        public void StoredDeviceComesFromTheXmlFileElseFromTheDatRecord()
        {
            using (var env = new TestEnvironment())
            {
                var model = new ScanUtilityModel(TestEnvironment.AppName);
                model.SettingCommonUserSettingPath();
                Assert.Equal(string.Empty, model.GetStoredDevice());

                model.OnClosed("Scanner A");
                Assert.Equal("Scanner A", model.GetStoredDevice());

                // A DAT file of type-length-value records, the device name in the record tagged
                // 458752 after a record of another type; read only when the XML file is absent.
                var datFile = Path.Combine(settingsFile(env).DirectoryName, "UICOM.DAT");
                using (var stream = new FileStream(datFile, FileMode.Create))
                using (var writer = new BinaryWriter(stream))
                {
                    // The first record has tag 1 and length 2, followed by the two bytes of the
                    // short, so the reader must skip it by its length.
                    writer.Write(1);
                    writer.Write(2);
                    writer.Write((short)7);
                    // The 11 UTF-16 characters make 22 bytes, and the assert below expects the
                    // trailing NULs to be gone.
                    byte[] name = Encoding.Unicode.GetBytes("Scanner B\0\0");
                    writer.Write(458752);
                    writer.Write(name.Length);
                    writer.Write(name);
                }

                Assert.Equal("Scanner A", model.GetStoredDevice());
                settingsFile(env).Delete();
                Assert.Equal("Scanner B", model.GetStoredDevice());
            }
        }

        private static FileInfo settingsFile(TestEnvironment env)
        {
            // Single throws unless exactly one UICOM.xml lies anywhere under the config folder.
            return new DirectoryInfo(Path.Combine(env.Root, "config")).GetFiles("UICOM.xml", SearchOption.AllDirectories).Single();
        }
    }
}
