// Stand-in for the Windows shell's ShellLink COM object and its IShellLink interface, which Mono
// does not have. It keeps the members that ShortcutHelper calls, and Save writes a small text
// shortcut file holding the target path and the description instead of a binary .lnk.
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace App.Data
{
    internal interface IShellLink
    {
        void SetDescription(string pszName);

        void SetPath(string pszFile);
    }

    internal class ShellLink : IShellLink, IPersistFile
    {
        private string описание;
        private string путь;

        public void SetDescription(string pszName)
        {
            описание = pszName;
        }

        public void SetPath(string pszFile)
        {
            путь = pszFile;
        }

        public void Save(string pszFileName, bool fRemember)
        {
            // The Windows desktop folder always exists; here it may not, so it is created.
            Directory.CreateDirectory(Path.GetDirectoryName(pszFileName));
            File.WriteAllLines(pszFileName, new[] { "Target=" + путь, "Description=" + описание });
        }

        public void GetClassID(out Guid pClassID)
        {
            throw new NotSupportedException();
        }

        public int IsDirty()
        {
            throw new NotSupportedException();
        }

        public void Load(string pszFileName, int dwMode)
        {
            throw new NotSupportedException();
        }

        public void SaveCompleted(string pszFileName)
        {
            throw new NotSupportedException();
        }

        public void GetCurFile(out string ppszFileName)
        {
            throw new NotSupportedException();
        }
    }
}
