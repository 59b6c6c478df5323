/*
 * A drop-down menu row for one saved folder path, painted by hand with a small cross box at its
 * right end. Painting works out where the box sits and stores that rectangle, and mouse moves test
 * against it to light the cross. A left-button release inside the box raises DeleteRequested,
 * anywhere else raises OpenRequested, and both then close the drop-down. ToString returns the full
 * path, which is how handlers learn which folder the row stands for.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace MatrixExplorer
{
    class FavoritePathMenuItem : ToolStripItem
    {
        private readonly string _path;
        /// <summary>
        /// Set only during OnPaint, so before the first paint it is empty and no click counts as a
        /// delete.
        /// </summary>
        private Rectangle _deleteBounds;
        private bool _deleteHot;

        public event EventHandler OpenRequested;
        public event EventHandler DeleteRequested;

        public FavoritePathMenuItem(string path, string displayText)
        {
            _path = path;
            Text = displayText;
            ToolTipText = path;
            AutoSize = true;
        }

        public override Size GetPreferredSize(Size constrainingSize)
        {
            Size textSize = TextRenderer.MeasureText(Text, Font);
            // Reserves 54 px beyond the text for the left inset and the cross box, with a 280 px
            // floor; a 300 px label gives a 354 by 26 row.
            return new Size(Math.Max(280, textSize.Width + 54), 26);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle fullBounds = new Rectangle(Point.Empty, this.Size);
            // Hovering the cross also highlights the whole row, even when the menu itself has not
            // selected it.
            bool selected = Selected || _deleteHot;
            Color backColor = selected ? Color.FromArgb(236, 243, 255) : Color.White;
            Color textColor = Enabled ? ForeColor : SystemColors.GrayText;
            Color deleteColor = _deleteHot ? Color.FromArgb(184, 45, 45) : Color.FromArgb(96, 105, 118);

            using (SolidBrush backBrush = new SolidBrush(backColor))
                e.Graphics.FillRectangle(backBrush, fullBounds);

            // The text stops 38 px short of the right edge, so it is cut with an ellipsis before
            // it reaches the cross box at Width - 28.
            Rectangle textBounds = new Rectangle(8, 0, Math.Max(8, this.Width - 38), this.Height);
            TextRenderer.DrawText(
                e.Graphics,
                Text,
                Font,
                textBounds,
                textColor,
                TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

            // For a 280 by 26 row this gives (252, 3, 22, 20), so the centre of the cross is at
            // (263, 13).
            _deleteBounds = new Rectangle(Width - 28, 3, 22, Height - 6);
            if (_deleteHot)
            {
                using (SolidBrush deleteBrush = new SolidBrush(Color.FromArgb(255, 232, 232)))
                using (Pen deletePen = new Pen(Color.FromArgb(230, 140, 140)))
                {
                    e.Graphics.FillRectangle(deleteBrush, _deleteBounds);
                    // One pixel is taken off the width and height so the border falls inside the
                    // filled box.
                    e.Graphics.DrawRectangle(
                        deletePen,
                        _deleteBounds.X,
                        _deleteBounds.Y,
                        _deleteBounds.Width - 1,
                        _deleteBounds.Height - 1);
                }
            }

            using (Pen deletePen = new Pen(deleteColor, 1.8f))
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                int cx = _deleteBounds.Left + _deleteBounds.Width / 2;
                int cy = _deleteBounds.Top + _deleteBounds.Height / 2;
                // Two 8 px diagonals through the centre form the cross.
                e.Graphics.DrawLine(deletePen, cx - 4, cy - 4, cx + 4, cy + 4);
                e.Graphics.DrawLine(deletePen, cx - 4, cy + 4, cx + 4, cy - 4);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool hot = _deleteBounds.Contains(e.Location);
            // Repaints only when the hot state flips, not on every mouse move.
            if (_deleteHot != hot)
            {
                _deleteHot = hot;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_deleteHot)
            {
                _deleteHot = false;
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left)
                return;

            if (_deleteBounds.Contains(e.Location))
            {
                if (DeleteRequested != null)
                    DeleteRequested(this, EventArgs.Empty);
            }
            else if (OpenRequested != null)
            {
                OpenRequested(this, EventArgs.Empty);
            }

            // The drop-down is closed after either action.
            ToolStripDropDown owner = Owner as ToolStripDropDown;
            if (owner != null)
                owner.Close(ToolStripDropDownCloseReason.ItemClicked);
        }

        public override string ToString()
        {
            return _path;
        }
    }
}
