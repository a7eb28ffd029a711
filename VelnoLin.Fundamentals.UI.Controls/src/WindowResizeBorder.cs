/*
 * Lets the user resize the containing window by dragging the edges of this control. Hovering
 * without a capture picks a resize cursor from how near the pointer is to each side, and records
 * whether the top or the left edge is being dragged. A left press inside the border thickness
 * saves the pointer's screen position and the window's bounds, then captures the mouse. Each
 * captured move recomputes width and height from the pointer's offset against those saved values,
 * and moves Left or Top when that is the edge being dragged. Releasing the button ends the
 * capture, and leaving the control clears the cursor override.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VelnoLin.Fundamentals.UI.Controls.Common;

namespace VelnoLin.Fundamentals.UI.Controls
{
    /// <summary>
    /// The window resize grip control. This will allow you to resize the window to which this is a part of.
    /// NOTE: The border thickness must be set before this control will work. Use classes with suffix "3" in Generic.xaml in Themes folder to set the border thickness.
    /// </summary>
    public class WindowResizeBorder : Control
    {
        /// <summary>
        /// Distance in device-independent units from each edge within which hovering picks a resize
        /// cursor; it is separate from BorderThickness, which only decides where a drag may start.
        /// </summary>
        private const double CORNER_RESIZE_SPACING = 10;
        /// <summary>
        /// Screen position of the press, compared with later screen positions during the drag.
        /// </summary>
        private Point _mouseClickOrigin;
        /// <summary>
        /// Window bounds at the moment of the press; sizes during a drag are derived from these,
        /// not from the window's changing size.
        /// </summary>
        private Rect _windowDimensions = default(Rect);
        /// <summary>
        /// Window found when the template is applied; while it is null, presses and drags do
        /// nothing.
        /// </summary>
        private Window _resizeTarget;
        /// <summary>
        /// Set while hovering near the top edge; during a drag it means Top must move so the bottom
        /// edge stays put.
        /// </summary>
        private bool _mustMoveWindowTop;
        private bool _mustMoveWindowLeft;

        static WindowResizeBorder()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WindowResizeBorder), new FrameworkPropertyMetadata(typeof(WindowResizeBorder)));
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="O:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Looked up once per template application; if no window is found then, resizing stays
            // off.
            _resizeTarget = VisualTreeTools.TryFindParent<Window>(this, null);
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseDown" /> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The event data.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "StyleCop")]
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // Only a left-button press starts a drag.
            if (e.LeftButton == MouseButtonState.Pressed && e.ChangedButton == MouseButton.Left)
            {
                // make sure we arent in the window content space
                if (!this.CheckCursorIsInBorderArea(e.GetPosition(this)))
                {
                    return;
                }

                if (_resizeTarget == null)
                {
                    return;
                }

                // Stored in screen coordinates, which do not shift when the window, and this
                // control with it, moves during the drag.
                _mouseClickOrigin = this.PointToScreen(e.GetPosition(this));
                _windowDimensions = new Rect(_resizeTarget.Left, _resizeTarget.Top, _resizeTarget.ActualWidth, _resizeTarget.ActualHeight);
                // Capture keeps move events arriving when the pointer leaves the thin border, and
                // switches OnMouseMove from picking the cursor to resizing.
                this.CaptureMouse();
            }
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseUp" /> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseButtonEventArgs" /> that contains the event data.</param>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);

            this.ReleaseMouseCapture();
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseMove" /> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs" /> that contains the event data.</param>
        [SuppressMessage("Microsoft.Design", "CAe1062:Validate arguments of public methods", MessageId = "1", Justification = "StyleCop")]
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // The edge flags are only recomputed while the mouse is not captured, so during a drag
            // they keep the edge chosen before the press.
            if (!this.IsMouseCaptured)
            {
                this.SetCursorAndResizeModeByPosition(e.GetPosition(this));
            }
            else
            {
                if (_resizeTarget == null)
                {
                    return;
                }

                this.SetDimensionsByPosition(this.PointToScreen(e.GetPosition(this)));
            }
        }

        /// <summary>
        /// Invoked when an unhandled <see cref="E:System.Windows.Input.Mouse.MouseLeave" /> attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.Windows.Input.MouseEventArgs" /> that contains the event data.</param>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // Clears the application-wide cursor override set while hovering.
            Mouse.OverrideCursor = null;
        }

        private bool CheckCursorIsInBorderArea(Point position)
        {
            // NaN and Infinite ActualHeights of this control will tell us the size cant have been set, thus the mouse is irrelevant to window re sizing
            if (double.IsNaN(ActualHeight) || double.IsInfinity(ActualHeight) || double.IsNaN(ActualWidth) || double.IsInfinity(ActualWidth))
            {
                return false;
            }

            // Inside the border means within BorderThickness of any side, e.g. with a thickness of
            // 4 and a width of 300, x up to 4 or from 296 counts; the content area returns false.
            if (position.X <= BorderThickness.Left || position.X >= ActualWidth - BorderThickness.Right)
            {
                return true;
            }

            if (position.Y <= BorderThickness.Top || position.Y >= ActualHeight - BorderThickness.Bottom)
            {
                return true;
            }

            return false;
        }

        private void SetCursorAndResizeModeByPosition(Point position)
        {
            // Both flags reset on every hover, so an edge chosen earlier never carries over to a
            // move toward another side.
            _mustMoveWindowTop = false;
            _mustMoveWindowLeft = false;

            if (_resizeTarget == null)
            {
                return;
            }

            // NaN and Infinite ActualHeights of this control will tell us the size cant have been set, thus the mouse is irrelevant to window re sizing
            if (double.IsNaN(ActualHeight) || double.IsInfinity(ActualHeight) || double.IsNaN(ActualWidth) || double.IsInfinity(ActualWidth))
            {
                return;
            }

            // Checks run top, bottom, left and right, and later matches overwrite the cursor, so
            // corners end with the diagonal cursor from the side checks; a point farther than the
            // spacing from every edge leaves the previous override in place.
            if (position.Y < CORNER_RESIZE_SPACING)
            {
                Mouse.OverrideCursor = Cursors.SizeNS;
                _mustMoveWindowTop = true;
            }

            if (position.Y > ActualHeight - CORNER_RESIZE_SPACING)
            {
                Mouse.OverrideCursor = Cursors.SizeNS;
            }

            if (position.X < CORNER_RESIZE_SPACING)
            {
                if (position.Y < CORNER_RESIZE_SPACING)
                {
                    // The top-left corner drags both the top and the left edges.
                    Mouse.OverrideCursor = Cursors.SizeNWSE;
                    _mustMoveWindowTop = true;
                    _mustMoveWindowLeft = true;
                }
                else if (position.Y > ActualHeight - CORNER_RESIZE_SPACING)
                {
                    Mouse.OverrideCursor = Cursors.SizeNESW;
                    _mustMoveWindowLeft = true;
                }
                else
                {
                    Mouse.OverrideCursor = Cursors.SizeWE;
                    _mustMoveWindowLeft = true;
                }
            }

            if (position.X > ActualWidth - CORNER_RESIZE_SPACING)
            {
                if (position.Y < CORNER_RESIZE_SPACING)
                {
                    // The top-right corner moves only the top; the right edge grows in place.
                    Mouse.OverrideCursor = Cursors.SizeNESW;
                    _mustMoveWindowTop = true;
                }
                else if (position.Y > ActualHeight - CORNER_RESIZE_SPACING)
                {
                    Mouse.OverrideCursor = Cursors.SizeNWSE;
                }
                else
                {
                    Mouse.OverrideCursor = Cursors.SizeWE;
                }
            }
        }

        private void SetDimensionsByPosition(Point position)
        {
            if (Mouse.OverrideCursor == null || _resizeTarget == null)
            {
                return;
            }

            // NaN and Infinite ActualHeights of this control will tell us the size cant have been set, thus the mouse is irrelevant to window re sizing
            if (double.IsNaN(_resizeTarget.ActualHeight) || double.IsInfinity(_resizeTarget.ActualHeight) || double.IsNaN(_resizeTarget.ActualWidth) || double.IsInfinity(_resizeTarget.ActualWidth))
            {
                return;
            }

            // The cursor's name decides the axes: with "Size" removed, a W (from WE, NWSE or NESW)
            // resizes horizontally and an N (from NS, NWSE or NESW) resizes vertically, so
            // diagonal cursors resize both.
            string cursor = Mouse.OverrideCursor.ToString();
            cursor = cursor.Replace("Size", string.Empty);
            if (cursor.Contains("W"))
            {
                if (_mustMoveWindowLeft)
                {
                    // When the left edge is dragged, Left is computed from the saved right edge
                    // and the new width as the window clamps it to MinWidth and MaxWidth, and the
                    // width is the saved width minus
                    // how far the pointer moved right, e.g. a saved width of 400 and a 30-pixel
                    // move left gives 430.
                    _resizeTarget.Left = (_windowDimensions.Left + _windowDimensions.Width) - Math.Min(Math.Max(_windowDimensions.Width - (position.X - _mouseClickOrigin.X), _resizeTarget.MinWidth), _resizeTarget.MaxWidth);
                    // Math.Max keeps the width from going negative when the pointer passes the
                    // opposite edge.
                    _resizeTarget.Width = Math.Max(_windowDimensions.Width - (position.X - _mouseClickOrigin.X), 0);
                }
                else if (!_mustMoveWindowLeft)
                {
                    // When the right edge is dragged, moving the pointer right adds to the saved
                    // width, e.g. 400 plus a 25-pixel move gives 425.
                    _resizeTarget.Width = Math.Max(_windowDimensions.Width - (_mouseClickOrigin.X - position.X), 0);
                }
            }

            if (cursor.Contains("N"))
            {
                if (_mustMoveWindowTop)
                {
                    _resizeTarget.Top = (_windowDimensions.Top + _windowDimensions.Height) - Math.Min(Math.Max(_windowDimensions.Height - (position.Y - _mouseClickOrigin.Y), _resizeTarget.MinHeight), _resizeTarget.MaxHeight);
                    // Same pattern vertically: dragging the top 20 pixels up from a saved height
                    // of 300 gives 320, with Top following the saved bottom edge; dragging the
                    // bottom adds the downward offset instead.
                    _resizeTarget.Height = Math.Max(_windowDimensions.Height - (position.Y - _mouseClickOrigin.Y), 0);
                }
                else if (!_mustMoveWindowTop)
                {
                    _resizeTarget.Height = Math.Max(_windowDimensions.Height - (_mouseClickOrigin.Y - position.Y), 0);
                }
            }
        }
    }
}
