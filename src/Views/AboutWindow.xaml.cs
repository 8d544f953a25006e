using System;
using System.Windows;
using System.Windows.Input;

namespace ScanUtilityLauncher.Views
{
    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : Window
    {
        private MessageWindow _messageWindow;
        private bool _languageChange = false;

        public AboutWindow()
        {
            this.InitializeComponent();

            // Create sub window.
            this._messageWindow = new MessageWindow();
            var msgViewModel = new ViewModels.MessageWindowViewModel();
            // The message window is closed through the view model's action, so the view model can
            // dismiss it without holding a reference to the window.
            msgViewModel.WindowCloseAction = new System.Action(this._messageWindow.Close);
            this._messageWindow.DataContext = msgViewModel;

            var viewModel = new ViewModels.AboutWindowViewModel();
            viewModel.MessageWindowViewModel = msgViewModel;
            // Initialize must run before DataContext is set; it may set IsVisible to false when no
            // languages are found, which the Loaded handler then uses to close the dialog.
            viewModel.Initialize();
            this.DataContext = viewModel;
            this.PreviewKeyDown += new KeyEventHandler(keyDown);
        }

        /// <summary>
        /// Initialize this dialog
        /// </summary>
        public void Initialize()
        {
            // Call after the caller has set FlowDirection, so the message window follows the same
            // right-to-left or left-to-right layout.
            this._messageWindow.FlowDirection = this.FlowDirection;
        }

        public bool GetLanguageChange()
        {
            return _languageChange;
        }

        /// <summary>
        /// "AboutWindow" loaded event.
        /// </summary>
        private void AboutWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as ViewModels.AboutWindowViewModel;
            if (viewModel != null && viewModel.IsVisible)
            {
                // Owner is set only once this window is loaded, because a window cannot own
                // another before it has been shown.
                this._messageWindow.Owner = this;
            }
            else
            {
                // The error message outlives this dialog: this dialog's owner owns it, so it is
                // hidden on OK and closed with that owner instead of keeping the application open.
                this._messageWindow.Owner = this.Owner;
                this.Close();
            }
        }

        /// <summary>
        /// "OkButton" Clicked event.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as ViewModels.AboutWindowViewModel;

            // Settings language.
            if(viewModel != null && viewModel.IsVisible)
            {
                viewModel.SaveSelectedLanguage();
                // Reference comparison against the item selected when the dialog opened; choosing
                // another item, even one with equal content, counts as a change.
                if(viewModel.OpenedCurrentComboValue != LanguageSelectComboBox.SelectedValue)
                {
                    // Read by the owner through GetLanguageChange after ShowDialog returns.
                    this._languageChange = true;
                }
            }

            this.Close();
        }

        /// <summary>
        /// "CancelButton" Clicked event.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void keyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
