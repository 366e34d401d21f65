using System.ComponentModel;
using System.Windows;
using CORIOdiscover.ViewModels;
using CORIOmaster.WPF.Controls;
using CORIOmaster.WPF.Styles;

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

        private void OnClosing(object sender, CancelEventArgs e)
        {

        }
    }
}
