/*
 * Main window that takes the user through a fixed sequence: open a photo, calibrate by clicking
 * inside a grid square, click an outline around the wound, analyse its colours, then save the
 * numbers as JSON. All image work goes through one ImageAnalyzer. The form keeps the outline
 * points, the current click mode, the calibrated image and the last result. Steps reset the state
 * that later steps depend on, and most of them end with UpdateCommands, which enables only the
 * buttons whose prerequisites are met. The public step methods are called by the button handlers
 * and can also be driven directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Data;
using Newtonsoft.Json;

namespace App
{
    /// <summary>
    /// Главное окно: открытие фото, калибровка, контур раны и анализ
    /// </summary>
    internal class MainForm : Form
    {
        /// <summary>
        /// Decides what a click on the photo does: Калибровка sends it to Calibrate, Контур sends
        /// it to AddOutlinePoint, and Нет ignores it.
        /// </summary>
        private enum Режим { Нет, Калибровка, Контур }

        /// <summary>
        /// Colour rules shipped beside the program
        /// </summary>
        public static string ПравилаЦветов => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "colors.json");

        /// <summary>
        /// One analyzer is reused for every photo, and LoadImages replaces its images. Its
        /// CanvasGraphics mask, filled by FinishOutline, decides the area that HighlightBoundary
        /// and AnalyzeColors work on.
        /// </summary>
        private readonly ImageAnalyzer анализатор = new ImageAnalyzer();

        /// <summary>
        /// Points of the outline, in the photo's pixels
        /// </summary>
        private readonly List<Point> контур = new List<Point>();

        private Режим режим = Режим.Нет;
        /// <summary>
        /// Kept so OpenZoom can load the file again and use its name as the window title.
        /// </summary>
        private string путьФото;

        /// <summary>
        /// The image that DetectCalibrationSquare returned; null until the photo is calibrated
        /// </summary>
        private Image калибровка;

        /// <summary>
        /// The last analysis
        /// </summary>
        private Group результат;

        private FlowLayoutPanel панельКоманд;
        private Button открыть;
        private Label подписьСтороны;
        private NumericUpDown сторона;
        private Button калибровать;
        private Button начатьКонтур;
        private Button завершитьКонтур;
        private Button анализ;
        private Button сохранить;
        private Button увеличение;
        private Button ярлык;
        private Label масштаб;
        private Panel панельФото;
        private PictureBox фото;
        private Panel панельИтогов;
        private ProgressBar прогресс;
        private TextBox итоги;
        private Label статус;

        /// <summary>
        /// UpdateCommands runs once the controls exist and disables the step buttons, because no
        /// photo is loaded yet. Открыть фото and the shortcut button are never touched by it, so
        /// they stay enabled.
        /// </summary>
        public MainForm()
        {
            InitializeComponent();
            UpdateCommands();
        }

        /// <summary>
        /// Открытие фото
        /// </summary>
        public void OpenPhoto(string путь)
        {
            // If LoadImages throws, the lines below never run, so the form keeps its previous
            // photo path, calibration and outline.
            анализатор.LoadImages(путь);
            путьФото = путь;
            // The calibration, result and outline belong to the previous photo, so all are
            // dropped. This also disables Контур and Анализ until the new photo is calibrated.
            калибровка = null;
            результат = null;
            контур.Clear();
            режим = Режим.Нет;
            итоги.Text = "";
            масштаб.Text = "Масштаб не задан";
            Показать(анализатор.SourceImage);
            статус.Text = "Нажмите «Калибровка» и щёлкните внутри одного квадрата сетки";
            UpdateCommands();
        }

        /// <summary>
        /// Калибровка по щелчку внутри квадрата сетки
        /// </summary>
        public void Calibrate(Point точка)
        {
            // The click point is already in photo pixels, and сторона gives the square's side in
            // mm. For example, 100 px between grid lines with a side of 10 gives about 10 px/mm.
            // The marked copy then replaces the shown image.
            калибровка = анализатор.DetectCalibrationSquare(точка.X, точка.Y, (int)сторона.Value);
            режим = Режим.Нет;
            масштаб.Text = string.Format("Масштаб: {0:0.00} пикс/мм", анализатор.pixelPerMm);
            Показать(калибровка);
            статус.Text = "Нажмите «Контур» и обведите рану щелчками";
            UpdateCommands();
        }

        /// <summary>
        /// Начало нового контура
        /// </summary>
        public void StartOutline()
        {
            // Clearing the points and invalidating removes the old outline from the screen. The
            // analyzer's mask is left as it is until FinishOutline clears it.
            контур.Clear();
            режим = Режим.Контур;
            фото.Invalidate();
            статус.Text = "Щёлкайте по краю раны, затем нажмите «Завершить контур»";
            UpdateCommands();
        }

        public void AddOutlinePoint(Point точка)
        {
            // Points are kept in click order, which both FillPolygon and DrawLines follow.
            // Invalidate makes Фото_Paint draw the new segment.
            контур.Add(точка);
            фото.Invalidate();
        }

        /// <summary>
        /// Заливка контура и подсветка области
        /// </summary>
        public void FinishOutline()
        {
            режим = Режим.Нет;
            // A new outline makes the old analysis stale, so Сохранить JSON stays disabled until
            // Анализ runs again.
            результат = null;
            // The mask keeps only this outline: earlier fills are cleared first.
            анализатор.CanvasGraphics.Clear(Color.Black);
            // Fewer than three points enclose no area, so nothing is filled and the mask stays
            // black. HasResults then stays false and Анализ is not offered.
            if (контур.Count >= 3) анализатор.CanvasGraphics.FillPolygon(Brushes.White, контур.ToArray());
            анализатор.HighlightBoundary(контур);
            Показать(анализатор.OutputImage);
            статус.Text = анализатор.HasResults ? "Нажмите «Анализ»" : "Контур пуст: обведите рану хотя бы тремя точками";
            UpdateCommands();
        }

        /// <summary>
        /// Анализ области по цветам тканей
        /// </summary>
        public void Analyse(string путьПравил)
        {
            // The rules file is read and parsed on every call, so edits to it apply to the next
            // analysis. A missing file or invalid JSON throws here, before the result changes.
            var правила = JsonConvert.DeserializeObject<List<ColorRule>>(File.ReadAllText(путьПравил));
            // The callback writes straight into прогресс.Value, so it must report values from 0 to
            // 100, the bar's default range. The next line forces the bar full whatever the last
            // report was.
            результат = анализатор.AnalyzeColors(правила, p => прогресс.Value = p);
            прогресс.Value = 100;
            Показать(анализатор.OutputImage);
            // When IsActive is false, for example because a colour such as "(1,2)" has only two
            // channels, the results box is cleared rather than left showing numbers from the
            // previous analysis.
            if (результат.IsActive)
            {
                // Area and perimeter come first, then one line per element in list order. For
                // example, 1600 px at 100 px/mm² as two thirds of the area gives "red: 16.00 мм²
                // (66.7 %)".
                итоги.Text = string.Format("Площадь: {0:0.00} мм²\r\nПериметр: {1:0.00} мм\r\n", результат.Area, результат.Perimeter)
                    + string.Concat(результат.Elements.Select(э => string.Format("\r\n{0}: {1:0.00} мм² ({2:0.0} %)", э.Name, э.Area, э.Percent)));
                статус.Text = "Анализ готов";
            }
            else
            {
                итоги.Text = "";
                статус.Text = "Правила цветов испорчены: " + путьПравил;
            }
            UpdateCommands();
        }

        /// <summary>
        /// Сохранение итогов в JSON
        /// </summary>
        public void SaveResults(string путь)
        {
            // This needs a finished, active analysis, and the save button is enabled only then.
            // Each class is written as a [name, area, percent] array under classes.
            var сводка = new AreaSummary
            {
                total_area = результат.Area,
                total_perimeter = результат.Perimeter,
                classes = результат.Elements.Select(э => new List<object> { э.Name, э.Area, э.Percent }).ToList()
            };
            File.WriteAllText(путь, JsonConvert.SerializeObject(сводка, Formatting.Indented));
            статус.Text = "Итоги сохранены: " + путь;
        }

        /// <summary>
        /// Окно увеличения с открытым фото
        /// </summary>
        public Form OpenZoom()
        {
            // The zoom window is modeless and owned by the main form, so it stays above it and
            // closes with it. It loads the photo from its file path rather than from the images
            // the main window shows.
            var просмотр = new ImageViewer { Dock = DockStyle.Fill };
            var плюс = new Button { Text = "+", Width = 40 };
            var минус = new Button { Text = "−", Width = 40 };
            плюс.Click += (s, e) => просмотр.ZoomIn();
            минус.Click += (s, e) => просмотр.ZoomOut();
            var кнопки = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            кнопки.Controls.AddRange(new Control[] { плюс, минус });
            var окно = new Form { Text = Path.GetFileName(путьФото), ClientSize = new Size(800, 600), KeyPreview = true };
            окно.Controls.Add(просмотр);
            окно.Controls.Add(кнопки);
            окно.KeyDown += (s, e) =>
            {
                // Both the numpad keys and the main-row plus and minus keys zoom. KeyPreview lets
                // the window receive them even when a button has focus.
                if (e.KeyCode == Keys.Add || e.KeyCode == Keys.Oemplus) просмотр.ZoomIn();
                if (e.KeyCode == Keys.Subtract || e.KeyCode == Keys.OemMinus) просмотр.ZoomOut();
            };
            // Mono hands the wheel to the window, not to the picture under the cursor.
            окно.MouseWheel += (s, e) => { if (e.Delta > 0) просмотр.ZoomIn(); else просмотр.ZoomOut(); };
            окно.Show(this);
            просмотр.LoadImage(путьФото);
            return окно;
        }

        /// <summary>
        /// Ярлык программы на рабочем столе
        /// </summary>
        public string CreateShortcut()
        {
            // The returned path is built here from the desktop folder and the assembly name plus
            // .lnk, separately from ShortcutHelper's own call.
            string имя = GetType().Assembly.GetName().Name;
            ShortcutHelper.CreateDesktopShortcut(имя);
            string путь = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), имя + ".lnk");
            статус.Text = "Ярлык создан: " + путь;
            return путь;
        }

        /// <summary>
        /// Each step is offered only when the one before it is done
        /// </summary>
        private void UpdateCommands()
        {
            // For example, right after OpenPhoto, calibration and zoom are enabled, while outline,
            // analysis and save are disabled because калибровка and результат are null.
            калибровать.Enabled = анализатор.ready;
            увеличение.Enabled = анализатор.ready;
            начатьКонтур.Enabled = калибровка != null;
            // Завершить контур is enabled only while points are being collected, so the button
            // cannot run FinishOutline outside Контур mode.
            завершитьКонтур.Enabled = режим == Режим.Контур;
            анализ.Enabled = калибровка != null && анализатор.HasResults;
            сохранить.Enabled = результат != null && результат.IsActive;
        }

        /// <summary>
        /// Mono's PictureBox draws no 24-bit image, such as a JPEG photo, so it shows a 32-bit copy
        /// </summary>
        private void Показать(Image изображение)
        {
            // The old copy is disposed only after the new one is assigned, so the PictureBox never
            // holds a disposed image. The caller's image is copied and left undisposed.
            var прежнее = фото.Image;
            фото.Image = new Bitmap(изображение);
            if (прежнее != null) прежнее.Dispose();
            фото.Invalidate();
        }

        private void Открыть_Click(object sender, EventArgs e)
        {
            using (var диалог = new OpenFileDialog { Filter = "Изображения|*.jpg;*.jpeg;*.png;*.bmp;*.tif;*.tiff|Все файлы|*.*" })
            {
                if (диалог.ShowDialog(this) == DialogResult.OK) OpenPhoto(диалог.FileName);
            }
        }

        /// <summary>
        /// This only sets the mode. The calibration itself happens on the next click on the photo.
        /// </summary>
        private void Калибровать_Click(object sender, EventArgs e)
        {
            режим = Режим.Калибровка;
            статус.Text = "Щёлкните внутри одного квадрата калибровочной сетки";
        }

        private void Сохранить_Click(object sender, EventArgs e)
        {
            using (var диалог = new SaveFileDialog { Filter = "JSON|*.json", FileName = "results.json" })
            {
                if (диалог.ShowDialog(this) == DialogResult.OK) SaveResults(диалог.FileName);
            }
        }

        private void Фото_MouseClick(object sender, MouseEventArgs e)
        {
            // e.Location is in photo pixels because фото is sized 1:1 and sits at 0,0 in a
            // scrolling panel. Scrolling moves the PictureBox, not its content.
            if (режим == Режим.Калибровка) Calibrate(e.Location);
            else if (режим == Режим.Контур) AddOutlinePoint(e.Location);
        }

        /// <summary>
        /// The outline is drawn over the shown image, never into the analyzer's images
        /// </summary>
        private void Фото_Paint(object sender, PaintEventArgs e)
        {
            // With fewer than two points there is no segment to draw. While points are being
            // collected the outline stays open with DrawLines, and once finished DrawPolygon
            // closes it back to the first point.
            if (контур.Count < 2) return;
            if (режим == Режим.Контур) e.Graphics.DrawLines(Pens.Lime, контур.ToArray());
            else e.Graphics.DrawPolygon(Pens.Lime, контур.ToArray());
        }

        /// <summary>
        /// Designer code
        /// </summary>
        private void InitializeComponent()
        {
            панельКоманд = new FlowLayoutPanel();
            открыть = new Button();
            подписьСтороны = new Label();
            сторона = new NumericUpDown();
            калибровать = new Button();
            начатьКонтур = new Button();
            завершитьКонтур = new Button();
            анализ = new Button();
            сохранить = new Button();
            увеличение = new Button();
            ярлык = new Button();
            масштаб = new Label();
            панельФото = new Panel();
            фото = new PictureBox();
            панельИтогов = new Panel();
            прогресс = new ProgressBar();
            итоги = new TextBox();
            статус = new Label();
            ((System.ComponentModel.ISupportInitialize)(сторона)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(фото)).BeginInit();
            SuspendLayout();
            // 
            // buttons
            // 
            открыть.Text = "Открыть фото";
            открыть.AutoSize = true;
            открыть.Click += Открыть_Click;
            подписьСтороны.Text = "Сторона квадрата, мм:";
            подписьСтороны.AutoSize = true;
            подписьСтороны.Margin = new Padding(3, 8, 0, 0);
            сторона.Minimum = 1;
            сторона.Maximum = 1000;
            сторона.Value = 10;
            сторона.Width = 60;
            калибровать.Text = "Калибровка";
            калибровать.AutoSize = true;
            калибровать.Click += Калибровать_Click;
            начатьКонтур.Text = "Контур";
            начатьКонтур.AutoSize = true;
            начатьКонтур.Click += (s, e) => StartOutline();
            завершитьКонтур.Text = "Завершить контур";
            завершитьКонтур.AutoSize = true;
            завершитьКонтур.Click += (s, e) => FinishOutline();
            анализ.Text = "Анализ";
            анализ.AutoSize = true;
            анализ.Click += (s, e) => Analyse(ПравилаЦветов);
            сохранить.Text = "Сохранить JSON";
            сохранить.AutoSize = true;
            сохранить.Click += Сохранить_Click;
            увеличение.Text = "Увеличение";
            увеличение.AutoSize = true;
            увеличение.Click += (s, e) => OpenZoom();
            ярлык.Text = "Ярлык на рабочий стол";
            ярлык.AutoSize = true;
            ярлык.Click += (s, e) => CreateShortcut();
            масштаб.Text = "Масштаб не задан";
            масштаб.Dock = DockStyle.Top;
            масштаб.Height = 24;
            масштаб.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // панельКоманд
            // 
            панельКоманд.Dock = DockStyle.Top;
            панельКоманд.AutoSize = true;
            панельКоманд.Controls.AddRange(new Control[] { открыть, подписьСтороны, сторона, калибровать, начатьКонтур, завершитьКонтур, анализ, сохранить, увеличение, ярлык });
            // 
            // фото: 1:1, so a click's X and Y are the photo's pixel coordinates
            // 
            фото.SizeMode = PictureBoxSizeMode.AutoSize;
            фото.Location = new Point(0, 0);
            фото.MouseClick += Фото_MouseClick;
            фото.Paint += Фото_Paint;
            панельФото.Dock = DockStyle.Fill;
            панельФото.AutoScroll = true;
            панельФото.Controls.Add(фото);
            // 
            // панельИтогов
            // 
            прогресс.Dock = DockStyle.Top;
            итоги.Dock = DockStyle.Fill;
            итоги.Multiline = true;
            итоги.ReadOnly = true;
            итоги.ScrollBars = ScrollBars.Vertical;
            панельИтогов.Dock = DockStyle.Right;
            панельИтогов.Width = 300;
            панельИтогов.Controls.Add(итоги);
            панельИтогов.Controls.Add(прогресс);
            панельИтогов.Controls.Add(масштаб);
            // 
            // статус
            // 
            статус.Dock = DockStyle.Bottom;
            статус.Height = 24;
            статус.TextAlign = ContentAlignment.MiddleLeft;
            статус.Text = "Откройте фото раны с калибровочной сеткой";
            // 
            // MainForm
            // 
            ClientSize = new Size(1200, 800);
            Controls.Add(панельФото);
            Controls.Add(панельИтогов);
            Controls.Add(статус);
            Controls.Add(панельКоманд);
            Name = "MainForm";
            Text = "Площадь раны";
            ((System.ComponentModel.ISupportInitialize)(сторона)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(фото)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
