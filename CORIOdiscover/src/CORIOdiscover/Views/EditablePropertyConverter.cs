using System;
using System.Globalization;
using System.Windows.Data;
using CORIOdiscover.ViewModels;

namespace CORIOdiscover.Views
{
    /// <summary>
    /// Whether the EditableProperty flags hold the one that the parameter names: a timing view
    /// model's EditableProperties tell which fields of the resolution may be edited.
    /// </summary>
    public class EditablePropertyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is EditableProperty editable && editable.HasFlag((EditableProperty)Enum.Parse(typeof(EditableProperty), (string)parameter));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
