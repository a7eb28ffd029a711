/*
 * Returns the brush for a tooth region. The binding passes the region together with a
 * FrameworkElement used for resource lookup. The quadrant and tooth number are folded into a key
 * name, with quadrant 2 merged into 1 and 3 into 4 so the left and right halves of each row share
 * brushes. That name is mapped to a SharedResources key, which is then looked up from the element.
 */
using VelnoLin.Fundamentals.UI.Controls.Odontogram.Model;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace VelnoLin.Fundamentals.UI.Controls.Odontogram
{
    public class AnatomicRegionToBrushConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array, or a null or unset value, means the binding isn't ready, so the target
            // keeps its current value; a wrong count returns null.
            if (values == null) { return Binding.DoNothing; }

            if (values.Length != 2) { return null; }

            if (values.Any(value => value == null || value == DependencyProperty.UnsetValue))
            {
                return Binding.DoNothing;
            }

            // values[0] must be the region and values[1] the element to search resources from;
            // otherwise the result is null.
            if (!(values[0] is OdontogramAnatomicRegion region)) { return null; }

            if (!(values[1] is FrameworkElement item)) { return null; }

            int quadrant = region.LogicalName.GetToothQuadrantNumber();
            int toothNumber = region.LogicalName.GetToothNumber();

            // Because resource handle same brushes for opposite quadrants of the image
            if (quadrant == 2) { quadrant = 1; }
            if (quadrant == 3) { quadrant = 4; }

            // Example: quadrant 2, tooth 3 becomes quadrant 1 and the name Tooth13BrushKey;
            // quadrant 3, tooth 6 gives Tooth46BrushKey.
            string brushResourceKeyName = $"Tooth{quadrant}{toothNumber}BrushKey";
            ComponentResourceKey colorResourceKey = null;

            // Only names from quadrants 1 and 4 with tooth numbers 1 to 8 have a case; others
            // leave the key null, such as Tooth-1-1BrushKey for a non-tooth region or a tooth
            // number of 9.
            switch (brushResourceKeyName)
            {
                case "Tooth11BrushKey":
                    colorResourceKey = SharedResources.Tooth11BrushKey;
                    break;
                case "Tooth12BrushKey":
                    colorResourceKey = SharedResources.Tooth12BrushKey;
                    break;
                case "Tooth13BrushKey":
                    colorResourceKey = SharedResources.Tooth13BrushKey;
                    break;
                case "Tooth14BrushKey":
                    colorResourceKey = SharedResources.Tooth14BrushKey;
                    break;
                case "Tooth15BrushKey":
                    colorResourceKey = SharedResources.Tooth15BrushKey;
                    break;
                case "Tooth16BrushKey":
                    colorResourceKey = SharedResources.Tooth16BrushKey;
                    break;
                case "Tooth17BrushKey":
                    colorResourceKey = SharedResources.Tooth17BrushKey;
                    break;
                case "Tooth18BrushKey":
                    colorResourceKey = SharedResources.Tooth18BrushKey;
                    break;

                case "Tooth41BrushKey":
                    colorResourceKey = SharedResources.Tooth41BrushKey;
                    break;
                case "Tooth42BrushKey":
                    colorResourceKey = SharedResources.Tooth42BrushKey;
                    break;
                case "Tooth43BrushKey":
                    colorResourceKey = SharedResources.Tooth43BrushKey;
                    break;
                case "Tooth44BrushKey":
                    colorResourceKey = SharedResources.Tooth44BrushKey;
                    break;
                case "Tooth45BrushKey":
                    colorResourceKey = SharedResources.Tooth45BrushKey;
                    break;
                case "Tooth46BrushKey":
                    colorResourceKey = SharedResources.Tooth46BrushKey;
                    break;
                case "Tooth47BrushKey":
                    colorResourceKey = SharedResources.Tooth47BrushKey;
                    break;
                case "Tooth48BrushKey":
                    colorResourceKey = SharedResources.Tooth48BrushKey;
                    break;
            }

            if (colorResourceKey == null) { return null; }

            // TryFindResource searches up from the element and then the application resources; a
            // missing entry, or one that isn't a Brush, gives null.
            Brush colorResource = item.TryFindResource(colorResourceKey) as Brush;

            return colorResource;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException("Conversion back not supported");
        }

        #endregion //IMultiValueConverter Members
    }
}
