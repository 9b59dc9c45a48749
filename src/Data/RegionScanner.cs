using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace App.Data
{
    /// <summary>
    /// Поиск области калибровочного квадрата на 24-битном изображении
    /// </summary>
    internal class RegionScanner
    {
        private readonly byte[] данные;
        private readonly int stride;
        private readonly int ширина;
        private readonly int высота;

        public RegionScanner(ref BitmapData image, ref byte[] rgb)
        {
            данные = rgb;
            stride = Math.Abs(image.Stride);
            ширина = image.Width;
            высота = image.Height;
        }

        /// <summary>
        /// Заполнение области от затравки
        /// </summary>
        public void FindRegion(ref List<Point> points, Point seed)
        {
            // A 4-connected flood fill with its own stack, so large squares do not overflow the
            // call stack. Every pixel whose colour is close to the seed's joins the region.
            bool[] пройдено = new bool[ширина * высота];
            Stack<Point> стек = new Stack<Point>();
            стек.Push(seed);
            пройдено[seed.Y * ширина + seed.X] = true;
            while (стек.Count > 0)
            {
                Point p = стек.Pop();
                points.Add(p);
                Point[] соседи = { new Point(p.X + 1, p.Y), new Point(p.X - 1, p.Y), new Point(p.X, p.Y + 1), new Point(p.X, p.Y - 1) };
                foreach (Point с in соседи)
                {
                    if (с.X < 0 || с.Y < 0 || с.X >= ширина || с.Y >= высота) continue;
                    if (пройдено[с.Y * ширина + с.X] || !IsClose(seed, с)) continue;
                    пройдено[с.Y * ширина + с.X] = true;
                    стек.Push(с);
                }
            }
        }

        /// <summary>
        /// Толщина линии, ограничивающей область
        /// </summary>
        public int GetLineThickness(Point seed)
        {
            // Walks right along the seed's row to where the region ends, then counts the pixels of
            // the bounding line up to the next pixel that is close to the seed again.
            int x = seed.X;
            while (x < ширина && IsClose(seed, new Point(x, seed.Y))) x++;
            int толщина = 0;
            while (x < ширина && !IsClose(seed, new Point(x, seed.Y)))
            {
                толщина++;
                x++;
            }
            return толщина;
        }

        /// <summary>
        /// Uses the channel-sum rule of ImageAnalyzer.IsDifferentColor: a difference of at most
        /// 90, out of 0 to 765, counts as close.
        /// </summary>
        private bool IsClose(Point a, Point b)
        {
            int i = a.Y * stride + a.X * 3;
            int j = b.Y * stride + b.X * 3;
            return Math.Abs(данные[i] + данные[i + 1] + данные[i + 2] - данные[j] - данные[j + 1] - данные[j + 2]) <= 90;
        }
    }
}
