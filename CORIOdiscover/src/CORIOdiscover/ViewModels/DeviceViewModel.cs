/*
 * Holds one device's information as Scaler and the page currently shown for it as Current, and
 * raises a change notification whenever either is replaced.
 */
using CORIOmaster.Core.Device;
using CORIOmaster.ViewModels;
using CORIOmaster.ViewModels.Commanding;


namespace CORIOdiscover.ViewModels
{
    public class DeviceViewModel : CMViewModelBase
    {
        private CORIODeviceInfo _scaler;

        public DeviceViewModel(CORIODeviceInfo scaler) : base()
        {
            Scaler = scaler;
        }

        public CORIODeviceInfo Scaler
        {
            get { return _scaler; }
            set 
            { 
                _scaler = value;
                OnPropertyChanged(nameof(Scaler));
            }
        }

        private DevicePageViewModelBase _current;

        public DevicePageViewModelBase Current
        {
            get { return _current; }
            set { 
                
                // Only stores and notifies; Exit and Enter are not called on the old or the new
                // page here.
                _current = value;
                OnPropertyChanged(nameof(Current));
            }
        }
    }
}
