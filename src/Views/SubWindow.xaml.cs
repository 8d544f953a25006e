/*
 * Window shown while the scan utility runs. Its title and text are read once, at construction,
 * from the strings of the UI culture in force then.
 */
using System.Windows;
using ScanUtilityLauncher.ViewModels.Commons;

namespace ScanUtilityLauncher.Views
{
    /// <summary>
    /// Shown modally while the scan utility runs.
    /// </summary>
    public partial class SubWindow : Window
    {
        public SubWindow()
        {
            this.InitializeComponent();
            this.Title = CurrentResourceLoader.GetString("SUL_STRINGID_SCANUTILITY_TITLE");
            this.MessageText.Text = CurrentResourceLoader.GetString("SUL_STRINGID_SCANUTILITY_RUNNING");
        }
    }
}
