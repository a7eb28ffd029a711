/*
 * Provides the shared behaviour of typed up/down spinners. A derived type supplies parsing,
 * comparison and stepping, while this base keeps a numeric Value and an editable text DisplayValue
 * in step, clamps both to Minimum and Maximum, and wires the template buttons, text box and mouse
 * wheel to the steps. An edit flows from DisplayValue through TryParse into Value, and a Value
 * change flows back as formatted text; the _isInternalChange flag breaks that loop. Class handlers
 * catch text input tunnelling to the template's text box and clicks bubbling from its buttons.
 * Parts are looked up in OnApplyTemplate, so text input arriving before that is not filtered.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using VelnoLin.Fundamentals.UI.Controls.Common;

namespace VelnoLin.Fundamentals.UI.Controls {
    /// <summary>
    ///     Represents a control that can be used to display and edit values. The generic parameter
    ///     T represents type of operands. The T must be value-type, must inherits IFormattable and
    ///     IComparable.
    /// </summary>
    /// <typeparam name="T">The type of the operand.</typeparam>
    public abstract class NumericUpDownBase<T> : Control where T : struct, System.IFormattable, System.IComparable<T> {
        /// <summary>
        ///     Identifies the Maximum dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty;

        /// <summary>
        ///     Identifies the Minimum dependency property.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty;

        /// <summary>
        ///     Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty;

        /// <summary>
        ///     Identifies the DisplayValue dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayValueProperty;

        /// <summary>
        ///     Identifies the Change dependency property.
        /// </summary>
        public static readonly DependencyProperty ChangeProperty;

        /// <summary>
        ///     Identifies the Orientation dependency property.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty;

        /// <summary>
        ///     Identifies the DisplayValueStringFormat dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayValueStringFormatProperty;

        /// <summary>
        /// Template parts. After OnApplyTemplate they are never null, because a missing part is
        /// replaced by a detached control that raises no clicks or input here.
        /// </summary>
        private ButtonBase _decreaseButton;
        private ButtonBase _increaseButton;
        private TextBox _textBox;
        /// <summary>
        /// True while one side of the Value/DisplayValue pair is being written from the other, so
        /// the resulting change callback does not write back again.
        /// </summary>
        private bool _isInternalChange;
        /// <summary>
        ///     Decreases the value of the current control.
        /// </summary>
        protected abstract void DecreaseValue();

        /// <summary>
        ///     Can decrease the Value of the current control.
        /// </summary>
        /// <returns>Returns true if calling the DecreaseValue method is allowed.</returns>
        protected abstract bool CanDecreaseValue();

        /// <summary>
        ///     Can increase the Value of the current control.
        /// </summary>
        /// <returns>Returns true if calling the IncreaseValue method is allowed.</returns>
        protected abstract bool CanIncreaseValue();

        /// <summary>
        ///     Increase the Value of the current control.
        /// </summary>
        protected abstract void IncreaseValue();

        /// <summary>
        ///     Parse a string to T type operand.
        /// </summary>
        /// <param name="text">The text representing the operand.</param>
        /// <param name="result">The result of text parse operation.</param>
        /// <returns>True if the text representing the operand is valid otherwise false.</returns>
        protected abstract bool TryParse(string text, out T result);

        /// <summary>
        ///     Check if the first operand is greater than the second.
        /// </summary>
        /// <param name="valueOne">The left operand.</param>
        /// <param name="valueTwo">The right operand.</param>
        /// <returns>True if the left operand is bihher that the right otherwise false.</returns>
        protected abstract bool IsGreaterThan(T valueOne, T valueTwo);

        /// <summary>
        ///     Check if the first operand is smaller than the second.
        /// </summary>
        /// <param name="valueOne">The left operand.</param>
        /// <param name="valueTwo">The right operand.</param>
        /// <returns>True if the left operand is smaller that the right otherwise false.</returns>
        protected abstract bool IsSmallerThan(T valueOne, T valueTwo);

        /// <summary>
        /// Static fields of a generic type exist once per closed type, so this runs for each T and
        /// registers a separate set of properties owned by NumericUpDownBase&lt;T&gt;. That is why
        /// the same names can be registered for several T without clashing.
        /// </summary>
        static NumericUpDownBase() {
            ValueProperty = DependencyProperty.Register(
                "Value", typeof(T), typeof(NumericUpDownBase<T>),
                new PropertyMetadata(default(T),
                    HandleValueChanged,
                    HandleCoerceValue));

            // The default text is default(T).ToString(), such as "0", and is not run through
            // DisplayValueStringFormat. Derived types replace it through UpdatePropertyMetadata.
            DisplayValueProperty = DependencyProperty.Register(
                "DisplayValue", typeof(string), typeof(NumericUpDownBase<T>),
                new PropertyMetadata(default(T).ToString(),
                    HandleDisplayValueChanged,
                    HandleCoerceDisplayValue));

            ChangeProperty = DependencyProperty.Register(
                "Change", typeof(T), typeof(NumericUpDownBase<T>),
                new PropertyMetadata(default(T)));

            // Minimum and Maximum both default to default(T). Unless a derived type or caller sets
            // a range, every Value and every parsable text is clamped to that single value.
            MinimumProperty = DependencyProperty.Register(
                "Minimum", typeof(T), typeof(NumericUpDownBase<T>),
                new PropertyMetadata(default(T), HandleRangeChanged));

            MaximumProperty = DependencyProperty.Register(
                "Maximum", typeof(T), typeof(NumericUpDownBase<T>),
                new PropertyMetadata(default(T), HandleRangeChanged));

            OrientationProperty = DependencyProperty.Register(
                "Orientation", typeof(Orientation), typeof(NumericUpDownBase<T>),
                new PropertyMetadata(Orientation.Horizontal));

            DisplayValueStringFormatProperty = DependencyProperty.Register(
                "DisplayValueStringFormat", typeof(string), typeof(NumericUpDownBase<T>),
                new PropertyMetadata(string.Empty, HandleDisplayValueStringFormatChanged));

            // PreviewTextInput tunnels from the window down to the focused text box and passes
            // through this control. A class handler here therefore sees each keystroke before the
            // text box does and can cancel it.
            EventManager.RegisterClassHandler(
                typeof(NumericUpDownBase<T>),
                PreviewTextInputEvent,
                new RoutedEventHandler(HandleTextBoxPreviewTextInput));

            // Click bubbles up from the template's buttons, so one class handler serves both, and
            // the clicked button arrives as OriginalSource.
            EventManager.RegisterClassHandler(
                typeof(NumericUpDownBase<T>),
                ButtonBase.ClickEvent,
                new RoutedEventHandler(HandleRepeatButtonClick));
        }

        /// <summary>
        ///     Gets or sets the Orientation value.
        /// </summary>
        public Orientation Orientation {
            get => (Orientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        /// <summary>
        ///     Gets or sets the Maximum value.
        /// </summary>
        public T Maximum {
            get => (T)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        /// <summary>
        ///     Gets or sets the Minimum value.
        /// </summary>
        public T Minimum {
            get => (T)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        /// <summary>
        ///     Gets or sets the Value.
        /// </summary>
        public T Value {
            get => (T)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        ///     Gets or sets the DisplayValueStringFormat value.
        /// </summary>
        public string DisplayValueStringFormat {
            get => (string)GetValue(DisplayValueStringFormatProperty);
            set => SetValue(DisplayValueStringFormatProperty, value);
        }

        /// <summary>
        ///     Gets or sets the Change value.
        /// </summary>
        public T Change {
            get => (T)GetValue(ChangeProperty);
            set => SetValue(ChangeProperty, value);
        }

        /// <summary>
        ///     Gets or sets the DisplayValue.
        /// </summary>
        public string DisplayValue {
            get => (string)GetValue(DisplayValueProperty);
            set => SetValue(DisplayValueProperty, value);
        }

        /// <summary>
        ///     When overridden in a derived class, is invoked whenever application code or internal
        ///     processes (such as a rebuilding layout pass) call
        ///     <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms,
        ///     this means the method is called just before a UI element displays in an
        ///     application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();
            // Parts are matched by these names, so a custom template must use them for the buttons
            // and the input filter to take effect.
            _increaseButton = GetTemplateChild("PART_IncreaseButton") as ButtonBase ?? new Button();
            _decreaseButton = GetTemplateChild("PART_DecreaseButton") as ButtonBase ?? new Button();
            _textBox = GetTemplateChild("PART_TextBox") as TextBox ?? new TextBox();
        }

        /// <summary>
        ///     Invoked when an unhandled PreviewMouseWheel attached event reaches an element in it's
        ///     route that is derived from this class. Implement this method to add class handling for
        ///     this event.
        /// </summary>
        /// <param name="e">
        ///     The MouseWheelEventArgs that contains the event data. The event
        ///     data reports that the mouse wheel Delta had changed
        /// </param>
        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e) {
            base.OnPreviewMouseWheel(e);
            // The wheel steps only when the derived type allows it. Otherwise the event stays
            // unhandled and keeps routing to other elements.
            if (e.Delta > 0 && CanIncreaseValue()) {
                IncreaseValue();
                e.Handled = true;
            }
            else if (e.Delta < 0 && CanDecreaseValue()) {
                DecreaseValue();
                e.Handled = true;
            }
        }

        /// <summary>
        ///     Invoked when an unhandled KeyboardFocusChanged event occurs on this element.
        /// </summary>
        /// <param name="e">
        ///     The event data for the KeyboardFocusChanged event that occurs on this
        ///     element.
        /// </param>
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e) {
            base.OnLostKeyboardFocus(e);
            // Leaving the control replaces whatever was typed with the formatted text for Value,
            // discarding unparsable or partly typed text such as "-". The assignment happens with
            // the flag clear and only when the texts differ, so the formatted text is parsed back
            // into Value once more.
            string displayValue = GetFormatedDisplayValue();
            if (DisplayValue != displayValue) {
                DisplayValue = displayValue;
            }
        }

        /// <summary>
        ///     Update some properties metada values for a specifec type.
        /// </summary>
        /// <param name="type">The type specifier.</param>
        /// <param name="change">The step change.</param>
        /// <param name="minValue">The min value.</param>
        /// <param name="maxValue">The max value.</param>
        /// <param name="format">The format for the value.</param>
        protected static void UpdatePropertyMetadata(System.Type type, T? change, T? minValue, T? maxValue,
            string format) {
            // Sets per-type defaults, and WPF accepts one override per property and type, so this
            // may run only once for a given derived type. The DisplayValue default is default(T)
            // formatted with the same format in the current culture; for a double type with format
            // "F2" it starts as 0.00 with that culture's decimal separator.
            ChangeProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(change));
            MaximumProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(maxValue));
            MinimumProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(minValue));
            DisplayValueStringFormatProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(format));
            DisplayValueProperty.OverrideMetadata(
                type,
                new FrameworkPropertyMetadata(default(T).ToString(format, CultureInfo.CurrentCulture)));
        }

        private static void HandleDisplayValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            NumericUpDownBase<T> upDown = d as NumericUpDownBase<T>;
            upDown?.OnDisplayValueChanged();
        }

        private void OnDisplayValueChanged() {
            // Returns when this change was written from Value, which keeps the two callbacks from
            // recursing.
            if (_isInternalChange) {
                return;
            }

            try {
                _isInternalChange = true;
                T value;
                // Only parsable text updates Value, which then coerces it and runs OnValueChanged
                // with the flag still set. That rewrites the text only if the formatted Value
                // differs; if TryParse reads "007" as 7 and 7 is a new Value, the box shows "7".
                // Unparsable text stays in the box until focus leaves.
                if (TryParse(DisplayValue, out value)) {
                    Value = value;
                }
            }
            finally {
                _isInternalChange = false;
            }
        }

        /// <summary>
        /// Clamps parsable text before it is stored, so with Maximum 10 the text "25" becomes "10".
        /// The bound is written with plain ToString, not DisplayValueStringFormat, and text that
        /// does not parse passes through unchanged.
        /// </summary>
        private static object HandleCoerceDisplayValue(DependencyObject sender, object basevalue) {
            NumericUpDownBase<T> numeric = sender as NumericUpDownBase<T>;
            if (numeric == null) {
                return basevalue;
            }

            T temp;
            string text = (string)basevalue;
            if (numeric.TryParse(text, out temp)) {
                // IsSmallerThan(Maximum, x) means x is above Maximum, and the Minimum test below
                // likewise reads as x being below Minimum.
                if (numeric.IsSmallerThan(numeric.Maximum, temp)) {
                    return numeric.Maximum.ToString();
                }

                if (numeric.IsGreaterThan(numeric.Minimum, temp)) {
                    return numeric.Minimum.ToString();
                }
            }

            return basevalue;
        }

        private static object HandleCoerceValue(DependencyObject sender, object basevalue) {
            NumericUpDownBase<T> numeric = sender as NumericUpDownBase<T>;
            if (numeric == null) {
                return basevalue;
            }

            var value = (T)basevalue;
            // This is the same clamp as for the text. Maximum is tested first, so it decides
            // whenever both tests would hold.
            if (numeric.IsSmallerThan(numeric.Maximum, value)) {
                return numeric.Maximum;
            }

            if (numeric.IsGreaterThan(numeric.Minimum, value)) {
                return numeric.Minimum;
            }

            return basevalue;
        }

        private static void HandleRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            d.CoerceValue(ValueProperty);
            d.CoerceValue(DisplayValueProperty);
        }

        private static void HandleValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            NumericUpDownBase<T> upDown = d as NumericUpDownBase<T>;

            upDown?.OnValueChanged();
        }

        /// <summary>
        /// A new format reuses the Value-changed path, so the text is reformatted at once.
        /// </summary>
        private static void HandleDisplayValueStringFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            NumericUpDownBase<T> upDown = d as NumericUpDownBase<T>;
            upDown?.OnValueChanged();
        }

        private string GetFormatedDisplayValue() {
            // A blank format falls back to plain ToString. Otherwise the current culture applies,
            // so 3.5 with format F2 gives 3.50 or 3,50 depending on culture.
            return string.IsNullOrWhiteSpace(DisplayValueStringFormat)
                ? Value.ToString() : Value.ToString(DisplayValueStringFormat, CultureInfo.CurrentCulture);
        }

        private void OnValueChanged() {
            string displayValue = GetFormatedDisplayValue();
            // Here the change came from parsing DisplayValue, so the text is rewritten only when
            // its formatted form differs. The user's text is kept when it already matches.
            if (_isInternalChange) {
                if (displayValue!=DisplayValue) {
                    DisplayValue = displayValue;
                }
            }
            else {
                // An outside change sets the flag before writing the text, so
                // OnDisplayValueChanged does not parse it back into Value.
                try {
                    _isInternalChange = true;
                    DisplayValue = displayValue;
                }
                finally {
                    _isInternalChange = false;
                }
            }
        }

        private static void HandleTextBoxPreviewTextInput(object sender, RoutedEventArgs args) {
            TextCompositionEventArgs compositionArgs = args as TextCompositionEventArgs;
            NumericUpDownBase<T> upDownBase = sender as NumericUpDownBase<T>;

            if (upDownBase == null || compositionArgs == null) {
                return;
            }

            upDownBase.TextBoxPreviewTextInput(compositionArgs);
        }

        private void TextBoxPreviewTextInput(TextCompositionEventArgs compositionArgs) {
            if (_textBox == null) {
                return;
            }

            // Builds the text as it would read after this input by replacing the selection with it. The
            // input is blocked when that text fails TryParse, so a character that leaves the text
            // unparsable never reaches the box.
            string text = _textBox.Text.Remove(_textBox.SelectionStart, _textBox.SelectionLength)
                .Insert(_textBox.SelectionStart, compositionArgs.Text);

            // Ignore minus sign
            if (text?.Trim() == "-") {
                return;
            }

            T left;
            compositionArgs.Handled = !TryParse(text, out left);
        }


        private static void HandleRepeatButtonClick(object sender, RoutedEventArgs args) {
            NumericUpDownBase<T> upDownBase = sender as NumericUpDownBase<T>;
            if (upDownBase == null || args == null) {
                return;
            }

            upDownBase.OnButtonClicked(args.OriginalSource);
        }

        private void OnButtonClicked(object originalSource) {
            // The two tests are independent, but a click has one source, so at most one step runs.
            // Clicks from any other button inside the control match neither field.
            if (_increaseButton == originalSource && CanIncreaseValue()) {
                IncreaseValue();
            }

            if (_decreaseButton == originalSource && CanDecreaseValue()) {
                DecreaseValue();
            }
        }
    }
}
