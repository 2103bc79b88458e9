using System;
using System.IO;

namespace FileExplorer.Tests
{
    /// <summary>A folder under the temp folder with files and sub-folders made on demand; removed on Dispose.</summary>
    sealed class TempFolder : IDisposable
    {
        public TempFolder()
        {
            // A fresh GUID name keeps tests from sharing a folder.
            Root = Path.Combine(Path.GetTempPath(), "fe-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
        }

        public string Root { get; }

        public string Dir(string relative)
        {
            string path = Path.Combine(Root, relative);
            Directory.CreateDirectory(path);
            return path;
        }

        public string File(string relative, string text = "")
        {
            string path = Path.Combine(Root, relative);
            // Parent folders are made first, so paths like "User/Work/x" need no Dir call. The
            // default text gives an empty file.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            // true deletes everything inside as well.
            Directory.Delete(Root, true);
        }
    }
}
