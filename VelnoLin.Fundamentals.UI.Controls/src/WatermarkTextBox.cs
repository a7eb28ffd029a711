/*
 * A text box that adds a Watermark string, the hint shown while the box is empty, and points its
 * default style at its own type so the theme supplies the template that displays it. The class
 * itself adds no other behaviour.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace VelnoLin.Fundamentals.UI.Controls
{
    /// <summary>
    ///     A waterMarkTextBox control with adorner. All relevent controls (for styling) sit in the Default Generic.xmal in
    ///     themes
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        /// <summary>
        /// Defaults to null and has no change callback, so the template alone decides how and when
        /// the hint appears.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata(null));

        /// <summary>
        ///     Gets or sets the watermark. This is the text that shows when no value has been set in the text box
        /// </summary>
        /// <value>The watermark.</value>
        public string Watermark
        {
            get => (string) this.GetValue(WatermarkProperty);
            set => this.SetValue(WatermarkProperty, value);
        }

        /// <summary>
        ///     Initializes static members of the <see cref="WatermarkTextBox"/> class.
        /// </summary>
        static WatermarkTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(typeof(WatermarkTextBox)));
        }
    }
}
