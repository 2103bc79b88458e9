// Stand-in for the policy engine's RSoP interop (ObrotroRsopInteropLib): the component factory
// that carries filter evidence into the engine, and the helper that reads an RSoP logging session
// from WMI. There is no WMI RSoP provider here, so that read fails as it would without one.
using System;

namespace ObrotroRsopInteropLib
{
    public interface IGPFResultantSetOfPolicy
    {
    }

    public interface IRsopInteropHelper
    {
        void LoadWmiStreamIntoDocument(string wmiNamespace, IGPFResultantSetOfPolicy rsop);
    }

    public class RsopInteropHelperClass : IRsopInteropHelper
    {
        public void LoadWmiStreamIntoDocument(string wmiNamespace, IGPFResultantSetOfPolicy rsop)
        {
            throw new PlatformNotSupportedException("The WMI RSoP provider is not available: " + wmiNamespace);
        }
    }

    /// <summary>
    /// Takes the evidence (name and value) that the filters' expressions are evaluated against.
    /// The engine stand-in evaluates no filter expression, so the evidence is not kept.
    /// </summary>
    public class ObrotroRSoPComponentFactoryClass : ScriptingLib.IGPFComponentFactory
    {
        public void AddFilterEvidence(string name, object value)
        {
        }
    }
}
