using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    /// <summary>
    /// A read-only collection of all assemblies that contain useful type information
    /// for administrative templates.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710:IdentifiersShouldHaveCorrectSuffix")]
    public sealed class ExtensionAssemblies : ReadOnlyCollection<Assembly>
    {
        private static ExtensionAssemblies _instance;
        /// <summary>
        /// Gets the collection of relevant assemblies.
        /// </summary>
        public static ExtensionAssemblies Assemblies
        {
            get
            {
                // The check is not locked, so two threads racing here could each run
                // LoadAssemblies and add a resolve handler.
                if (_instance == null)
                {
                    _instance = LoadAssemblies();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Directory order decides precedence: the local Extensions folder first, then the Program
        /// Files folder matching the process bitness, then the other one.
        /// </summary>
        private static ExtensionAssemblies LoadAssemblies()
        {
            const string x86 = " (x86)";
            const string gpExtensions = @"obrotro\group policy\management\extensions";
            string localDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // GetFolderPath returns the 32-bit value even when x64
            if (programFiles.EndsWith(x86, StringComparison.OrdinalIgnoreCase))
            {
                // Strips the " (x86)" suffix so both Program Files paths can be built from one
                // base, e.g. "C:\Program Files (x86)" becomes "C:\Program Files".
                programFiles = programFiles.Substring(0, programFiles.Length - x86.Length);
            }

            var directories = new List<string> {
                Path.Combine(localDirectory, "Extensions"),
            };

            // An 8-byte pointer means a 64-bit process, so the native Program Files folder is
            // searched before the x86 one.
            if (IntPtr.Size == 8)
            {
                directories.Add(Path.Combine(programFiles, gpExtensions));
                directories.Add(Path.Combine(programFiles + x86, gpExtensions));
            }
            else
            {
                directories.Add(Path.Combine(programFiles + x86, gpExtensions));
                directories.Add(Path.Combine(programFiles, gpExtensions));
            }

            // find all assemblies to register, and select only one
            // per unique file name
            var filteredFiles = directories
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Where(d => Directory.Exists(d))
                .SelectMany(d =>
                    Directory.GetFiles(d, "*.dll", SearchOption.TopDirectoryOnly), (d, f) => new { Directory = d, File = f })
                .GroupBy(a => Path.GetFileName(a.File), a => a.File)
                .Select(s => s.First());

            // When an assembly refers to another, CLR can't find the reference if it is not in the load path.
            // We therefore create a callback that searches the extension directories and the local directory.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
                {
                    string filename = new AssemblyName(args.Name).Name + ".dll";
                    // filteredFiles is a lazy query, so each resolve rescans the extension
                    // directories before the local directory.
                    var candidates = filteredFiles.Concat(
                        Directory.GetFiles(localDirectory, "*.dll", SearchOption.TopDirectoryOnly));
                    var r = candidates.Where(f => Path.GetFileName(f).Equals(filename, StringComparison.OrdinalIgnoreCase))
                        .Select(f => Assembly.LoadFrom(f)).FirstOrDefault();
                    // Returns null when no file matches, which lets the runtime report the load
                    // failure.
                    return r;
                };

            var result = new List<Assembly>();
            // Only the first file per file name, in directory order, is loaded; later duplicates
            // are ignored.
            foreach (string file in filteredFiles)
            {
                try
                {
                    result.Add(Assembly.LoadFrom(file));
                    Trace.WriteLine("Loaded assembly: " + file);
                }
                catch (FileLoadException e)
                {
                    // An assembly that fails to load is traced and skipped, so the collection may
                    // hold fewer assemblies than files found.
                    Trace.WriteLine(e);
                }
                catch (BadImageFormatException e)
                {
                    Trace.WriteLine(e);
                    // this can happen if the DLL is corrupt. we skip these.
                }
            }

            return new ExtensionAssemblies(result);
        }

        private ExtensionAssemblies(List<Assembly> asms)
            : base(asms)
        {
        }
    }
}
