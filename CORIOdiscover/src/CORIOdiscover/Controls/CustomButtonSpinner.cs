/*
 * Adds two dependency properties to the Xceed ButtonSpinner: a unit label (ValueUnit) and a flag
 * for whether to show it (ShowValueUnit). Both can be set or bound from XAML.
 */
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace CORIOdiscover.Controls
{
    public class CustomButtonSpinner : ButtonSpinner
    {
        /// <summary>
        /// Defaults to true, so the unit shows unless a caller turns it off.
        /// </summary>
        public static readonly DependencyProperty ShowValueUnitProperty = DependencyProperty.Register("ShowValueUnit", typeof(bool), typeof(CustomButtonSpinner), new UIPropertyMetadata(true));
        public bool ShowValueUnit
        {
            get { return (bool)GetValue(ShowValueUnitProperty); }
            set { SetValue(ShowValueUnitProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string rather than null when no unit is set.
        /// </summary>
        public static readonly DependencyProperty ValueUnitProperty = DependencyProperty.Register("ValueUnit", typeof(string), typeof(CustomButtonSpinner), new UIPropertyMetadata(string.Empty));
        public string ValueUnit
        {
            get { return (string)GetValue(ValueUnitProperty); }
            set { SetValue(ValueUnitProperty, value); }
        }
    }
}
