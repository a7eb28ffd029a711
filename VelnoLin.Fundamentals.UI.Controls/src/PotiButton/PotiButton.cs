/*
 * Turns a Slider into a rotary control whose template supplies a thumb, a reset button and a value
 * text box. Value changes in three ways: dragging the thumb offsets the value captured when the
 * mouse was grabbed, pressing and releasing on the thumb without moving sets the value from the
 * clicked angle, and text typed into DisplayValue is parsed back. Value and the DisplayValue text
 * are kept in step in both directions. The _changeIsInternal flag stops text written from Value
 * from being parsed back, and UpdateDisplayValue skips identical text, which ends the round trip.
 * When ShowPercentage is set, both the text and the drag steps go through
 * PotiButtonCalculationHelper relative to DefaultValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using VelnoLin.Fundamentals.UI.Controls.Common;
using VelnoLin.Fundamentals.UI.Controls.Extensions;

namespace VelnoLin.Fundamentals.UI.Controls.PotiButton
{
    [TemplatePart(Name = "PART_ResetButton",Type = typeof(Button))]
    [TemplatePart(Name = "PART_ValueDisplay", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_PotiButtonLabel", Type = typeof(TextBox))]
    public class PotiButton : Slider
    {
        #region Constructor

        /// <summary>
        /// Class handlers see these events for every element inside the control. The preview events
        /// reach this control before the template's text box or thumb, so a handler can mark input
        /// handled before those elements act on it. All handlers are typed as RoutedEventHandler,
        /// so each one casts its arguments back inside.
        /// </summary>
        static PotiButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PotiButton), new FrameworkPropertyMetadata(typeof(PotiButton)));
            EventManager.RegisterClassHandler(typeof(PotiButton), ButtonBase.ClickEvent, new RoutedEventHandler(HandleButtonClicked));
            EventManager.RegisterClassHandler(typeof(PotiButton), PreviewTextInputEvent, new RoutedEventHandler(HandlePreviewTextInput));
            EventManager.RegisterClassHandler(typeof(PotiButton), PreviewMouseDownEvent, new RoutedEventHandler(HandleMouseDown));
            EventManager.RegisterClassHandler(typeof(PotiButton), PreviewMouseUpEvent, new RoutedEventHandler(HandleMouseUp));
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised around each thumb drag: the start event fires before the Slider's own start
        /// handling, and the finish event fires after its completion handling.
        /// </summary>
        public event Action DragInteractionStarted;
        public event Action DragInteractionFinished;

        #endregion

        #region Properties

        public string DisplayValue
        {
            get => (string) GetValue(DisplayValueProperty);
            set => SetValue(DisplayValueProperty, value);
        }

        /// <summary>
        /// The substitution of 0.0 applies only through this setter; bindings, styles and XAML
        /// write the property directly and keep whatever value they give.
        /// </summary>
        public double DefaultValue
        {
            get => (double) GetValue(DefaultValueProperty);
            set
            {
                if (ShowPercentage)
                    SetValue(DefaultValueProperty, value);
                else
                    SetValue(DefaultValueProperty, 0.0);
            }
        }

        public bool ShowStartPositionOnBottom
        {
            get => (bool)GetValue(ShowStartPositionOnBottomProperty);
            set => SetValue(ShowStartPositionOnBottomProperty, value);
        }

        public double IconHeight
        {
            get => (double) GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }

        public double IconWidth
        {
            get => (double) GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }

        public string DisplayStringFormat
        {
            get => (string) GetValue(DisplayStringFormatProperty);
            set => SetValue(DisplayStringFormatProperty, value);
        }

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
        public bool ShowPercentage
        {
            get => (bool) GetValue(ShowPercentageProperty);
            set => SetValue(ShowPercentageProperty, value);
        }
        public Brush IconBrush
        {
            get => (Brush)GetValue(IconBrushProperty);
            set => SetValue(IconBrushProperty, value);
        }

        #endregion

        #region public methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A missing part is replaced by a new, unattached control, so later code needs no null
            // checks; such a control never receives input, so the reference comparisons in the
            // handlers simply fail.
            _resetButton = GetTemplateChild("PART_ResetButton") as Button ?? new Button();
            _valueDisplay = GetTemplateChild("PART_ValueDisplay") as TextBox ?? new TextBox();
            // PART_Thumb is the Slider's own thumb part name.
            _thumb = GetTemplateChild("PART_Thumb") as Thumb ?? new Thumb();
            
            _valueDisplay.AcceptsReturn = false;
            // Brings the text in line with the current Value once the text box exists.
            UpdateDisplayValue();
        }

        #endregion

        #region Dependency properties

        /// <summary>
        /// With no default value given, the brush defaults to null, and there is no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty IconBrushProperty = DependencyProperty.Register(
            "IconBrush", typeof(Brush), typeof(PotiButton), new PropertyMetadata(default(PropertyChangedCallback)));

        public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register("IconHeight", typeof(double), typeof(PotiButton), new PropertyMetadata(24.0)); 

        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register("IconWidth", typeof(double), typeof(PotiButton), new PropertyMetadata(24.0));

        public static readonly DependencyProperty DefaultValueProperty = DependencyProperty.Register("DefaultValue", typeof(double), typeof(PotiButton),
            new PropertyMetadata(default(double), HandleDefaultValueChanged));

        /// <summary>
        /// Every assignment passes through CoerceDisplayValue first, so the stored text is either
        /// empty or parses as a finite double.
        /// </summary>
        public static readonly DependencyProperty DisplayValueProperty = DependencyProperty.Register("DisplayValue", typeof(string), typeof(PotiButton),
            new PropertyMetadata("0", HandleDisplayValueChanged, CoerceDisplayValue));
        
        /// <summary>
        /// A standard numeric format applied to the shown number; F0 rounds to whole numbers, so
        /// 12.6 shows as 13.
        /// </summary>
        public static readonly DependencyProperty DisplayStringFormatProperty = DependencyProperty.Register("DisplayStringFormat", typeof(string), typeof(PotiButton), new PropertyMetadata("F0"));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(PotiButton), new PropertyMetadata(string.Empty));
        
        public static readonly DependencyProperty ShowPercentageProperty = DependencyProperty.Register("ShowPercentage", typeof(bool), typeof(PotiButton), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowStartPositionOnBottomProperty = DependencyProperty.Register("ShowStartPositionOnBottom", typeof(bool),typeof(PotiButton), new PropertyMetadata(false));

        #endregion

        #region Private variables

        /// <summary>
        /// a reset to the default value
        /// </summary>
        private Button _resetButton;
        /// <summary>
        /// The Value at the moment the mouse was captured; drag steps are applied to this value,
        /// not to the current Value.
        /// </summary>
        private double _savedValue;
        private TextBox _valueDisplay;
        private Thumb _thumb;
        /// <summary>
        /// The thumb-relative position of the last press on the thumb; it is cleared on release,
        /// and while it holds a value a click may be in progress.
        /// </summary>
        private Point? _clickPoint;
        /// <summary>
        /// True while this class writes DisplayValue from Value, so the change handler does not
        /// parse its own text back.
        /// </summary>
        private bool _changeIsInternal;

        #endregion
        #region On, event handler

        protected virtual void OnDragInteractionStarted()
        {
            DragInteractionStarted?.Invoke();
        }
        protected virtual void OnDragInteractionFinished()
        {
            DragInteractionFinished?.Invoke();
        }
        
        protected override void OnThumbDragCompleted(DragCompletedEventArgs args)
        {
            base.OnThumbDragCompleted(args);
            OnDragInteractionFinished();
        }
        protected override void OnThumbDragStarted(DragStartedEventArgs args)
        {
            OnDragInteractionStarted();
            base.OnThumbDragStarted(args);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            // Without the flag, the text just written would be parsed into Value again; with F0,
            // the text for 12.4 would set Value to 12.
            _changeIsInternal = true;
            UpdateDisplayValue();
            _changeIsInternal = false;
        }

        protected override void OnGotMouseCapture(MouseEventArgs args)
        {
            base.OnGotMouseCapture(args);
            // Stored on every capture, and this becomes the baseline that the drag deltas are
            // applied to.
            _savedValue = Value;
        }
        /// <summary>
        /// Replaces the Slider's drag handling, because base is not called. The change is applied
        /// to _savedValue, not added to Value, so it is treated as the total movement since the
        /// drag began. Moving up or left gives a negative change and a larger value. For example,
        /// without percentage, SmallChange 0.1, a saved value of 50 and a vertical drag of -30
        /// pixels give 50 + 3 = 53.
        /// </summary>
        protected override void OnThumbDragDelta(DragDeltaEventArgs args)
        {
            var value = 0.0;
            if (ShowPercentage)
            {
                // In percentage mode the drag moves the shown percentage by SmallChange·100 per
                // pixel, and the result is converted back to a value.
                var percentageValue = PotiButtonCalculationHelper.CalculateDisplayValue(Maximum, DefaultValue, Minimum, _savedValue);
                value = PotiButtonCalculationHelper.CalculateFromDisplayValue(Maximum, DefaultValue,Minimum, percentageValue - (ValueFromDistance(args.HorizontalChange, args.VerticalChange) * SmallChange*100));
            }
            else
            {
                value = (_savedValue - ValueFromDistance(args.HorizontalChange, args.VerticalChange) * SmallChange);
            }
            // An infinite result leaves Value unchanged; any other result is clamped to the range.
            if (double.IsInfinity(value))
            {
                return;
            }
            
            Value = Math.Min(Maximum, Math.Max(Minimum, value));
        }

        protected override void OnPreviewKeyDown(KeyEventArgs args)
        {
            base.OnPreviewKeyDown(args);

            // Space presses are marked handled here, before any element inside the control
            // receives KeyDown for them.
            if (args.Key == Key.Space)
            {
                args.Handled = true;
            }
        }
        private static void HandlePreviewTextInput(object sender, RoutedEventArgs args)
        {
            var potiButton = sender as PotiButton;
            potiButton?.OnHandlePreviewTextInput(args);
        }
        private static object CoerceDisplayValue(DependencyObject dependencyObject, object value)
        {
            var potiButton = dependencyObject as PotiButton;
            if (potiButton == null)
            {
                return "0";
            }
            // check if it is double value
            double tmpValue;
            // Parsing uses the current culture. Empty or unparsable text becomes empty, text that
            // parses as an infinity becomes the largest finite double of that sign, NaN becomes
            // empty, and anything else is stored as given.
            if (string.IsNullOrEmpty(value as string) || !double.TryParse((string) value, out tmpValue))
            {
                return string.Empty;
            }
            if (double.IsNegativeInfinity(tmpValue))
            {
                // check for the minimum value for this type
                return double.MinValue.ToString(CultureInfo.CurrentCulture);
            }
            if (double.IsPositiveInfinity(tmpValue))
            {
                // check for the maximum value for this type
                return double.MaxValue.ToString(CultureInfo.CurrentCulture);
            }
            if (double.IsNaN(tmpValue))
            {
                return string.Empty;
            }

            return value;
        }

        private static void HandleDefaultValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var potiButton = d as PotiButton;
            potiButton?.OnDefaultValueChanged();
        }

        /// <summary>
        /// default value was changed recalculate the dependent properties
        /// </summary>
        private void OnDefaultValueChanged()
        {
            // DefaultValue shifts the shown percentage, so the text is rebuilt, and the flag keeps
            // that text from being parsed back into Value.
            _changeIsInternal = true;
            UpdateDisplayValue();
            _changeIsInternal = false;
        }

        private static void HandleDisplayValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var potiButton = dependencyObject as PotiButton;
            potiButton?.OnHandleDisplayValueChange(args);
        }

        private static void HandleMouseDown(object sender, RoutedEventArgs args)
        {
            var potiButton = sender as PotiButton;
            potiButton?.OnHandleMouseDown(args);
        }

        private static void HandleMouseUp(object sender, RoutedEventArgs args)
        {
            var potiButton = sender as PotiButton;
            potiButton?.OnHandleMouseUp(args);
        }

        private static void HandleButtonClicked(object sender, RoutedEventArgs args)
        {
            var potiButton = sender as PotiButton;
            potiButton?.OnHandleButtonClicked(args);
        }

        #endregion

        #region private methods
        
        private double ValueFromDistance(double horizontalChange, double verticalChange)
        {
            // A vertical control follows only vertical mouse movement and a horizontal one only
            // horizontal movement; the other axis is ignored.
            return Orientation == Orientation.Vertical ? verticalChange : horizontalChange;
        }

        /// <summary>
        /// gets called when a key gets pressed. Only accepts numbers as inputs
        /// </summary>
        /// <param name="routedEventArgs"></param>
        protected virtual void OnHandlePreviewTextInput(RoutedEventArgs routedEventArgs)
        {
            // Only typing into the template's value box is checked. The null test matters before
            // the template is applied: a source that is not a TextBox also casts to null, so the
            // first comparison alone would pass.
            if (!ReferenceEquals(_valueDisplay, routedEventArgs.OriginalSource as TextBox) || ReferenceEquals(_valueDisplay, null))
            {
                return;
            }

            var inputEvent = routedEventArgs as TextCompositionEventArgs;

            if (inputEvent == null)
            {
                return;
            }

            var textInput = inputEvent.Text;

            // check if textInput is "\r" the user pressed enter
            if (textInput == "\r")
            {
                // Enter moves keyboard focus from the text box to the control itself; the input is
                // still checked below.
                Focus();
            }

            // Builds the text as it would read after this input replaces the current selection;
            // the keystroke is rejected if that text would not parse.
            var result = _valueDisplay.Text;
            result = result.Remove(_valueDisplay.SelectionStart, _valueDisplay.SelectionLength);
            result = result.Insert(_valueDisplay.SelectionStart, textInput);

            // A lone minus sign must be let through so that a negative number can be started.
            if (result.Equals("-"))
            {
                // this is ok
                return;
            }

            // check if result is parsable
            double parseResult;
            // NumberStyles.Number allows signs, a decimal separator, group separators and outer
            // white space in the current culture, and inner spaces are refused separately. For
            // example, "1 2" is rejected, while "1,234.5" is accepted under an English culture.
            if (!double.TryParse(result, NumberStyles.Number, CultureInfo.CurrentCulture, out parseResult) || result.Trim().Contains(" "))
            {
                // Marking the preview handled keeps the text box from receiving the character.
                routedEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// gets called when the reset button is pressed
        /// </summary>
        protected virtual void OnHandleButtonClicked(RoutedEventArgs args)
        {
            // Click bubbles up from every button inside the control, but only the template's reset
            // button counts.
            if (!ReferenceEquals(args.OriginalSource as Button, _resetButton))
            {
                return;
            }
            if (double.IsInfinity(DefaultValue) || double.IsNaN(DefaultValue))
            {
                return;
            }
            // A non-finite DefaultValue is ignored; a finite one is clamped into the range, and
            // focus then moves from the button to the control.
            Value = Math.Min(Maximum, Math.Max(Minimum, DefaultValue));
            Focus();
        }

        protected virtual void OnHandleMouseDown(RoutedEventArgs args)
        {
            var element = args.OriginalSource as FrameworkElement;
            if (element == null)
            {
                return;
            }
            // A Thumb is looked up from the pressed element through VisualTreeTools.FindParent,
            // and the press counts only if that Thumb is this control's thumb.
            var thumb = VisualTreeTools.FindParent<Thumb>(element);
            if (thumb == null)
            {
                return;
            }
            if (thumb != _thumb)
            {
                return;
            }
            
            
            // store the mouse down point, check when mouse button is released if it's the same point
            _clickPoint = Mouse.GetPosition(_thumb);
        }

        protected virtual void OnHandleMouseUp(RoutedEventArgs args)
        {
            if (!_clickPoint.HasValue)
            {
                return;
            }
            // The release must come from the thumb element itself; any other source abandons the
            // pending click.
            if (!ReferenceEquals(args.OriginalSource, _thumb))
            {
                _clickPoint = null;
                return;
            }
           
            var myMouseUpPoint = Mouse.GetPosition(_thumb);

            // Movement of one pixel or more on either axis counts as a drag and is left to the
            // drag handling; only a release within that distance sets the value from the clicked
            // point.
            if (Math.Abs(_clickPoint.Value.X - myMouseUpPoint.X) >= 1 || Math.Abs(_clickPoint.Value.Y - myMouseUpPoint.Y) >= 1)
            {
                _clickPoint = null;
                return;
            }
            // The press position is used for the angle, not the release position.
            SetPotiValue(_clickPoint.Value, _thumb);
            _clickPoint = null;
        }

        protected virtual void OnHandleDisplayValueChange(DependencyPropertyChangedEventArgs args)
        {
            // Text that UpdateDisplayValue wrote from Value is ignored here.
            if (_changeIsInternal)
            {
                return;
            }

            double tmpValue;
            double parseResult;

            // Coercion turns bad text into an empty string, so this falls back to the previous
            // text, and to 0 if that also fails. For example, clearing a box that showed 40
            // reverts to 40.
            if (string.IsNullOrEmpty(DisplayValue) || !double.TryParse(DisplayValue, out parseResult))
            {
                if (!double.TryParse((string) args.OldValue, out parseResult))
                {
                    parseResult = 0;
                }
            }

            if (ShowPercentage)
            {
                tmpValue = PotiButtonCalculationHelper.CalculateFromDisplayValue(Maximum, DefaultValue, Minimum, parseResult);
            }
            else
            {
                tmpValue = parseResult;
            }

            if (tmpValue.AlmostEqual(Value))
            {
                // Enforce the formatting
                UpdateDisplayValue();
            }
            else
            {
                // The explicit refresh is needed when clamping leaves Value unchanged, because
                // OnValueChanged then does not rewrite the text. For example, with Maximum 100 and
                // Value 100, typing 150 keeps Value at 100 and this restores the text. Writing
                // DisplayValue here re-enters this handler once; that pass finds the values equal,
                // and the recursion stops when UpdateDisplayValue sees identical text.
                Value = Math.Min(Maximum, Math.Max(Minimum, tmpValue));
                UpdateDisplayValue();
            }
        }

        private void SetPotiValue(Point myClickPoint, FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }
           
            // calculate angle in which screen quadrant we are. 

            // vector from center of the control to the clicked point 
            // the coordinate origin is the upper left button corner
            var vectorCenterToClickPoint = new Vector(myClickPoint.X - element.ActualWidth/2, myClickPoint.Y - element.ActualHeight/2);
            if (vectorCenterToClickPoint.LengthSquared == 0)
            {
                return;
            }
            // The angle comes out in degrees, clockwise from 12 o'clock and from 0 to 360, with
            // screen y growing downwards. For example, a click up and to the right at 45° gives a
            // unit vector x of about 0.707, an acos of 45°, and 90 - 45 = 45.
            vectorCenterToClickPoint.Normalize();

            var angle = 0.0;

            if (myClickPoint.X >= element.ActualWidth / 2 && myClickPoint.Y <= element.ActualHeight / 2)
            {
                // upper right quadrant (top 3 o clock)
                angle = Math.Acos(vectorCenterToClickPoint.X) - (0.5 * Math.PI);
                angle = -1 * angle * 180 / Math.PI;
            }
            else if (myClickPoint.X >= element.ActualWidth / 2 && myClickPoint.Y > element.ActualHeight / 2)
            {
                // lower right quadrant (bottom 3 o clock)
                angle = Math.Acos(vectorCenterToClickPoint.X);
                // Below the centre, acos of x alone runs from 0° at 3 o'clock to 180° at 9
                // o'clock, so adding 90 gives 90 to 270.
                angle = 90 + angle * 180 / Math.PI;
            }
            else if (myClickPoint.X < element.ActualWidth / 2 && myClickPoint.Y > element.ActualHeight / 2)
            {
                // lower left quadrant (bottom 9 o clock)
                angle = Math.Acos(vectorCenterToClickPoint.X);
                angle = 90 + angle * 180 / Math.PI;
            }
            else if (myClickPoint.X < element.ActualWidth / 2 && myClickPoint.Y <= element.ActualHeight / 2)
            {
                // upper left quadrant (top 9 o clock)
                angle = Math.Acos(vectorCenterToClickPoint.X) - (0.5 * Math.PI);
                // Upper left: acos runs from 90° at 12 o'clock to 180° at 9 o'clock, which gives
                // 360 down to 270.
                angle = 360 - angle * 180 / Math.PI;
            }

            // This mirrored range serves only to reject the click when Maximum and DefaultValue
            // are within 0.0005 of each other. For example, DefaultValue 50 and Maximum 100 span 0
            // to 100 and pass.
            var halfCircleMin = DefaultValue - (Maximum - DefaultValue);
            var halfCircleMax = Maximum;

            if (Math.Abs(halfCircleMax - halfCircleMin) < 0.001)
            {
                return;
            }

            // Turns the angle by half a turn so that counting starts at 6 o'clock: a click at 3
            // o'clock (90) becomes 270, and one at 9 o'clock (270) becomes 90.
            if (ShowStartPositionOnBottom)
            {
                if (angle > 180)
                {
                    angle -= 180; ;
                }
                else
                {
                    angle += 180;
                }
            }
            // The helper's result is not clamped here; the Slider's own coercion keeps Value
            // within Minimum and Maximum.
            Value = PotiButtonCalculationHelper.CalculateValue(Maximum, DefaultValue, Minimum, angle);

        }

        
        private void UpdateDisplayValue()
        {
            if (Math.Abs(Maximum - Minimum) < 0.000001)
            {
                DisplayValue = 0.0.ToString(DisplayStringFormat);
                return;
            }
            double newValue;
            // In percentage mode the helper's display value for Value relative to DefaultValue is
            // shown; otherwise Value itself is formatted.
            if (ShowPercentage)
            {
                newValue = PotiButtonCalculationHelper.CalculateDisplayValue(Maximum, DefaultValue, Minimum, Value);
            }
            else
            {
                newValue = Value;
            }

            // Formatting uses the current culture, which matches how typed text is parsed.
            // Skipping identical text avoids a needless property change and ends the round trip
            // between Value and the text.
            if (DisplayValue.Equals(newValue.ToString(DisplayStringFormat)))
            {
                return;
            }
            DisplayValue = newValue.ToString(DisplayStringFormat);
        }

        #endregion

    }
}
