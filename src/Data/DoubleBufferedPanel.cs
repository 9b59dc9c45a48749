using System.Windows.Forms;

namespace App.Data
{
    /// <summary>
    /// Panel that paints through a back buffer, so ImageViewer does not flicker while zooming.
    /// </summary>
    public class DoubleBufferedPanel : Panel
    {
        public DoubleBufferedPanel()
        {
            DoubleBuffered = true;
        }
    }
}
