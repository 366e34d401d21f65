using System.Windows;
using System.Windows.Controls;

namespace CORIOdiscover.Views
{
    /// <summary>
    /// Picks the custom slot to copy a resolution to (CopySelectViewModel); the copy button closes
    /// the window that holds it with a true dialog result.
    /// </summary>
    public partial class CopySelectView : UserControl
    {
        public CopySelectView()
        {
            InitializeComponent();
        }

        private void OnCopy(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).DialogResult = false;
        }
    }
}
