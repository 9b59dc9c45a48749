using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace App.Tests
{
    /// <summary>
    /// A drawn photo: 2 px black grid lines every 100 px on white, so a 10 mm square gives 10 px
    /// per mm; a red patch 40×40 at (220, 120) and a yellow one 20×40 right of it.
    /// </summary>
    internal static class TestPhoto
    {
        public static readonly Color Red = Color.FromArgb(200, 30, 30);
        public static readonly Color Yellow = Color.FromArgb(230, 210, 60);

        public static string Grid()
        {
            string путь = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            using (var фото = new Bitmap(402, 302))
            using (var g = Graphics.FromImage(фото))
            using (var red = new SolidBrush(Red))
            using (var yellow = new SolidBrush(Yellow))
            {
                g.Clear(Color.White);
                for (int i = 0; i <= 400; i += 100) g.FillRectangle(Brushes.Black, i, 0, 2, 302);
                for (int i = 0; i <= 300; i += 100) g.FillRectangle(Brushes.Black, 0, i, 402, 2);
                g.FillRectangle(red, 220, 120, 40, 40);
                g.FillRectangle(yellow, 260, 120, 20, 40);
                фото.Save(путь, ImageFormat.Png);
            }
            return путь;
        }
    }
}
