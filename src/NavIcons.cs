/*
 * Paints small 16 by 16 toolbar glyphs in code. Every public method is a one-line wrapper around a
 * private painter. Each painter starts from the transparent canvas made by Base, draws antialiased
 * shapes in fixed colors and returns the bitmap. The four direction-swap icons share one painter
 * that hands each arrow to DrawArrow, and the tree icon uses DrawMiniFolder twice. No state is
 * kept between calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace MatrixExplorer
{
    internal static class NavIcons
    {
        /// <summary>
        /// Every call paints a new bitmap and nothing is cached, so each caller owns the result and
        /// is responsible for disposing it.
        /// </summary>
        public static Bitmap Back() { return Arrow(false); }
        public static Bitmap Forward() { return Arrow(true); }
        public static Bitmap Up() { return UpArrow(); }
        public static Bitmap Computer() { return ComputerIcon(); }
        public static Bitmap Desktop() { return DesktopIcon(); }
        public static Bitmap Refresh() { return RefreshIcon(); }
        public static Bitmap Go() { return GoArrow(); }
        public static Bitmap Plus() { return PlusIcon(); }
        public static Bitmap Star() { return StarIcon(); }
        public static Bitmap StarPlus() { return StarPlusIcon(); }
        public static Bitmap Tree() { return TreeIcon(); }
        public static Bitmap ViewMenu() { return ViewMenuIcon(); }
        public static Bitmap Sort() { return SortIcon(); }
        /// <summary>
        /// Only the signs of the two arguments matter; (0, -1) reaches DirectionSwapIcon's final
        /// branch, which draws the upward arrow.
        /// </summary>
        public static Bitmap SwapUp() { return DirectionSwapIcon(0, -1); }
        public static Bitmap SwapDown() { return DirectionSwapIcon(0, 1); }
        public static Bitmap SwapLeft() { return DirectionSwapIcon(-1, 0); }
        public static Bitmap SwapRight() { return DirectionSwapIcon(1, 0); }

        static Bitmap Base()
        {
            Bitmap bmp = new Bitmap(16, 16);
            bmp.MakeTransparent(Color.Magenta);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Clearing to Color.Transparent leaves every pixel with zero alpha, so only what
                // the painters draw shows on the toolbar.
                g.Clear(Color.Transparent);
            }
            return bmp;
        }

        static Bitmap Arrow(bool right)
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.FromArgb(42, 88, 156), 2.0f))
            using (SolidBrush fill = new SolidBrush(Color.FromArgb(42, 88, 156)))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Both branches draw a shaft between x 4 and x 12 on the middle row. The
                // triangle's tip sits at the shaft's far end, x 12 for right and x 4 for left, and
                // its base sits at x 8, spanning y 4 to 12.
                if (right)
                {
                    g.DrawLine(pen, 4, 8, 12, 8);
                    g.FillPolygon(fill, new Point[] { new Point(12, 8), new Point(8, 4), new Point(8, 12) });
                }
                else
                {
                    g.DrawLine(pen, 12, 8, 4, 8);
                    g.FillPolygon(fill, new Point[] { new Point(4, 8), new Point(8, 4), new Point(8, 12) });
                }
            }
            return bmp;
        }

        static Bitmap UpArrow()
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.FromArgb(42, 88, 156), 2.0f))
            using (SolidBrush fill = new SolidBrush(Color.FromArgb(42, 88, 156)))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawLine(pen, 8, 12, 8, 4);
                // The tip at y 3 lies one pixel beyond the shaft's end at y 4, so the head, not
                // the flat end of the 2-pixel line, forms the point.
                g.FillPolygon(fill, new Point[] { new Point(8, 3), new Point(4, 8), new Point(12, 8) });
            }
            return bmp;
        }

        static Bitmap ComputerIcon()
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (SolidBrush blue = new SolidBrush(Color.FromArgb(48, 151, 192)))
            using (SolidBrush light = new SolidBrush(Color.FromArgb(118, 205, 229)))
            using (SolidBrush dark = new SolidBrush(Color.FromArgb(76, 86, 96)))
            using (Pen outline = new Pen(Color.FromArgb(38, 92, 126), 1.0f))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The screen is filled, given a lighter band under its top edge and then outlined;
                // the dark rectangles at y 11 and 13 form a neck and a wider foot.
                Rectangle monitor = new Rectangle(2, 3, 12, 8);
                g.FillRectangle(blue, monitor);
                g.FillRectangle(light, 3, 4, 10, 2);
                g.DrawRectangle(outline, monitor);
                g.FillRectangle(dark, 7, 11, 2, 2);
                g.FillRectangle(dark, 5, 13, 6, 1);
            }
            return bmp;
        }

        static Bitmap DesktopIcon()
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (SolidBrush blue = new SolidBrush(Color.FromArgb(73, 159, 214)))
            using (SolidBrush green = new SolidBrush(Color.FromArgb(67, 174, 102)))
            using (SolidBrush dark = new SolidBrush(Color.FromArgb(46, 67, 92)))
            using (SolidBrush light = new SolidBrush(Color.FromArgb(154, 218, 241)))
            using (Pen outline = new Pen(Color.FromArgb(39, 94, 132), 1.0f))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                Rectangle monitor = new Rectangle(2, 3, 12, 10);
                g.FillRectangle(blue, monitor);
                // The green ellipse spans x 1 to 15 and y 8 to 16, past the screen's sides and
                // bottom. The outline drawn last therefore sits on top of the ellipse.
                g.FillEllipse(green, 1, 8, 14, 8);
                g.FillRectangle(dark, 3, 11, 10, 1);
                g.FillEllipse(light, 4, 5, 3, 3);
                g.DrawRectangle(outline, monitor);
            }
            return bmp;
        }

        static Bitmap RefreshIcon()
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.FromArgb(33, 120, 70), 2.0f))
            using (SolidBrush fill = new SolidBrush(Color.FromArgb(33, 120, 70)))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                pen.StartCap = LineCap.Round;
                pen.EndCap = LineCap.Round;
                // GDI+ measures angles clockwise from the positive x axis. The arc therefore
                // starts at 35 degrees (lower right) and sweeps 255 degrees to 290 degrees (upper
                // right). That leaves a 105-degree gap on the right, where the triangle near (12,
                // 3) to (13, 8) forms the arrowhead.
                g.DrawArc(pen, 3, 3, 10, 10, 35, 255);
                g.FillPolygon(fill, new Point[] { new Point(12, 3), new Point(13, 8), new Point(8, 6) });
            }
            return bmp;
        }

        static Bitmap GoArrow()
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.FromArgb(33, 120, 70), 2.0f))
            using (SolidBrush fill = new SolidBrush(Color.FromArgb(33, 120, 70)))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawLine(pen, 3, 8, 12, 8);
                g.FillPolygon(fill, new Point[] { new Point(12, 8), new Point(8, 4), new Point(8, 12) });
            }
            return bmp;
        }

        static Bitmap PlusIcon()
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.FromArgb(33, 120, 70), 2.0f))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawLine(pen, 8, 3, 8, 13);
                g.DrawLine(pen, 3, 8, 13, 8);
            }
            return bmp;
        }

        static Bitmap StarIcon()
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.FromArgb(214, 153, 24), 1.6f))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The ten points alternate between outer tips and inner corners, starting at the
                // top tip (8, 2) and going clockwise. DrawPolygon closes the shape and only
                // strokes the outline, so the star stays hollow.
                PointF[] points = new PointF[]
                {
                    new PointF(8, 2), new PointF(9.8f, 6.0f), new PointF(14, 6.0f),
                    new PointF(10.6f, 8.6f), new PointF(12, 13), new PointF(8, 10.4f),
                    new PointF(4, 13), new PointF(5.4f, 8.6f), new PointF(2, 6.0f),
                    new PointF(6.2f, 6.0f)
                };
                g.DrawPolygon(pen, points);
            }
            return bmp;
        }

        static Bitmap StarPlusIcon()
        {
            // Starting from StarIcon's finished bitmap instead of Base means the plus is drawn
            // over the star, not on a blank canvas.
            Bitmap bmp = StarIcon();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.FromArgb(33, 120, 70), 1.6f))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawLine(pen, 11, 7, 11, 14);
                // The vertical stroke (y 7 to 14) and the horizontal one (x 8 to 14) cross at (11,
                // 10.5), placing the plus over the star's lower right.
                g.DrawLine(pen, 8, 10.5f, 14, 10.5f);
            }
            return bmp;
        }

        static Bitmap TreeIcon()
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen line = new Pen(Color.FromArgb(82, 108, 142), 1.4f))
            using (SolidBrush folder = new SolidBrush(Color.FromArgb(245, 180, 50)))
            using (Pen border = new Pen(Color.FromArgb(174, 124, 32), 1.0f))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // A trunk at x 4 runs from y 4 to 12, with branches at y 5 and y 11. The folders
                // placed at y 2 and y 8 have bodies whose top edges fall on y 5 and y 11, so each
                // branch meets a folder body.
                g.DrawLine(line, 4, 4, 4, 12);
                g.DrawLine(line, 4, 5, 7, 5);
                g.DrawLine(line, 4, 11, 7, 11);
                DrawMiniFolder(g, folder, border, 7, 2);
                DrawMiniFolder(g, folder, border, 7, 8);
            }
            return bmp;
        }

        static Bitmap ViewMenuIcon()
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.FromArgb(82, 108, 142), 1.4f))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawRectangle(pen, 3, 2, 10, 8);
                g.DrawLine(pen, 6, 13, 10, 13);
                g.DrawLine(pen, 8, 10, 8, 13);
            }
            return bmp;
        }

        static Bitmap SortIcon()
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen pen = new Pen(Color.FromArgb(82, 108, 142), 1.4f))
            using (SolidBrush fill = new SolidBrush(Color.FromArgb(82, 108, 142)))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Three left-aligned bars shorten from 7 to 5 to 3 pixels, beside a vertical shaft
                // at x 12 whose downward triangle ends at y 13.
                g.DrawLine(pen, 3, 4, 10, 4);
                g.DrawLine(pen, 3, 8, 8, 8);
                g.DrawLine(pen, 3, 12, 6, 12);
                g.DrawLine(pen, 12, 3, 12, 12);
                g.FillPolygon(fill, new Point[] { new Point(12, 13), new Point(9, 9), new Point(15, 9) });
            }
            return bmp;
        }

        static void DrawMiniFolder(Graphics g, Brush folder, Pen border, int x, int y)
        {
            // The 4 by 2 tab starts one row below y, and the 7 by 5 body starts three rows below
            // y, so the tab sits on the body's top left. Only the body gets a border, which
            // DrawRectangle makes one pixel wider and taller than the fill.
            Rectangle tab = new Rectangle(x, y + 1, 4, 2);
            Rectangle body = new Rectangle(x, y + 3, 7, 5);
            g.FillRectangle(folder, tab);
            g.FillRectangle(folder, body);
            g.DrawRectangle(border, body);
        }

        /// <summary>
        /// The direction is read by sign only, and dx is tested before dy. A positive dx gives a
        /// right arrow and a negative dx a left one. Otherwise a positive dy gives a down arrow,
        /// and every other case, including (0, 0), gives the up arrow.
        /// </summary>
        static Bitmap DirectionSwapIcon(int dx, int dy)
        {
            Bitmap bmp = Base();
            using (Graphics g = Graphics.FromImage(bmp))
            using (Pen panel = new Pen(Color.FromArgb(120, 126, 152, 180), 1.0f))
            using (Pen shadow = new Pen(Color.FromArgb(170, 6, 20, 36), 3.4f))
            using (Pen line = new Pen(Color.FromArgb(34, 173, 255), 2.7f))
            using (SolidBrush shadowBrush = new SolidBrush(Color.FromArgb(170, 6, 20, 36)))
            using (SolidBrush lineBrush = new SolidBrush(Color.FromArgb(34, 173, 255)))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                g.DrawRectangle(panel, 1, 1, 4, 4);
                g.DrawRectangle(panel, 11, 11, 4, 4);

                if (dx > 0)
                {
                    // Each direction draws the same arrow twice. First comes a wider, dark,
                    // semi-transparent copy shifted 1.2 pixels right and down, then the bright
                    // unshifted copy on top, so the dark copy shows only along the lower right.
                    DrawArrow(g, shadow, shadowBrush, new PointF(3.5f, 8.0f), new PointF(13.5f, 8.0f), 1.2f, 1.2f);
                    DrawArrow(g, line, lineBrush, new PointF(3.5f, 8.0f), new PointF(13.5f, 8.0f), 0, 0);
                }
                else if (dx < 0)
                {
                    DrawArrow(g, shadow, shadowBrush, new PointF(12.5f, 8.0f), new PointF(2.5f, 8.0f), 1.2f, 1.2f);
                    DrawArrow(g, line, lineBrush, new PointF(12.5f, 8.0f), new PointF(2.5f, 8.0f), 0, 0);
                }
                else if (dy > 0)
                {
                    DrawArrow(g, shadow, shadowBrush, new PointF(8.0f, 3.5f), new PointF(8.0f, 13.5f), 1.2f, 1.2f);
                    DrawArrow(g, line, lineBrush, new PointF(8.0f, 3.5f), new PointF(8.0f, 13.5f), 0, 0);
                }
                else
                {
                    DrawArrow(g, shadow, shadowBrush, new PointF(8.0f, 12.5f), new PointF(8.0f, 2.5f), 1.2f, 1.2f);
                    DrawArrow(g, line, lineBrush, new PointF(8.0f, 12.5f), new PointF(8.0f, 2.5f), 0, 0);
                }
            }
            return bmp;
        }

        static void DrawArrow(Graphics g, Pen line, Brush head, PointF start, PointF end, float offsetX, float offsetY)
        {
            PointF s = new PointF(start.X + offsetX, start.Y + offsetY);
            PointF e = new PointF(end.X + offsetX, end.Y + offsetY);
            g.DrawLine(line, s, e);

            float dx = e.X - s.X;
            float dy = e.Y - s.Y;
            float len = (float)Math.Sqrt(dx * dx + dy * dy);
            // When start and end are closer than 0.01, dividing by the length would blow up. In
            // that case only the line is drawn and no head.
            if (len <= 0.01f)
                return;

            dx /= len;
            dy /= len;
            // (px, py) is the unit direction turned a quarter turn. It is perpendicular to the
            // shaft and spreads the head's base to both sides.
            float px = -dy;
            float py = dx;
            float headLength = 5.2f;
            float headWidth = 4.1f;
            // The head's base centre c sits 5.2 pixels back from the tip, and the base corners lie
            // 4.1 pixels either side of it. For start (3.5, 8), end (13.5, 8) and no offset:
            // length is 10, unit direction (1, 0), perpendicular (0, 1), c = (8.3, 8), giving the
            // triangle (13.5, 8), (8.3, 12.1), (8.3, 3.9).
            PointF c = new PointF(e.X - dx * headLength, e.Y - dy * headLength);

            PointF[] triangle = new PointF[]
            {
                e,
                new PointF(c.X + px * headWidth, c.Y + py * headWidth),
                new PointF(c.X - px * headWidth, c.Y - py * headWidth)
            };
            g.FillPolygon(head, triangle);
        }
    }
}
