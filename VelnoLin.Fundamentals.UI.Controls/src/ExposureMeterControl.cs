/*
 * Draws a Slider as a row of separate coloured segments, with a thumb laid over the segment
 * nearest the current Value. After the template is applied, the two template parts are picked up
 * and three steps run: an opacity mask cuts the background into bars and gaps, a background brush
 * colours each bar against OptimumLow and OptimumHigh, and the thumb is positioned. Both brushes
 * place four gradient stops per segment. The thumb reads its offset back from the mask's stops and
 * its width from the shared _barWidth field, so the mask must exist before the thumb is arranged.
 * Value and size changes only move the thumb, optimum changes recolour the bars, and scaling
 * changes rebuild everything.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelnoLin.Fundamentals.UI.Controls
{
    /// <summary>
    /// Represents a visual control to indicate the exposure level.
    /// </summary>
    [TemplatePart(Name = "PART_Background", Type = typeof(Border))]
    [TemplatePart(Name = "PART_Thumb", Type = typeof(FrameworkElement))]
    public class ExposureMeterControl : Slider
    {
        public double MinIndicatorHeight
        {
            get { return (double)GetValue(MinIndicatorHeightProperty); }
            set { SetValue(MinIndicatorHeightProperty, value); }
        }

        /// <summary>
        /// Factor applied to Minimum, Maximum, Value and the optimum bounds before any segment
        /// arithmetic. With the default of 0 every scaled value is 0, so with a non-zero
        /// TickFrequency BarCount comes out as 1.
        /// </summary>
        public double ValueScaling
        {
            get { return (double)GetValue(ValueScalingProperty); }
            set { SetValue(ValueScalingProperty, value); }
        }

        /// <summary>
        /// Read-only to callers through its key, and refreshed from ScaleValue(Minimum) whenever
        /// the optimum or scaling properties change.
        /// </summary>
        public double ScaledMinimum
        {
            get { return (double)GetValue(ScaledMinimumProperty); }
            protected set { SetValue(ScaledMinimumPropertyKey, value); }
        }

        public double ScaledMaximum
        {
            get { return (double)GetValue(ScaledMaximumProperty); }
            protected set { SetValue(ScaledMaximumPropertyKey, value); }
        }

        public Color MinimumColor
        {
            get { return (Color)GetValue(MinimumColorProperty); }
            set { SetValue(MinimumColorProperty, value); }
        }

        public Color MaximumColor
        {
            get { return (Color)GetValue(MaximumColorProperty); }
            set { SetValue(MaximumColorProperty, value); }
        }

        public Color OptimumColor
        {
            get { return (Color)GetValue(OptimumColorProperty); }
            set { SetValue(OptimumColorProperty, value); }
        }

        public Brush HighlightBrush
        {
            get { return (Brush)GetValue(HighlightBrushProperty); }
            set { SetValue(HighlightBrushProperty, value); }
        }

        public double Optimum
        {
            get { return (double)GetValue(OptimumProperty); }
            set { SetValue(OptimumProperty, value); }
        }

        public double OptimumLow
        {
            get { return (double)GetValue(OptimumLowProperty); }
            set { SetValue(OptimumLowProperty, value); }
        }

        public double OptimumHigh
        {
            get { return (double)GetValue(OptimumHighProperty); }
            set { SetValue(OptimumHighProperty, value); }
        }

        /// <summary>
        /// Share of the whole bar length given to the gaps between segments. It is read only when
        /// the brushes are rebuilt.
        /// </summary>
        public double ElementSpacingRatio
        {
            get { return (double)GetValue(ElementSpacingRatioProperty); }
            set { SetValue(ElementSpacingRatioProperty, value); }
        }

        /// <summary>
        /// Number of segments across the scaled range, truncated toward zero. For Minimum 0,
        /// Maximum 10, ValueScaling 1 and TickFrequency 1 this gives (10 / 1 + 1) = 11 bars, and
        /// with TickFrequency 3 it gives (int)4.33 = 4.
        /// </summary>
        private int BarCount => (int)((ScaleValue(Maximum) - ScaleValue(Minimum)) / TickFrequency + 1);
        /// <summary>
        /// Width of one bar as a fraction of the total length. Each brush builder rewrites it, and
        /// ArrangeThumb reads it to size the thumb.
        /// </summary>
        private double _barWidth;
        private Border _background;
        private FrameworkElement _thumb;

        public static readonly DependencyProperty ValueScalingProperty;
        public static readonly DependencyPropertyKey ScaledMinimumPropertyKey;
        public static readonly DependencyProperty ScaledMinimumProperty;
        public static readonly DependencyPropertyKey ScaledMaximumPropertyKey;
        public static readonly DependencyProperty ScaledMaximumProperty;
        public static readonly DependencyProperty MinimumColorProperty;
        public static readonly DependencyProperty MaximumColorProperty;
        public static readonly DependencyProperty OptimumColorProperty;
        public static readonly DependencyProperty HighlightBrushProperty;
        public static readonly DependencyProperty OptimumProperty;
        public static readonly DependencyProperty OptimumLowProperty;
        public static readonly DependencyProperty OptimumHighProperty;
        public static readonly DependencyProperty ElementSpacingRatioProperty;
        public static readonly DependencyProperty MinIndicatorHeightProperty;

        /// <summary>
        /// The three optimum properties share one callback that recolours the bars. Overriding
        /// DefaultStyleKey lets the theme style for this type supply the template with the two
        /// parts.
        /// </summary>
        static ExposureMeterControl()
        {
            ValueScalingProperty = DependencyProperty.Register(nameof(ValueScaling), typeof(double), typeof(ExposureMeterControl), new PropertyMetadata(0.0, OnValueScalingChanged));
            ScaledMinimumPropertyKey = DependencyProperty.RegisterReadOnly(nameof(ScaledMinimum), typeof(double), typeof(ExposureMeterControl), new PropertyMetadata(0.0));
            ScaledMinimumProperty = ScaledMinimumPropertyKey.DependencyProperty;
            ScaledMaximumPropertyKey = DependencyProperty.RegisterReadOnly(nameof(ScaledMaximum), typeof(double), typeof(ExposureMeterControl), new PropertyMetadata(0.0));
            ScaledMaximumProperty = ScaledMaximumPropertyKey.DependencyProperty;
            MinimumColorProperty = DependencyProperty.Register(nameof(MinimumColor), typeof(Color), typeof(ExposureMeterControl), new PropertyMetadata(default(Color)));
            MaximumColorProperty = DependencyProperty.Register(nameof(MaximumColor), typeof(Color), typeof(ExposureMeterControl), new PropertyMetadata(default(Color)));
            OptimumColorProperty = DependencyProperty.Register(nameof(OptimumColor), typeof(Color), typeof(ExposureMeterControl), new PropertyMetadata(default(Color)));
            HighlightBrushProperty = DependencyProperty.Register(nameof(HighlightBrush), typeof(Brush), typeof(ExposureMeterControl), new PropertyMetadata(null));
            OptimumProperty = DependencyProperty.Register(nameof(Optimum), typeof(double), typeof(ExposureMeterControl), new PropertyMetadata(0.0, OnOptimumChanged));
            OptimumLowProperty = DependencyProperty.Register(nameof(OptimumLow), typeof(double), typeof(ExposureMeterControl), new PropertyMetadata(0.0, OnOptimumChanged));
            OptimumHighProperty = DependencyProperty.Register(nameof(OptimumHigh), typeof(double), typeof(ExposureMeterControl), new PropertyMetadata(0.0, OnOptimumChanged));
            ElementSpacingRatioProperty = DependencyProperty.Register(nameof(ElementSpacingRatio), typeof(double), typeof(ExposureMeterControl), new PropertyMetadata(0.2));
            MinIndicatorHeightProperty = DependencyProperty.Register(nameof(MinIndicatorHeight), typeof(double), typeof(ExposureMeterControl), new PropertyMetadata(0.0));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ExposureMeterControl), new FrameworkPropertyMetadata(typeof(ExposureMeterControl)));
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call 
        /// System.Windows.Controls.Control.ApplyTemplate(). In simplest terms, this means the method is called just before a UI element displays in an application.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // A template without the parts still yields detached elements, so later calls need no
            // null checks past this point. Detached elements have an ActualWidth of 0, which makes
            // the thumb zero-width.
            _background = GetTemplateChild("PART_Background") as Border ?? new Border();
            _thumb = GetTemplateChild("PART_Thumb") as FrameworkElement ?? new FrameworkElement();
            // The mask goes first because ArrangeThumb reads segment offsets from the mask's
            // stops.
            SetBackgroundMask();
            SetBackgroundBrush();
            ArrangeThumb();
        }

        /// <summary>
        /// Occurs when the value of the RenderSize property changes.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The thumb's pixel offset and width scale with the background's ActualWidth, so a
            // resize has to recompute them.
            ArrangeThumb();
        }

        /// <summary>
        /// Invoked whenever the Value property changes; repositions the thumb.
        /// </summary>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            ArrangeThumb();
        }

        private static void OnOptimumChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (!(sender is ExposureMeterControl editor))
                return;

            // The segment count does not depend on the optimum bounds, so the mask and thumb are
            // left alone and only the colours change.
            editor.SetBackgroundBrush();
            editor.ScaledMinimum = editor.ScaleValue(editor.Minimum);
            editor.ScaledMaximum = editor.ScaleValue(editor.Maximum);
        }

        private static void OnValueScalingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            if (!(sender is ExposureMeterControl editor))
                return;

            // A change of scaling alters the segment count, so the mask, the segment colours and the
            // thumb position are rebuilt. The scaled bounds are refreshed so bindings follow.
            editor.SetBackgroundMask();
            editor.SetBackgroundBrush();
            editor.ArrangeThumb();
            editor.ScaledMinimum = editor.ScaleValue(editor.Minimum);
            editor.ScaledMaximum = editor.ScaleValue(editor.Maximum);
        }

        private void SetBackgroundBrush()
        {
            if (_background == null)
                return;

            _background.Background = CreateBackgroundBrush();
        }

        private void SetBackgroundMask()
        {
            if (_background == null)
                return;

            _background.OpacityMask = CreateOpacityMaskBrush();
        }

        private LinearGradientBrush CreateBackgroundBrush()
        {
            // Maps OptimumLow to the segment where the optimum colour starts. With 11 bars over
            // 0..10 and OptimumLow 3, this is 3 × 11 / 10 = 3.3, which rounds to 3; the result is
            // clamped so it never passes the last segment.
            var lowIndex = NormalizeValue(OptimumLow) * BarCount / NormalizeValue(Maximum);
            var lowItemIndex = (int)Math.Min(Math.Round(lowIndex, 0), BarCount - 1);

            var highIndex = NormalizeValue(OptimumHigh) * BarCount / NormalizeValue(Maximum);
            var highItemIndex = (int)Math.Min(Math.Round(highIndex, 0), BarCount - 1);

            var brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0, 0);
            brush.StartPoint = new Point(0, 1);

            // Bars share 1 − ElementSpacingRatio of the length and gaps share the rest. With ratio
            // 0.2 and 5 bars, each bar is 0.16 and each of the 4 gaps is 0.05, and 5 × 0.16 + 4 ×
            // 0.05 = 1.0.
            _barWidth = 1.0 - 1.0 * ElementSpacingRatio;
            var spacingWidth = (1.0 - _barWidth);

            // With no bars the loop below adds no stops, so this value only matters to the thumb
            // width.
            if (BarCount == 0)
            {
                _barWidth = 1.0;
            }
            else
            {
                _barWidth = _barWidth / BarCount;
            }

            // A single bar has no gap to share the spacing, which also avoids dividing by zero.
            if (BarCount - 1 == 0)
            {
                spacingWidth = 0;
            }
            else
            {
                spacingWidth = (spacingWidth / (BarCount - 1));
            }

            double lastOffset = 0;
            for (var i = 0; i < BarCount; i++)
            {
                Color clr;
                // Continuing the 11-bar example with OptimumHigh 7 (7.7 rounds to 8): bars 0–2
                // take MinimumColor, bars 3–7 take OptimumColor and bars 8–10 take MaximumColor.
                if (i <= lowItemIndex - 1)
                {
                    clr = MinimumColor;
                }
                else if (i >= highItemIndex)
                {
                    clr = MaximumColor;
                }
                else
                {
                    clr = OptimumColor;
                }

                // Two stops of one colour bound each bar. The next stop starts at the same offset,
                // which gives a hard edge instead of a blend.
                brush.GradientStops.Add(new GradientStop(clr, lastOffset));
                lastOffset = lastOffset + _barWidth;
                brush.GradientStops.Add(new GradientStop(clr, lastOffset));

                // No gap follows the last bar, so the final stop lands at 1.0 and the bar uses 4 ×
                // BarCount − 2 stops in total.
                if (i == BarCount - 1)
                    break;

                brush.GradientStops.Add(new GradientStop(Colors.Transparent, lastOffset));
                lastOffset = lastOffset + spacingWidth;
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, lastOffset));
            }
            return brush;
        }

        private double GetOptimumOffset(double value)
        {
            var max = NormalizeValue(this.Maximum);
            if (max == 0)
                return 0;

            return NormalizeValue(value) / max;
        }

        private double NormalizeValue(double value)
        {
            // Shifts the scaled value so Minimum maps to 0. For Minimum 2, Maximum 12 and scaling
            // 0.5, NormalizeValue(12) = 6 − 1 = 5.
            return ScaleValue(value) - ScaleValue(this.Minimum);
        }

        private double ScaleValue(double value)
        {
            return value * ValueScaling;
        }

        /// <summary>
        /// Builds the same stop layout as CreateBackgroundBrush, with black stops for the bars and
        /// transparent stops for the gaps, so that only the bar areas of the coloured background
        /// are drawn.
        /// </summary>
        private LinearGradientBrush CreateOpacityMaskBrush()
        {
            var brush = new LinearGradientBrush();
            brush.StartPoint = new Point(0, 0);
            brush.StartPoint = new Point(0, 1);

            _barWidth = 1.0 - 1.0 * ElementSpacingRatio;
            var spacingWidth = (1.0 - _barWidth);

            if (BarCount == 0)
            {
                _barWidth = 1.0;
            }
            else
            {
                _barWidth = _barWidth / BarCount;
            }

            if (BarCount - 1 == 0)
            {
                spacingWidth = 0;
            }
            else
            {
                spacingWidth = (spacingWidth / (BarCount - 1));
            }

            double step = 0;
            for (var i = 0; i < BarCount; i++)
            {
                brush.GradientStops.Add(new GradientStop(Colors.Black, step));
                step = step + _barWidth;
                brush.GradientStops.Add(new GradientStop(Colors.Black, step));

                if (i == BarCount - 1)
                    break;

                brush.GradientStops.Add(new GradientStop(Colors.Transparent, step));
                step = step + spacingWidth;
                brush.GradientStops.Add(new GradientStop(Colors.Transparent, step));
            }
            return brush;
        }

        private void ArrangeThumb()
        {
            if (_thumb == null)
                return;

            // Picks the segment that holds Value, by the same rounding and clamping used for the
            // optimum bounds. In the 11-bar example, Value 10 gives 11, which is clamped to 10,
            // and Value 0 gives 0.
            var valueIndex = this.NormalizeValue(Value) * BarCount / NormalizeValue(this.Maximum);
            var itemIndex = (int)Math.Min(Math.Round(valueIndex, 0), BarCount - 1);

            // An existing TranslateTransform is reused. Any other kind of transform is replaced.
            if (!(_thumb.RenderTransform is TranslateTransform transform))
            {
                transform = new TranslateTransform();
                _thumb.RenderTransform = transform;
            }

            // For a background 200 wide with 5 bars, segment 2 starts at 2 × (0.16 + 0.05) = 0.42,
            // which gives X = 84 and a thumb width of 0.16 × 200 = 32. _background is set together
            // with _thumb in OnApplyTemplate, so it is present here.
            transform.X = this._background.ActualWidth * GetItemStartOffset(itemIndex);
            _thumb.Width = this._background.ActualWidth * _barWidth;
            // Left alignment makes the translation count from the left edge of the thumb's slot.
            _thumb.HorizontalAlignment = HorizontalAlignment.Left;
        }

        private double GetItemStartOffset(int index)
        {
            if (_background == null)
                return 0;

            if (!(_background.OpacityMask is LinearGradientBrush mask))
                return 0;

            GradientStop stop = null;
            try
            {
                // Segment i starts at stop 4 × i, because every earlier segment contributed a bar
                // pair and a gap pair. An index past the end throws, and the exception is caught,
                // leaving the offset at 0.
                stop = mask.GradientStops.ElementAt(index * 4);
            }
            catch (ArgumentOutOfRangeException)
            { }

            if (stop == null)
                return 0;

            return stop.Offset;
        }
    }
}
