using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ScanUtilityLauncher.ViewModels.Commons
{
    /// <summary>
    /// Base of the view models: change notice and the visible and enabled states.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        private bool isVisible = true;
        private bool isEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsVisible
        {
            get { return this.isVisible; }
            set { this.SetProperty(ref this.isVisible, value); }
        }

        public bool IsEnabled
        {
            get { return this.isEnabled; }
            set { this.SetProperty(ref this.isEnabled, value); }
        }

        /// <summary>
        /// Sets the field and raises PropertyChanged for the calling property.
        /// </summary>
        protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
