/*
 * Static GDI+ helpers that draw rectangles with rounded corners, and single edges of a rectangle.
 * Each rounded variant builds one closed GraphicsPath from lines and quarter-circle arcs whose
 * bounding square is 2 × radius, fills it first when a brush is given, and then outlines it with
 * the pen so the border lies on top of the fill. The top, full and bottom variants differ only in
 * which corners get arcs; the remaining corners are square.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace AppFramework.Utils
{
    public class DrawUtil
    {
        public static void DrawTopRoundRect(Graphics g, Pen p, float X, float Y, float width, float height, float radius, Brush fillBrush)
        {
            using (var gp = new GraphicsPath())
            {
                // GDI+ measures angles clockwise from the positive x-axis with y pointing down, so
                // start 270 with sweep 90 runs from the top of the corner circle to its right
                // side. Example: X=0, Y=0, width=100, radius=5 puts this arc in the box (90, 0,
                // 10, 10).
                gp.AddArc(X + width - (radius * 2), Y, radius * 2, radius * 2, 270, 90);
                gp.AddLine(X + width, Y + radius, X + width, Y + height);
                gp.AddLine(X + width - radius * 2, Y + height, X, Y + height);
                gp.AddLine(X, Y + height - (radius * 2), X, Y + radius);
                gp.AddArc(X, Y, radius * 2, radius * 2, 180, 90);
                // Segments in one figure are joined automatically, and CloseFigure adds the line
                // from the last point back to the first, which here draws the top edge.
                gp.CloseFigure();

                if (fillBrush != null)
                {
                    // Filling comes before DrawPath so the fill does not cover the outline.
                    g.FillPath(fillBrush, gp);
                }
                g.DrawPath(p, gp);
            }
        }

        public static void DrawRoundRect(Graphics g, Pen p, float X, float Y, float width, float height, float radius, Brush fillBrush)
        {
            using (var gp = new GraphicsPath())
            {
                // The path runs clockwise from the top edge, with an arc at each of the four
                // corners.
                gp.AddLine(X + radius, Y, X + width - (radius * 2), Y);
                gp.AddArc(X + width - (radius * 2), Y, radius * 2, radius * 2, 270, 90);
                gp.AddLine(X + width, Y + radius, X + width, Y + height - (radius * 2));
                gp.AddArc(X + width - (radius * 2), Y + height - (radius * 2), radius * 2, radius * 2, 0, 90);
                gp.AddLine(X + width - (radius * 2), Y + height, X + radius, Y + height);
                gp.AddArc(X, Y + height - (radius * 2), radius * 2, radius * 2, 90, 90);
                gp.AddLine(X, Y + height - (radius * 2), X, Y + radius);
                gp.AddArc(X, Y, radius * 2, radius * 2, 180, 90);
                gp.CloseFigure();

                if (fillBrush != null)
                {
                    g.FillPath(fillBrush, gp);
                }
                g.DrawPath(p, gp);
            }
        }

        public static void DrawBottomRoundRect(Graphics g, Pen p, float X, float Y, float width, float height, float radius, Brush fillBrush)
        {
            using (var gp = new GraphicsPath())
            {
                // Starts with the straight top edge; only the two bottom corners get arcs.
                gp.AddLine(X + radius, Y, X + width, Y);
                gp.AddLine(X + width, Y + radius, X + width, Y + height - (radius * 2));
                gp.AddArc(X + width - (radius * 2), Y + height - (radius * 2), radius * 2, radius * 2, 0, 90);
                gp.AddLine(X + width - (radius * 2), Y + height, X + radius, Y + height);
                gp.AddArc(X, Y + height - (radius * 2), radius * 2, radius * 2, 90, 90);
                gp.AddLine(X, Y + height - (radius * 2), X, Y);
                gp.CloseFigure();

                if (fillBrush != null)
                {
                    g.FillPath(fillBrush, gp);
                }
                g.DrawPath(p, gp);
            }
        }

        /// <summary>
        /// Integer Rectangle coordinates; the right and bottom helpers draw at X+Width and
        /// Y+Height, where Graphics.DrawRectangle also places those edges.
        /// </summary>
        public static void DrawTopLine(Rectangle r, Graphics g, Pen p)
        {
            var start = new Point(r.X, r.Y);
            var end = new Point(r.X + r.Width, r.Y);
            g.DrawLine(p, start, end);
        }

        public static void DrawBottomLine(Rectangle r, Graphics g, Pen p)
        {
            var start = new Point(r.X, r.Y + r.Height);
            var end = new Point(r.X + r.Width, r.Y + r.Height);
            g.DrawLine(p, start, end);
        }

        public static void DrawLeftLine(Rectangle r, Graphics g, Pen p)
        {
            var start = new Point(r.X, r.Y);
            var end = new Point(r.X, r.Y + r.Height);
            g.DrawLine(p, start, end);
        }

        public static void DrawRightLine(Rectangle r, Graphics g, Pen p)
        {
            var start = new Point(r.X + r.Width, r.Y);
            var end = new Point(r.X + r.Width, r.Y + r.Height);
            g.DrawLine(p, start, end);
        }
    }
}
