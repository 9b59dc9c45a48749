/*
 * Runs the main window through the user's steps and checks which buttons are offered, what the
 * status line, scale label and results box say, and what is written to disk. The helpers find
 * controls by walking the whole control tree: the status label is the only bottom-docked Label,
 * and the results box is the only multiline TextBox. Outlined opens the grid photo, calibrates
 * inside one square and finishes a four-point outline around both colour patches, leaving the form
 * ready for Анализ.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// Drives the main window step by step as a user does; run under xvfb-run.
    /// </summary>
    public class MainFormTests
    {
        /// <summary>
        /// Recurses depth first, parent before children, so controls nested inside panels are found
        /// too.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>
        /// Single throws when no button, or more than one, has this text, so a renamed button fails
        /// the test instead of being skipped.
        /// </summary>
        private static bool Offered(Form f, string text) => All(f).Single(c => c is Button && c.Text == text).Enabled;

        private static string Status(Form f) => All(f).OfType<Label>().Single(l => l.Dock == DockStyle.Bottom).Text;

        private static string Results(Form f) => All(f).OfType<TextBox>().Single(t => t.Multiline).Text;

        private static MainForm Outlined(string photo)
        {
            var f = new MainForm();
            f.OpenPhoto(photo);
            f.Calibrate(new Point(150, 150));
            f.StartOutline();
            foreach (var p in new[] { new Point(210, 110), new Point(290, 110), new Point(290, 170), new Point(210, 170) }) f.AddOutlinePoint(p);
            f.FinishOutline();
            return f;
        }

        [Fact]
        public void StartShowsTheWindowOfferingOnlyOpen()
        {
            using (var f = new MainForm())
            {
                f.Show();
                Assert.True(f.Visible);
                Assert.True(Offered(f, "Открыть фото"));
                Assert.False(Offered(f, "Калибровка"));
                Assert.False(Offered(f, "Анализ"));
            }
        }

        [Fact]
        public void OpenShowsThePhotoAndOffersCalibration()
        {
            using (var f = new MainForm())
            {
                f.OpenPhoto(TestPhoto.Grid());
                // 402×302 is the drawn photo's size. The box holds a copy, so its size is compared
                // rather than the object itself.
                Assert.Equal(new Size(402, 302), All(f).OfType<PictureBox>().Single().Image.Size);
                Assert.True(Offered(f, "Калибровка"));
                Assert.False(Offered(f, "Контур"));
            }
        }

        [Fact]
        public void CalibrateShowsScaleAndOffersOutline()
        {
            using (var f = new MainForm())
            {
                f.OpenPhoto(TestPhoto.Grid());
                f.Calibrate(new Point(150, 150));
                // The label rounds to two decimals, so both a scale just under 10, such as 9.95,
                // and one at or over 10 are accepted.
                Assert.Contains(All(f).OfType<Label>(), l => l.Text.StartsWith("Масштаб: 9.9") || l.Text.StartsWith("Масштаб: 10"));
                Assert.True(Offered(f, "Контур"));
            }
        }

        [Fact]
        public void OutlineOffersAnalysisOnlyWhenSomethingIsFilled()
        {
            using (var f = Outlined(TestPhoto.Grid()))
            {
                Assert.True(Offered(f, "Анализ"));
                f.StartOutline();
                // Two points fill nothing, so this new outline withdraws Анализ even though the
                // previous outline had been analysable.
                f.AddOutlinePoint(new Point(210, 110));
                f.AddOutlinePoint(new Point(290, 110));
                f.FinishOutline();
                Assert.False(Offered(f, "Анализ"));
                Assert.StartsWith("Контур пуст", Status(f));
            }
        }

        [Fact]
        public void AnalyseWithShippedRulesShowsEveryClass()
        {
            using (var f = Outlined(TestPhoto.Grid()))
            {
                f.Analyse(MainForm.ПравилаЦветов);
                Assert.StartsWith("Площадь:", Results(f));
                // Every title in the shipped rules file must appear in the results box, whatever
                // that file lists.
                foreach (var rule in JArray.Parse(File.ReadAllText(MainForm.ПравилаЦветов)))
                    Assert.Contains((string)rule["title"], Results(f));
                Assert.True(Offered(f, "Сохранить JSON"));

                string broken = Path.GetTempFileName();
                // A two-channel colour makes the result inactive, which also withdraws the save
                // button that the earlier analysis had enabled.
                File.WriteAllText(broken, "[{\"title\":\"x\",\"color\":\"(1,2)\",\"fillColor\":\"(0,0,0)\"}]");
                f.Analyse(broken);
                Assert.StartsWith("Правила цветов испорчены", Status(f));
                Assert.False(Offered(f, "Сохранить JSON"));
            }
        }

        [Fact]
        public void SaveWritesTheShownNumbersAsJson()
        {
            using (var f = Outlined(TestPhoto.Grid()))
            {
                f.Analyse(MainForm.ПравилаЦветов);
                string path = Path.GetTempFileName();
                f.SaveResults(path);
                var json = JObject.Parse(File.ReadAllText(path));
                // The saved numbers, formatted the way the results box formats them, must appear
                // in that box, which ties the file to what is shown. Four classes are expected.
                Assert.Contains(string.Format("Площадь: {0:0.00} мм²", (double)json["total_area"]), Results(f));
                Assert.Contains(string.Format("Периметр: {0:0.00} мм", (double)json["total_perimeter"]), Results(f));
                Assert.Equal(4, json["classes"].Count());
                Assert.Contains(string.Format("{0}: {1:0.00} мм²", json["classes"][0][0], (double)json["classes"][0][1]), Results(f));
            }
        }

        [Fact]
        public void ZoomWindowOpensOnThePhotoAndZooms()
        {
            using (var f = new MainForm())
            {
                f.OpenPhoto(TestPhoto.Grid());
                Form zoom = f.OpenZoom();
                var viewer = zoom.Controls.OfType<ImageViewer>().Single();
                var picture = All(viewer).OfType<PictureBox>().Single();
                int width = picture.Width;
                viewer.ZoomIn();
                Assert.True(picture.Width > width);
                // Zooming out after ReleaseImage checks that the viewer tolerates zoom with no
                // image loaded.
                viewer.ReleaseImage();
                viewer.ZoomOut();
                zoom.Close();
            }
        }

        [Fact]
        public void ShortcutIsWrittenToTheDesktop()
        {
            using (var f = new MainForm())
            {
                // The shortcut is read back as text and must name App.exe. It is then deleted so
                // repeated runs leave nothing on the desktop.
                string path = f.CreateShortcut();
                Assert.Contains("App.exe", File.ReadAllText(path));
                File.Delete(path);
            }
        }
    }
}
