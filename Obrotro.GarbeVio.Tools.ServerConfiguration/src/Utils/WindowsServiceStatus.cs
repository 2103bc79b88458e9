/*
 * ServiceNotFound shares None's value, so they can't be told apart.
 */
namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Utils
{
    public enum WindowsServiceStatus
    {
        None,
        Successful,
        Failed,
        TimedOut,
        ServiceNotFound = None
    }
    
}
