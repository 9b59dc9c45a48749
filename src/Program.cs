/*
 * Starts the application: it turns on visual styles and GDI text rendering, then runs MainForm
 * until that window closes.
 */
using System;
using System.Windows.Forms;

namespace App
{
    static class Program
    {
        /// <summary>
        /// Точка входа: главное окно
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
