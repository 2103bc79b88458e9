using Microsoft.Win32;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration.PInvoke
{
    /// <summary>
    /// This class holds the Registry related APIs that you can call from your managed code.
    /// 
    /// (NOTE: Admin rights may be required to successfully execute some Registry API Calls.)
    /// 
    /// </summary>
    sealed internal class Registry
    {
        /// <summary>
        /// This method instantiates a RegistryKey object on the targetted Registry Hive Key.
        /// </summary>        
        /// <param name="hive">Registry Hive Key you want this RegistryKey object to point to.</param>
        /// <returns>RegistryKey object pointing to the targetted Registry Hive Key.</returns>
        public RegistryKey OpenHive(RegistryHive hive)
        {
            // RegistryView.Default follows the bitness of the running process, so a 32-bit process
            // sees the redirected 32-bit view.
            return new RegistryKey(hive, RegistryView.Default);
        }

        /// <summary>
        /// Pass an explicit view to reach the 32-bit or 64-bit registry regardless of process
        /// bitness.
        /// </summary>
        public RegistryKey OpenHive(RegistryHive hive, RegistryView view)
        {
            return new RegistryKey(hive, view);
        }
    }
}
