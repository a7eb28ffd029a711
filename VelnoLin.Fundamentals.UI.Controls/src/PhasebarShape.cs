/*
 * Draws a geometry as a left-hand shape whose width follows the control's height at the geometry's
 * own aspect ratio, with an optional second copy on the right. Any change to Data or to one of the
 * three flags recomputes that ratio from an unstretched sample Path and resizes the template
 * parts. Every measure pass and size change also resizes them. The content presenter is inset so
 * content sits beside the left shape. Each side of the control's own margin can be pulled in by
 * half the figure width so that neighbouring bars overlap. Template parts are looked up by name,
 * and each one falls back to a detached element when the template does not supply it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace VelnoLin.Fundamentals.UI.Controls
{
    public class PhasebarShape : ContentControl
    {
        public static readonly DependencyProperty DataProperty;
        public static readonly DependencyProperty FigureWidthProperty;
        public static readonly DependencyProperty AutoApplyNegativeMarginProperty;
        public static readonly DependencyProperty ShowRightShapeProperty;
        public static readonly DependencyProperty AutoApplyRightNegativeMarginProperty;

        public bool AutoApplyRightNegativeMargin
        {
            get => (bool)GetValue(AutoApplyRightNegativeMarginProperty);
            set => SetValue(AutoApplyRightNegativeMarginProperty, value);
        }

        public bool ShowRightShape
        {
            get => (bool)GetValue(ShowRightShapeProperty);
            set => SetValue(ShowRightShapeProperty, value);
        }

        public bool AutoApplyNegativeMargin
        {
            get => (bool)GetValue(AutoApplyNegativeMarginProperty);
            set => SetValue(AutoApplyNegativeMarginProperty, value);
        }

        public double FigureWidth
        {
            get => (double)GetValue(FigureWidthProperty);
            set => SetValue(FigureWidthProperty, value);
        }

        public Geometry Data
        {
            get => (Geometry)GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        static PhasebarShape()
        {
            // Data and the three flags share one change callback that recomputes the ratio and
            // reapplies sizes. FigureWidth has no callback, so ApplyShapeSize writing it does not
            // call back into itself.
            DataProperty = DependencyProperty.Register("Data", typeof(Geometry), typeof(PhasebarShape), new PropertyMetadata(null, HandleDataChanged));
            FigureWidthProperty = DependencyProperty.Register("FigureWidth", typeof(double), typeof(PhasebarShape), new PropertyMetadata(0.0));
            AutoApplyNegativeMarginProperty = DependencyProperty.Register("AutoApplyNegativeMargin", typeof(bool), typeof(PhasebarShape), new PropertyMetadata(false, HandleDataChanged));
            ShowRightShapeProperty = DependencyProperty.Register("ShowRightShape", typeof(bool), typeof(PhasebarShape), new PropertyMetadata(false, HandleDataChanged));
            AutoApplyRightNegativeMarginProperty = DependencyProperty.Register("AutoApplyRightNegativeMargin", typeof(bool), typeof(PhasebarShape), new PropertyMetadata(false, HandleDataChanged));

            DefaultStyleKeyProperty.OverrideMetadata(typeof(PhasebarShape), new FrameworkPropertyMetadata(typeof(PhasebarShape)));
        }


        /// <summary>
        /// Starts as a detached Path so MeasureOverride and ApplyShapeSize can write to it before
        /// OnApplyTemplate has run.
        /// </summary>
        private Path _leftPart = new Path();

        private Path _rightPart = new Path();

        private Path _rightPartBackground = new Path();

        private Path _leftPartBackground = new Path();

        private ContentPresenter _presenter = new ContentPresenter();

        /// <summary>
        /// Width divided by height of Data at its natural size; it stays 1 until Data is set.
        /// Example: a geometry measuring 40 by 20 gives 2, so a 30-high bar draws a 60-wide shape.
        /// </summary>
        private double _ratio = 1;

        public PhasebarShape()
        {
            // A new size reapplies all part sizes from the new ActualHeight.
            SizeChanged += HandleSizechanged;
        }

        private void HandleSizechanged(object sender, SizeChangedEventArgs e)
        {
            if (_leftPart == null)
                return;

            OnDataChanged();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A part the template does not provide is replaced with an unparented element, so
            // later writes succeed but draw nothing.
            _leftPart = GetTemplateChild("PART_LeftPart") as Path ?? new Path();
            _rightPart = GetTemplateChild("PART_RightPart") as Path ?? new Path();
            _rightPartBackground = GetTemplateChild("PART_RightPartBackground") as Path ?? new Path();
            _leftPartBackground = GetTemplateChild("PART_LeftPartBackground") as Path ?? new Path();
            _presenter = GetTemplateChild("PART_Presenter") as ContentPresenter ?? new ContentPresenter();

            // Parts found here are new objects, so data and sizes set on the earlier placeholders
            // must be applied again.
            OnDataChanged();
        }

        private static void HandleDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var weatherForecastBar = d as PhasebarShape;
            weatherForecastBar?.OnDataChanged();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // Only a finite, positive height can size the shapes; an unconstrained or zero height
            // sets all four paths to zero and clears the presenter margin. Example with ratio 2
            // and height 30: shape width 60, presenter margin left 60 - 3.75 = 56.25 and right 30
            // + 3.75 = 33.75.
            if (constraint.Height > 0 && constraint.Height < double.PositiveInfinity)
            {
                _leftPart.Height = constraint.Height;
                _leftPart.Width = constraint.Height * _ratio;
                _leftPartBackground.Height = constraint.Height;
                _leftPartBackground.Width = _leftPart.Width;
                _rightPartBackground.Height = constraint.Height;
                _rightPartBackground.Width = _leftPart.Width;

                var width = _leftPart.Width;
                _presenter.Margin = new Thickness(width - constraint.Height / 8, 0, width / 2 + constraint.Height / 8, 0);

                if (ShowRightShape)
                {
                    _rightPart.Visibility = Visibility.Visible;
                    _rightPart.Data = Data;
                    _rightPart.Height = constraint.Height;
                    _rightPart.Width = constraint.Height * _ratio;
                }
                else
                {
                    _rightPart.Visibility = Visibility.Collapsed;
                }

                var negativeMargin = 0.0;
                var rightNegativeMargin = 0.0;
                if (AutoApplyNegativeMargin)
                {
                    negativeMargin = -FigureWidth / 2;
                }

                if (AutoApplyRightNegativeMargin)
                {
                    rightNegativeMargin = -FigureWidth / 2;
                }

                // Each flag pulls its side in by half of FigureWidth, e.g. -30 for a 60-wide
                // figure. FigureWidth here is the value left by the last ApplyShapeSize.
                Margin = new Thickness(negativeMargin, 0, rightNegativeMargin, 0);
            }
            else
            {
                _leftPart.Height = 0;
                _leftPart.Width = 0;
                _rightPart.Height = 0;
                _rightPart.Width = 0;
                _presenter.Margin = new Thickness();
                _leftPartBackground.Height = 0;
                _leftPartBackground.Width = 0;
                _rightPartBackground.Height = 0;
                _rightPartBackground.Width = 0;
            }

            var size = base.MeasureOverride(constraint);

            // Runs after the base measure and overwrites the sizes just set with ones based on
            // ActualHeight, the height from the last arrange; it does nothing while Data is null.
            ApplyShapeSize();

            return size;
        }

        private void OnDataChanged()
        {
            if (Data == null)
                return;

            var examplePath = new Path
            {
                Data = Data,
                Stretch = Stretch.None
            };
            // A Path with Stretch.None measures to the geometry's unstretched size, so any
            // constraint large enough to hold it gives the same ratio.
            examplePath.Measure(new Size(1000, 1000));
            _ratio = examplePath.DesiredSize.Width / examplePath.DesiredSize.Height;

            ApplyShapeSize();
        }

        private void ApplyShapeSize()
        {
            if (Data == null)
                return;

            _leftPart.Data = Data;
            _leftPart.Height = ActualHeight;
            _leftPart.Width = ActualHeight * _ratio;
            _leftPartBackground.Height = ActualHeight;
            _leftPartBackground.Width = _leftPart.Width;
            _rightPartBackground.Height = ActualHeight;
            _rightPartBackground.Width = _leftPart.Width;

            // FigureWidth is written here, so reading it gives the shape width from the last time
            // sizes were applied.
            FigureWidth = _leftPart.Width;
            _presenter.Margin = new Thickness(FigureWidth - ActualHeight / 8, 0, FigureWidth / 2 + ActualHeight / 8, 0);

            if (ShowRightShape)
            {
                _rightPart.Visibility = Visibility.Visible;
                _rightPart.Data = Data;
                _rightPart.Height = ActualHeight;
                _rightPart.Width = ActualHeight * _ratio;
            }
            else
            {
                _rightPart.Visibility = Visibility.Collapsed;
            }

            var negativeMargin = 0.0;
            var rightNegativeMargin = 0.0;
            if (AutoApplyNegativeMargin)
            {
                negativeMargin = -FigureWidth / 2;
            }

            if (AutoApplyRightNegativeMargin)
            {
                rightNegativeMargin = -FigureWidth / 2;
            }

            Margin = new Thickness(negativeMargin, 0, rightNegativeMargin, 0);
        }
    }
}
