/*
 * Dims or restores ToggleButtons through a GrayscaleEffect, driven by two attached properties:
 * IsEnabled switches the behaviour on for a button, and OdontogramConfiguration can supply the two
 * saturation values as strings. The static constructor registers class handlers for mouse enter,
 * mouse leave, checked and unchecked on ToggleButton and its subclasses. Each handler, and the
 * IsEnabled change callback, applies the selected value (default 1.0) when the button is checked
 * and the unselected value (default 0.4) when it is not. An indeterminate (null) IsChecked leaves
 * the effect unchanged.
 */
using System.Collections.Specialized;
using System.Globalization;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace VelnoLin.Fundamentals.UI.Controls.Odontogram
{
    /// <summary>
    /// Provides an interface to change the color saturation of region in an odontogram.
    /// </summary>
    public static class OdontogramChangeSaturationHelper
    {
        /// <summary>
        /// Turning this on applies the value for the current checked state right away, and turning
        /// it off removes only a GrayscaleEffect.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached("IsEnabled", typeof(bool),
                typeof(OdontogramChangeSaturationHelper),
                new PropertyMetadata(false,
                    IsEnabledChanged));
        /// <summary>
        /// Read from the button itself. The property is registered without inheritance, so a value
        /// set on an ancestor element does not reach the buttons.
        /// </summary>
        public static readonly DependencyProperty OdontogramConfigurationProperty =
            DependencyProperty.RegisterAttached("OdontogramConfiguration", typeof(NameValueCollection),
                typeof(OdontogramChangeSaturationHelper),
                new PropertyMetadata(null));

        static OdontogramChangeSaturationHelper()
        {
            // These handlers exist only once this type has been initialised, which the first use
            // of one of its static members, such as setting the attached property, brings about.
            // From then on they fire for every ToggleButton in the application and filter by
            // IsEnabled.
            EventManager.RegisterClassHandler(typeof(ToggleButton), UIElement.MouseLeaveEvent,
                new RoutedEventHandler(OnMouseLeave));
            EventManager.RegisterClassHandler(typeof(ToggleButton), UIElement.MouseEnterEvent,
                new RoutedEventHandler(OnMouseEnter));
            EventManager.RegisterClassHandler(typeof(ToggleButton), ToggleButton.CheckedEvent,
                new RoutedEventHandler(OnCheckedChanged));
            EventManager.RegisterClassHandler(typeof(ToggleButton), ToggleButton.UncheckedEvent,
                new RoutedEventHandler(OnCheckedChanged));
        }

        public static NameValueCollection GetOdontogramConfiguration(DependencyObject element)
        {
            return (NameValueCollection)element.GetValue(OdontogramConfigurationProperty);
        }

        /// <summary>
        /// Sets the value of the <see cref="IsEnabledProperty" /> dependency property.
        /// </summary>
        /// <param name="element">The <see cref="DependencyObject" /> on which to set the value.</param>
        /// <param name="value">The new value to apply to the property.</param>
        public static void SetIsEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        /// <summary>
        /// Returns the value of the <see cref="IsEnabledProperty" /> dependency property.
        /// </summary>
        /// <param name="element">The <see cref="DependencyObject" /> from which to get the value.</param>
        public static bool GetIsEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }
        public static void SetOdontogramConfiguration(DependencyObject element, NameValueCollection value)
        {
            element.SetValue(OdontogramConfigurationProperty, value);
        }

        private static void IsEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            // The property can be attached to any DependencyObject, but only ToggleButtons are
            // handled.
            if (!(dependencyObject is ToggleButton toggleButton))
            {
                return;
            }

            if (GetIsEnabled(toggleButton))
            {
                // A three-state button in its indeterminate state keeps whatever effect it already
                // has.
                if (!toggleButton.IsChecked.HasValue)
                {
                    return;
                }

                if (toggleButton.IsChecked.Value)
                {
                    SetSaturationForSelectedItem(toggleButton);
                }
                else
                {
                    SetSaturationForUnSelectedItem(toggleButton);
                }
            }
            else
            {
                // Any other kind of Effect on the button is left in place.
                if (toggleButton.Effect is GrayscaleEffect effect)
                {
                    toggleButton.Effect = null;
                }
            }
        }
        private static void SetSaturationForSelectedItem(UIElement element)
        {
            double saturation = 1.0;
            // Without a configuration the default of 1.0 is used as is.
            var configuration = GetOdontogramConfiguration(element);
            if (configuration != null)
            {
                // Parsing uses the invariant culture with thousands separators disallowed: "0.5"
                // gives 0.5, while "1,000" or a missing key (Get returns null) fails.
                if (!double.TryParse(configuration.Get("SaturationSelectedItem"), NumberStyles.Any & ~NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture, out saturation))
                {
                    // A failed TryParse sets its out value to 0, so the default is restored here;
                    // otherwise a bad entry would produce 0 instead of 1.0.
                    saturation = 1.0;
                }
            }
            SetDesaturation(saturation, element);
        }

        private static void SetSaturationForUnSelectedItem(UIElement element)
        {
            double saturation = 0.4;
            var configuration = GetOdontogramConfiguration(element);
            if (configuration != null)
            {
                if (!double.TryParse(configuration.Get("SaturationUnselectedItem"), NumberStyles.Any & ~NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture, out saturation))
                {
                    // Restores the 0.4 default after a failed parse, since TryParse has set the
                    // value to 0.
                    saturation = 0.4;
                }
            }
            SetDesaturation(saturation, element);
        }

        private static void SetDesaturation(double value, UIElement element)
        {
            // An existing GrayscaleEffect is reused. Any other effect on the element is replaced
            // by a new GrayscaleEffect.
            var effect = element.Effect as GrayscaleEffect ?? new GrayscaleEffect();
            element.Effect = effect;

            effect.DesaturationFactor = value;
        }

        /// <summary>
        /// Called when <see cref="ToggleButton"/> IsChecked property changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private static void OnCheckedChanged(object sender, RoutedEventArgs args)
        {
            if (!(sender is ToggleButton toggleButton))
            {
                return;
            }

            // Buttons without the attached IsEnabled set to true keep their effects untouched.
            if (!GetIsEnabled(toggleButton))
            {
                return;
            }

            if (!toggleButton.IsChecked.HasValue)
            {
                return;
            }

            if (toggleButton.IsChecked.Value)
            {
                SetSaturationForSelectedItem(toggleButton);
            }
            else
            {
                SetSaturationForUnSelectedItem(toggleButton);
            }
        }

        /// <summary>
        /// Called when [mouse enter].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private static void OnMouseEnter(object sender, RoutedEventArgs args)
        {
            if (!(sender is ToggleButton toggleButton))
            {
                return;
            }

            if (!GetIsEnabled(toggleButton))
            {
                return;
            }

            if (!toggleButton.IsChecked.HasValue)
            {
                return;
            }

            // Applies the same value as a checked-state change, so entering the button with the
            // mouse gives the same saturation as when it is outside.
            if (toggleButton.IsChecked.Value)
            {
                SetSaturationForSelectedItem(toggleButton);
            }
            else
            {
                SetSaturationForUnSelectedItem(toggleButton);
            }
        }

        /// <summary>
        /// Called when [mouse leave].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private static void OnMouseLeave(object sender, RoutedEventArgs args)
        {

            if (!(sender is ToggleButton toggleButton))
            {
                return;
            }

            if (!GetIsEnabled(toggleButton))
            {
                return;
            }

            if (!toggleButton.IsChecked.HasValue)
            {
                return;
            }

            // Leaving re-applies the value for the current checked state, which resets the effect
            // whatever changed it in between.
            if (toggleButton.IsChecked.Value)
            {
                SetSaturationForSelectedItem(toggleButton);
            }
            else
            {
                SetSaturationForUnSelectedItem(toggleButton);
            }
        }
    }
}
