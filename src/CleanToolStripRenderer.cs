/*
 * Draws tool strips and menus in a flat style. The renderer replaces the strip border with a
 * single bottom rule and paints selected menu items itself. Everything else comes from the base
 * professional renderer, which is fed by CleanColorTable. The two colors passed to the constructor
 * are used only by the renderer's own overrides, not by the color table.
 */
using System.Drawing;
using System.Windows.Forms;

namespace MatrixExplorer
{
    public class CleanToolStripRenderer : ToolStripProfessionalRenderer
    {
        readonly Color _line;
        readonly Color _accent;

        public CleanToolStripRenderer(Color line, Color accent) : base(new CleanColorTable())
        {
            _line = line;
            _accent = accent;
        }

        protected override void OnRenderToolStripBorder(ToolStripRenderEventArgs e)
        {
            using (Pen pen = new Pen(_line))
            {
                // Only a one-pixel rule on the strip's last row is drawn, in the line color, so
                // the default border never appears.
                e.Graphics.DrawLine(pen, 0, e.ToolStrip.Height - 1, e.ToolStrip.Width, e.ToolStrip.Height - 1);
            }
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            Rectangle rect = new Rectangle(Point.Empty, e.Item.Size);
            if (e.Item.Selected)
            {
                using (SolidBrush brush = new SolidBrush(Color.FromArgb(236, 243, 255)))
                {
                    e.Graphics.FillRectangle(brush, rect);
                }
                using (Pen pen = new Pen(_accent))
                {
                    // Subtracting one from the width and height keeps the accent outline's right
                    // and bottom edges inside the item.
                    e.Graphics.DrawRectangle(pen, 0, 0, rect.Width - 1, rect.Height - 1);
                }
            }
            else
            {
                base.OnRenderMenuItemBackground(e);
            }
        }
    }

    public class CleanColorTable : ProfessionalColorTable
    {
        public override Color MenuItemSelected { get { return Color.FromArgb(236, 243, 255); } }
        public override Color MenuItemBorder { get { return Color.FromArgb(31, 117, 255); } }
        public override Color ToolStripDropDownBackground { get { return Color.White; } }
        public override Color ImageMarginGradientBegin { get { return Color.White; } }
        public override Color ImageMarginGradientMiddle { get { return Color.White; } }
        public override Color ImageMarginGradientEnd { get { return Color.White; } }
    }
}
