using System.Windows;
using System.Windows.Controls;

namespace CORIOdiscover.Views
{
    /// <summary>
    /// Edits a resolution through an AddEditResolutionViewModel: the timing standard to build it
    /// from, its inputs, the resolution's fields and its errors. OK and Cancel close the window that
    /// holds it with their dialog result.
    /// </summary>
    public partial class AddEditResolutionView : UserControl
    {
        public AddEditResolutionView(bool isCopy, int number, int copyFromNumber, string name)
        {
            InitializeComponent();
            Heading.Text = isCopy
                ? $"Copy resolution {copyFromNumber} ({name}) to custom resolution {number}"
                : $"Edit resolution {number} ({name})";
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).DialogResult = true;
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).DialogResult = false;
        }
    }
}
