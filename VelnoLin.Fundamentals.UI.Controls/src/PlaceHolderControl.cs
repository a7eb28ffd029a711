/*
 * Defines a templated control whose only state is a Text dependency property, which defaults to
 * null; its look comes from the default style keyed to the type.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelnoLin.Fundamentals.UI.Controls
{
    public class PlaceHolderControl : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PlaceHolderControl), new PropertyMetadata(null));

        static PlaceHolderControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PlaceHolderControl), new FrameworkPropertyMetadata(typeof(PlaceHolderControl)));
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);

            set => SetValue(TextProperty, value);
        }
    }
}
