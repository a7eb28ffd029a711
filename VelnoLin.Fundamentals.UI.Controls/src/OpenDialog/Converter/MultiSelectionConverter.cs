/*
 * Turns a bound boolean into a SelectionMode, so a flag can switch a list box between single and
 * multiple selection; it works one way only.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace VelnoLin.Fundamentals.UI.Controls.OpenDialog.Converter
{
    public class MultiSelectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // true gives Multiple and false gives Single; null or non-boolean input reaches the
            // Single fallback.
            if (value is bool booleanValue) { return booleanValue ? SelectionMode.Multiple : SelectionMode.Single; }

            // This will ensure that the list box defaults to single selection mode if everything goes wrong
            return SelectionMode.Single;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
