/*
 * Creates a Windows shell link on the desktop that points to the running assembly. It builds a
 * ShellLink COM object, sets its target and description through IShellLink, then writes it to disk
 * through IPersistFile.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices.ComTypes;

namespace App.Data
{
    /// <summary>
    /// Creates a shortcut for this program on the desktop
    /// </summary>
    public static class ShortcutHelper
    {
        public static void CreateDesktopShortcut(string name)
        {
            var shell = new ShellLink() as IShellLink;
            shell.SetDescription("Description");
            // Location is the path of the assembly file holding this code, so the shortcut opens
            // this program.
            shell.SetPath(Assembly.GetExecutingAssembly().Location);

            var file = shell as IPersistFile;
            string desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            file.Save(Path.Combine(desktopPath, name + ".lnk"), false);
        }
    }
}
