/*
 * Keeps a nullable time of day in step with its separate Hour and Minute values, a pair of AM/PM
 * flags and a formatted DisplayTime string, so editing any one of them recomputes the others. Each
 * property's change callback forwards to an instance handler, and all handlers share the
 * _isInternalChange flag. The first handler to run sets the flag, and every property it writes
 * fires a handler that returns at once, so one edit causes one recomputation. Hour and Minute flow
 * into Time through BuildTimeSpanFromHourMinute, Time flows out to Hour, Minute and DisplayTime
 * through OnTimePropertyChanged, and typed text flows in through OnDisplayTimeChanged. A
 * class-level preview handler filters keystrokes aimed at the template's text box against a set of
 * characters built from the current culture.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VelnoLin.Fundamentals.UI.Controls
{
    /// <summary>
    /// A TimePicker control can easily allow a user to enter a time. It can be designated as a 12 hour interval or 24 hour interval.
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public class TimePicker : Control
    {
        /// The time dependency property
        public static readonly DependencyProperty TimeProperty = DependencyProperty.Register("Time", typeof(TimeSpan?), typeof(TimePicker),
            new PropertyMetadata(null, HandleTimePropertyChanged, CoerceTimeProperty));

        /// The string representation of the time
        public static readonly DependencyProperty DisplayTimeProperty = DependencyProperty.Register("DisplayTime", typeof(string), typeof(TimePicker),
            new PropertyMetadata(null, HandleDisplayTimeChanged));

        /// The hour dependency property
        public static readonly DependencyProperty HourProperty = DependencyProperty.Register("Hour", typeof(int?), typeof(TimePicker),
            new PropertyMetadata(null, HandleHourChanged));

        /// The minute dependency property
        public static readonly DependencyProperty MinuteProperty = DependencyProperty.Register("Minute", typeof(int?), typeof(TimePicker),
            new PropertyMetadata(null, HandleMinuteChanged));

        /// The max hours dependency property
        public static readonly DependencyProperty MaxHoursProperty = DependencyProperty.Register("MaxHours", typeof(int), typeof(TimePicker), new PropertyMetadata(23));

        /// The is 24 hours dependency property
        public static readonly DependencyProperty IsTwentyFourHoursProperty = DependencyProperty.Register("IsTwentyFourHours", typeof(bool), typeof(TimePicker),
            new PropertyMetadata(false, HandleIsTwentyFourHoursChanged));

        /// The am designator dependency property
        public static readonly DependencyProperty AMDesignatorProperty = DependencyProperty.Register("AMDesignator", typeof(string), typeof(TimePicker), new PropertyMetadata("AM"));

        /// The pm designator dependency property
        public static readonly DependencyProperty PMDesignatorProperty = DependencyProperty.Register("PMDesignator", typeof(string), typeof(TimePicker), new PropertyMetadata("PM"));

        /// The is am designator dependency property
        public static readonly DependencyProperty IsAmDesignatorProperty = DependencyProperty.Register("IsAmDesignator", typeof(bool), typeof(TimePicker),
            new PropertyMetadata(true, HandleIsAmDesignatorChanged));

        /// The is designator dependency property
        public static readonly DependencyProperty IsPmDesignatorProperty = DependencyProperty.Register("IsPmDesignator", typeof(bool), typeof(TimePicker), new PropertyMetadata(false));

        /// Holds the chars that are currently allowed in the internal timepicker textbox
        private readonly List<char> _allowedChars = new List<char>();
        /// <summary>
        /// Re-entrancy guard shared by every change handler: while it is true, the Time, Hour,
        /// Minute, DisplayTime, IsTwentyFourHours and IsAmDesignator handlers return without work,
        /// so the properties a handler writes do not trigger a second pass. Each handler clears it
        /// in a finally block, so an exception does not leave it set.
        /// </summary>
        private bool _isInternalChange;

        /// Holds the internal timepicker textbox instance
        private TextBox _textBox;

        /// <summary>
        /// Initializes static members of the <see cref="TimePicker"/> class.
        /// </summary>
        static TimePicker()
        {
            // Points the default style lookup at this type, so the control's template comes from
            // the theme style keyed by TimePicker.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker), new FrameworkPropertyMetadata(typeof(TimePicker)));
            // PreviewTextInput tunnels from the root toward the focused text box, so this class
            // handler sees each keystroke aimed at PART_TextBox before the text box applies it,
            // and can cancel it by marking it handled.
            EventManager.RegisterClassHandler(typeof(TimePicker), TextBox.PreviewTextInputEvent, new RoutedEventHandler(HandleTextBoxPreviewTextInput));
        }

        /// <summary>
        /// Initializes a new instance of the TimePicker class
        /// </summary>
        public TimePicker()
        {
            // Culture settings decide the starting mode and designators; without culture
            // information the property defaults of 12-hour mode, "AM" and "PM" stay.
            if (DateTimeFormatInfo.CurrentInfo != null)
            {
                // Short time patterns written with a lowercase h use a 12-hour clock, so a pattern
                // without one, such as "HH:mm", turns on 24-hour mode.
                IsTwentyFourHours = !DateTimeFormatInfo.CurrentInfo.ShortTimePattern.Contains("h");
                // Called directly because setting IsTwentyFourHours to its default of false raises
                // no change callback, and MaxHours would otherwise keep its default of 23 instead
                // of 12.
                OnIsTwentyFourHoursChanged();
                // Blank culture designators fall back to "AM" and "PM", which the keystroke filter
                // built below then accepts.
                AMDesignator = string.IsNullOrWhiteSpace(DateTimeFormatInfo.CurrentInfo.AMDesignator) ? "AM" : DateTimeFormatInfo.CurrentInfo.AMDesignator;
                PMDesignator = string.IsNullOrWhiteSpace(DateTimeFormatInfo.CurrentInfo.PMDesignator) ? "PM" : DateTimeFormatInfo.CurrentInfo.PMDesignator;
            }

            // reset the allowed chars list
            _allowedChars.Add('0');
            _allowedChars.Add('1');
            _allowedChars.Add('2');
            _allowedChars.Add('3');
            _allowedChars.Add('4');
            _allowedChars.Add('5');
            _allowedChars.Add('6');
            _allowedChars.Add('7');
            _allowedChars.Add('8');
            _allowedChars.Add('9');
            // Designator letters are read after they are set above, so the filter accepts the
            // culture's own AM/PM text; a letter added twice, such as the M shared by "AM" and
            // "PM", does no harm because the list is only searched.
            foreach (char letter in AMDesignator)
            {
                _allowedChars.Add(letter);
            }

            foreach (char letter in PMDesignator)
            {
                _allowedChars.Add(letter);
            }

            if (DateTimeFormatInfo.CurrentInfo != null)
            {
                // Every character of the culture's time separator is added, so a separator longer
                // than one character is accepted too; without culture information only ':' is
                // allowed.
                foreach (char letter in DateTimeFormatInfo.CurrentInfo.TimeSeparator)
                {
                    _allowedChars.Add(letter);
                }
            }
            else
            {
                _allowedChars.Add(':');
            }
        }

        /// <summary>
        /// Gets or sets whether the Pm button is currently pressed. Is databound to by the toggle buttons within the Time picker PopUp Control.
        /// </summary>
        /// <value>true if ispmdesignator; otherwise, false.</value>
        public bool IsPmDesignator
        {
            // No change callback is registered for IsPmDesignator, so setting it alone does not
            // rebuild Time; only a change to IsAmDesignator does.
            get => (bool) GetValue(IsPmDesignatorProperty);
            set => SetValue(IsPmDesignatorProperty, value);
        }

        /// <summary>
        /// Gets or sets the string representation of the Time.
        /// </summary>
        /// <value>The displaytime.</value>
        public string DisplayTime
        {
            // Setting this parses the string into Time, Hour and Minute; a change to Time writes
            // it back as "HH:mm" or "hh:mm tt".
            get => (string) GetValue(DisplayTimeProperty);
            set => SetValue(DisplayTimeProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the Am button is currently pressed. Is databound to by the toggle buttons within the time picker.
        /// </summary>
        /// <value>true if isamdesignator; otherwise, false.</value>
        public bool IsAmDesignator
        {
            // Defaults to true; in 12-hour mode a change rebuilds Time from Hour and Minute
            // through OnIsAmDesignatorChanged.
            get => (bool) GetValue(IsAmDesignatorProperty);
            set => SetValue(IsAmDesignatorProperty, value);
        }

        /// <summary>
        /// Gets or sets the currently selected PM designator e.g. PM
        /// </summary>
        /// <value>The pm designator.</value>
        public string PMDesignator
        {
            get => (string) GetValue(PMDesignatorProperty);
            set => SetValue(PMDesignatorProperty, value);
        }

        /// <summary>
        /// Gets or sets currently selected AM designator e.g. AM
        /// </summary>
        /// <value>The am designator.</value>
        public string AMDesignator
        {
            get => (string) GetValue(AMDesignatorProperty);
            set => SetValue(AMDesignatorProperty, value);
        }

        /// <summary>
        /// Gets or sets whether the value of IsTwentyFourHours, If false the time picker should use am and pm to designator
        /// </summary>
        /// <value><c>true</c> if istwentyfourhours; otherwise, <c>false</c>.</value>
        public bool IsTwentyFourHours
        {
            get => (bool) GetValue(IsTwentyFourHoursProperty);
            set => SetValue(IsTwentyFourHoursProperty, value);
        }

        /// <summary>
        /// Gets or sets the max hours.
        /// </summary>
        /// <value>The maxhours.</value>
        public int MaxHours
        {
            // Set to 24 or 12 by the mode handler and to 12 by the AM flag handler; the default of
            // 23 holds only until one of them runs.
            get => (int) GetValue(MaxHoursProperty);
            set => SetValue(MaxHoursProperty, value);
        }

        /// <summary>
        /// Gets or sets the minute.
        /// </summary>
        /// <value>The minute.</value>
        public int? Minute
        {
            get => (int?) GetValue(MinuteProperty);
            set => SetValue(MinuteProperty, value);
        }

        /// <summary>
        /// Gets or sets the hour.
        /// </summary>
        /// <value>The hour.</value>
        public int? Hour
        {
            // In 12-hour mode this is a 1 to 12 value read together with the AM/PM flags; in
            // 24-hour mode it holds Time's 0 to 23 hour count.
            get => (int?) GetValue(HourProperty);
            set => SetValue(HourProperty, value);
        }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>The time.</value>
        public TimeSpan? Time
        {
            // Setting this updates Hour, Minute and DisplayTime, unless the change is made from
            // inside one of the other handlers.
            get => (TimeSpan?) GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Falls back to a detached text box when the template has no PART_TextBox, so the
            // keystroke filter never sees null after the template is applied; before that it lets
            // all input through.
            _textBox = GetTemplateChild("PART_TextBox") as TextBox ?? new TextBox();
        }

        /// <summary>
        /// Called when the <see cref="TimeProperty"/> property changes value.
        /// </summary>
        protected virtual void OnTimePropertyChanged()
        {
            if (_isInternalChange)
            {
                return;
            }

            _isInternalChange = true;

            try
            {
                // A cleared Time clears Hour and Minute but leaves DisplayTime as it was, because
                // BuildDisplayTime is not reached.
                if (!Time.HasValue)
                {
                    Hour = null;
                    Minute = null;
                    return;
                }

                // Hour receives TimeSpan.Hours, which runs from 0 to 23, mapped onto the 12-hour
                // dial with the AM/PM flags in 12-hour mode, e.g. 14:30 gives Hour 2, PM and
                // Minute 30; the coerced maximum of 24:00 gives Hours 0 because the whole day
                // moves into Days.
                Hour = IsTwentyFourHours ? Time.Value.Hours : (Time.Value.Hours % 12 == 0 ? 12 : Time.Value.Hours % 12);
                if (!IsTwentyFourHours)
                {
                    IsAmDesignator = Time.Value.Hours < 12;
                    IsPmDesignator = !IsAmDesignator;
                }

                Minute = Time.Value.Minutes;
                BuildDisplayTime();
            }
            finally
            {
                _isInternalChange = false;
            }
        }

        /// <inheritdoc />
        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);

            // because dependents of Time might have changed
            OnTimePropertyChanged();
        }

        /// <summary>
        /// Called when the <see cref="IsAmDesignatorProperty"/> value changes.
        /// </summary>
        private void OnIsAmDesignatorChanged()
        {
            // In 24-hour mode the AM flag is only an output of parsing, so a change to it must not
            // alter Time.
            if (IsTwentyFourHours)
            {
                return;
            }

            if (_isInternalChange)
            {
                return;
            }

            try
            {
                _isInternalChange = true;

                // Plain SetValue here, unlike the SetCurrentValue in the mode handler, replaces
                // any local or bound MaxHours value.
                MaxHours = 12;
                // Rebuilds Time in the newly chosen half of the day, e.g. Hour 3 and Minute 15
                // switched to PM gives 15:15.
                BuildTimeSpanFromHourMinute();
            }
            finally
            {
                _isInternalChange = false;
            }
        }

        /// <summary>
        /// Called when the <see cref="IsTwentyFourHoursProperty"/> value changes.
        /// </summary>
        private void OnIsTwentyFourHoursChanged()
        {
            if (_isInternalChange)
            {
                return;
            }

            try
            {
                _isInternalChange = true;

                // SetCurrentValue changes MaxHours without removing a binding or style setter on
                // it.
                if (IsTwentyFourHours)
                {
                    SetCurrentValue(MaxHoursProperty, 24);
                }
                else
                {
                    SetCurrentValue(MaxHoursProperty, 12);
                }

                // Reads the existing Hour and Minute under the new mode, e.g. Hour 3 with PM
                // selected becomes 03:00 in 24-hour mode and 15:00 in 12-hour mode.
                BuildTimeSpanFromHourMinute();
            }
            finally
            {
                _isInternalChange = false;
            }
        }

        /// <summary>
        /// Called when the <see cref="HourProperty"/> value changes.
        /// </summary>
        private void OnHourChanged()
        {
            if (_isInternalChange)
            {
                return;
            }

            try
            {
                _isInternalChange = true;

                // Completes a half-entered time so Time can be built: an hour with no minute
                // counts as minute 0.
                if (Hour.HasValue && !Minute.HasValue)
                {
                    Minute = 0;
                }

                BuildTimeSpanFromHourMinute();
            }
            finally
            {
                _isInternalChange = false;
            }
        }

        /// <summary>
        /// Called when the <see cref="MinuteProperty"/> value changes.
        /// </summary>
        private void OnMinuteChanged()
        {
            if (_isInternalChange)
            {
                return;
            }

            try
            {
                _isInternalChange = true;

                // A minute with no hour counts as hour 0, e.g. Minute 45 alone gives 00:45 in
                // 24-hour mode, and also 00:45 with AM because 0 is not 12.
                if (Minute.HasValue && !Hour.HasValue)
                {
                    Hour = 0;
                }

                BuildTimeSpanFromHourMinute();
            }
            finally
            {
                _isInternalChange = false;
            }
        }

        /// <summary>
        /// Called when the <see cref="DisplayTimeProperty"/> value changes.
        /// </summary>
        private void OnDisplayTimeChanged()
        {
            if (_isInternalChange)
            {
                return;
            }

            _isInternalChange = true;

            try
            {
                // An empty or blank string clears Time, Hour and Minute together.
                if (string.IsNullOrWhiteSpace(DisplayTime))
                {
                    Time = null;
                    Hour = null;
                    Minute = null;
                    return;
                }

                // Parsing uses the current culture; text that does not parse changes nothing, so
                // Time and its parts keep their previous values until the text becomes valid.
                if (DateTime.TryParse(DisplayTime, out DateTime newTime))
                {
                    // Time is written while the guard is set, so OnTimePropertyChanged does not
                    // overwrite the Hour and Minute computed below.
                    Time = newTime.TimeOfDay;
                    if (IsTwentyFourHours)
                    {
                        Hour = newTime.Hour;
                        Minute = newTime.Minute;
                        IsAmDesignator = newTime.Hour < 12;
                        IsPmDesignator = !IsAmDesignator;
                    }
                    else
                    {
                        // Maps a 0 to 23 hour onto the 12-hour dial: 0 becomes 12 AM, 1 to 11 stay
                        // AM, 12 stays 12 PM, and 13 to 23 drop by 12, e.g. "18:45" gives Hour 6,
                        // Minute 45 and PM.
                        IsAmDesignator = newTime.Hour < 12;
                        IsPmDesignator = !IsAmDesignator;
                        if (IsAmDesignator && newTime.Hour == 0)
                        {
                            Hour = 12;
                        }
                        else
                        {
                            Hour = (newTime.Hour >= 13) ? newTime.Hour - 12 : newTime.Hour;
                        }

                        Minute = newTime.Minute;
                    }
                }
            }
            finally
            {
                _isInternalChange = false;
            }
        }

        /// <summary>
        /// Occurs when Text is input, used to validate the text.
        /// </summary>
        /// <param name="args">The event arg.</param>
        private void OnTextBoxPreviewTextInput(TextCompositionEventArgs args)
        {
            if (_textBox == null)
            {
                return;
            }

            // Builds the text as it would read after this keystroke by replacing the selection
            // with it.
            string textToBe = _textBox.Text.Remove(_textBox.SelectionStart, _textBox.SelectionLength)
                .Insert(_textBox.SelectionStart, args.Text);
            // A complete time or blank text always passes, so the filter only judges partial
            // entries.
            if (DateTime.TryParse(textToBe, out DateTime _) ||
                string.IsNullOrWhiteSpace(textToBe))
            {
                return;
            }

            // Blocks the keystroke when any character of the resulting text, compared in lower
            // case, is outside the digits, designator letters and separator, e.g. "12:3" plus "x"
            // is blocked while "12:3" plus "P" passes.
            args.Handled = !textToBe.ToLower().All(x => _allowedChars.Any(y => char.ToLower(y) == x));
        }

        /// <summary>
        /// Builds the time span from hour minute.
        /// </summary>
        private void BuildTimeSpanFromHourMinute()
        {
            // If either part is missing there is no Time, and DisplayTime is left untouched.
            if (!Hour.HasValue || !Minute.HasValue)
            {
                Time = null;
            }
            else
            {
                // if twenty four, it's as simple as using the input as the timespan
                if (IsTwentyFourHours)
                {
                    // The 24-hour path takes Hour as it is; a value beyond one day is clamped by
                    // CoerceTimeProperty, e.g. Hour 25 gives 24:00.
                    Time = new TimeSpan(Hour.Value, Minute.Value, 0);
                    BuildDisplayTime();
                    return;
                }

                // handle 12 hr time, this is a little trickier, 12:00 with a am designator is 0:00:00 (12 am and after is 0)
                // after three minutes, it becomes 00:03:00
                // 12:00 PM is 12 o'clock (12)
                // after three minutes 12:03:00 (12 o'clock has passed
                // what we do here is, if am is selected, a designation of 12 becomes 0 and other designators stay as they are.
                // if its pm, then a designation of 12 stays 12, but other designators add 12 as it's pm
                if (IsAmDesignator)
                {
                    Time = new TimeSpan(Hour.Value == 12 ? 0 : Hour.Value, Minute.Value, 0);
                    BuildDisplayTime();
                    return;
                }

                Time = new TimeSpan(Hour.Value == 12 ? Hour.Value : Hour.Value + 12, Minute.Value, 0);
                BuildDisplayTime();
            }
        }

        /// <summary>
        /// Builds the display time.
        /// </summary>
        private void BuildDisplayTime()
        {
            if (!Time.HasValue)
            {
                return;
            }

            // The pattern follows the mode, and "tt" prints the current culture's designators,
            // e.g. 14:05 shows as "14:05", or as "02:05 PM" under an English culture.
            string format = IsTwentyFourHours ? "HH:mm" : "hh:mm tt";
            // Adding Time to today's midnight gives a DateTime that the format string can print;
            // 24:00 rolls over to the next midnight and prints as 00:00.
            DateTime displayTime = DateTime.Today;
            displayTime = displayTime.Add(Time.Value);
            // Every caller holds the guard while this runs, so OnDisplayTimeChanged does not parse
            // the text back.
            DisplayTime = displayTime.ToString(format);
        }

        /// <summary>
        /// Coerces the time property.
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="baseValue">The base value.</param>
        /// <returns>The cleaned time date time.</returns>
        private static object CoerceTimeProperty(DependencyObject d, object baseValue)
        {
            // Null passes through; a negative span clamps to zero and a span of a day or more
            // clamps to exactly 24 hours, e.g. 26:00 becomes 24:00 and -0:05 becomes 0:00.
            TimeSpan? time = baseValue as TimeSpan?;
            if (!time.HasValue)
            {
                return baseValue;
            }

            if (time.Value < TimeSpan.Zero)
            {
                return TimeSpan.Zero;
            }

            TimeSpan maxTimeSpan = TimeSpan.FromHours(24);
            return time.Value < maxTimeSpan ? baseValue : maxTimeSpan;
        }

        /// <summary>
        /// Handles the time property changed.
        /// </summary>
        /// <param name="dependencyObject">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void HandleTimePropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            // Each static callback only forwards to the matching instance handler, where the guard
            // logic lives.
            if (!(dependencyObject is TimePicker timePicker))
            {
                return;
            }

            timePicker.OnTimePropertyChanged();
        }

        /// <summary>
        /// Handles the is am designator changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void HandleIsAmDesignatorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = d as TimePicker;
            timePicker?.OnIsAmDesignatorChanged();
        }

        /// <summary>
        /// Handles the is twenty four hours changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void HandleIsTwentyFourHoursChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = d as TimePicker;
            timePicker?.OnIsTwentyFourHoursChanged();
        }

        /// <summary>
        /// Handles the hour changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void HandleHourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = d as TimePicker;
            timePicker?.OnHourChanged();
        }

        /// <summary>
        /// Handles the minute changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void HandleMinuteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = d as TimePicker;
            timePicker?.OnMinuteChanged();
        }

        /// <summary>
        /// Handles the Display time changed.
        /// </summary>
        /// <param name="d">The dependency object.</param>
        /// <param name="e">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
        private static void HandleDisplayTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker timePicker = d as TimePicker;
            timePicker?.OnDisplayTimeChanged();
        }

        /// <summary>
        /// Internal text box preview text input.
        /// </summary>
        /// <param name="sender">The object which started the event.</param>
        /// <param name="args">The event arg.</param>
        private static void HandleTextBoxPreviewTextInput(object sender, RoutedEventArgs args)
        {
            // The registration uses a general RoutedEventHandler, so the arguments are checked for
            // text composition data before forwarding.
            if (!(args is TextCompositionEventArgs textCompositionEventArgs) || !(sender is TimePicker timePicker))
            {
                return;
            }

            timePicker.OnTextBoxPreviewTextInput(textCompositionEventArgs);
        }
    }
}
