using System.Collections.ObjectModel;
using CORIOmaster.Core.Device;
using CORIOmaster.Core.Helpers;

namespace CORIOdiscover.ViewModels
{
    /// <summary>
    /// The main window's model: the devices that discovery finds. It is plain C#, so the console
    /// program uses it too.
    /// </summary>
    public class MainViewModel
    {
        public Logger Logger { get; set; }

        public ObservableCollection<CORIODeviceInfo> DeviceCollection => CORIOmaster.Core.Model.Instance.Devices;
    }
}
