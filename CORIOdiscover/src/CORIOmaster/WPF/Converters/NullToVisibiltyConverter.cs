/*
 * Maps a bound value to Visibility for WPF bindings: null collapses the element and any other
 * value shows it.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace CORIOmaster.WPF.Converters
{
   public class NullToVisibiltyConverter : IValueConverter
   {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         if (value == null)
         {
            return Visibility.Collapsed;
         }
         else
         {
            return Visibility.Visible;
         }
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // Throwing here means the converter only works in one-way bindings.
         throw new NotSupportedException();
      }
   }
}
