/*
 * Lays out odontogram items in two rows. Each ListBoxItem holding an OdontogramAnatomicRegion is
 * sorted into a quadrant list by its logical name. Measure gives every child an equal share of the
 * fuller row's width and half the height, and arrange places quadrants 1 and 2 on the top row and
 * quadrants 4 and 3 on the bottom. Both passes rebuild the lists from Children, and arrange relies
 * on the DesiredSize that measure left on each child.
 */
using VelnoLin.Fundamentals.UI.Controls.Odontogram.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace VelnoLin.Fundamentals.UI.Controls.Odontogram
{
    public class AnatomicRegionPanel : Panel
    {
        #region Protected Methods

        protected override Size MeasureOverride(Size availableSize)
        {
            base.MeasureOverride(availableSize);
            List<ListBoxItem> quadrant1 = new List<ListBoxItem>();
            List<ListBoxItem> quadrant2 = new List<ListBoxItem>();
            List<ListBoxItem> quadrant3 = new List<ListBoxItem>();
            List<ListBoxItem> quadrant4 = new List<ListBoxItem>();
            List<ListBoxItem> childList = Children.OfType<ListBoxItem>().ToList();

            //
            // Arrange the new childs
            //
            foreach (ListBoxItem child in childList)
            {
                // Items without region content join no quadrant, yet they are still measured below
                // and can set the tallest height.
                if(!(child.Content is OdontogramAnatomicRegion anatomicRegion)) { continue; }

                int quadrantNumber = anatomicRegion.LogicalName.GetToothQuadrantNumber();

                // Numbers outside 1 to 4, such as -1 for a non-tooth region, match no case, so
                // that item gets no row.
                switch (quadrantNumber)
                {
                    case 1:
                        quadrant1.Add(child);
                        break;
                    case 2:
                        quadrant2.Add(child);
                        break;
                    case 3:
                        quadrant3.Add(child);
                        break;
                    case 4:
                        quadrant4.Add(child);
                        break;
                }
            }

            // Calculates a unit width that we will use to arrange all the tooth in a same quadrant
            int maxTopBottomTeeth = Math.Max(quadrant1.Count + quadrant2.Count, quadrant3.Count + quadrant4.Count);

            // If there isn't any tooth then leave
            if (maxTopBottomTeeth == 0)
            {
                // With no quadrant item the width division below would divide by zero, so the
                // panel asks for no space.
                return new Size(0, 0);
            }

            double availableWidth = availableSize.Width;
            double availableHeight = availableSize.Height;

            // An infinite width is passed on unchanged; otherwise each child gets an equal floored
            // share, e.g. 800 / 16 = 50.
            if (!double.IsPositiveInfinity(availableSize.Width) && !double.IsNaN(availableSize.Width))
            {
                availableWidth = Math.Floor(availableSize.Width / maxTopBottomTeeth);
            }

            if (!double.IsPositiveInfinity(availableSize.Height) && !double.IsNaN(availableSize.Height))
            {
                // Two rows split the height: 301 gives each child Math.Floor(150.5) = 150.
                availableHeight = Math.Floor(availableSize.Height / 2);
            }

            Size availableChildSize = new Size(availableWidth, availableHeight);
            
            foreach (ListBoxItem child in childList)
            {
                // All ListBoxItem children are measured, including skipped ones, so every
                // DesiredSize is set before the sums and the height maximum read it.
                child.Measure(availableChildSize);
            }

            double currentWidth = 0;
            // The tallest child sets the height of both rows; the list can't be empty here because
            // maxTopBottomTeeth is positive.
            double maxHeightTopRow = childList.OrderBy(child => child.DesiredSize.Height).Last().DesiredSize.Height;
            double rowWidth = 0;

            // Desired width is that of the wider row: 16 top items at 50 and 14 bottom ones at 50
            // give 800, with a height of twice the tallest child.
            foreach (ListBoxItem child in quadrant1)
            {
                rowWidth += child.DesiredSize.Width;
            }

            foreach (ListBoxItem child in quadrant2)
            {
                rowWidth += child.DesiredSize.Width;
            }

            // Calculates the width of the top child list
            currentWidth = rowWidth;

            // Bottom
            rowWidth = 0;

            foreach (ListBoxItem child in quadrant4)
            {
                rowWidth += child.DesiredSize.Width;
            }

            foreach (ListBoxItem child in quadrant3)
            {
                rowWidth += child.DesiredSize.Width;
            }

            // Calculates the width of the bottom child list
            currentWidth = Math.Max(rowWidth, currentWidth);

            // Calculates the height for all child lists
            maxHeightTopRow = maxHeightTopRow * 2;

            // Calculates the total size needed for the control
            return new Size(currentWidth,maxHeightTopRow);
        }

        #endregion //Protected Methods

        #region Protected Methods

        /// <summary>
        /// Children keep their measured DesiredSize and finalSize isn't used for positions; the
        /// returned size is worked out as in MeasureOverride.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            List<ListBoxItem> quadrant1 = new List<ListBoxItem>();
            List<ListBoxItem> quadrant2 = new List<ListBoxItem>();
            List<ListBoxItem> quadrant3 = new List<ListBoxItem>();
            List<ListBoxItem> quadrant4 = new List<ListBoxItem>();
            // The lists are rebuilt rather than kept in fields, so the two passes share no state
            // beyond each child's DesiredSize.
            List<ListBoxItem> childList = Children.OfType<ListBoxItem>().ToList();
            
            // Arrange the new childs
            foreach (ListBoxItem child in childList)
            {
                if(!(child.Content is OdontogramAnatomicRegion anatomicRegion)) { continue; }

                int quadrantNumber = anatomicRegion.LogicalName.GetToothQuadrantNumber();

                switch (quadrantNumber)
                {
                    case 1:
                        quadrant1.Add(child);
                        break;
                    case 2:
                        quadrant2.Add(child);
                        break;
                    case 3:
                        quadrant3.Add(child);
                        break;
                    case 4:
                        quadrant4.Add(child);
                        break;
                }
            }

            // Calculates the unit width of the elements
            int maxTopBottomTeeth = Math.Max(quadrant1.Count + quadrant2.Count, quadrant3.Count + quadrant4.Count);
            
            // This exit also keeps childList non-empty for the Last() call below.
            if (maxTopBottomTeeth == 0)
            {
                return new Size(0, 0);
            }

            double currentWidth = 0;
            double maxHeightTopRow = childList.OrderBy(child => child.DesiredSize.Height).Last().DesiredSize.Height;
            double leftPosition = 0;

            // Top
            foreach (ListBoxItem child in quadrant1)
            {
                // Quadrant 1 starts at the left edge and quadrant 2 continues at the running x
                // offset, e.g. eight 50-wide items put quadrant 2's first item at x = 400.
                child.Arrange(new Rect(new Point(leftPosition, 0), child.DesiredSize));
                leftPosition += child.DesiredSize.Width;
            }

            foreach (ListBoxItem child in quadrant2)
            {
                child.Arrange(new Rect(new Point(leftPosition, 0), child.DesiredSize));
                leftPosition += child.DesiredSize.Width;
            }

            // Calculates the width of the top child list
            currentWidth = leftPosition;

            // Bottom
            leftPosition = 0;

            foreach (ListBoxItem child in quadrant4)
            {
                // The bottom row sits at y equal to the tallest height, quadrant 4 on the left and
                // then quadrant 3, so it lies under quadrants 1 and 2.
                child.Arrange(new Rect(new Point(leftPosition, maxHeightTopRow), child.DesiredSize));
                leftPosition += child.DesiredSize.Width;
            }

            foreach (ListBoxItem child in quadrant3)
            {
                child.Arrange(new Rect(new Point(leftPosition, maxHeightTopRow), child.DesiredSize));
                leftPosition += child.DesiredSize.Width;
            }

            // Calculates the width of the bottom child list
            currentWidth = Math.Max(leftPosition, currentWidth);

            // Calculates the height for all child lists
            maxHeightTopRow = maxHeightTopRow * 2;

            // Calculates the total size needed for the control
            return new Size(currentWidth, maxHeightTopRow);
        }

        #endregion //Protected Methods
    }
}
