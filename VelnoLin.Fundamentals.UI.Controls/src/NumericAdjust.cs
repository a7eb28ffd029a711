/*
 * Implements a dial-style numeric control. Pressing the left button captures the mouse, and
 * vertical dragging or wheel turns move Value by a share of the MinValue–MaxValue span, while
 * coercion keeps Value inside that span. Value and format changes raise PropertyChanged for
 * DisplayValue, a percentage of where Value sits in the range, so a template bound to that plain
 * computed property still refreshes.
 */
namespace VelnoLin.Fundamentals.UI.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public class NumericAdjust : Control, System.ComponentModel.INotifyPropertyChanged {
        static NumericAdjust() {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericAdjust),
                new FrameworkPropertyMetadata(typeof(NumericAdjust)));
        }

        /// <summary>
        /// The coerce callback clamps every assignment, including the drag and wheel arithmetic,
        /// before it is stored, so OnValueChanged only ever sees the clamped result.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(double),
            typeof(NumericAdjust),
            new UIPropertyMetadata(0d, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register(
            "MinValue",
            typeof(double),
            typeof(NumericAdjust),
            new UIPropertyMetadata(0d, OnMinValueChanged));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register(
            "MaxValue",
            typeof(double),
            typeof(NumericAdjust),
            new UIPropertyMetadata(100d, OnMaxValueChanged));

        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(
            "ValueFormat",
            typeof(string),
            typeof(NumericAdjust),
            new UIPropertyMetadata(String.Empty, OnStringFormatChanged));

        public double Value {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double MinValue {
            get => (double)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public double MaxValue {
            get => (double)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        /// <summary>
        /// Maps Value linearly onto 0–1 and formats it with P0. For MinValue 20, MaxValue 120 and
        /// Value 70 it computes 70/100 − 20/100 = 0.5, shown as 50 percent in the current culture's
        /// style.
        /// </summary>
        public string DisplayValue =>
            (Value / (MaxValue - MinValue) - (MinValue / (MaxValue - MinValue))).ToString("P0");

        public string ValueFormat {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }
        /// <summary>
        /// Capture keeps move events arriving here while the button is down, even if the pointer
        /// leaves the control. The Y position stored here is the origin of the first drag step.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            CaptureMouse();
            isCaptured = true;
            lastMousePosition = e.GetPosition(this).Y;
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) {
            e.Handled = true;
            ReleaseMouseCapture();
            isCaptured = false;
        }

        protected override void OnLostMouseCapture(MouseEventArgs e) {
            base.OnLostMouseCapture(e);
            isCaptured = false;
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            e.Handled = true;

            if (!isCaptured) {
                return;
            }

            // One pixel of vertical travel moves Value by 1/300 of the range, so a 300-pixel drag
            // spans all of it. With range 0–100 and the pointer moving up 30 pixels, Value rises
            // by 10 before coercion.
            double currentMousePosition = e.GetPosition(this).Y;

            //this is the change in value. note that we invert the readings because y increments go down
            double deltaY = lastMousePosition - currentMousePosition;

            //recalculate the position based on a set of sensitivities
            Value = (Value + (deltaY * ((MaxValue - MinValue) / 300)));

            // Each move therefore applies only the distance since the previous event instead of
            // the distance from the press point.
            lastMousePosition = currentMousePosition;
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e) {
            // While a drag is active, the wheel goes to the base handler and Value is left alone.
            // Otherwise each wheel unit moves Value by 1/3500 of the range, so a standard notch of
            // 120 on range 0–100 adds about 3.4.
            if (isCaptured) {
                base.OnMouseWheel(e);
                return;
            }

            //recalculate the position based on a set of sensitivities
            Value = (Value + (e.Delta * ((MaxValue - MinValue) / 3500)));

            e.Handled = true;
        }

        /// <summary>
        /// Clamps to [MinValue, MaxValue]. Inside that range the original boxed value is returned
        /// unchanged.
        /// </summary>
        private static object CoerceValue(DependencyObject d, object value) {
            double min = ((NumericAdjust)d).MinValue;
            double max = ((NumericAdjust)d).MaxValue;
            double actualValue = (double)value;

            if (actualValue < min) {
                return min;
            }

            return actualValue > max ? max : value;
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args) {
            UpdateDisplayValue(d);
        }

        /// <summary>
        /// A changed bound re-runs Value coercion here and in the handler below, so a stored Value
        /// that now lies outside the range is pulled back in.
        /// </summary>
        private static void OnMinValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args) {
            d.CoerceValue(MaxValueProperty);
            d.CoerceValue(ValueProperty);
            UpdateDisplayValue(d);
        }

        private static void OnMaxValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs args) {
            d.CoerceValue(ValueProperty);
            UpdateDisplayValue(d);
        }

        private static void OnStringFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs args) {
            UpdateDisplayValue(d);
        }

        /// <summary>
        /// DisplayValue is computed rather than a dependency property, so listeners learn of a
        /// change only through this notification.
        /// </summary>
        private static void UpdateDisplayValue(DependencyObject d) {
            if (!(d is NumericAdjust adjust)) {
                return;
            }

            adjust.OnPropertyChanged("DisplayValue");
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Drag state: set on button-down, cleared on button-up, and read by the move and wheel
        /// handlers.
        /// </summary>
        private bool isCaptured;
        private double lastMousePosition;
    }
}
