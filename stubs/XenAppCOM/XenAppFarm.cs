// Stand-in for the farm server's COM interop (XenAppCOM): the farm object that the farm GPO client
// creates on a server over DCOM, with the one member it calls, the farm's policy block. The farm
// server itself (a service that commands the farm's machines) is not rebuilt: this class only holds
// the block it is given. The GUIDs are this stand-in's own; on a machine without the farm server the
// class is not registered, and creating it over DCOM fails as it would there.
using System.Runtime.InteropServices;

namespace XenAppCOM
{
    [Guid("08996908-1d6c-4548-ac4d-b313eede79b5")]
    public interface IXenAppFarm
    {
        /// <summary>
        /// The farm's policy block: | len(machine) | len(user) | machine document | user document |.
        /// </summary>
        byte[] Gpo { get; set; }
    }

    [Guid("1cdf0463-951e-4782-a43c-60297811aa95")]
    public class XenAppFarmClass : IXenAppFarm
    {
        public byte[] Gpo { get; set; }
    }
}
