using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace FileExplorer.ViewModel
{
    /// <summary>
    /// One file or folder as the shell lists it.
    /// </summary>
    public class DirInfo
    {
        public enum DirInfoType
        {
            Folder,
            File,
            ProgramShortcut
        }

        public DirInfo(FileSystemInfo info)
        {
            Name = info.Name;
            Path = info.FullName;
            Ext = info.Extension.ToLowerInvariant();
            IsFolder = info is DirectoryInfo;
            LastWriteTime = info.LastWriteTime;

            if (IsFolder)
            {
                DirType = (int)DirInfoType.Folder;
            }
            else if (Ext == ".lnk" || Ext == ".exe")
            {
                DirType = (int)DirInfoType.ProgramShortcut;
            }
            else
            {
                DirType = (int)DirInfoType.File;
            }

            // Shortcuts and libraries are shown by name alone, as the Windows shell shows them.
            DisplayName = !IsFolder && (Ext == ".lnk" || Ext == ".url" || Ext == ".library-ms")
                ? System.IO.Path.GetFileNameWithoutExtension(Name) : Name;
        }

        public string Name { get; private set; }
        public string Path { get; private set; }
        public string Ext { get; private set; }
        public string DisplayName { get; private set; }
        public bool IsFolder { get; private set; }
        public int DirType { get; private set; }
        public DateTime LastWriteTime { get; private set; }

        /// <summary>
        /// The folders and files in a folder, without hidden and system entries (such as desktop.ini);
        /// nothing if the folder does not exist.
        /// </summary>
        public static IEnumerable<DirInfo> List(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                return Enumerable.Empty<DirInfo>();
            }
            return new DirectoryInfo(folder).EnumerateFileSystemInfos()
                .Where(i => (i.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0)
                .Select(i => new DirInfo(i));
        }
    }
}
