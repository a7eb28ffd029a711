/*
 * Lays out children like a StackPanel, but can stretch every child to the largest natural size
 * along the stacking direction and can hide children whose layout slot does not fit completely
 * inside the panel. The measure pass does the sizing: it clears the size each child was given,
 * measures the child, and writes the running maximum back to all children before the normal stack
 * measure. The arrange pass does the hiding: after the normal arrange, fully contained children
 * stay visible and get consecutive LogicalPosition numbers, while the others are hidden and get
 * -1. The panel then reports only the length its visible children cover. Each measure pass clears
 * the visibility set by the last arrange, so hidden children are judged again whenever the layout
 * changes.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


namespace VelnoLin.Fundamentals.UI.Controls
{
    /// <summary>
    /// UniformStackPanel.
    /// </summary>
    public class UniformStackPanel : StackPanel
    {
        /// <summary>
        /// Defaults to true, so children are made equal in size unless this is turned off.
        /// </summary>
        public static readonly DependencyProperty UniformSizeOnProperty = DependencyProperty.Register("UniformSizeOn", typeof(bool), typeof(UniformStackPanel), new UIPropertyMetadata(true, UniformSizeOnPropertyChanged));

        /// <summary>
        /// Off by default; turning it on requests a redraw.
        /// </summary>
        public static readonly DependencyProperty ShowOnlyFullChildProperty = DependencyProperty.Register("ShowOnlyFullChild", typeof(bool), typeof(UniformStackPanel),
            new UIPropertyMetadata(false, ShowOnlyFullChildPropertyChanged));

        // only used internally to set the logical position from the views
        private static readonly DependencyPropertyKey LogicalPositionPropertyKey =
            DependencyProperty.RegisterAttachedReadOnly("LogicalPosition", typeof(int), typeof(UniformStackPanel), new UIPropertyMetadata(-1));

        /// <summary>
        /// Public read-only attached value: 0, 1, 2 and so on for visible children in order, and -1
        /// for hidden children and for elements this panel never positioned.
        /// </summary>
        public static readonly DependencyProperty LogicalPositionProperty = LogicalPositionPropertyKey.DependencyProperty;

        /// <summary>
        /// Gets or sets a value indicating whether uniform size.
        /// </summary>
        /// <value><c>true</c> if Children are all the same size; otherwise, <c>false</c>.</value>
        public bool UniformSizeOn
        {
            get => (bool) GetValue(UniformSizeOnProperty);
            set => SetValue(UniformSizeOnProperty, value);
        }

        public bool ShowOnlyFullChild
        {
            get => (bool)GetValue(ShowOnlyFullChildProperty);
            set => SetValue(ShowOnlyFullChildProperty, value);
        }

        /// <summary>
        /// Gets the Child index of the current UniformStack Panel (-1 if this is not a child of a UniformStackPanel)
        /// </summary>
        public static int GetLogicalPosition(DependencyObject dependencyObject)
        {
            return (int) dependencyObject.GetValue(LogicalPositionProperty);
        }

        /// <inheritdoc />
        protected override Size MeasureOverride(Size availableSize)
        {
            // make all available what is on
            if (this.ShowOnlyFullChild)
            {
                // Drops the Hidden value set by the previous arrange, so every child is measured
                // and placed again before it is judged. A value of the child's own, such as
                // Collapsed, comes back.
                foreach (UIElement element in Children)
                {
                    element.InvalidateProperty(VisibilityProperty);
                }
            }

            double height = 0;
            double width = 0;

            foreach (UIElement child in Children)
            {
                if (this.UniformSizeOn)
                {
                    // if measuring against a size constrained to the desired size causes children to be set to lower then desired, then disable that dimension
                    // if the full size is availalbe then uniformity can be assumed as all children will be bigger or the same width or height.
                    if (this.Orientation == Orientation.Horizontal)
                    {
                        // Clearing the size set in an earlier pass lets the child report its
                        // natural size rather than the shared one.
                        child.ClearValue(WidthProperty);
                    }
                    else
                    {
                        child.ClearValue(HeightProperty);
                    }
                }

                child.Measure(availableSize);

                // set latest coords
                if (this.UniformSizeOn)
                {
                    // Infinite or NaN desired sizes are skipped so they cannot become the shared
                    // size.
                    if (!double.IsInfinity(child.DesiredSize.Width) && !double.IsNaN(child.DesiredSize.Width))
                    {
                        width = Math.Max(child.DesiredSize.Width, width);
                    }

                    if (!double.IsInfinity(child.DesiredSize.Height) && !double.IsNaN(child.DesiredSize.Height))
                    {
                        height = Math.Max(child.DesiredSize.Height, height);
                    }

                    // All children get the running maximum after each child is measured, so
                    // earlier ones grow as larger ones appear, e.g. widths 40, 60 and 50 leave
                    // every child at 60 once the loop ends.
                    foreach (FrameworkElement element in this.Children.OfType<FrameworkElement>())
                    {
                        if (this.Orientation == Orientation.Horizontal)
                        {
                            element.SetCurrentValue(WidthProperty, width);
                        }
                        else
                        {
                            element.SetCurrentValue(HeightProperty, height);
                        }
                    }
                }
            }

            // The base stack measure then runs with the shared sizes already applied.
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Invoked during ArrangeOverride.  Used to finalize layout position of our children
        /// in a way similar to MeasureOverride.
        /// </summary>
        /// <param name="finalSize">Size this UniformStackPanel is expected to be.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Style cop")]
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", MessageId = "System.ArgumentException", Justification = "This is fine")]
        protected override Size ArrangeOverride(Size finalSize)
        {
            // The base pass places children in stacking order, and the size it returns bounds the
            // visibility test below.
            Size arrangeSize = base.ArrangeOverride(finalSize);
            if (this.ShowOnlyFullChild)
            {
                var logicalPosition = 0;
                // A child stays visible only if its whole slot lies inside the panel, e.g. at
                // width 250 with 100-wide children the slots 0-100 and 100-200 stay visible with
                // positions 0 and 1, while 200-300 is hidden with -1.
                var rectDesired = new Rect(0, 0, arrangeSize.Width, arrangeSize.Height);
                foreach (FrameworkElement child in Children.OfType<FrameworkElement>())
                {
                    var layoutRect = LayoutInformation.GetLayoutSlot(child);
                    Visibility visibility = child.Visibility == Visibility.Collapsed ? Visibility.Collapsed
                        : rectDesired.Contains(layoutRect) ? Visibility.Visible : Visibility.Hidden;
                    // Hidden rather than Collapsed keeps the child's slot, so the other children
                    // do not shift. A child collapsed by its owner stays collapsed.
                    child.SetCurrentValue(VisibilityProperty, visibility);
                    if (visibility == Visibility.Visible)
                    {
                        SetLogicalPosition(child, logicalPosition++);
                    }
                    else
                    {
                        SetLogicalPosition(child, -1);
                    }
                }

                // reset the arrange size to the maximum size of the desired items
                arrangeSize = this.SizeToFullChild(finalSize);
            }

            // With ShowOnlyFullChild on, this is the length covered by the visible children, e.g.
            // 200 in the example above; otherwise it is the base result.
            return arrangeSize;
        }

        /// <summary>
        /// Sets the logical position.
        /// </summary>
        /// <param name="dependencyObject">The dependency object to set the dependency property on.</param>
        /// <param name="value">The value.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Style cop")]
        private static void SetLogicalPosition(DependencyObject dependencyObject, int value)
        {
            // Writing through the private key is the only way to set this read-only attached
            // value.
            dependencyObject.SetValue(LogicalPositionPropertyKey, value);
        }

        /// <summary>
        /// this method will be invoked when the ShowOnlyFullChild property is changed on the panel.
        /// </summary>
        /// <param name="d">Dependency Object Which caused the invocation.</param>
        /// <param name="e">Event Argmeters which include old and new values.</param>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Windows.DependencyObject.GetValue(System.Windows.DependencyProperty)", Justification = "Style Cop rules")]
        private static void ShowOnlyFullChildPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A change to true triggers a redraw; turning the option off drops the visibility
            // set by arrange and requests a new layout.
            if ((bool)e.NewValue)
            {
                ((UniformStackPanel)(object)d).InvalidateVisual();
            }
            else
            {
                var panel = (UniformStackPanel)(object)d;
                foreach (UIElement element in panel.Children)
                {
                    element.InvalidateProperty(VisibilityProperty);
                }

                panel.InvalidateMeasure();
            }
        }

        private static void UniformSizeOnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var panel = (UniformStackPanel)d;
            if (!(bool)e.NewValue)
            {
                foreach (UIElement child in panel.Children)
                {
                    child.ClearValue(panel.Orientation == Orientation.Horizontal ? WidthProperty : HeightProperty);
                }
            }

            panel.InvalidateMeasure();
        }

        private Size SizeToFullChild(Size finalSize)
        {
            // Keeps the cross-axis size from finalSize and replaces the stacking-axis length with
            // the sum of the layout slots of children whose IsVisible is true.
            if (Orientation == Orientation.Horizontal)
            {
                var width = Children.OfType<FrameworkElement>()
                    .Cast<FrameworkElement>()
                    .Where(child => child.IsVisible)
                    .Select(child => LayoutInformation.GetLayoutSlot(child))
                    .Select(layoutRect => layoutRect.Width)
                    .Sum();

                finalSize = new Size(width, finalSize.Height);
            }
            else
            {
                var height = Children.OfType<FrameworkElement>()
                    .Cast<FrameworkElement>()
                    .Where(child => child.IsVisible)
                    .Select(child => LayoutInformation.GetLayoutSlot(child))
                    .Select(layoutRect => layoutRect.Height)
                    .Sum();

                finalSize = new Size(finalSize.Width, height);
            }

            return finalSize;
        }
    }
}
