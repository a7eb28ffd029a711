/*
 * Extends the WPF DatePicker so typed text is parsed when focus leaves its inner text box,
 * including digit-only input such as 010190 or 01011990, while empty or unreadable input leaves no
 * selected date. Letter keys are marked handled, the displayed range runs from 1 January 1910 to
 * today, and an empty picker opens its calendar on January 1970. OnApplyTemplate caches the
 * template's text box, and OnWatermarkChanged uses it to swap the PART_Watermark content, running
 * again whenever Watermark changes.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace VelnoLin.Fundamentals.UI.Controls
{
    public class CustomDatePicker : DatePicker
    {
        /// <summary>
        /// Defaults to an empty string, which leaves the template's own watermark content in place;
        /// each change goes through HandleWatermarkChanged.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark",
            typeof(string),
            typeof(CustomDatePicker),
            new PropertyMetadata(string.Empty, HandleWatermarkChanged));

        /// <summary>
        /// Null until OnApplyTemplate runs; if the template has no PART_TextBox, a new
        /// DatePickerTextBox is stored instead.
        /// </summary>
        private DatePickerTextBox _datePickerTextBox;
        private object _defaultContent = null;

        public CustomDatePicker()
        {
            // In the designer the picker keeps DatePicker's defaults, with no calendar handler and
            // no date range.
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                return;
            }
            else
            {
                this.CalendarOpened += this.CustomDatePickerCalendarOpened;
                // Day and month are both 1, so the invariant parse yields 1 January 1910 whichever
                // order it reads the fields in.
                this.DisplayDateStart = DateTime.Parse("01.01.1910", DateTimeFormatInfo.InvariantInfo);
                this.DisplayDateEnd = DateTime.Today;
            }
        }

        /// <summary>
        /// Gets or sets a text to show when the date picker has no input.
        /// </summary>
        public string Watermark
        {
            get { return (string)this.GetValue(WatermarkProperty); }
            set { this.SetValue(WatermarkProperty, value); }
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The fallback keeps _datePickerTextBox non-null once a template is applied, so
            // OnWatermarkChanged gets past its null check.
            _datePickerTextBox = (this.GetTemplateChild("PART_TextBox") as DatePickerTextBox) ?? new DatePickerTextBox();
            // Applies a Watermark set before the template existed, since earlier calls returned
            // while _datePickerTextBox was null.
            this.OnWatermarkChanged();
        }

        /// <inheritdoc />
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs args)
        {
            // Only focus leaving a DatePickerTextBox triggers parsing; other focus changes return
            // without calling the base handler.
            if (!(args.OldFocus is DatePickerTextBox textBox))
            {
                return;
            }

            string text = textBox.Text;
            // An empty box yields DateTime.MaxValue and unreadable text yields null, so both cases
            // end with no selected date.
            this.SelectedDate = this.ConvertInputDate(text);

            if (this.SelectedDate == null)
            {
                return;
            }

            // Comparing short date strings matches any time on the first or last representable
            // day; this turns the MaxValue returned for empty input back into null.
            if (this.SelectedDate.Value.ToShortDateString().Equals(DateTime.MaxValue.ToShortDateString()) ||
                this.SelectedDate.Value.ToShortDateString().Equals(DateTime.MinValue.ToShortDateString()))
            {
                this.SelectedDate = null;
            }
        }

        /// <inheritdoc />
        protected override void OnKeyDown(KeyEventArgs args)
        {
            base.OnKeyDown(args);

            // Key.A through Key.Z form one contiguous range of the Key enum; digits, numpad keys
            // and separators fall outside it and pass through.
            if (args.Key >= Key.A && args.Key <= Key.Z)
            {
                args.Handled = true;
            }
        }

        protected virtual void OnWatermarkChanged()
        {
            if (_datePickerTextBox == null)
            {
                return;
            }

            // The watermark part exists only after the text box's template is applied, so a miss
            // forces ApplyTemplate and searches again.
            var element = _datePickerTextBox.Template.FindName("PART_Watermark", _datePickerTextBox) as ContentControl;
            if (element == null)
            {
                _datePickerTextBox.ApplyTemplate();
            }

            element = _datePickerTextBox.Template.FindName("PART_Watermark", _datePickerTextBox) as ContentControl;
            if (element == null)
            {
                return;
            }

            // _defaultContent starts as null, so the template's content is captured on the first
            // run; a blank Watermark then restores that content.
            if (_defaultContent == null)
            {
                _defaultContent = element.Content;
            }

            // A null or whitespace Watermark restores the content captured on the first run.
            if (!string.IsNullOrWhiteSpace(this.Watermark))
            {
                element.Content = this.Watermark;
            }
            else
            {
                element.Content = _defaultContent;
            }
        }

        private static void HandleWatermarkChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var element = dependencyObject as CustomDatePicker;
            element?.OnWatermarkChanged();
        }

        private static bool TryParse(string inputText, out DateTime result)
        {
            string outputText;
            // Lengths below 6 and exactly 7 fit neither the six- nor the eight-character layout;
            // failure reports DateTime.MaxValue.
            if (inputText == null || inputText.Length < 6 || inputText.Length == 7)
            {
                result = DateTime.MaxValue;
                return false;
            }

            // Used when the culture supplies no separator or pattern; the pattern is lowercased so
            // the year can be found by a single 'y'.
            string seperator = ".";
            string dateFormat = "dd.mm.yyyy";

            var culture = CultureInfo.CurrentCulture;
            if (culture != null && culture.DateTimeFormat != null)
            {
                if (!string.IsNullOrWhiteSpace(culture.DateTimeFormat.DateSeparator))
                {
                    seperator = culture.DateTimeFormat.DateSeparator;
                }

                if (!string.IsNullOrWhiteSpace(culture.DateTimeFormat.ShortDatePattern))
                {
                    dateFormat = culture.DateTimeFormat.ShortDatePattern.ToLower();
                }
            }

            outputText = inputText;

            // Six characters are read as three two-digit fields: with a '.' separator, 010190
            // becomes 01.01.90 before the culture-aware parse.
            if (inputText.Length == 6)
            {
                outputText = outputText.Insert(2, seperator);
                outputText = outputText.Insert(5, seperator);
                return DateTime.TryParse(outputText, out result);
            }
            else
            {
                // Where the first 'y' sits relative to the two separators decides where the
                // four-digit year goes.
                int firstIndex = dateFormat.IndexOf('y');
                int secondIndex = dateFormat.IndexOf(seperator);
                int thirdIndex = dateFormat.IndexOf(seperator, secondIndex + 1);
                // Year first, as in yyyy-mm-dd: 19900101 becomes 1990-01-01.
                if (firstIndex < secondIndex)
                {
                    outputText = outputText.Insert(4, seperator);
                    outputText = outputText.Insert(7, seperator);
                }
                else if (firstIndex < thirdIndex)
                {
                    // Year in the middle: with a '.' separator, 01199001 becomes 01.1990.01.
                    outputText = outputText.Insert(2, seperator);
                    outputText = outputText.Insert(7, seperator);
                }
                else
                {
                    // Year last, as in dd.mm.yyyy where 'y' is at 6 after separators at 2 and 5:
                    // 01011990 becomes 01.01.1990.
                    outputText = outputText.Insert(2, seperator);
                    outputText = outputText.Insert(5, seperator);
                }

                return DateTime.TryParse(outputText, out result);
            }
        }

        /// <summary>
        /// Converts the user input to supported text.
        /// </summary>
        /// <param name="inputText">Input text.</param>
        /// <returns>A supported text.</returns>
        protected virtual DateTime? ConvertInputDate(string inputText)
        {
            // Empty input returns DateTime.MaxValue rather than null; OnLostKeyboardFocus
            // recognises that value and clears the selection.
            if (string.IsNullOrEmpty(inputText))
            {
                return DateTime.MaxValue;
            }

            // Text the current culture already parses is taken as is; only otherwise is the
            // digit-only layout tried.
            if (DateTime.TryParse(inputText, out DateTime result))
            {
                return result;
            }
            else if (TryParse(inputText, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Called after opening the calendar control.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="args">Event argument.</param>
        private void CustomDatePickerCalendarOpened(object sender, RoutedEventArgs args)
        {
            // With no text the calendar opens on January 1970; an existing date leaves DisplayDate
            // unchanged.
            if (string.IsNullOrEmpty(this.Text))
            {
                this.DisplayDate = DateTime.Parse("01.01.1970", DateTimeFormatInfo.InvariantInfo);
            }
        }
    }
}
