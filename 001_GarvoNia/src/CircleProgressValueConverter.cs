/*
 * Turns a progress value into ring geometry. Below the maximum it builds one slice of a ring,
 * starting at the top and running clockwise, sized to where the value falls between min and max.
 * At or above the maximum it returns a full ring. The bound values must arrive in this fixed
 * order: value, minimum, maximum, actual width, actual height, ring thickness.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace GarvoNia
{
    public class CircleProgressValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = System.Convert.ToDouble(values[0]);
            double min = System.Convert.ToDouble(values[1]);
            double max = System.Convert.ToDouble(values[2]);
            double actW = System.Convert.ToDouble(values[3]);
            double actH = System.Convert.ToDouble(values[4]);
            // The ring fits the smaller dimension and is centred at (r, r), so in a non-square
            // control it sits in the top-left square.
            double r = Math.Min(actW, actH) / 2;
            double w = System.Convert.ToDouble(values[5]);

            if (val < max)
            {
                PathGeometry myPath = new PathGeometry();
                bool largeArc = false;
                // Maps the value to degrees. For example, min 0, max 100 and value 75 give 270;
                // that exceeds 180, so both arcs need IsLargeArc. When the value equals min the
                // angle is 0, the start and end points coincide, and nothing is visible.
                double ActualAngle = (val - min) / (max - min) * 360;
                if (ActualAngle > 180d)
                {
                    largeArc = true;
                }
                double r1 = r;
                double r2 = r - w;
                Point CenterPoint = new Point(r, r);
                Point ActP1 = GetPointByAngle(CenterPoint, r1, 0);
                Point ActP2 = GetPointByAngle(CenterPoint, r1, ActualAngle);
                Point ActP3 = GetPointByAngle(CenterPoint, r2, 0);
                Point ActP4 = GetPointByAngle(CenterPoint, r2, ActualAngle);
                PathFigure aFigure = new PathFigure
                {
                    StartPoint = ActP1

                };

                // The outline runs along the outer arc clockwise from the top to the end angle,
                // then a line goes inward to the inner circle. Next the inner arc runs
                // counterclockwise back to the top, and a final line returns to the start.
                aFigure.Segments.Add(new ArcSegment
                {
                    Point = ActP2,
                    IsLargeArc = largeArc,
                    Size = new Size(r1, r1),
                    SweepDirection = SweepDirection.Clockwise

                });

                aFigure.Segments.Add(new LineSegment
                {
                    Point = ActP4
                });

                aFigure.Segments.Add(new ArcSegment
                {
                    Point = ActP3,
                    IsLargeArc = largeArc,
                    Size = new Size(r2, r2),
                    SweepDirection = SweepDirection.Counterclockwise

                });
                aFigure.Segments.Add(new LineSegment
                {
                    Point = ActP1
                });
                myPath.Figures.Add(aFigure);

                // This degenerate closed line from the origin to the far corner is assumed to keep
                // the geometry bounds at the full control size.
                myPath.Figures.Add(new PathFigure
                {
                    StartPoint = new Point(0, 0),
                    Segments = { 
                             new LineSegment{ Point=new Point(actW,actH) }
                         },
                    IsClosed = true
                });

                return myPath;
            }
            else
            {
                // GeometryGroup's default even-odd fill makes the inner ellipse cut a hole in the
                // outer one, leaving a closed ring.
                return new GeometryGroup
                {
                    Children = {
                             new EllipseGeometry(new Point(r,r),r,r),
                             new EllipseGeometry(new Point(r,r),r-w,r-w)
                         }
                };
            }
        }
        /// <summary>
        /// Converts degrees to radians. Angles are measured clockwise from the top, in screen
        /// coordinates where Y grows downward. For example, 90 gives (cx + r, cy), the rightmost
        /// point.
        /// </summary>
        private Point GetPointByAngle(Point CenterPoint, double r, double angle)
        {
            return new Point
            {
                X = CenterPoint.X + Math.Sin(angle * Math.PI / 180) * r,
                Y = CenterPoint.Y - Math.Cos(angle * Math.PI / 180) * r
            };
        }

        /// <summary>
        /// The conversion is one-way; binding back from geometry is not supported.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
