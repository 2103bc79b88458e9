using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace FileExplorer.Framework
{
    /// <summary>
    /// Reads the locations of a Windows library (.library-ms): the url of each simpleLocation, either a
    /// folder path or "knownfolder:{id}". Locations that are not found on this machine are left out.
    /// </summary>
    public static class LibraryHelper
    {
        const string KnownFolderPrefix = "knownfolder:";

        public static IEnumerable<FileInfo> GetLibraryPaths(FileInfo library)
        {
            return GetLibraryPathStrings(library).Select(path => new FileInfo(path));
        }

        public static List<string> GetLibraryPathStrings(FileInfo library)
        {
            var paths = new List<string>();
            XDocument doc = XDocument.Load(library.FullName);
            // Only url elements directly under a simpleLocation count. Matching by local name
            // ignores the XML namespace of the library file.
            foreach (XElement url in doc.Descendants().Where(e => e.Name.LocalName == "url" && e.Parent != null && e.Parent.Name.LocalName == "simpleLocation"))
            {
                string path = url.Value.Trim();
                if (path.StartsWith(KnownFolderPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    // A malformed id makes the Guid constructor throw. A lookup that fails gives
                    // null, and the check below then skips the location.
                    path = KnownFolderPath(new Guid(path.Substring(KnownFolderPrefix.Length)));
                }

                if (!string.IsNullOrEmpty(path) && Directory.Exists(path))
                {
                    // The trailing separator is dropped, so "D:\Music\" is stored as "D:\Music".
                    paths.Add(path.TrimEnd(Path.DirectorySeparatorChar));
                }
            }
            return paths;
        }

        static string KnownFolderPath(Guid id)
        {
            IntPtr path;
            // Any non-zero HRESULT is a failure. The null returned here makes the caller skip the
            // location.
            if (Win32.SHGetKnownFolderPath(id, 0, IntPtr.Zero, out path) != 0)
            {
                return null;
            }
            try
            {
                return Marshal.PtrToStringUni(path);
            }
            finally
            {
                // The shell allocates the string with the COM task allocator. It is freed once it
                // has been copied into a managed string, even if the copy throws.
                Win32.CoTaskMemFree(path);
            }
        }
    }
}
