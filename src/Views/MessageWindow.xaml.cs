using System;
using System.Windows;
using System.Windows.Input;
using ScanUtilityLauncher.ViewModels;

namespace ScanUtilityLauncher.Views
{
    /// <summary>
    /// MessageWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MessageWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the MessageWindow class.
        /// </summary>
        public MessageWindow()
        {
            this.InitializeComponent();
            this.PreviewKeyDown += new KeyEventHandler(keyDown);
        }

        /// <summary>
        /// "MessageWindow" closing event.
        /// </summary>
        private void MessageWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //When the owner is set
            if (this.Owner != null)
            {
                // Do not close the sub window.
                e.Cancel = true;

                // Change visibility, enable.
                var viewModel = this.DataContext as MessageWindowViewModel;
                if (viewModel != null)
                {
                    // Hiding is driven by the view model flags; IsVisibleChanged then calls Hide.
                    viewModel.IsEnabled = false;
                    viewModel.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// "MessageWindow" is visible changed event.
        /// </summary>
        private void MessageWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hide this window when the view model is not visible.
            if ((this.DataContext as MessageWindowViewModel)?.IsVisible == false)
            {
                // Only an explicit false hides the window; a missing view model or a null value
                // falls through to focusing.
                this.Hide();
            }
            else
            {
                // Focus OK button
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // Deferred through the dispatcher because focus cannot move to the button
                    // until the window has finished becoming visible.
                    this.OkButton.Focus();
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
    }
}
