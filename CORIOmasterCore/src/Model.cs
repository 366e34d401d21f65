using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CORIOmaster.Core.Device;

namespace CORIOmaster.Core
{
    /// <summary>
    /// Base of the model objects: raises a change for each property that takes a new value.
    /// Instance holds the application's model, whose Devices list the device manager fills.
    /// </summary>
    public class Model : INotifyPropertyChanged
    {
        public static Model Instance { get; } = new Model();

        private ObservableCollection<CORIODeviceInfo> _devices;

        /// <summary>
        /// Every device found on the network, one per serial number.
        /// </summary>
        public ObservableCollection<CORIODeviceInfo> Devices => _devices ?? (_devices = new ObservableCollection<CORIODeviceInfo>());

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores the value and raises the change; returns false when the value was already held.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
