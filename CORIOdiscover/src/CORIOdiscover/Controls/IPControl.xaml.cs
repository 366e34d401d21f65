/*
 * A WPF user control that edits an address through four numeric boxes and exposes it as a string
 * IP dependency property that binds two-way. Text assigned to IP from outside is parsed in
 * OnIPChanged, written back in its normalized form and split into the four boxes. Text that fails
 * to parse is replaced by the previous value. Box edits flow the other way through OnValueChanged,
 * which joins the four values and uses setFromCode to make the callback return early. IsReadOnly
 * is copied onto all four boxes.
 */
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace CORIOdiscover.Controls
{
    /// <summary>
    /// Interaction logic for IPControl.xaml
    /// </summary>
    public partial class IPControl : UserControl
    {
        /// <summary>
        /// Set while a box edit writes IP, so the resulting OnIPChanged call skips re-parsing and
        /// does not write the boxes back while they are being edited.
        /// </summary>
        private bool setFromCode;

        public IPControl()
        {
            InitializeComponent();


            IPAddress ipAddress;
            if(IPAddress.TryParse(IP, out ipAddress))
            {
                IPSection1.Value = ipAddress.GetAddressBytes()[0];
                IPSection2.Value = ipAddress.GetAddressBytes()[1];
                IPSection3.Value = ipAddress.GetAddressBytes()[2];
                IPSection4.Value = ipAddress.GetAddressBytes()[3];
            }

            // Applies the current IsReadOnly once here, because OnReadOnlyChanged runs only when
            // the value changes.
            if (IsReadOnly)
            {
                IPSection1.IsReadOnly = true;
                IPSection2.IsReadOnly = true;
                IPSection3.IsReadOnly = true;
                IPSection4.IsReadOnly = true;
            }
            else
            {
                IPSection1.IsReadOnly = false;
                IPSection2.IsReadOnly = false;
                IPSection3.IsReadOnly = false;
                IPSection4.IsReadOnly = false;
            }

        }

        #region DependencyProperty IP

        public string IP
        {
            get => (string)GetValue(IPProperty);
            set => SetValue(IPProperty, value);
        }

        /// <summary>
        /// Two-way by default, so a bound source receives box edits without Mode=TwoWay in the
        /// binding.
        /// </summary>
        public static readonly DependencyProperty IPProperty =
            DependencyProperty.Register(nameof(IP), typeof(string), typeof(IPControl),
                new FrameworkPropertyMetadata("0.0.0.0", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIPChanged));

        /// <summary>
        /// Keeps IP and the boxes in step for assignments made outside the boxes, rejecting text
        /// that does not parse as an address.
        /// </summary>
        private static void OnIPChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is IPControl target)
            {
                // The flag is set only while a box edit writes IP, so any outside assignment is
                // parsed normally.
                if (target.setFromCode)
                {
                    target.setFromCode = false;
                    return;
                }
                IPAddress ipAddress;
                if(e.NewValue != null && IPAddress.TryParse(e.NewValue.ToString(), out ipAddress))
                {
                    // Setting the normalized text runs this callback again; that run parses the
                    // same address, and then writing an equal string raises no further change.
                    target.IP = ipAddress.ToString();

                    target.IPSection1.Value = ipAddress.GetAddressBytes()[0];
                    target.IPSection2.Value = ipAddress.GetAddressBytes()[1];
                    target.IPSection3.Value = ipAddress.GetAddressBytes()[2];
                    target.IPSection4.Value = ipAddress.GetAddressBytes()[3];
                }
                else
                {
                    // Reverting runs this callback again with the old text. If there is no old
                    // value, the unparsable text stays in IP and the boxes keep their numbers.
                    if (e.OldValue != null)
                        target.IP = (string)e.OldValue;
                }
            }
        }

        #endregion

        #region DependencyProperty IsReadOnly

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(IPControl), new PropertyMetadata(false, OnReadOnlyChanged));

        /// <summary>
        /// Mirrors every later change of IsReadOnly onto the four boxes.
        /// </summary>
        private static void OnReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if(d is IPControl target)
            {
                if ((bool)e.NewValue)
                {
                    target.IPSection1.IsReadOnly = true;
                    target.IPSection2.IsReadOnly = true;
                    target.IPSection3.IsReadOnly = true;
                    target.IPSection4.IsReadOnly = true;
                }
                else
                {
                    target.IPSection1.IsReadOnly = false;
                    target.IPSection2.IsReadOnly = false;
                    target.IPSection3.IsReadOnly = false;
                    target.IPSection4.IsReadOnly = false;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Rebuilds IP from the four boxes after any one of them changes.
        /// </summary>
        private void OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // While a box is empty IP keeps the last whole address, as OnIPChanged does not parse
            // text written here.
            if (IPSection1.Value == null || IPSection2.Value == null || IPSection3.Value == null || IPSection4.Value == null)
                return;
            setFromCode = true;
            IP = IPSection1.Value.ToString() + "." + IPSection2.Value.ToString() + "." + IPSection3.Value.ToString() + "." + IPSection4.Value.ToString();
            // Cleared here too, for an address equal to IP raises no change to clear it
            setFromCode = false;
        }
        #endregion
    }
}
