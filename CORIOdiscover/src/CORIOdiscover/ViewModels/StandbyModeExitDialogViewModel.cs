/*
 * Holds the single choice made in the standby exit dialog, StandbyAfterUpdate, which starts out
 * false.
 */
using System.ComponentModel;
using CORIOdiscover.Helpers;
using CORIOmaster.Core.Device;
using CORIOmaster.ViewModels;
using CORIOmaster.ViewModels.Commanding;

namespace CORIOdiscover.ViewModels
{
    public class StandbyModeExitDialogViewModel : CMViewModelBase, INotifyDataErrorInfo
    {
        public StandbyModeExitDialogViewModel() : base()
        {
        }


        private bool _standbyAfterUpdate;

        public bool StandbyAfterUpdate
        {
            get { return _standbyAfterUpdate; }
            set
            {
                // Notifies only on a real change, so assigning the current value raises nothing.
                if (_standbyAfterUpdate != value)
                {
                    _standbyAfterUpdate = value;
                    OnPropertyChanged(nameof(StandbyAfterUpdate));
                }
            }
        }
    }
}
