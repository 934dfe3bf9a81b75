/*
 * Draws the compass and signal-bar drawers onto in-memory bitmaps and checks the result by pixel
 * colour. Each image is also saved as a PNG in the temp folder so it can be looked at.
 */
extern alias lib;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using lib::SELVEREN.Gis;
using lib::SELVEREN.GIS;
using lib::SELVEREN.GIS.Positioning;
using Xunit;

namespace SELVEREN.Tests.Part006
{
    public class Drawing006
    {
        /// <summary>
        /// Calls GetPixel once for every pixel and returns the coordinates whose colour passes the
        /// predicate.
        /// </summary>
        static Point[] PixelsOf(Bitmap bitmap, Func<Color, bool> match) =>
            (from x in Enumerable.Range(0, bitmap.Width) from y in Enumerable.Range(0, bitmap.Height)
             where match(bitmap.GetPixel(x, y)) select new Point(x, y)).ToArray();

        /// <summary>
        /// A loose threshold, so anti-aliased reddish pixels still count as red.
        /// </summary>
        static bool IsRed(Color c) => c.R > 180 && c.G < 90 && c.B < 90;

        [Fact]
        public void DrawsTheCompassRoseAlongTheBearing()
        {
            using (var bitmap = new Bitmap(240, 240))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var compass = new CompassDrawer(Color.White))
            {
                var bounds = new Rectangle(0, 0, 240, 240);
                compass.SetBounds(bounds);
                compass.Draw(graphics, bounds, 100, null, "12 m");
                bitmap.Save(Path.Combine(Path.GetTempPath(), "part006-compass.png"), ImageFormat.Png);

                // The red arm points along the bearing from the dial's centre.
                Point[] red = PixelsOf(bitmap, IsRed);
                Assert.NotEmpty(red);
                // The centroid of the red pixels, measured from the dial centre (120, 120) of the
                // 240×240 bitmap.
                double dx = red.Average(p => p.X) - 120, dy = red.Average(p => p.Y) - 120;
                // Screen y grows downward, so Atan2(dx, -dy) measures clockwise from north. A
                // centroid straight to the right (dx > 0, dy = 0) gives 90°. Adding 360 before the
                // modulo maps negative angles into [0, 360).
                double bearing = (Math.Atan2(dx, -dy) * 180 / Math.PI + 360) % 360;
                Assert.InRange(bearing, 95, 105);

                // Without a bearing only the dial and the message are drawn.
                compass.Draw(graphics, bounds, null, null, "no fix");
                Assert.Empty(PixelsOf(bitmap, IsRed));
            }
        }

        [Fact]
        public void DrawsSignalBarsInTheColoursOfTheSystems()
        {
            var satellites = new[] { new Satellite(5, 40, 90, 45), new Satellite(40, 30, 180, 30), new Satellite(70, 20, 270, 60), new Satellite(9, 10, 0, 0) };
            using (var bitmap = new Bitmap(200, 150))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var bars = new SignalBarDrawer())
            {
                graphics.Clear(Color.White);
                // Drawing only the fourth satellite, whose last argument is 0, returns false.
                // Drawing all four returns true.
                Assert.False(bars.Draw(graphics, new Rectangle(0, 0, 200, 150), satellites.Skip(3).ToList()));
                Assert.True(bars.Draw(graphics, new Rectangle(0, 0, 200, 150), satellites));
                bitmap.Save(Path.Combine(Path.GetTempPath(), "part006-signalbars.png"), ImageFormat.Png);

                // Counts the distinct x columns that hold exactly this ARGB colour. Anti-aliased
                // edge pixels of another shade are not counted.
                int Width(Color colour) => PixelsOf(bitmap, c => c.ToArgb() == colour.ToArgb()).Select(p => p.X).Distinct().Count();
                // 60 / 45 ≈ 1.33, which falls inside 1.25–1.42. For the next line, 30 / 45 ≈ 0.67,
                // inside 0.6–0.73.
                Assert.InRange(Width(Color.Gold) / (double)Width(Color.LimeGreen), 1.25, 1.42); // SNR 60 against 45
                Assert.InRange(Width(Color.DodgerBlue) / (double)Width(Color.LimeGreen), 0.6, 0.73); // 30 against 45
            }
        }
    }
}
