/*
 * Keeps a GridView column from shrinking below its header's MinWidth: a class handler receives
 * every Thumb drag on these headers, even drags already marked handled, and after each step from
 * PART_HeaderGripper clamps the column width, or the header's own width when no column is
 * attached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace VelnoLin.Fundamentals.UI.Controls
{
    public class CustomGridViewColumnHeader : GridViewColumnHeader
    {
        /// <summary>
        /// Static, so all headers share one value, which starts as a fixed placeholder text.
        /// </summary>
        public static string ColumnHeaderAutomationID { get; set; }

        static CustomGridViewColumnHeader()
        {
            EventManager.RegisterClassHandler(typeof(CustomGridViewColumnHeader), Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnDragDelta), true);
            CustomGridViewColumnHeader.ColumnHeaderAutomationID = "UnspecificColumHeaderAutomationID";

        }

        private static void OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            CustomGridViewColumnHeader header = sender as CustomGridViewColumnHeader;
            if (header != null)
            {
                header.OnColumnResize(sender, e);
            }
        }

        private void OnColumnResize(object sender, DragDeltaEventArgs e)
        {
            var thumb = this.GetTemplateChild("PART_HeaderGripper") as Thumb;

            // Drags from any other thumb inside the header are ignored.
            if (e.OriginalSource != thumb)
            {
                return;
            }

            double newWidth;
            if (Column != null)
            {
                newWidth = Column.Width;
            }
            else
            {
                newWidth = Width;
            }

            // A width of 12 with MinWidth 30 becomes 30; widths at or above MinWidth stay as they
            // are.
            newWidth = Math.Max(newWidth, MinWidth);

            if (Column != null)
            {
                if (Column.Width != newWidth)
                {
                    Column.Width = newWidth;
                }
            }
            else if (Width != newWidth)
            {
                Width = newWidth;
            }
        }
    }
}
