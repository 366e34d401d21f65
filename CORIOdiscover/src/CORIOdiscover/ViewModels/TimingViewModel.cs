/*
 * Base view model that holds a resolution, a fixed display name and a set of editable properties.
 * Assigning either property raises a change notification for bound views. ApplyTiming and SwitchTo
 * are public entry points that call overridable hooks, which are empty by default. The constructor
 * marks nothing editable, and subclasses widen that in their own constructors, which run after it.
 */
using System;
using CORIOmaster.Core.Device;
using CORIOmaster.ViewModels;

namespace CORIOdiscover.ViewModels
{
    public abstract class TimingViewModel : CMViewModelBase
    {
        public String FriendlyName
        {
            get { return _friendlyName; }
        }

        /// <summary>
        /// The "None" initializer is always overwritten by the constructor.
        /// </summary>
        private String _friendlyName = "None";

        public TimingViewModel(Resolution r, String friendlyName)
        {
            _friendlyName = friendlyName;
            Resolution = r;
            EditableProperties = EditableProperty.None;
        }

        public void ApplyTiming()
        {
            OnApplyTiming();
        }

        protected virtual void OnApplyTiming()
        {}

        private Resolution _resolution;
        public Resolution Resolution
        {
            get { return _resolution; }
            set
            {
                _resolution = value;
                // Raised on every assignment, even when the value is unchanged.
                OnPropertyChanged(nameof(Resolution));
            }
        }

        private EditableProperty _editableProperty;
        public EditableProperty EditableProperties
        {
            get { return _editableProperty; }
            set
            {
                _editableProperty = value;
                OnPropertyChanged(nameof(EditableProperties));
            }
        }

        public void SwitchTo()
        {
            OnSwitchTo();
        }

        protected virtual void OnSwitchTo()
        {

        }
    }
}
