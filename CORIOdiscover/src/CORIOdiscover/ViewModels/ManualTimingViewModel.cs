/*
 * View model for a user-defined resolution: every property is editable, and applying the timing
 * has no effect.
 */
using CORIOmaster.Core.Device;

namespace CORIOdiscover.ViewModels
{
    public class ManualTimingViewModel : TimingViewModel
    {
        public ManualTimingViewModel(Resolution r) : base(r, "Manually create a custom resolution")
        {
            EditableProperties = EditableProperty.All;
        }

        protected override void OnApplyTiming()
        {
 
        }
    }
}
