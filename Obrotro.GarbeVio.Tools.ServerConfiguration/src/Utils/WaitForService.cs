/*
 * States a caller can wait for a Windows service to reach.
 */
namespace Obrotro.GarbeVio.Tools.ServerConfiguration.Utils
{
    public enum WaitForService
    {
        ToStart,
        ToStop,
        ToPause,
    }
    
}
