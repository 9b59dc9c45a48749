/*
 * Checks ImageAnalyzer on the drawn grid photo. The tests cover the calibration scale and marking,
 * the rule that highlighting needs a filled mask, areas, perimeter and class shares from colour
 * rules, and the inactive result for a malformed colour. Every test first calibrates a fresh
 * analyzer with a click at (150,150), inside the square between the grid lines at 100 and 200.
 */
using System.Collections.Generic;
using System.Drawing;
using App.Data;
using Xunit;

namespace App.Tests
{
    public class ImageAnalyzerTests
    {
        private static ImageAnalyzer Calibrated(out Image marked)
        {
            var a = new ImageAnalyzer();
            a.LoadImages(TestPhoto.Grid());
            marked = a.DetectCalibrationSquare(150, 150, 10);
            return a;
        }

        [Fact]
        public void CalibrationOnGridGivesPitchOverSideAndOutlinesTheSquare()
        {
            var a = Calibrated(out Image marked);

            Assert.InRange(a.pixelPerMm, 9.8, 10.2);
            Assert.InRange(a.pixelPerMmSq, 96, 104);
            // Pixel (101,150) lies on the square's two-pixel left grid line, which the marked copy
            // paints red.
            Color left = ((Bitmap)marked).GetPixel(101, 150);
            Assert.True(left.R > 200 && left.G < 60, left.ToString());
        }

        [Fact]
        public void HighlightNeedsAFilledMask()
        {
            var a = Calibrated(out _);
            var points = new List<Point> { new Point(210, 110), new Point(290, 110), new Point(290, 170), new Point(210, 170) };

            // The mask is still black here, so even a valid outline leaves HasResults false.
            a.HighlightBoundary(points);
            Assert.False(a.HasResults);

            a.CanvasGraphics.FillPolygon(Brushes.White, points.ToArray());
            a.HighlightBoundary(points);
            Assert.True(a.HasResults);
            Color red = ((Bitmap)a.OutputImage).GetPixel(230, 130);
            Assert.Equal(Color.FromArgb(255, 130, 130).ToArgb(), red.ToArgb());
        }

        [Fact]
        public void AnalyzeColorsGivesAreasPercentsAndBoundary()
        {
            var a = Calibrated(out _);
            // A 60×40 rectangle covers both patches exactly: 1600 red and 800 yellow pixels, 2400
            // in all, so the shares are two thirds and one third.
            a.CanvasGraphics.FillRectangle(Brushes.White, 220, 120, 60, 40);
            var rules = new List<ColorRule>
            {
                new ColorRule { title = "red", color = "(200,30,30)", fillColor = "(0,0,255)" },
                new ColorRule { title = "yellow", color = "(230,210,60)", fillColor = "(0,255,0)" }
            };
            var progress = new List<int>();

            Group r = a.AnalyzeColors(rules, progress.Add);

            Assert.True(r.IsActive);
            Assert.Equal(2400 / a.pixelPerMmSq, r.Area, 6);
            // 196 equals 2 × (59 + 39), the rectangle's edge measured between pixel centres. In
            // OutputImage, red pixels are repainted blue and yellow pixels lime.
            Assert.Equal(196 / a.pixelPerMm, r.Perimeter, 6);
            Assert.Equal(1600 / a.pixelPerMmSq, r.Elements[0].Area, 6);
            Assert.Equal(200d / 3, r.Elements[0].Percent, 3);
            Assert.Equal(100d / 3, r.Elements[1].Percent, 3);
            Assert.NotEmpty(progress);
            Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)a.OutputImage).GetPixel(230, 130).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), ((Bitmap)a.OutputImage).GetPixel(270, 130).ToArgb());
        }

        [Fact]
        public void MalformedColourGivesInactiveResult()
        {
            var a = Calibrated(out _);
            // "(200,30)" has only two channels.
            var rules = new List<ColorRule> { new ColorRule { title = "red", color = "(200,30)", fillColor = "(0,0,255)" } };

            Assert.False(a.AnalyzeColors(rules, p => { }).IsActive);
        }
    }
}
