using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;

namespace App.Data
{
    public class ImageViewer : UserControl
    {
        /// <summary>
        /// Multiplier for zoom effect
        /// </summary>
        private double zoomMultiplier = 1;

        /// <summary>
        /// Image to show
        /// </summary>
        private Image image;

        /// <summary>
        /// Designer code
        /// </summary>
        private IContainer components;

        private PictureBox pictureBox;
        private HScrollBar hScrollBar;
        private VScrollBar vScrollBar;
        private DoubleBufferedPanel panel;

        /// <summary>
        /// Initialize the control
        /// </summary>
        public ImageViewer()
        {
            InitializeComponent();
            pictureBox.MouseWheel += OnMouseWheelZoom;
        }

        /// <summary>
        /// Load an image from a file
        /// </summary>
        /// <param name="filename">Path to file to open</param>
        public void LoadImage(string filename)
        {
            if (!File.Exists(filename)) return;

            ReleaseImage();
            // GDI+ needs the stream of an image for as long as the image lives, so the stream's
            // image is copied before the stream closes.
            using (Stream stream = File.OpenRead(filename))
            using (Image loaded = Image.FromStream(stream))
            {
                image = new Bitmap(loaded);
            }

            // Simulate some zooming to initialise the picturebox size
            OnMouseWheelZoom(this, new HandledMouseEventArgs(MouseButtons.None, 0, 0, 0, -10000));
        }

        /// <summary>
        /// Dispose of any loaded images
        /// </summary>
        public void ReleaseImage()
        {
            if (image != null) image.Dispose();
            image = null;
        }

        /// <summary>
        /// Zoom in
        /// </summary>
        public void ZoomIn()
        {
            OnMouseWheelZoom(this, new HandledMouseEventArgs(MouseButtons.None, 0, pictureBox.Width / 2, pictureBox.Height / 2, 140));
        }

        /// <summary>
        /// Zoom out
        /// </summary>
        public void ZoomOut()
        {
            OnMouseWheelZoom(this, new HandledMouseEventArgs(MouseButtons.None, 0, pictureBox.Width / 2, pictureBox.Height / 2, -140));
        }

        /// <summary>
        /// Mouse wheel has been scrolled for zooming
        /// </summary>
        private void OnMouseWheelZoom(object sender, MouseEventArgs e)
        {
            ((HandledMouseEventArgs)e).Handled = true;

            if (image == null)
                return;

            // Temp storage of picturebox parameters
            int pbW = pictureBox.Width;
            int pbH = pictureBox.Height;

            // Calculate zoom
            double d = e.Delta / 350.0;

            // Stop zooming in any further when the picturebox is already extremely large
            if (d > 0)
            {
                if (pbW > 20000 || pbH > 20000) d = 0;
            }
            zoomMultiplier += d;

            // Zoomed too far in
            if (zoomMultiplier > 15)
                zoomMultiplier -= d;

            // Zoomed too far out
            if (image.Width * zoomMultiplier < panel.Width / 1.5) zoomMultiplier = panel.Width / 1.5 / image.Width;
            if (image.Height * zoomMultiplier < panel.Height / 1.5) zoomMultiplier = panel.Height / 1.5 / image.Height;

            // Calculate new PictureBox parameters
            int Width = (int)(image.Width * zoomMultiplier);
            int Height = (int)(image.Height * zoomMultiplier);
            int dW = Width - pbW; // how zoomed, x axis
            int dH = Height - pbH; // y axis
            // multiply by factor so 'focal point' is centered around mouse cursor
            int newX = pictureBox.Left - (int)(dW * (1f - ((float)pbW - (float)e.X) / pbW));
            int newY = pictureBox.Top - (int)(dH * (1f - ((float)pbH - (float)e.Y) / pbH));

            // Center if smaller than control
            if (Width <= panel.Width)
            {
                newX = (panel.Width - Width) / 2;
            }
            else // Stop scrolling off the left or right
            {
                if (newX > 0) newX = 0;
                if (newX + Width < panel.Width) newX = panel.Width - Width;
            }

            // Center if smaller than control
            if (Height <= panel.Height)
            {
                newY = (panel.Height - Height) / 2;
            }
            else // Stop scrolling off the top or bottom
            {
                if (newY > 0) newY = 0;
                if (newY + Height < panel.Height) newY = panel.Height - Height;
            }

            // Update PictureBox
            pictureBox.Width = Width;
            pictureBox.Height = Height;
            pictureBox.Left = newX;
            pictureBox.Top = newY;

            // Update scrollbars
            int HWidthHax = Width - panel.Width;
            if (HWidthHax < 0) HWidthHax = 0;
            int VHeightHax = Height - panel.Height;
            if (VHeightHax < 0) VHeightHax = 0;
            hScrollBar.Minimum = 0;
            // Make scrollbar larger so it doesn't jump back
            hScrollBar.Enabled = HWidthHax != 0; // Graphical enable/disable
            hScrollBar.Visible = HWidthHax != 0; // Hack? Disables the mouse scroll wheel
            hScrollBar.Maximum = HWidthHax > 0 ? HWidthHax + hScrollBar.LargeChange - 1 : HWidthHax;
            hScrollBar.Value = newX < 0 ? -newX : 0;
            vScrollBar.Minimum = 0;
            vScrollBar.Enabled = VHeightHax != 0;
            vScrollBar.Visible = VHeightHax != 0;
            vScrollBar.Maximum = VHeightHax > 0 ? VHeightHax + vScrollBar.LargeChange - 1 : VHeightHax;
            vScrollBar.Value = newY < 0 ? -newY : 0;

            // Force an immediate repaint
            Invalidate();
            Refresh();
        }

