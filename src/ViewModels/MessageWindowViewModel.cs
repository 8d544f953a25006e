/*
 * Holds the one message that the message window shows: its text, its kind, its button caption and
 * the action for OK. ShowDialogMessage replaces all of these, then enables and shows the window.
 * Nothing in this class hides the window again; that is left to WindowCloseAction or to the action
 * passed in.
 */
using System;
using System.Windows.Input;
using ScanUtilityLauncher.ViewModels.Commons;

namespace ScanUtilityLauncher.ViewModels
{
    /// <summary>
    /// Message window: hidden until a message is shown; OK runs the action given with it.
    /// </summary>
    public class MessageWindowViewModel : ViewModelBase
    {
        private string message = string.Empty;
        private string buttonText = string.Empty;
        private EnumMessageType messageType;
        private Action onClick;

        public MessageWindowViewModel()
        {
            // The base class starts visible, so the window stays hidden until the first message.
            this.IsVisible = false;
            // Before the first ShowDialogMessage, onClick is null and OK does nothing. After that,
            // OK runs the action of the most recent message.
            this.OkCommand = new RelayCommand(() => this.onClick?.Invoke());
        }

        /// <summary>
        /// Closes the window; set by the window's owner.
        /// </summary>
        public Action WindowCloseAction { get; set; }

        public string Message
        {
            get { return this.message; }
            private set { this.SetProperty(ref this.message, value); }
        }

        public string ButtonText
        {
            get { return this.buttonText; }
            private set { this.SetProperty(ref this.buttonText, value); }
        }

        public EnumMessageType MessageType
        {
            get { return this.messageType; }
            private set { this.SetProperty(ref this.messageType, value); }
        }

        public ICommand OkCommand { get; }

        public void ShowDialogMessage(string message, EnumMessageType messageType, string buttonText, Action onClick)
        {
            // Stored before the window is made visible, so an OK pressed on the shown message runs
            // this message's action.
            this.onClick = onClick;
            this.Message = message;
            this.MessageType = messageType;
            this.ButtonText = buttonText;
            this.IsEnabled = true;
            this.IsVisible = true;
        }
    }
}
