// Stand-in for the product's installer: writes the registry state an installed server that was never
// configured has (install location, IMA folders, product edition, group policy feature, SQL Server ODBC driver)
// and creates the IMA folder, so that the server configuration can run on this machine. Under Mono the
// registry is kept in files (MONO_REGISTRY_PATH chooses where).
using System;
using System.IO;
using Microsoft.Win32;

internal static class InstalledProductState
{
    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("Usage: InstalledProductState <install folder>");
            return 1;
        }

        string location = Path.GetFullPath(args[0]);
        string imaDirectory = Path.Combine(location, "IMA");
        Directory.CreateDirectory(imaDirectory);

        using (var install = Registry.LocalMachine.CreateSubKey(@"Software\Obrotro\Install"))
        {
            install.SetValue("Location", location);
            install.SetValue("ObrotroSystemfolder", location);
        }
        using (var ima = Registry.LocalMachine.CreateSubKey(@"Software\Obrotro\IMA"))
        {
            ima.SetValue("Directory", imaDirectory);
            ima.SetValue("InstallDirectory", imaDirectory);
        }
        using (var control = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Obrotro"))
        {
            control.SetValue("ProductFeature", "ENT");
        }
        Registry.LocalMachine.CreateSubKey(@"Software\Obrotro\GroupPolicy").Close();
        using (var drivers = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\ODBC\ODBCINST.INI\ODBC Drivers"))
        {
            drivers.SetValue("SQL Server", "Installed");
        }

        Console.WriteLine("Installed product state written; install folder {0}", location);
        return 0;
    }
}
