using System.Windows;
using System.Windows.Controls;

namespace VelnoLin.Fundamentals.UI.Controls.Odontogram
{
    /// <summary>
    /// Changes size in a ratio required.
    /// </summary>
    public class RatioBorder : Border
    {
        /// <summary>
        /// The Y -side Border ratio
        /// </summary>
        public static readonly DependencyProperty RatioYProperty =
            DependencyProperty.Register("RatioY", typeof(double), typeof(RatioBorder), new
                PropertyMetadata(72.0, HandleRatioChanged));

        /// <summary>
        /// The X -side Border ratio
        /// </summary>
        public static readonly DependencyProperty RatioXProperty =
            DependencyProperty.Register("RatioX", typeof(double),
                typeof(RatioBorder), new PropertyMetadata(25.0, HandleRatioChanged));

        /// <summary>
        /// The X -side Border ratio
        /// </summary>
        public double RatioX
        {
            get => (double)GetValue(RatioXProperty);
            set => SetValue(RatioXProperty, value);
        }

        /// <summary>
        /// The Y -side Border ratio
        /// </summary>
        public double RatioY
        {
            get => (double)GetValue(RatioYProperty);
            set => SetValue(RatioYProperty, value);
        }

        /// <summary>
        /// Overrides the <see cref="M:System.Windows.FrameworkElement.MeasureOverride(System.Windows.Size)"/> method to return the size of this <see cref="RatioBorder"/> element,
        /// taking into account the <see cref="RatioX"/> and <see cref="RatioY"/>.
        /// </summary>
        /// <returns>
        /// The size that corresponds to the <see cref="RatioX"/> and <see cref="RatioY"/> within the given constraint.
        /// </returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // A zero ratio would divide by zero below, so the border collapses to an empty size
            // instead.
            if ((RatioX == 0) || (RatioY == 0))
            {
                return new Size(0, 0);
            }

            // Receive drameworks constraints  
            var height = constraint.Width;
            var width = constraint.Height;

            // Alternatevily produce sizes       
            var alterheight = height*RatioY/RatioX;
            var alterWidth = width*RatioX/RatioY;

            // Check against fwk contraint   
            if (alterheight > constraint.Height && alterWidth < height)
            {
                height = alterWidth;
            }

            if (alterWidth > constraint.Width && alterheight < width)
            {
                width = alterheight;
            }

            return new Size(height, width);
        }


        private static void HandleRatioChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if(!(dependencyObject is RatioBorder ratioBorder)){return;}

            // A ratio change alters the measured size, so a new measure pass is requested.
            ratioBorder.InvalidateMeasure();
        }
    }
}
