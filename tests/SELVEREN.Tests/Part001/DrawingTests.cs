/*
 * Draws onto a managed Bitmap through the GraphicsPlus wrapper, using its pens, brushes, paths,
 * images and transforms, then reads pixels back to check where the shapes landed. Each drawing
 * test opens a Graphics on the bitmap, wraps it, draws, and reads pixels only after the graphics
 * objects are disposed. The smoothing test checks how mode values are stored and how an invalid
 * one is refused.
 */
extern alias lib;
using System.Drawing;
using System.Linq;
using Xunit;
using GraphicsPlus = lib::System.Drawing.GraphicsPlus;
using PenPlus = lib::System.Drawing.PenPlus;
using SolidBrushPlus = lib::System.Drawing.SolidBrushPlus;
using BitmapPlus = lib::System.Drawing.BitmapPlus;
using GraphicsPath = lib::System.Drawing.Drawing2D.GraphicsPath;
using FillMode = lib::System.Drawing.Drawing2D.FillMode;
using Matrix = lib::System.Drawing.Drawing2D.Matrix;
using SmoothingMode = lib::System.Drawing.Drawing2D.SmoothingMode;
using GraphicsPlusException = lib::System.Drawing.GraphicsPlusException;

namespace SELVEREN.Tests.Part001
{
    // Job 4: draw anti-aliased through native GDI+ onto a Bitmap, as the compass drawer does.
    public class DrawingTests
    {
        /// <summary>
        /// Compares packed ARGB only, because Color equality also looks at whether a colour is
        /// named, so a pixel read back never equals Color.Red directly.
        /// </summary>
        private static bool IsColor(Color pixel, Color expected)
        {
            return pixel.ToArgb() == expected.ToArgb();
        }

        [Fact]
        public void ShapesAreDrawnAntiAliasedOntoTheBitmap()
        {
            using (var bitmap = new Bitmap(100, 100))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                {
                    using (var plus = GraphicsPlus.FromGraphics(graphics))
                    using (var pen = new PenPlus(Color.Blue, 3))
                    using (var brush = new SolidBrushPlus(Color.Red))
                    using (var path = new GraphicsPath(FillMode.Alternate))
                    using (var square = new BitmapPlus(10, 10))
                    {
                        plus.Clear(Color.White);
                        // HighQuality smoothing makes the circle's edge blend, and the rim check
                        // at the end relies on that.
                        plus.SmoothingMode = SmoothingMode.HighQuality;
                        // The ellipse spans x and y from 10 to 50 and is centred at (30, 30),
                        // which the red check at (30, 30) samples.
                        path.AddEllipse(10, 10, 40, 40);
                        plus.FillPath(brush, path);
                        // The 3-pixel-wide vertical line at x = 60 covers the checked pixel (60,
                        // 50).
                        plus.DrawLine(pen, 60, 0, 60, 100);
                        plus.DrawLines(pen, new[] { new PointF(0, 95), new PointF(50, 70) });

                        // The 10 by 10 square is filled lime through its own GraphicsPlus, which
                        // is disposed before the square is drawn at (80, 10), where it covers
                        // pixel (85, 15).
                        using (var onSquare = GraphicsPlus.FromImage(square))
                        using (var green = new SolidBrushPlus(Color.Lime))
                            onSquare.FillRectangle(green, new Rectangle(0, 0, 10, 10));
                        plus.DrawImage(square, new Point(80, 10));

                        using (var half = new Matrix())
                        {
                            // The rotation turns about the origin, so the rectangle is placed at
                            // negative y in order to land inside the bitmap.
                            half.RotateTransform(90);
                            plus.Transform = half;
                            // (85, -30) turned by 90 degrees about the origin lands at (30, 85).
                            plus.FillRectangle(brush, new Rectangle(80, -35, 10, 10));
                        }
                    }
                }

                // Pixels are read after the graphics objects are closed, so all drawing has
                // finished.
                Assert.True(IsColor(bitmap.GetPixel(30, 30), Color.Red));
                Assert.True(IsColor(bitmap.GetPixel(5, 5), Color.White));
                Assert.True(IsColor(bitmap.GetPixel(60, 50), Color.Blue));
                Assert.True(IsColor(bitmap.GetPixel(85, 15), Color.Lime));
                Assert.True(IsColor(bitmap.GetPixel(30, 85), Color.Red));
                // The circle's rim is blended, not stepped.
                var rim = Enumerable.Range(0, 100).Select(x => bitmap.GetPixel(x, 22))
                    .Where(p => !IsColor(p, Color.White) && !IsColor(p, Color.Red));
                Assert.NotEmpty(rim);
            }
        }

        [Fact]
        public void TheTransformReadBackHoldsTheGraphicsRotation()
        {
            using (var bitmap = new Bitmap(100, 100))
            {
                using (var graphics = Graphics.FromImage(bitmap))
                using (var plus = GraphicsPlus.FromGraphics(graphics))
                using (var brush = new SolidBrushPlus(Color.Red))
                {
                    // Reading Transform after RotateTransform must return the rotation; writing it
                    // back and filling the same rectangle as the first test shows this by landing
                    // at (30, 85).
                    plus.RotateTransform(90);
                    using (var turned = plus.Transform)
                        plus.Transform = turned;
                    plus.FillRectangle(brush, new Rectangle(80, -35, 10, 10));
                }

                Assert.True(IsColor(bitmap.GetPixel(30, 85), Color.Red));
            }
        }

        [Fact]
        public void SmoothingModesReachGdiPlusAsItsOwnValues()
        {
            using (var bitmap = new Bitmap(4, 4))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var plus = GraphicsPlus.FromGraphics(graphics))
            {
                plus.SmoothingMode = SmoothingMode.None;
                Assert.Equal(SmoothingMode.None, plus.SmoothingMode);
                plus.SmoothingMode = SmoothingMode.HighQuality;
                // HighQuality is stored as GDI+'s AntiAlias, so it does not read back as set.
                Assert.Equal(SmoothingMode.AntiAlias, plus.SmoothingMode);
                // The Invalid mode reaches GDI+, which refuses it, and the wrapper raises the
                // returned status as a GraphicsPlusException.
                var error = Assert.Throws<GraphicsPlusException>(() => plus.SmoothingMode = SmoothingMode.Invalid);
                Assert.Equal(lib::System.Drawing.GraphicsStatus.InvalidParameter, error.Status);
            }
        }
    }
}
