/*
 * Renders a compass dial in two stages. SetBounds draws the static parts once into an off-screen
 * bitmap: the ring, a short north line above it, and the 0, 90, 180 and 270 labels. It also stores
 * the centre, radius and dial rectangle. Draw copies that bitmap each time and paints the moving
 * parts on top, so SetBounds must run before the first Draw and again whenever the area changes
 * size. The moving rose has four arms, with the arm that points along the bearing filled red, plus
 * tick marks every 11.25 degrees between them. All pens, brushes, fonts and the bitmap belong to
 * the instance and are released by Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SELVEREN.GIS
{
    public class CompassDrawer : IDisposable
    {
        /// <summary>
        /// Fills the whole buffer in SetBounds, so everything outside the ring and labels shows
        /// this colour when Draw copies the buffer.
        /// </summary>
        private readonly Color _backColor;

        /// <summary>
        /// Plain GDI brush for the labels and the message drawn through Graphics; _blackBrush2 is
        /// its counterpart for filling the black rose arms through GraphicsPlus.
        /// </summary>
        private readonly SolidBrush _blackBrush = new SolidBrush(Color.Black);

        private readonly SolidBrushPlus _blackBrush2 = new SolidBrushPlus(Color.Black);

        private readonly PenPlus _blackPen = new PenPlus(Color.Black, 1);

        /// <summary>
        /// Outline for the one rose arm that points along the bearing; _redBrush fills that same
        /// arm.
        /// </summary>
        private readonly PenPlus _darkRedPen = new PenPlus(Color.FromArgb(180, 0, 0), 1);

        private readonly Font _degreeFont = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Regular);

        /// <summary>
        /// Halo pen of width 2 stroked around the black rose arms; _grayPen4 is the wider pen for
        /// the 45 degree ticks.
        /// </summary>
        private readonly PenPlus _grayPen2 = new PenPlus(Color.FromArgb(150, 150, 150), 2);

        private readonly PenPlus _grayPen4 = new PenPlus(Color.FromArgb(150, 150, 150), 4);

        private readonly Font _headingFont = new Font(FontFamily.GenericSansSerif, 9, FontStyle.Bold);

        private readonly PenPlus _lightRedPen2 = new PenPlus(Color.FromArgb(255, 120, 120), 2);

        /// <summary>
        /// Three-pixel pen for the dial ring and the north line in the buffer.
        /// </summary>
        private readonly PenPlus _outlinePen = new PenPlus(Color.Black, 3);

        private readonly SolidBrushPlus _redBrush = new SolidBrushPlus(Color.FromArgb(180, 0, 0));

        /// <summary>
        /// Static dial image, rebuilt by every SetBounds call and null until the first one.
        /// </summary>
        private Bitmap _compassBuffer;

        /// <summary>
        /// Dial centre relative to the buffer's top-left corner; Draw adds bounds.X and bounds.Y to
        /// place it on screen.
        /// </summary>
        private PointF _absoluteCompassCenter;

        /// <summary>
        /// Square around the ring, also relative to the buffer; Draw uses it as the layout box for
        /// the centred message.
        /// </summary>
        private RectangleF _compassRectangle;

        private float _diameter;

        /// <summary>
        /// Ring radius in pixels, derived in SetBounds from the area and the label sizes; every
        /// length in Draw is measured inward from it.
        /// </summary>
        private float _radius;

        private const string Degrees0 = "0";

        private const string Degrees180 = "180";

        private const string Degrees270 = "270";

        private const string Degrees90 = "90";

        /// <summary>
        /// Length of the vertical north line above the ring; the 0 label sits above its top end.
        /// </summary>
        private const int IndicatorLength = 20;

        private const int LargestTickLen = 30;

        /// <summary>
        /// Half-width, in degrees, of the red arm on each side of its axis; MinorMarkerAngle is the
        /// same for the black arms.
        /// </summary>
        private const double MajorMarkerAngle = 10.0;

        /// <summary>
        /// Radial length of the red arm from its tip at _radius - 2 toward the centre;
        /// MajorMarkerMid is how far in from the tip its widest points sit.
        /// </summary>
        private const int MajorMarkerLen = 40;

        private const int MajorMarkerMid = 25;

        private const int Margin = 3;

        private const double MinorMarkerAngle = 5.0;

        /// <summary>
        /// The black arms reach 46 pixels in, six more than the red one, while their widest points
        /// sit at 30 instead of 25, so they come out longer and narrower.
        /// </summary>
        private const int MinorMarkerLen = MajorMarkerLen + Margin + Margin;

        private const int MinorMarkerMid = 30;

        private const double Pi = 3.141592653589793;

        /// <summary>
        /// Length of the ticks at 11.25 degree steps other than the diagonals, which are 30 pixels
        /// long.
        /// </summary>
        private const int ShortestTickLen = 15;

        /// <summary>
        /// Standard dispose pattern: the work is in Dispose(bool), and SuppressFinalize tells the
        /// runtime this instance needs no finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only stores the background colour; no buffer or geometry exists until SetBounds is
        /// called.
        /// </summary>
        public CompassDrawer(Color backColor)
        {
            _backColor = backColor;
        }

        /// <summary>
        /// Copies the buffer to the top-left corner of bounds, then overlays the rose when bearing
        /// has a value and the message when it is non-empty. Only bounds.X and bounds.Y are used
        /// here; the size and all geometry come from the last SetBounds call, so both calls should
        /// describe the same area.
        /// </summary>
        public void Draw(
            Graphics graphics,
            Rectangle bounds,
            double? bearing,
            double? heading,
            string message)
        {
            graphics.DrawImage(_compassBuffer, bounds.X, bounds.Y);


            // With no bearing, only the static dial and the message are shown.
            if (bearing != null)
            {
                using (var graphicsPlus = GraphicsPlus.FromGraphics(graphics))
                {
                    graphicsPlus.SmoothingMode = SmoothingMode.HighQuality;

                    // Whole turns bring the bearing into 0 to 360: -30 becomes 330 and 725 becomes
                    // 5. Exactly 360 is left as is and later selects the same arm as 0.
                    while (bearing < 0)
                        bearing += 360.0;

                    while (bearing > 360)
                        bearing -= 360.0;

                    // points holds the screen coordinates of one shape at a time, five for a
                    // closed arm or eight for four ticks. q and q1 hold the five outline points of
                    // the red and black arm shapes relative to the centre, worked out for one
                    // quadrant and then turned.
                    var points = new PointF[8];
                    var q = new PointF[MajorMarkerLen/10 + 1];
                    var q1 = new PointF[MajorMarkerLen/10 + 1];

                    // Eight passes at 11.25 degree steps cover one quadrant, and each pass draws
                    // four shapes 90 degrees apart, so together they span the circle. The pass at
                    // angle 0 draws the four arms and the other seven draw ticks.
                    for (double angle = 0; angle < 90; angle += 11.25)
                    {
                        var q2 = 0;
                        // angle2 is folded into 0 to 90 by quarter turns, and q2 counts the turns
                        // removed as a negative number; for bearing 100, angle2 becomes 10 and q2
                        // is -1.
                        var angle2 = bearing.Value + angle;

                        while (angle2 < 0)
                        {
                            angle2 += 90;

                            q2++;
                        }

                        while (angle2 > 90)
                        {
                            angle2 -= 90;

                            q2--;
                        }

                        // Dial centre on screen: the buffer-relative centre shifted by the drawing
                        // position.
                        var x = _absoluteCompassCenter.X + bounds.X;
                        var y = _absoluteCompassCenter.Y + bounds.Y;

                        double factor;

                        // First pass: build the arm outlines for an arm at angle2 in screen terms,
                        // where y grows downward and 0 degrees points up, hence X = r sin and Y =
                        // -r cos.
                        if (Math.Abs(0 - angle) < double.Epsilon)
                        {
                            factor = Math.Sin(Pi*angle2/180.0);
                            // Index 0 is the tip, 2 pixels inside the ring. Index 2 is the inner
                            // end on the same axis, 40 pixels further in for the red shape and 46
                            // for the black one. Both shapes share the tip.
                            q[0].X = (float) ((_radius - 2)*factor);
                            q[2].X = (float) ((_radius - 2 - MajorMarkerLen)*factor);
                            q1[0].X = q[0].X;
                            q1[2].X = (float) ((_radius - 2 - MinorMarkerLen)*factor);

                            factor = Math.Cos(Pi*angle2/180.0);
                            q[0].Y = 0 - (float) ((_radius - 2)*factor);
                            q[2].Y = 0 - (float) ((_radius - 2 - MajorMarkerLen)*factor);
                            q1[0].Y = q[0].Y;
                            q1[2].Y = 0 - (float) ((_radius - 2 - MinorMarkerLen)*factor);

                            // Index 1 is the side point 10 degrees counterclockwise of the axis,
                            // at the mid distance. Below 0 degrees, the else branch shifts by 90
                            // and swaps sine and cosine with sign changes, which yields the same
                            // point while keeping the argument within 0 to 90. For angle2 = 4, the
                            // point at -6 degrees is computed from 84 degrees.
                            angle2 -= MajorMarkerAngle;

                            if (angle2 >= 0)
                            {
                                factor = Math.Sin(Pi*angle2/180.0);
                                q[1].X = (float) ((_radius - 2 - MajorMarkerMid)*factor);
                                factor = Math.Cos(Pi*angle2/180.0);
                                q[1].Y = 0 - (float) ((_radius - 2 - MajorMarkerMid)*factor);
                            }

                            else
                            {
                                angle2 += 90;
                                factor = Math.Cos(Pi*angle2/180.0);
                                q[1].X = 0 - (float) ((_radius - 2 - MajorMarkerMid)*factor);
                                factor = Math.Sin(Pi*angle2/180.0);
                                q[1].Y = 0 - (float) ((_radius - 2 - MajorMarkerMid)*factor);
                                angle2 -= 90;
                            }

                            // The same step for the black shape's side point, 5 degrees
                            // counterclockwise and 30 pixels in from the tip.
                            angle2 += MajorMarkerAngle;
                            angle2 -= MinorMarkerAngle;

                            if (angle2 >= 0)
                            {
                                factor = Math.Sin(Pi*angle2/180.0);
                                q1[1].X = (float) ((_radius - 2 - MinorMarkerMid)*factor);

                                factor = Math.Cos(Pi*angle2/180.0);
                                q1[1].Y = 0 - (float) ((_radius - 2 - MinorMarkerMid)*factor);
                            }

                            else
                            {
                                angle2 += 90;

                                factor = Math.Cos(Pi*angle2/180.0);
                                q1[1].X = 0 - (float) ((_radius - 2 - MinorMarkerMid)*factor);

                                factor = Math.Sin(Pi*angle2/180.0);
                                q1[1].Y = 0 - (float) ((_radius - 2 - MinorMarkerMid)*factor);
                                angle2 -= 90;
                            }

                            // Index 3 is the opposite side point, 10 degrees clockwise. Above 90
                            // degrees, the mirrored shift by -90 gives the same point, and each
                            // branch restores angle2 so the next step again starts from the axis.
                            angle2 += MinorMarkerAngle;
                            angle2 += MajorMarkerAngle;

                            if (angle2 <= 90)
                            {
                                factor = Math.Sin(Pi*angle2/180.0);
                                q[3].X = (float) ((_radius - 2 - MajorMarkerMid)*factor);

                                factor = Math.Cos(Pi*angle2/180.0);
                                q[3].Y = 0 - (float) ((_radius - 2 - MajorMarkerMid)*factor);
                            }

                            else
                            {
                                angle2 -= 90;

                                factor = Math.Cos(Pi*angle2/180.0);
                                q[3].X = (float) ((_radius - 2 - MajorMarkerMid)*factor);

                                factor = Math.Sin(Pi*angle2/180.0);
                                q[3].Y = (float) ((_radius - 2 - MajorMarkerMid)*factor);

                                angle2 += 90;
                            }

                            // The black shape's clockwise side point, 5 degrees past the axis.
                            angle2 -= MajorMarkerAngle;
                            angle2 += MinorMarkerAngle;

                            if (angle2 <= 90)
                            {
                                factor = Math.Sin(Pi*angle2/180.0);
                                q1[3].X = (float) ((_radius - 2 - MinorMarkerMid)*factor);

                                factor = Math.Cos(Pi*angle2/180.0);
                                q1[3].Y = 0 - (float) ((_radius - 2 - MinorMarkerMid)*factor);
                            }

                            else
                            {
                                angle2 -= 90;
                                factor = Math.Cos(Pi*angle2/180.0);
                                q1[3].X = (float) ((_radius - 2 - MinorMarkerMid)*factor);

                                factor = Math.Sin(Pi*angle2/180.0);
                                q1[3].Y = (float) ((_radius - 2 - MinorMarkerMid)*factor);
                                angle2 += 90;
                            }

                            // angle2 is back on the axis here; index 4 repeats the tip so the five
                            // points form a closed outline.
                            angle2 -= MinorMarkerAngle;
                            q[4].X = q[0].X;
                            q[4].Y = q[0].Y;
                            q1[4].X = q1[0].X;
                            q1[4].Y = q1[0].Y;

                            // Each z turns the outline by z quarter turns clockwise: (X, Y)
                            // becomes (-Y, X), then (-X, -Y), then (Y, -X). Arm z points to angle2
                            // + 90z, which equals the bearing exactly when z + q2 is 0; that arm
                            // gets the red shape and the other three the black one. For bearing
                            // 100, q2 is -1, so z = 1 turns the 10 degree axis to 100 and is drawn
                            // red.
                            for (uint z = 0; z < 4; z++)
                            {
                                var q2Array = z + q2 == 0 ? q : q1;

                                switch (z)
                                {
                                    case 0:
                                        for (uint i = 0; i < 5; i++)
                                        {
                                            points[i].X = x + q2Array[i].X;
                                            points[i].Y = y + q2Array[i].Y;
                                        }

                                        break;

                                    case 1:

                                        for (uint i = 0; i < 5; i++)
                                        {
                                            points[i].X = x - q2Array[i].Y;
                                            points[i].Y = y + q2Array[i].X;
                                        }

                                        break;

                                    case 2:

                                        for (uint i = 0; i < 5; i++)
                                        {
                                            points[i].X = x - q2Array[i].X;
                                            points[i].Y = y - q2Array[i].Y;
                                        }

                                        break;

                                    case 3:

                                        for (uint i = 0; i < 5; i++)
                                        {
                                            points[i].X = x + q2Array[i].Y;
                                            points[i].Y = y - q2Array[i].X;
                                        }

                                        break;
                                }

                                // The closed outline is stroked first with a 2 pixel halo pen,
                                // then the kite of tip, side, inner and side points is filled over
                                // it, so only the outer edge of the halo stays visible around the
                                // arm.
                                graphicsPlus.DrawLines(z + q2 == 0 ? _lightRedPen2 : _grayPen2, points.SubArray(0, 5));

                                if (z + q2 == 0)
                                {
                                    using (var path = new GraphicsPath(FillMode.Alternate))
                                    {
                                        path.AddPolygon(points.SubArray(0, 4));
                                        graphicsPlus.FillPath(_redBrush, path);
                                        graphicsPlus.DrawPath(_darkRedPen, path);
                                    }
                                }

                                else
                                {
                                    using (var path = new GraphicsPath(FillMode.Alternate))
                                    {
                                        path.AddPolygon(points.SubArray(0, 4));
                                        graphicsPlus.FillPath(_blackBrush2, path);
                                        graphicsPlus.DrawPath(_blackPen, path);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Tick passes: the 45 degree pass draws the diagonals, 30 pixels long
                            // in the wide gray pen, and the other six draw 15 pixel black ticks.
                            // Each tick runs from the ring inward by its length.
                            double tickLength = Math.Abs(45.0 - angle) < double.Epsilon ? 30 : ShortestTickLen;
                            factor = Math.Sin(Pi*angle2/180.0);

                            // Pairs 0-1, 2-3, 4-5 and 6-7 are the inner and outer ends of the
                            // ticks at angle2, +90, +180 and +270, using the same quarter-turn
                            // swaps as the arms. Folding the bearing by 90 does not move them,
                            // because the four ticks repeat every quarter turn. The int cast cuts
                            // each offset to whole pixels, truncating toward zero.
                            points[0].X = x + (int) ((_radius - tickLength)*factor);
                            points[1].X = x + (int) (_radius*factor);
                            points[2].Y = y + (int) ((_radius - tickLength)*factor);
                            points[3].Y = y + (int) (_radius*factor);
                            points[4].X = x - (int) ((_radius - tickLength)*factor);
                            points[5].X = x - (int) (_radius*factor);
                            points[6].Y = y - (int) ((_radius - tickLength)*factor);
                            points[7].Y = y - (int) (_radius*factor);

                            factor = Math.Cos(Pi*angle2/180.0);

                            points[0].Y = y - (int) ((_radius - tickLength)*factor);
                            points[1].Y = y - (int) (_radius*factor);
                            points[2].X = x + (int) ((_radius - tickLength)*factor);
                            points[3].X = x + (int) (_radius*factor);
                            points[4].Y = y + (int) ((_radius - tickLength)*factor);
                            points[5].Y = y + (int) (_radius*factor);
                            points[6].X = x - (int) ((_radius - tickLength)*factor);
                            points[7].X = x - (int) (_radius*factor);

                            if (Math.Abs(45.0 - angle) < double.Epsilon)
                            {
                                graphicsPlus.DrawLines(_grayPen4, points.SubArray(0, 2));
                                graphicsPlus.DrawLines(_grayPen4, points.SubArray(2, 2));
                                graphicsPlus.DrawLines(_grayPen4, points.SubArray(4, 2));
                                graphicsPlus.DrawLines(_grayPen4, points.SubArray(6, 2));
                            }
                            else
                            {
                                graphicsPlus.DrawLines(_blackPen, points.SubArray(0, 2));
                                graphicsPlus.DrawLines(_blackPen, points.SubArray(2, 2));
                                graphicsPlus.DrawLines(_blackPen, points.SubArray(4, 2));
                                graphicsPlus.DrawLines(_blackPen, points.SubArray(6, 2));
                            }
                        }
                    }
                }
            }

            // The message is centred in the dial square, shifted by the drawing position; NoClip
            // lets text wider than the square run past it instead of being cut.
            if (!string.IsNullOrEmpty(message))
            {
                var layoutRectangle = new RectangleF(_compassRectangle.X + bounds.X, _compassRectangle.Y + bounds.Y,
                    _compassRectangle.Width, _compassRectangle.Height);

                using (var format = new StringFormat
                    {
                        Alignment = StringAlignment.Center,
                        LineAlignment = StringAlignment.Center,
                        FormatFlags = StringFormatFlags.NoClip
                    })
                {
                    graphics.DrawString(message, _headingFont, _blackBrush, layoutRectangle, format);
                }
            }
        }

        /// <summary>
        /// Rebuilds the static dial for an area of the given size; only Width and Height are used
        /// here, because Draw applies the position. It also sets the centre, radius and dial
        /// rectangle that Draw relies on.
        /// </summary>
        public void SetBounds(Rectangle bounds)
        {
            // The previous buffer is released before it is replaced, so repeated resizing does not
            // keep old bitmaps alive.
            if (_compassBuffer != null)
            {
                _compassBuffer.Dispose();
                _compassBuffer = null;
            }

            _compassBuffer = new Bitmap(bounds.Width, bounds.Height);

            using (var graphics = Graphics.FromImage(_compassBuffer))
            {
                graphics.Clear(_backColor);

                // The labels are measured first because the space left for the ring depends on
                // their sizes.
                var size0 = graphics.MeasureString(Degrees0, _degreeFont);
                var size90 = graphics.MeasureString(Degrees90, _degreeFont);
                var size180 = graphics.MeasureString(Degrees180, _degreeFont);
                var size270 = graphics.MeasureString(Degrees270, _degreeFont);

                using (var graphicsPlus = GraphicsPlus.FromGraphics(graphics))
                {
                    graphicsPlus.SmoothingMode = SmoothingMode.HighQuality;

                    // A wider area sizes the ring by its height: the height minus six margins, the
                    // 0 and 180 label heights and the north line, halved. With height 200 and
                    // labels 14 high, the radius is (200 - 66) / 2 = 67.
                    if (bounds.Height < bounds.Width)
                    {
                        _radius = (bounds.Height - (Margin*6 + size0.Height + size180.Height + IndicatorLength))/2;
                        var x = bounds.Width/2f;
                        var y = Margin*3 + _radius + size0.Height + IndicatorLength;
                        _absoluteCompassCenter = new PointF(x, y);
                    }
                    else
                    {
                        // Otherwise the width sizes the ring, leaving the 270 and 90 labels and
                        // two margins on each side. With width 240 and labels 21 and 14 wide, the
                        // radius is (240 - 47) / 2 = 96.5 and the centre x is 6 + 21 + 96.5 =
                        // 123.5. That puts the 270 label 3 pixels from the left edge and ends the
                        // 90 label 3 pixels from the right.
                        _radius = (bounds.Width - (Margin*4 + size270.Width + size90.Width))/2;
                        var x = Margin*2 + size270.Width + _radius;
                        var y = bounds.Height/2f;
                        _absoluteCompassCenter = new PointF(x, y);
                    }

                    _diameter = _radius*2;

                    _compassRectangle = new RectangleF(_absoluteCompassCenter.X - _radius,
                        _absoluteCompassCenter.Y - _radius, _diameter, _diameter);

                    var absoluteDial = new RectangleF(_absoluteCompassCenter.X - _radius,
                        _absoluteCompassCenter.Y - _radius, _diameter, _diameter);

                    graphicsPlus.DrawEllipse(_outlinePen, absoluteDial);

                    // Vertical north line running from one margin above the top of the ring up by
                    // IndicatorLength; the two points differ only in Y.
                    var pointsF = new[]
                        {
                            new PointF {X = _absoluteCompassCenter.X},
                            new PointF {X = _absoluteCompassCenter.X}
                        };

                    pointsF[0].Y = _absoluteCompassCenter.Y - _radius - Margin;
                    pointsF[1].Y = _absoluteCompassCenter.Y - _radius - Margin - IndicatorLength;

                    graphicsPlus.DrawLines(_outlinePen, pointsF);
                }

                // The 0 label sits centred above the north line, one margin above its top end. The
                // other labels sit one margin outside the ring: 180 centred below it, and 270 and
                // 90 centred vertically to the left and right.
                var layoutRectangle = new RectangleF(_absoluteCompassCenter.X - size0.Width/2,
                    _absoluteCompassCenter.Y - _radius - Margin - IndicatorLength - Margin - size0.Height, size0.Width,
                    size0.Height);

                graphics.DrawString(Degrees0, _degreeFont, _blackBrush, layoutRectangle);

                var bottomRectangle = new RectangleF(_absoluteCompassCenter.X - size180.Width/2,
                    _absoluteCompassCenter.Y + _radius + Margin, size180.Width, size180.Height);

                graphics.DrawString(Degrees180, _degreeFont, _blackBrush, bottomRectangle);

                var leftRectangle = new RectangleF(_absoluteCompassCenter.X - _radius - Margin - size270.Width,
                    _absoluteCompassCenter.Y - size270.Height/2, size270.Width, size270.Height);

                graphics.DrawString(Degrees270, _degreeFont, _blackBrush, leftRectangle);

                var rightRectangle = new RectangleF(_absoluteCompassCenter.X + _radius + Margin,
                    _absoluteCompassCenter.Y - size90.Height/2, size90.Width, size90.Height);

                graphics.DrawString(Degrees90, _degreeFont, _blackBrush, rightRectangle);
            }
        }

        /// <summary>
        /// Releases every pen, brush and font created with the instance, plus the current buffer if
        /// SetBounds has made one; with disposing false, nothing is released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _blackBrush.Dispose();
                _blackBrush2.Dispose();
                _blackPen.Dispose();
                _darkRedPen.Dispose();
                _degreeFont.Dispose();
                _grayPen2.Dispose();
                _grayPen4.Dispose();
                _headingFont.Dispose();
                _lightRedPen2.Dispose();
                _outlinePen.Dispose();
                _redBrush.Dispose();

                if (_compassBuffer != null)
                {
                    _compassBuffer.Dispose();
                }
            }
        }
    }
}
