/*
 * Menu item subclass that, through the static override, takes its default style from a theme entry
 * keyed by its own type instead of MenuItem's.
 */
namespace VelnoLin.Fundamentals.UI.Controls.CakeMenu
{
    using System.Windows;
    using System.Windows.Controls;

    public class CakeMenuItem : MenuItem
    {
        static CakeMenuItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CakeMenuItem),
                new FrameworkPropertyMetadata(typeof(CakeMenuItem)));
        }
    }
}
