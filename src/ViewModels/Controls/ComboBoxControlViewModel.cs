using System.Collections.ObjectModel;

namespace ScanUtilityLauncher.ViewModels.Controls
{
    /// <summary>
    /// Combo box: its items and the selected one.
    /// </summary>
    public class ComboBoxControlViewModel<T> : ControlViewModelBase
    {
        private T currentValue;

        public ObservableCollection<T> Items { get; set; } = new ObservableCollection<T>();

        public T CurrentValue
        {
            get { return this.currentValue; }
            set { this.SetProperty(ref this.currentValue, value); }
        }
    }
}
