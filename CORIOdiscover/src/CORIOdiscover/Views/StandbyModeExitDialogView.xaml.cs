using System.Windows;

namespace CORIOdiscover.Views
{
    /// <summary>
    /// Asks whether to go on with the update of a device in standby, and whether it goes back to
    /// standby afterwards (StandbyModeExitDialogViewModel.StandbyAfterUpdate).
    /// </summary>
    public partial class StandbyModeExitDialogView : Window
    {
        public StandbyModeExitDialogView()
        {
            InitializeComponent();
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
