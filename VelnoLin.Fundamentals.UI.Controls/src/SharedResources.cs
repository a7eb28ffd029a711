/*
 * Keys of the odontogram's theme resources in Themes/Generic.xaml: an item template per chart
 * quadrant and a brush per tooth of quadrants 1 and 4 (the other two quadrants reuse them
 * mirrored). As with the other key classes, each id is a new object, so XAML refers to the fields.
 */
using System.Windows;

namespace VelnoLin.Fundamentals.UI.Controls
{
    /// <summary>
    /// Holds only static keys and no logic. Renaming or removing a field breaks every XAML
    /// reference that names it, because the markup reaches each key through its field name.
    /// </summary>
    public static class SharedResources
    {
        /// <summary>
        /// Passing typeof(SharedResources) points WPF at this assembly, so a lookup of these keys
        /// searches the theme dictionary that the ThemeInfo attribute places in this assembly. Two
        /// ComponentResourceKeys are equal only when both their type and their id are equal, so no
        /// other key instance can match these four template keys.
        /// </summary>
        public static readonly ComponentResourceKey OdontogramLeftTopItemTemplateKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey OdontogramRightTopItemTemplateKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey OdontogramRightBottomItemTemplateKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey OdontogramLeftBottomItemTemplateKey = new ComponentResourceKey(typeof(SharedResources), new object());

        /// <summary>
        /// Brush keys for quadrant 1, one key per tooth from 11 to 18, in tooth order. A new key
        /// finds a brush only after Generic.xaml has an entry keyed by that same field.
        /// </summary>
        public static readonly ComponentResourceKey Tooth11BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth12BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth13BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth14BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth15BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth16BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth17BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth18BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());

        /// <summary>
        /// Brush keys for quadrant 4, from 41 to 48, following the same pattern and carrying the
        /// same need for a matching Generic.xaml entry as the quadrant 1 keys above.
        /// </summary>
        public static readonly ComponentResourceKey Tooth41BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth42BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth43BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth44BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth45BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth46BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth47BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
        public static readonly ComponentResourceKey Tooth48BrushKey = new ComponentResourceKey(typeof(SharedResources), new object());
    }
}
