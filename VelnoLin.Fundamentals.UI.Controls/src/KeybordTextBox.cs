/*
 * Text box that commits its Text binding to the source on Return and reverts to the source value
 * on Escape, both on key release.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace VelnoLin.Fundamentals.UI.Controls
{
    public class KeybordTextBox : TextBox
    {
        protected override void OnKeyUp(KeyEventArgs e)
        {
            var be = this.GetBindingExpression(TextBox.TextProperty);

            // Without a binding on Text, both keys pass through unchanged.
            if (be != null)
            {
                if (e.Key == Key.Return)
                {
                    be.UpdateSource();
                }

                if (e.Key == Key.Escape)
                {
                    be.UpdateTarget();
                }
            }
            base.OnKeyUp(e);
        }
    }
}
