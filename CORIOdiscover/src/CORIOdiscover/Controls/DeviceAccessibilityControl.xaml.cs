using CORIOmaster.Core.Device;
using System.Windows;
using System.Windows.Controls;

namespace CORIOdiscover.Controls
{
    /// <summary>
    /// Interaction logic for DeviceAccessibilityControl.xaml
    /// </summary>
    public partial class DeviceAccessibilityControl : UserControl
    {
        /// <summary>
        /// Identifies the State dependency property.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register("State",
                typeof(AccessibilityStates), typeof(DeviceAccessibilityControl),
                new PropertyMetadata(AccessibilityStates.Verifying, OnStateChanged));

        /// <summary>
        /// Gets or sets the State.
        /// </summary>
        /// <value>The State.</value>
        public AccessibilityStates State
        {
            get => (AccessibilityStates)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }

        /// <summary>
        /// Runs only when the stored value actually changes, so the constructor shows the default
        /// Verifying itself.
        /// </summary>
        static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DeviceAccessibilityControl).UpdateState((AccessibilityStates)e.NewValue);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceAccessibilityControl"/> class.
        /// </summary>
        public DeviceAccessibilityControl()
        {
            InitializeComponent();
            UpdateState(State);
        }

        /// <summary>
        /// Updates the state of the control.
        /// </summary>
        /// <param name="state">The state.</param>
        public void UpdateState(AccessibilityStates state)
        {
            // Setting the value it already holds raises no change, so calling this from
            // OnStateChanged does not re-enter.
            State = state;
            // Each name must match a VisualState x:Name in the XAML; a value with no case leaves
            // the current icon showing.
            switch (state)
            {
                case AccessibilityStates.Verifying:
                    // False jumps straight to the state with no transition animation.
                    VisualStateManager.GoToState(this, "Verifying", false);
                    break;

                case AccessibilityStates.NotAccessible:
                    VisualStateManager.GoToState(this, "NotAccessible", false);
                    break;

                case AccessibilityStates.Accessible:
                    VisualStateManager.GoToState(this, "Accessible", false);
                    break;

                case AccessibilityStates.Indeterminate:
                    VisualStateManager.GoToState(this, "Indeterminate", false);
                    break;
            }
        }
    }
}
