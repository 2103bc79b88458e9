// Stand-in for the farm management client (Obrotro.IMA): the result type, the load management subsystem and
// the remote access client. There is no farm here: this host is the only server, and its load-managed flag
// is kept in memory (managed until set otherwise).
using System;
using System.Collections.Generic;
using Obrotro.IMA.SubSystems;

namespace Obrotro.IMA
{
    public struct IMAResult
    {
        public static readonly IMAResult Success = new IMAResult(0);

        public IMAResult(int value)
        {
            Value = value;
        }

        public int Value { get; private set; }

        public bool IsError
        {
            get { return Value != 0; }
        }
    }
}

namespace Obrotro.IMA.SubSystems
{
    /// <summary>
    /// Load management subsystem.
    /// </summary>
    public interface ILms
    {
        IMAResult SetServerLoadManagedState(int hostId, bool loadManaged);
    }

    internal class Lms : ILms
    {
        internal static readonly Dictionary<int, bool> LoadManaged = new Dictionary<int, bool>();

        public IMAResult SetServerLoadManagedState(int hostId, bool loadManaged)
        {
            lock (LoadManaged)
            {
                LoadManaged[hostId] = loadManaged;
            }
            System.Diagnostics.Trace.WriteLine("Host " + hostId + " load managed: " + loadManaged, "IMA");
            return IMAResult.Success;
        }
    }
}

namespace Obrotro.IMA.RemoteAccessClient
{
    public class IMAHost
    {
        internal IMAHost(int hostId)
        {
            HostId = hostId;
        }

        public int HostId { get; private set; }
    }

    public class IMARemoteAccessClient
    {
        private const int ThisHostId = 1;

        /// <summary>
        /// Returns the subsystem access layer for the given interface.
        /// </summary>
        public object GetSAL(Type salType)
        {
            if (salType == typeof(ILms))
            {
                return new Lms();
            }
            throw new NotSupportedException(salType.FullName);
        }

        public IMAHost GetThisHost()
        {
            return new IMAHost(ThisHostId);
        }
    }
}