        /// <summary>
        /// Repaint required
        /// </summary>
        private void PictureBox_Paint(object sender, PaintEventArgs e)
        {
            // Required for sharp scaling:
            e.Graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            e.Graphics.PixelOffsetMode = PixelOffsetMode.Half; // Half-pixel offset for correct scaling

            if (image != null)
                e.Graphics.DrawImage(image, 0, 0, pictureBox.Width, pictureBox.Height);
        }

        /// <summary>
        /// Control resized
        /// </summary>
        private void ImageViewer_SizeChanged(object sender, EventArgs e)
        {
            OnMouseWheelZoom(this, new HandledMouseEventArgs(MouseButtons.None, 0, 0, 0, 0));
        }

        /// <summary>
        /// Scrollbar has scrolled
        /// </summary>
        private void VScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            pictureBox.Top = -vScrollBar.Value;
        }

        /// <summary>
        /// Scrollbar has scrolled
        /// </summary>
        private void HScrollBar_Scroll(object sender, ScrollEventArgs e)
        {
            pictureBox.Left = -hScrollBar.Value;
        }

        /// <summary>
        /// Designer code
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) ReleaseImage();
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer code
        /// </summary>
        private void InitializeComponent()
        {
            pictureBox = new PictureBox();
            hScrollBar = new HScrollBar();
            vScrollBar = new VScrollBar();
            panel = new DoubleBufferedPanel();
            ((System.ComponentModel.ISupportInitialize)(pictureBox)).BeginInit();
            panel.SuspendLayout();
            SuspendLayout();
            // 
            // pictureBox1
            // 
            pictureBox.Location = new Point(62, 67);
            pictureBox.Name = "pictureBox1";
            pictureBox.Size = new Size(1, 1);
            pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            pictureBox.TabIndex = 0;
            pictureBox.TabStop = false;
            pictureBox.Paint += PictureBox_Paint;
            // 
            // hScrollBar1
            // 
            hScrollBar.Dock = DockStyle.Bottom;
            hScrollBar.Location = new Point(0, 133);
            hScrollBar.Name = "hScrollBar1";
            hScrollBar.Size = new Size(133, 17);
            hScrollBar.TabIndex = 1;
            hScrollBar.Scroll += HScrollBar_Scroll;
            // 
            // vScrollBar1
            // 
            vScrollBar.Dock = DockStyle.Right;
            vScrollBar.Location = new Point(133, 0);
            vScrollBar.Name = "vScrollBar1";
            vScrollBar.Size = new Size(17, 150);
            vScrollBar.TabIndex = 2;
            vScrollBar.Scroll += VScrollBar_Scroll;
            // 
            // userControl11
            //
            panel.Controls.Add(pictureBox);
            panel.Dock = DockStyle.Fill;
            panel.Location = new Point(0, 0);
            panel.Name = "userControl11";
            panel.Size = new Size(133, 133);
            panel.TabIndex = 3;
            // 
            // UserControl1
            // 
            AutoScaleDimensions = new SizeF(96F, 96F);
            AutoScaleMode = AutoScaleMode.Dpi;
            BackColor = SystemColors.ControlLight;
            Controls.Add(panel);
            Controls.Add(hScrollBar);
            Controls.Add(vScrollBar);
            Name = "UserControl1";
            SizeChanged += ImageViewer_SizeChanged;
            ((System.ComponentModel.ISupportInitialize)(pictureBox)).EndInit();
            panel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
