/*
 * Ink stroke that draws a line, arrow, rectangle or ellipse from its first two stylus points,
 * using a fixed pen colour and size. DrawCore draws the shape directly. For rectangles and
 * ellipses it first passes the two points through GetFirstAndLastPoints, so they become top-left
 * and bottom-right corners. AsStandardStroke turns the shape into ordinary Strokes whose stylus
 * points trace it: sampled ellipse points, rectangle edges filled in with GetPointsBetween and
 * WayPoint, or an arrow shaft plus a head filled with nested triangles from TriPoints. DrawCore
 * reads StylusPoints[0] and [1] unconditionally, so a stroke needs at least two points to render.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace DrawingLib
{
    public class CustomStroke : Stroke
    {
        /// <summary>
        /// Colour and width for DrawCore's pen, kept here because DrawCore only null-checks the
        /// DrawingAttributes passed to it and never reads them.
        /// </summary>
        private readonly Color _penColor;
        private readonly int _penSize;
        private readonly ShapeType _shape;
        /// <summary>
        /// Arrow head length (_triH) and base width (_triW) before the constructor adds half the
        /// pen size to each.
        /// </summary>
        private double _triW = 20;
        private double _triH = 25;

        public CustomStroke(StylusPointCollection pts, ShapeType shape, int size, Color color) : base(pts)
        {
            StylusPoints = pts;

            _shape = shape;
            _penSize = size;
            _penColor = color;
            // Integer division: a pen size of 5 adds 2, giving a head 27 long and 22 wide.
            _triH += _penSize / 2;
            _triW += _penSize / 2;

            // The attributes mirror the pen so anything that renders or clones them sees the same
            // colour and width; curve fitting is off so straight edges are not smoothed.
            DrawingAttributes = new DrawingAttributes() { Color = color, FitToCurve = false, Width = size, Height = size, StylusTip = StylusTip.Ellipse };
        }
        
        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            if (null == drawingContext)
            {
                throw new ArgumentNullException("drawingContext");
            }
            if (null == drawingAttributes)
            {
                throw new ArgumentNullException("drawingAttributes");
            }


            // A flat end cap stops line and arrow shafts exactly at their end points.
            Pen p = new Pen(new SolidColorBrush(_penColor), _penSize);
            p.EndLineCap = PenLineCap.Flat;

             
           
            StylusPoint start = StylusPoints[0];
            StylusPoint end = StylusPoints[1];

            // Rectangles and ellipses are built from a top-left origin and a positive size, so
            // their corners are normalised; lines and arrows keep their drawing direction.
            if (_shape == ShapeType.Ellipse || _shape == ShapeType.Rectangle)
            {
                var pts = GetFirstAndLastPoints();
                start = pts.Item1;
                end = pts.Item2;
            }
            // ShapeType.None has no case here, so such a stroke renders nothing.
            switch (_shape)
            {

                case ShapeType.Ellipse:
                    // Example: corners (20,10) and (60,30) give radii 20 and 10 around the centre
                    // (40,20).
                    var radiusX = Math.Abs(end.X - start.X) / 2;
                    var radiusY = Math.Abs(end.Y - start.Y) / 2;
                    drawingContext.DrawEllipse(null, p, new Point((end.X + start.X) / 2, (end.Y + start.Y) / 2), radiusX, radiusY);
                    break;

                case ShapeType.Rectangle:
                    var rect = new Rect(new Point(start.X, start.Y), new Size(Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y)));
                    drawingContext.DrawRectangle(null, p, rect);
                    break;

                case ShapeType.Line:
                    drawingContext.DrawLine(p, start.ToPoint(), end.ToPoint());
                    break;

                case ShapeType.Arrow:
                    drawingContext.DrawLine(p, start.ToPoint(), end.ToPoint());

                    // The points come back as base corner, base corner, tip; the figure starts at
                    // the tip and closes back to it, and the pen brush fills it.
                    var trPoints = GetTrianglePoints(start.ToPoint(), end.ToPoint());

                    PathGeometry arrowHead = new PathGeometry();
                    PathFigure arrowHeadFigure = new PathFigure();
                    arrowHeadFigure.IsClosed = true;
                    arrowHeadFigure.StartPoint = trPoints[2];

                    var LineSeg = new LineSegment(trPoints[0], true);
                    var LineSeg2 = new LineSegment(trPoints[1], true);
                    arrowHeadFigure.Segments.Add(LineSeg);
                    arrowHeadFigure.Segments.Add(LineSeg2);
                    arrowHead.Figures.Add(arrowHeadFigure);

                    drawingContext.DrawGeometry(p.Brush, p, arrowHead);

                    break;



            }
        }


        private List<Point> GetTrianglePoints(Point start, Point End)
        {
            return TriPoints(start.X, start.Y, End.X, End.Y, _triH, _triW);
        }


        /// <summary>
        /// Gets the three corner points of an arrow head triangle at the end of a line
        /// </summary>
        private List<Point> TriPoints(double x0, double y0, double x1, double y1, double h, double w)
        {
            List<Point> triangle = new List<Point>();
            // D is the shaft length. Dividing the swapped, negated deltas by it gives a unit
            // vector perpendicular to the shaft, scaled by half the width to place the two base
            // corners on either side of the end point.
            double D = Math.Sqrt(Math.Pow(x0 - x1, 2) + Math.Pow(y0 - y1, 2));
            double x2 = x1 + (w / 2) * (y1 - y0) / D;
            double y2 = y1 + (w / 2) * (x0 - x1) / D;
            double x3 = x1 - (w / 2) * (y1 - y0) / D;
            double y3 = y1 - (w / 2) * (x0 - x1) / D;

            double deltaX, deltaY;
            // The tip lies h beyond the end point along the shaft. A vertical shaft has no slope,
            // so it steps straight up or down. Otherwise h is negated for leftward shafts and
            // split into x and y by the slope. Example: start (0,0), end (10,0), h 27, w 22 give
            // corners (10,-11) and (10,11) and tip (37,0).
            if (x1 == x0)
            {
                deltaX = 0;
                deltaY = h;
                if (y1 < y0)
                {
                    deltaY = -h;
                }
                else
                {
                    deltaY = h;
                }
            }
            else
            {
                if (x1 < x0)
                {
                    h = -h;
                }
                double m = ((y1 - y0) / (x1 - x0));
                deltaX = (h / (Math.Sqrt(Math.Pow(m, 2) + 1)));
                deltaY = deltaX * m;
            }
            double xf = x1 + deltaX;
            double yf = y1 + deltaY;

            // Callers depend on this order: index 2 is the tip.
            triangle.Add(new Point(x2, y2));
            triangle.Add(new Point(x3, y3));
            triangle.Add(new Point(xf, yf));

            return triangle;
        }


        /// <summary>
        /// Returns plain Stroke objects that hold the shape in their own stylus points instead of
        /// relying on this class's DrawCore.
        /// </summary>
        public StrokeCollection AsStandardStroke()
        {
            var pts = new StylusPointCollection();
            var list = new StrokeCollection();

            if (_shape == ShapeType.Line)
            {
                // A line is returned as this object itself, not a copy.
                list.Add(this);
            }
            else  if (_shape == ShapeType.Arrow)
            {
                // The arrow shaft becomes a plain two-point stroke, and the head is a separate
                // stroke.
                var stroke = new Stroke(StylusPoints);
                stroke.DrawingAttributes = DrawingAttributes.Clone();
                list.Add(stroke);
                list.Add(MakeTriangleHead());
            }
            else
            {
                // Ellipses get sampled points, and every other shape, None included, gets the
                // rectangle outline; a rectangle tip keeps the outline's corners square.
                Stroke s = new Stroke(_shape == ShapeType.Ellipse ? AddInkCircle() : AddInkPolygon());

                var d = DrawingAttributes.Clone();
                if (_shape == ShapeType.Rectangle)
                {
                    d.StylusTip = StylusTip.Rectangle;
                }
                s.DrawingAttributes = d;
                list.Add(s);
            }
            return list;
        }

        /// <summary>
        /// Fills the arrow head with ink by tracing its outline and then a series of nested
        /// triangles, each closed back to its first corner.
        /// </summary>
        private Stroke MakeTriangleHead()
        {
            StylusPoint start = StylusPoints[0];
            Point startPoint = start.ToPoint();

            StylusPoint end = StylusPoints[1];
            Point endPoint = end.ToPoint();

            var trPoints = GetTrianglePoints(start.ToPoint(), end.ToPoint());
            StylusPointCollection trianglePoints = new StylusPointCollection();
            foreach (Point p in trPoints)
            {
                trianglePoints.Add(new StylusPoint(p.X, p.Y));

            }
            // Returns to the first base corner so the outline is closed.
            trianglePoints.Add(new StylusPoint(trPoints[0].X,trPoints[0].Y));

            // Each pass makes the triangle one unit shorter and one unit narrower. With pen size
            // 5, heights run from 32 down to 1, giving 32 triangles of four points each after the
            // four outline points.
            var width = _triW + _penSize;
            for (double height = _triH + _penSize; height > 0; height--)
            {
                var triPts = TriPoints(startPoint.X, startPoint.Y, endPoint.X, endPoint.Y, height, width);

                foreach (Point p in triPts)
                {
                    trianglePoints.Add(new StylusPoint(p.X, p.Y));

                }
                trianglePoints.Add(new StylusPoint(triPts[0].X, triPts[0].Y));

                width -= 1;
            }

            var stroke = new Stroke(trianglePoints);

            // A 1x1 rectangle tip makes each traced triangle a hairline, so the head is filled by
            // triangles one unit apart.
            var att = DrawingAttributes.Clone();
            att.FitToCurve = false;
            att.StylusTip = StylusTip.Rectangle;
            att.Width = 1;
            att.Height = 1;

            stroke.DrawingAttributes = att;
            return stroke;
        }


        /// <summary>
        /// return first and end points
        /// </summary>
        private Tuple<StylusPoint, StylusPoint> GetFirstAndLastPoints()
        {
            StylusPoint start = StylusPoints[0];
            StylusPoint end = StylusPoints[1];

            var startPoint = start.ToPoint();
            var endPoint = end.ToPoint();

            // Corners are normalised so start is top-left and end bottom-right; a drag down-right
            // is kept as it is, and a drag straight left or up is turned round.
            if (endPoint.Y <= startPoint.Y
                && endPoint.X <= startPoint.X)
            {
                start = StylusPoints[1];
                end = StylusPoints[0];
            }
            else if (startPoint.Y < endPoint.Y
              && startPoint.X > endPoint.X)
            {
                // Drag down and to the left: the rectangle takes its X from the end point and its
                // Y from the start point. Example: start (50,10) and end (20,40) give top-left
                // (20,10) and bottom-right (50,40).
                Rect r = new Rect(endPoint.X, startPoint.Y, Math.Abs(startPoint.X - endPoint.X), Math.Abs(startPoint.Y - endPoint.Y));
                start = new StylusPoint(r.X, r.Y);
                end = new StylusPoint(r.BottomRight.X, r.BottomRight.Y);
            }
            else if (startPoint.Y > endPoint.Y && startPoint.X < endPoint.X)
            {

                // Drag up and to the right: the mirror case, with X taken from the start point and
                // Y from the end point.
                Rect r = new Rect(startPoint.X, endPoint.Y, Math.Abs(startPoint.X - endPoint.X), Math.Abs(startPoint.Y - endPoint.Y));
                start = new StylusPoint(r.X, r.Y);
                end = new StylusPoint(r.BottomRight.X, r.BottomRight.Y);
            }

            // Any other drag, whether down-right, straight down or straight right, comes back
            // unchanged.
            return new Tuple<StylusPoint, StylusPoint>(start, end);
        }

        /// <summary>
        /// Produced an inkcircle
        /// </summary>
        private StylusPointCollection AddInkCircle()
        {
            // The corners are normalised first, so start is top-left and the centre is start plus
            // the radii.
            var pts = GetFirstAndLastPoints();
            var start = pts.Item1;
            var end = pts.Item2;

            var radiusX = Math.Abs(end.X - start.X) / 2;
            var radiusY = Math.Abs(end.Y - start.Y) / 2;

            var circle = new StylusPointCollection();
            var points = new List<Point>();
            double h = 0.05; //The smaller this number, the better the inkcircle is drawn
            var center = new Point(start.X + radiusX, start.Y + radiusY);


            // Angles step by 0.05 radians from 0 while they stay within 2π, giving about 126
            // samples. The last sample falls just short of a full turn, so the check below appends
            // the first point to close the loop.
            for (double n = 0; n <= 2 * Math.PI; n += h)
            {
                var x = center.X + radiusX * Math.Cos(n);
                var y = center.Y + radiusY * Math.Sin(n);
                points.Add(new Point(x, y));
            }
            var first = points[0];
            var last = points[points.Count - 1];
            if (first != last)
            {
                points.Add(first);//Makes sure the circle is closed
            }

            foreach (Point point in points)
            {
                circle.Add(new StylusPoint(point.X, point.Y));
            }
            return circle;
        }

        /// <summary>
        /// Creates a bunch of points between two other points
        /// </summary>
        public static List<Point> GetPointsBetween(Point start, Point end)
        {
            // Fractions start at 0.1 and rise by 0.05 while below 1, giving about 18 points.
            // Neither end point is included, and no point falls before the 10% mark.
            var points = new List<Point>();
            for (double stepOne = 0.1; stepOne < 1; stepOne += 0.05)
            {
                points.Add(WayPoint(start, end, stepOne));
            }
            return points;
        }

        /// <summary>
        /// Gets point on a line between two points
        /// </summary>
        public static Point WayPoint(Point start, Point end, double q)
        {
            // Linear interpolation: q of 0 gives start and q of 1 gives end. Example: from (0,0)
            // to (10,20) with q 0.25 gives (2.5,5).
            double x = start.X + ((end.X - start.X) * q);
            double y = start.Y + ((end.Y - start.Y) * q);
            return new Point(x, y);
        }

        /// <summary>
        /// For creates a fake polygon
        /// </summary>
        private StylusPointCollection AddInkPolygon()
        {
            var polygon = new StylusPointCollection();
            var pts = GetFirstAndLastPoints();
            var start = pts.Item1;
            var end = pts.Item2;

            if (end.ToPoint().X < start.ToPoint().X || end.ToPoint().Y < start.ToPoint().Y)
            {
                start = StylusPoints[1];
                end = StylusPoints[0];
            }

            var rect = new Rect(new Point(start.X, start.Y), new Size(Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y)));
            var netto = new List<Point>();
            var squarePoints = new List<Point>();
            // The corners run clockwise from top-left in screen coordinates, where Y grows
            // downward.
            squarePoints.Add(rect.TopLeft);
            squarePoints.Add(rect.TopRight);
            squarePoints.Add(rect.BottomRight);
            squarePoints.Add(rect.BottomLeft);

            // Each of the first three edges adds its start corner and its interpolated points. The
            // fourth edge is added after the loop and closed by repeating the top-left corner,
            // about 77 points in all.
            for (int i = 0; i < squarePoints.Count - 1; i++)
            {
                netto.Add(squarePoints[i]);
                netto.AddRange(GetPointsBetween(squarePoints[i], squarePoints[i + 1]));
            }

            netto.Add(squarePoints[squarePoints.Count - 1]);
            netto.AddRange(GetPointsBetween(squarePoints[squarePoints.Count - 1], squarePoints[0]));
            netto.Add(squarePoints[0]);


            foreach (Point p in netto)
            {
                polygon.Add(new StylusPoint(p.X, p.Y));
            }

            for (int i = 0; i < polygon.Count; i++)
            {
                var p = polygon[i];
                p.PressureFactor = 1.0f;
            }



            return polygon;
        }

    }
}
