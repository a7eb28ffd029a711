/*
 * Context menu subclass whose static style-key override makes its theme style be looked up by its
 * own type.
 */
namespace VelnoLin.Fundamentals.UI.Controls.CakeMenu
{
    using System.Windows;
    using System.Windows.Controls;

    public class CakeMenu : ContextMenu
    {
        static CakeMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CakeMenu),
                new FrameworkPropertyMetadata(typeof(CakeMenu)));
        }
    }
}
