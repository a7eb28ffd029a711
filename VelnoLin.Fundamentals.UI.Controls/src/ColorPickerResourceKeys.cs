/*
 * Declares two resource keys; each wraps a fresh object, so a resource matches only through these
 * exact field instances.
 */
using System.Windows;

namespace VelnoLin.Fundamentals.UI.Controls
{
    public static class ColorPickerResourceKeys
    {
        public static readonly ComponentResourceKey ColorPickerBorderStyleKey = new ComponentResourceKey(typeof(ColorPickerResourceKeys), new object());

        public static readonly ComponentResourceKey BooleanToVisibilityHiddenConverter = new ComponentResourceKey(typeof(ColorPickerResourceKeys), new object());
    }
}
