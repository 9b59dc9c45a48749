/*
 * Measures coloured areas in a loaded photo using a calibration square whose side length is known.
 * LoadImages reads the file into two independent images and creates a blank selection canvas of
 * the same size. DetectCalibrationSquare white-balances a copy of the source from a picked point,
 * locates the square around that point to set the pixel-per-millimetre scales, and keeps that
 * corrected copy with the square outlined in red. The later passes read the canvas as a selection
 * mask, where any canvas pixel whose bytes are not all zero is selected. They rebuild the output
 * image from the corrected copy, either brightened or recoloured per colour rule. Calls must
 * follow that order, because the later passes read the corrected copy and the scales.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace App.Data
{
    /// <summary>
    /// Holds every image and both scales as shared mutable state, so one instance handles one
    /// picture at a time and each load replaces all of it.
    /// </summary>
    class ImageAnalyzer
    {
        /// <summary>
        /// Kept as read from disk: DetectCalibrationSquare samples it and clones it without
        /// changing its pixels.
        /// </summary>
        public Image SourceImage;
        /// <summary>
        /// Colour-corrected clone of SourceImage with the calibration square drawn in red; it is
        /// null until DetectCalibrationSquare runs and is the pixel source for every output pass.
        /// </summary>
        private Image markedImage;
        /// <summary>
        /// A second, separate load of the same file; the passes overwrite its pixels with
        /// brightened or recoloured results.
        /// </summary>
        public Image OutputImage;
        /// <summary>
        /// Selection mask with the size of OutputImage, blank after each load; a pixel whose three
        /// bytes sum to non-zero counts as selected.
        /// </summary>
        private Bitmap canvasBitmap;
        /// <summary>
        /// Draws onto canvasBitmap, so whatever is drawn through it becomes the selection that the
        /// passes read.
        /// </summary>
        public Graphics CanvasGraphics;
        /// <summary>
        /// Draws directly onto OutputImage.
        /// </summary>
        public Graphics OutputGraphics;
        public int ImageWidth;
        public int ImageHeight;
        /// <summary>
        /// Set by HighlightBoundary to true when at least one mask pixel is selected; each load
        /// clears it.
        /// </summary>
        public bool HasResults;

        /// <summary>
        /// Receives progress in percent during AnalyzeColors, from 0 up to just under 100.
        /// </summary>
        public delegate void ProgressCallback(int progress);
        /// <summary>
        /// Set by DetectCalibrationSquare; AnalyzeColors divides the boundary pixel count by it to
        /// give millimetres.
        /// </summary>
        public double pixelPerMm { get; private set; }
        /// <summary>
        /// Pixels per square millimetre, taken from the calibration square's area; AnalyzeColors
        /// divides selected pixel counts by it.
        /// </summary>
        public double pixelPerMmSq { get; private set; }
        /// <summary>
        /// True once LoadImages has read an image.
        /// </summary>
        public bool ready => SourceImage != null;

        /// <summary>
        /// Чтение входящего изображения
        /// </summary>
        public void LoadImages(string путь)
        {
            // Releases the images and drawing surfaces of the previous load before replacing them,
            // since GDI+ objects hold unmanaged memory.
            if (OutputImage != null) OutputImage.Dispose();
            if (SourceImage != null) SourceImage.Dispose();
            if (canvasBitmap != null) canvasBitmap.Dispose();
            if (CanvasGraphics != null) CanvasGraphics.Dispose();
            if (OutputGraphics != null) OutputGraphics.Dispose();
            // Loading the file twice gives two independent images: OutputImage is overwritten by
            // the passes while SourceImage stays as read.
            OutputImage = Image.FromFile(путь);
            SourceImage = Image.FromFile(путь);
            // The new canvas is blank, so no pixel is selected until something is drawn through
            // CanvasGraphics.
            canvasBitmap = new Bitmap(OutputImage.Width, OutputImage.Height);
            CanvasGraphics = Graphics.FromImage(canvasBitmap);
            OutputGraphics = Graphics.FromImage(OutputImage);
            HasResults = false;
            ImageWidth = SourceImage.Width;
            ImageHeight = SourceImage.Height;
        }

        /// <summary>
        /// Заполнение маркеров
        /// </summary>
        public Image DetectCalibrationSquare(int клет_x, int клет_y, int сторона_в_мм)
        {
            // Only one corrected copy is kept, and the image returned by an earlier call is
            // disposed here, so a caller must not keep using it.
            if (markedImage != null) markedImage.Dispose();
            Bitmap исходное = (Bitmap)SourceImage;

            markedImage = (Image)SourceImage.Clone();
            Bitmap маркер = (Bitmap)markedImage;


            // Averages the 3×3 block centred on the picked point; the point must lie at least one
            // pixel inside the image, or GetPixel throws.
            double avg_r = 0, avg_g = 0, avg_b = 0;
            for (int x = клет_x - 1; x <= клет_x + 1; x++)
            {
                for (int y = клет_y - 1; y <= клет_y + 1; y++)
                {
                    Color cl = исходное.GetPixel(x, y);
                    avg_r += cl.R; avg_g += cl.G; avg_b += cl.B;
                }
            }
            avg_r /= 9;
            avg_g /= 9;
            avg_b /= 9;

            // Per-channel gains that turn the sampled colour into neutral grey. Example: averages
            // R 200, G 100, B 150 give a mean of 150 and gains of 0.75, 1.5 and 1.0.
            double triAvg = (avg_r + avg_g + avg_b) / 3.0;
            double coefR = triAvg / avg_r;
            double coefG = triAvg / avg_g;
            double coefB = triAvg / avg_b;

            // Locking as 24bpp gives three bytes per pixel in blue, green, red order, with each
            // row padded to Stride bytes.
            BitmapData image = маркер.LockBits(new Rectangle(0, 0, маркер.Width, маркер.Height), ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int пикс = Math.Abs(image.Stride) * image.Height;
            byte[] rgb_поврежд = new byte[пикс];
            Marshal.Copy(image.Scan0, rgb_поврежд, 0, пикс);
            int смещение = 0;
            int данные = 0;
            // Stride rounded down to a multiple of three, so the inner loop only visits whole byte
            // triples in each row.
            int n = image.Stride - image.Stride % 3;
            for (int y = 0; y < image.Height; y++)
            {
                смещение = y * image.Stride;
                for (int x = 0; x < n; x += 3)
                {
                    данные = смещение + x;
                    // Byte 0 is blue, 1 green and 2 red, matching the gain applied to each;
                    // products above 255 are clamped instead of wrapping.
                    rgb_поврежд[данные] = (byte)(rgb_поврежд[данные] * coefB > 255 ? 255 : rgb_поврежд[данные] * coefB);
                    rgb_поврежд[данные + 1] = (byte)(rgb_поврежд[данные + 1] * coefG > 255 ? 255 : rgb_поврежд[данные + 1] * coefG);
                    rgb_поврежд[данные + 2] = (byte)(rgb_поврежд[данные + 2] * coefR > 255 ? 255 : rgb_поврежд[данные + 2] * coefR);
                }
            }

            ScanParameters маркеры = new ScanParameters();
            List<Point> квадрат = new List<Point>();

            // The scanner gets the corrected buffer before it is written back, so the square is
            // searched in white-balanced colours; квадрат is handed to FindRegion by reference
            // with the picked point, and the corner search below reads whatever points it then
            // holds.
            RegionScanner сканер = new RegionScanner(ref image, ref rgb_поврежд);
            сканер.FindRegion(ref квадрат, new Point(клет_x, клет_y));
            // Half the line thickness measured at the picked point, used below to push each corner
            // outward.
            int полтолщины = сканер.GetLineThickness(new Point(клет_x, клет_y)) / 2;

            // Appending the picked point keeps the list from being empty, so the index 0 used as a
            // fallback below always exists.
            квадрат.Add(new Point(клет_x, клет_y));

            double maxLTop = 0;
            int ltind_x = -1;
            double maxLBottom = 0;
            int lbind_x = -1;
            double maxRTop = 0;
            int rtind_x = -1;
            double maxRBottom = 0;
            int rbind_x = -1;

            // Sorts points into four quadrants around the picked point by strict comparisons and
            // keeps, per quadrant, the index of the point with the greatest squared distance;
            // points on the horizontal or vertical line through the picked point belong to no
            // quadrant.
            for (int i = 0; i < квадрат.Count; i++)
            {
                Point p = квадрат[i];
                double maxL_tmp = Math.Pow((p.X - клет_x), 2) + Math.Pow((p.Y - клет_y), 2);
                if (p.X < клет_x && p.Y < клет_y)
                {
                    if (maxL_tmp > maxLTop)
                    {
                        maxLTop = maxL_tmp;
                        ltind_x = i;
                    }
                }
                else if (p.X < клет_x && p.Y > клет_y)
                {
                    if (maxL_tmp > maxLBottom)
                    {
                        maxLBottom = maxL_tmp;
                        lbind_x = i;
                    }
                }
                else if (p.X > клет_x && p.Y < клет_y)
                {
                    if (maxL_tmp > maxRTop)
                    {
                        maxRTop = maxL_tmp;
                        rtind_x = i;
                    }
                }
                else if (p.X > клет_x && p.Y > клет_y)
                {
                    if (maxL_tmp > maxRBottom)
                    {
                        maxRBottom = maxL_tmp;
                        rbind_x = i;
                    }
                }
            }

            // A quadrant with no point falls back to index 0, the first point in the list, which
            // is the picked point itself when the list held nothing else.
            if (ltind_x == -1) ltind_x = 0;
            if (lbind_x == -1) lbind_x = 0;
            if (rbind_x == -1) rbind_x = 0;
            if (rtind_x == -1) rtind_x = 0;
            // Each corner is pushed outward by полтолщины along both axes, away from the centre.
            маркеры.TopLeftX = квадрат[ltind_x].X - полтолщины;
            маркеры.TopLeftY = квадрат[ltind_x].Y - полтолщины;

            маркеры.TopRightX = квадрат[rtind_x].X + полтолщины;
            маркеры.TopRightY = квадрат[rtind_x].Y - полтолщины;

            маркеры.BottomRightX = квадрат[rbind_x].X + полтолщины;
            маркеры.BottomRightY = квадрат[rbind_x].Y + полтолщины;

            маркеры.BottomLeftX = квадрат[lbind_x].X - полтолщины;
            маркеры.BottomLeftY = квадрат[lbind_x].Y + полтолщины;

            // Averages the two diagonals of the calibration square and divides by √2 to get its
            // side in pixels, then by сторона_в_мм as the side in millimetres. Example:
            // both diagonals 283 px and a value of 10 give (283 + 283) / (2 · 1.414 · 10) ≈ 20 px
            // per mm.
            pixelPerMm = (Math.Sqrt(Math.Pow(маркеры.BottomRightX - маркеры.TopLeftX, 2) + Math.Pow(маркеры.BottomRightY - маркеры.TopLeftY, 2)) + Math.Sqrt(Math.Pow(маркеры.BottomLeftY - маркеры.TopRightY, 2) + Math.Pow(маркеры.BottomLeftX - маркеры.TopRightX, 2))) / (2 * Math.Sqrt(2) * сторона_в_мм);
            // Shoelace formula over the corners in the order top-left, top-right, bottom-right,
            // bottom-left. The -1 shifts move the left and top edges out by one pixel so each span
            // counts both end pixels. Example: corners at 10 and 210 on both axes give 201 × 201 =
            // 40401 px², and a side of 10 then gives 404.01 px per mm².
            int[] localX = new int[] { маркеры.TopLeftX - 1, маркеры.TopRightX, маркеры.BottomRightX, маркеры.BottomLeftX - 1 };
            int[] localY = new int[] { маркеры.TopLeftY - 1, маркеры.TopRightY - 1, маркеры.BottomRightY, маркеры.BottomLeftY };
            pixelPerMmSq = 0;
            for (int i = 0; i < 3; i++)
            {
                pixelPerMmSq += localX[i] * localY[i + 1];
            }
            pixelPerMmSq = pixelPerMmSq + localX[3] * localY[0];
            for (int i = 1; i < 4; i++)
            {
                pixelPerMmSq -= localX[i] * localY[i - 1];
            }
            double sqr = pixelPerMmSq - localX[0] * localY[3];
            // Half the absolute shoelace sum is the area in px², and dividing by the squared side
            // turns it into pixels per mm².
            pixelPerMmSq = Math.Abs(0.5 * Math.Abs(sqr) / Math.Pow(сторона_в_мм, 2));

            // Writes the white-balanced bytes back and unlocks, so markedImage now holds the
            // corrected image that the outline is drawn on.
            Marshal.Copy(rgb_поврежд, 0, image.Scan0, пикс);
            маркер.UnlockBits(image);

            // Draws the four sides and both diagonals of the found square in red, 2 pixels wide,
            // on the corrected copy.
            Graphics gr = Graphics.FromImage(маркер);
            Brush br = new SolidBrush(Color.Red);
            Pen p1 = new Pen(br, 2);
            gr.DrawLine(p1, маркеры.TopLeftX, маркеры.TopLeftY, маркеры.TopRightX, маркеры.TopRightY);
            gr.DrawLine(p1, маркеры.TopLeftX, маркеры.TopLeftY, маркеры.BottomLeftX, маркеры.BottomLeftY);
            gr.DrawLine(p1, маркеры.BottomLeftX, маркеры.BottomLeftY, маркеры.BottomRightX, маркеры.BottomRightY);
            gr.DrawLine(p1, маркеры.BottomRightX, маркеры.BottomRightY, маркеры.TopRightX, маркеры.TopRightY);
            gr.DrawLine(p1, маркеры.TopLeftX, маркеры.TopLeftY, маркеры.BottomRightX, маркеры.BottomRightY);
            gr.DrawLine(p1, маркеры.TopRightX, маркеры.TopRightY, маркеры.BottomLeftX, маркеры.BottomLeftY);
            p1.Dispose();
            br.Dispose();
            gr.Dispose();
            // Returns the field itself, so the caller and the later passes share one image object.
            return markedImage;
        }

        /// <summary>
        /// Rebuilds OutputImage from markedImage: under selected mask pixels each channel gets 100
        /// added, clamped at 255, and elsewhere the corrected pixel is copied; unlike
        /// HighlightBoundary it leaves HasResults alone.
        /// </summary>
        public void BrightenImage()
        {
            Bitmap proc = canvasBitmap;
            Bitmap edit = (Bitmap)markedImage;
            Bitmap orig = (Bitmap)OutputImage;

            Rectangle rect = new Rectangle(0, 0, proc.Width, proc.Height);

            // All three bitmaps are locked with the canvas rectangle and one buffer length; this
            // holds because all three come from the same file at the same size and are locked in
            // the same 24bpp format, so their strides match.
            BitmapData bmpdaten = proc.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData bmpdataC = edit.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData bmpdataN = orig.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb); // массив с исходными данными
            int pix = Math.Abs(bmpdaten.Stride) * bmpdaten.Height;
            byte[] rgbComp = new byte[pix]; // массив с реальными изменениями
            byte[] rgb1 = new byte[pix];
            byte[] rgb0 = new byte[pix]; // массив с данными после преобразования


            Marshal.Copy(bmpdaten.Scan0, rgbComp, 0, pix);
            Marshal.Copy(bmpdataC.Scan0, rgb1, 0, pix);
            Marshal.Copy(bmpdataN.Scan0, rgb0, 0, pix);


            // The loop walks the flat buffer three bytes at a time; when q lands in the leftover
            // bytes at a row's end it jumps by Stride % 3 to the next row start. Example: width 5
            // gives Stride 16, so q = 15 moves to 16.
            int stride = bmpdaten.Stride - bmpdaten.Stride % 3;
            for (int q = 0; q < pix - bmpdaten.Stride % 3; q += 3)
            {
                if (q % bmpdaten.Stride >= stride)
                    q += bmpdaten.Stride % 3;
                {
                    // A mask pixel is selected when its three bytes do not sum to zero.
                    if (rgbComp[q] + rgbComp[q + 1] + rgbComp[q + 2] != 0)
                    {

                        rgb0[q] = rgb1[q] + 100 > 255 ? (byte)255 : (byte)(rgb1[q] + 100);
                        rgb0[q + 1] = rgb1[q + 1] + 100 > 255 ? (byte)255 : (byte)(rgb1[q + 1] + 100);
                        rgb0[q + 2] = rgb1[q + 2] + 100 > 255 ? (byte)255 : (byte)(rgb1[q + 2] + 100);
                    }
                    else
                    {
                        rgb0[q] = rgb1[q];
                        rgb0[q + 1] = rgb1[q + 1];
                        rgb0[q + 2] = rgb1[q + 2];
                    }
                }
            }

            // Only rgb0 changed; the mask and the corrected copy are written back with their bytes
            // as read.
            Marshal.Copy(rgbComp, 0, bmpdaten.Scan0, pix);
            Marshal.Copy(rgb1, 0, bmpdataC.Scan0, pix);
            Marshal.Copy(rgb0, 0, bmpdataN.Scan0, pix); // Копируем массив в картинку



            proc.UnlockBits(bmpdaten);
            edit.UnlockBits(bmpdataC);
            orig.UnlockBits(bmpdataN);
        }

        /// <summary>
        /// Подсветка выделенной области
        /// </summary>
        public void HighlightBoundary(List<Point> points)
        {
            // Rebuilds OutputImage from markedImage exactly as BrightenImage does, and also
            // records in HasResults whether the mask holds any selected pixel.
            Bitmap proc = canvasBitmap;
            Bitmap edit = (Bitmap)markedImage;
            Bitmap orig = (Bitmap)OutputImage;

            Rectangle rect = new Rectangle(0, 0, proc.Width, proc.Height);

            BitmapData bmpdaten = proc.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData bmpdataC = edit.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData bmpdataN = orig.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            int pix = Math.Abs(bmpdaten.Stride) * bmpdaten.Height;
            byte[] rgbComp = new byte[pix];
            byte[] rgb1 = new byte[pix];
            byte[] rgb0 = new byte[pix];

            Marshal.Copy(bmpdaten.Scan0, rgbComp, 0, pix);
            Marshal.Copy(bmpdataC.Scan0, rgb1, 0, pix);
            Marshal.Copy(bmpdataN.Scan0, rgb0, 0, pix);

            // Cleared first, so it ends up true only if this pass meets a selected mask pixel.
            HasResults = false;
            int stride = bmpdaten.Stride - bmpdaten.Stride % 3;
            for (int q = 0; q < pix - bmpdaten.Stride % 3; q += 3)
            {
                if (q % bmpdaten.Stride >= stride)
                    q += bmpdaten.Stride % 3; // пропуск выравнивания строки

                if (rgbComp[q] + rgbComp[q + 1] + rgbComp[q + 2] != 0)
                {
                    HasResults = true;
                    rgb0[q] = rgb1[q] + 100 > 255 ? (byte)255 : (byte)(rgb1[q] + 100);
                    rgb0[q + 1] = rgb1[q + 1] + 100 > 255 ? (byte)255 : (byte)(rgb1[q + 1] + 100);
                    rgb0[q + 2] = rgb1[q + 2] + 100 > 255 ? (byte)255 : (byte)(rgb1[q + 2] + 100);
                }
                else
                {
                    rgb0[q] = rgb1[q];
                    rgb0[q + 1] = rgb1[q + 1];
                    rgb0[q + 2] = rgb1[q + 2];
                }
            }

            Marshal.Copy(rgbComp, 0, bmpdaten.Scan0, pix);
            Marshal.Copy(rgb1, 0, bmpdataC.Scan0, pix);
            Marshal.Copy(rgb0, 0, bmpdataN.Scan0, pix); // Копируем массив в картинку

            proc.UnlockBits(bmpdaten);
            edit.UnlockBits(bmpdataC);
            orig.UnlockBits(bmpdataN);
        }

        /// <summary>
        /// Подсчет квадратов для ячеек
        /// </summary>
        /// <param name="cell">Цвета ячеек</param>
        public Group AnalyzeColors(List<ColorRule> cell, ProgressCallback progress)
        {
            // Returned with IsActive false and no elements if any rule's colour text does not
            // split into three parts.
            var rez = new Group { IsActive = false };
            int i, j;
            int[] color = new int[cell.Count * 3];
            int[] fillColor = new int[cell.Count * 3];
            int ind = 0;
            // Each colour string loses its first and last character and is split on commas; the
            // parts are stored in reverse to match the blue, green, red byte order. Example: a
            // value written "(200,100,50)" becomes 50, 100, 200 at ind, ind + 1 and ind + 2.
            foreach (var x in cell)//Заполнение массива цвета ячеек реальными данными
            {
                var color_sub = x.color.Substring(1, x.color.Length - 2);
                var rgb = color_sub.Split(',');
                if (rgb.Length != 3) return rez;
                color[ind] = Convert.ToInt32(rgb[2]);
                color[ind + 1] = Convert.ToInt32(rgb[1]);
                color[ind + 2] = Convert.ToInt32(rgb[0]);
                color_sub = x.fillColor.Substring(1, x.fillColor.Length - 2);
                rgb = color_sub.Split(',');
                if (rgb.Length != 3) return rez;

                fillColor[ind] = Convert.ToInt32(rgb[2]);
                fillColor[ind + 1] = Convert.ToInt32(rgb[1]);
                fillColor[ind + 2] = Convert.ToInt32(rgb[0]);
                ind += 3;
            }
            // Reads the mask, takes the colour to classify from markedImage, and writes fill
            // colours into OutputImage's buffer.
            Bitmap proc = canvasBitmap;
            Bitmap edit = (Bitmap)markedImage;
            Bitmap orig = (Bitmap)OutputImage;

            Rectangle rect = new Rectangle(0, 0, proc.Width, proc.Height);

            BitmapData bmpdatan = proc.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData bmpdatao = edit.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            BitmapData bmpdatat = orig.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb); // массив с исходными данными
            int pix = Math.Abs(bmpdatan.Stride) * bmpdatan.Height;
            byte[] rgb1 = new byte[pix]; // массив с реальными изменениями
            byte[] rgb2 = new byte[pix];
            byte[] rgb0 = new byte[pix]; // массив с данными после преобразования


            Marshal.Copy(bmpdatan.Scan0, rgb1, 0, pix);
            Marshal.Copy(bmpdatao.Scan0, rgb2, 0, pix);
            Marshal.Copy(bmpdatat.Scan0, rgb0, 0, pix);
            int NumClass = 0;
            int[] numSq = new int[cell.Count];
            int numLin = 0;
            // step is one fiftieth of the buffer, and a report fires when index falls in the first
            // three bytes of a step, roughly every 2 %. Example: index 500000 of a 1000000-byte
            // buffer reports 50.
            int step = pix / 50;
            int index = 0;
            int row = 0;
            int stride = bmpdatan.Stride - bmpdatan.Stride % 3;
            for (i = 0; i < bmpdatan.Height; i++)
            {
                row = i * bmpdatan.Stride;
                for (j = 0; j < stride; j += 3)
                {
                    index = row + j;
                    if (index % step < 3)
                        progress((int)(((float)index / (float)pix) * 100));

                    // Only selected mask pixels are classified, counted and recoloured; the rest
                    // keep OutputImage's current bytes.
                    if (rgb1[index] + rgb1[index + 1] + rgb1[index + 2] != 0)
                    {
                        // Рассчитываем к какому цвету ближе исходный
                        var minD = 255 * 3;
                        // Picks the rule colour with the smallest sum of absolute channel
                        // differences from the corrected pixel; the strict comparison keeps the
                        // earlier rule on a tie. Example: pixel 50,100,200 against rules
                        // 60,100,190 (distance 20) and 50,90,200 (distance 10) picks the second.
                        for (int k = 0; k < cell.Count; k++)
                        {
                            var Dif = Math.Abs(color[k * 3] - rgb2[index])
                                + Math.Abs(color[k * 3 + 1] - rgb2[index + 1])
                                + Math.Abs(color[k * 3 + 2] - rgb2[index + 2]);
                            if (Dif < minD)
                            {
                                minD = Dif;
                                NumClass = k;
                            }
                        }
                        // Counts the pixel for its class and paints that class's fill colour into
                        // the output.
                        numSq[NumClass]++;
                        rgb0[index] = (byte)fillColor[NumClass * 3];
                        rgb0[index + 1] = (byte)fillColor[NumClass * 3 + 1];
                        rgb0[index + 2] = (byte)fillColor[NumClass * 3 + 2];

                        // Поиск края
                        var точка = PixelPoint(index, ref bmpdatan);
                        // Pixels on the outermost rows or columns of the image are never counted
                        // as edge pixels; any other selected pixel with an unselected 4-neighbour
                        // in the mask adds one to the boundary length.
                        if (точка.X > 0 && точка.X < OutputImage.Width - 1 && точка.Y > 0 && точка.Y < OutputImage.Height - 1)
                        {
                            var наКраю = false;

                            int k1 = PixelIndex(точка.X, точка.Y - 1, ref bmpdatan);
                            if (rgb1[k1] + rgb1[k1 + 1] + rgb1[k1 + 2] == 0)
                            {
                                наКраю = true;
                            }
                            k1 = PixelIndex(точка.X - 1, точка.Y, ref bmpdatan);
                            if (rgb1[k1] + rgb1[k1 + 1] + rgb1[k1 + 2] == 0)
                            {
                                наКраю = true;
                            }
                            k1 = PixelIndex(точка.X, точка.Y + 1, ref bmpdatan);
                            if (rgb1[k1] + rgb1[k1 + 1] + rgb1[k1 + 2] == 0)
                            {
                                наКраю = true;
                            }
                            k1 = PixelIndex(точка.X + 1, точка.Y, ref bmpdatan);
                            if (rgb1[k1] + rgb1[k1 + 1] + rgb1[k1 + 2] == 0)
                            {
                                наКраю = true;
                            }
                            if (наКраю) numLin++;
                        }
                    }
                }
            }
            Marshal.Copy(rgb1, 0, bmpdatan.Scan0, pix);
            Marshal.Copy(rgb2, 0, bmpdatao.Scan0, pix);
            Marshal.Copy(rgb0, 0, bmpdatat.Scan0, pix); // Копируем массив в картинку

            proc.UnlockBits(bmpdatan);
            edit.UnlockBits(bmpdatao);
            orig.UnlockBits(bmpdatat);


            // Total selected pixels over all classes, which is the base for the area and for each
            // percentage.
            int num = 0;
            foreach (var x in numSq)
            {
                num += x;
            }
            rez.IsActive = true;
            // Turns pixel counts into mm² and the edge pixel count into mm, taking each edge pixel
            // as one pixel of length. Example: 40401 selected pixels at 404.01 px/mm² give 100
            // mm², and 800 edge pixels at 20 px/mm give 40 mm.
            rez.Area = num / pixelPerMmSq;
            rez.Perimeter = numLin / pixelPerMm;
            for (i = 0; i < cell.Count; i++)
            {
                // Adds one element per rule, in rule order; Percent is that rule's share of all
                // selected pixels, or 0 when none was selected. Example: 1000 of 4000 pixels gives
                // 25.
                rez.Elements.Add(new Element
                {
                    Name = cell[i].title,
                    Area = (float)numSq[i] / pixelPerMmSq,
                    Percent = num == 0 ? 0 : numSq[i] / (float)num * 100d
                });
            }
            return rez;
        }

        /// <summary>
        /// Byte offset of pixel (x, y) in a 24bpp buffer. Example: Stride 16 and (2, 1) give 16 + 6
        /// = 22.
        /// </summary>
        int PixelIndex(int x, int y, ref BitmapData im) // Индекс для координат
        {
            return y * Math.Abs(im.Stride) + x * 3;
        }

        /// <summary>
        /// Inverse of PixelIndex: the remainder within the row gives X, and the whole rows before
        /// it give Y. Example: Stride 16 and n = 22 give X = 6 / 3 = 2 and Y = 16 / 16 = 1.
        /// </summary>
        Point PixelPoint(int n, ref BitmapData im)
        {
            return new Point
            {
                X = n % Math.Abs(im.Stride) / 3,
                Y = (n - n % Math.Abs(im.Stride)) / Math.Abs(im.Stride)
            };
        }

        /// <summary>
        /// Выделение линий(разница есть)
        /// </summary>
        private bool IsDifferentColor(ref byte[] img1, int img1Index, int img2Index)
        {
            // Both offsets index the same buffer, and the two pixels count as different when their
            // channel sums are more than 90 apart. Example: sums of 300 and 200 differ by 100,
            // giving true.
            bool isDifferent = (Math.Abs(img1[img1Index] + img1[img1Index + 1] + img1[img1Index + 2]
                                       - img1[img2Index] - img1[img2Index + 1] - img1[img2Index + 2])) > 90;

            return isDifferent;
        }

        /// <summary>
        /// Выделение линий(картинку надо возвращать)
        /// </summary>
        /// <param name="threshold">Порог уменьшения пловарности</param>
        private Image ExtractLines(Image img1, int threshold)
        {
            // Works on a clone, so the image passed in keeps its pixels.
            Image img = (Image)img1.Clone();
            Bitmap bitmap = (Bitmap)img;
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

            var bitmapData1 = bitmap.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);
            var length = Math.Abs(bitmapData1.Stride) * bitmapData1.Height;
            var rgbValues1 = new byte[length];

            Marshal.Copy(bitmapData1.Scan0, rgbValues1, 0, length);
            int row;
            int index;
            int stride = bitmapData1.Stride - bitmapData1.Stride % 3;
            for (int i = 0; i < bitmapData1.Height; i++)
            {
                row = i * bitmapData1.Stride;
                for (int j = 0; j < stride; j = j + 3)
                {
                    index = row + j;

                    var pixel = rgbValues1[index] + rgbValues1[index + 1] + rgbValues1[index + 2];

                    // Binarises each pixel by its channel sum: above threshold becomes white, at
                    // or below becomes black. Example: threshold 382 turns 128,128,128 (sum 384)
                    // white and 127,127,127 (sum 381) black.
                    if (pixel > threshold)
                    {
                        rgbValues1[index] = 255;
                        rgbValues1[index + 1] = 255;
                        rgbValues1[index + 2] = 255;
                    }
                    else
                    {
                        rgbValues1[index] = 0;
                        rgbValues1[index + 1] = 0;
                        rgbValues1[index + 2] = 0;
                    }
                }
            }

            Marshal.Copy(rgbValues1, 0, bitmapData1.Scan0, length);
            bitmap.UnlockBits(bitmapData1);
            return img;
        }
    }
}
