using System.ComponentModel;
using System.Windows;
using CORIOdiscover.ViewModels;

namespace CORIOmaster.WPF.Views.Getting_Started
{
    /// <summary>
    /// Interaction logic for UpdateDevice.xaml
    /// </summary>
    public partial class UpdateDevice : CommonWindow
    {

        public UpdateDevice()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            RemoveCloseButton();
            // Focus starts in the user name box so the user can type at once.
            UserName_TextBox.Focus();
        }

        protected void ButtonCloseOnClick(object sender, RoutedEventArgs e)
        {
            var context = this.DataContext as UpdateDeviceViewModel;

            // Expects an UpdateDeviceViewModel DataContext. If it refuses, the window stays open.
            if (context.CanCloseWindow())
            {
                DialogResult = true;
            }
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            // A password box cannot be bound, so it hands its password on as it changes.
            ((UpdateDeviceViewModel)DataContext).UserPassword = UserPassword_Box.Password;
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {

        }
    }
}
