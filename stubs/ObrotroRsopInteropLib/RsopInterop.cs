// Stand-in for the policy engine's RSoP interop (ObrotroRsopInteropLib): the component factory
// that carries filter evidence into the engine, and the helper that reads an RSoP logging session
// from WMI. There is no WMI RSoP provider here, so that read fails as it would without one.
using System;
using System.Collections.Generic;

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
    /// Evidence (name and value) that the filters' expressions are evaluated against.
    /// </summary>
    public class ObrotroRSoPComponentFactoryClass : ScriptingLib.IGPFComponentFactory
    {
        private readonly Dictionary<string, object> _evidence = new Dictionary<string, object>();

        public IDictionary<string, object> Evidence
        {
            get { return _evidence; }
        }

        public void AddFilterEvidence(string name, object value)
        {
            _evidence[name] = value;
        }
    }
}
