using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace ICAListener.Tests
{
    public class CheckICAListenerTests
    {
        /// <summary>
        /// These are the bytes the check accepts. Any other reply fails it.
        /// </summary>
        private static readonly byte[] Greeting = { 127, 127, (byte)'I', (byte)'C', (byte)'A', 0 };

        /// <summary>
        /// A listener on a free local port that sends the given bytes to the first client.
        /// </summary>
        private static TcpListener Serve(byte[] reply)
        {
            // Port 0 lets the system pick a free port. Port() reads back the one chosen.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    client.GetStream().Write(reply, 0, reply.Length);
                    // Blocking on one byte keeps the socket open until the checker has read the
                    // reply and closed.
                    client.GetStream().ReadByte();
                }
            });
            return listener;
        }

        private static int Port(TcpListener listener)
        {
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        /// <summary>
        /// Runs the program's Main, as the exe is started.
        /// </summary>
        private static int Start(params string[] args)
        {
            // Main takes a string array, so args is wrapped as its single argument. The result is
            // the exit code.
            return (int)typeof(CheckICAListener).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void Start_PassesAgainstAListenerThatSendsTheGreeting()
        {
            TcpListener listener = Serve(Greeting);
            try
            {
                Assert.Equal(0, Start("/Hostname:localhost", "/Port:" + Port(listener), "/Timeout:5000"));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void Start_FailsOnOtherDataAndOnAClosedPort_AndRefusesBadParameters()
        {
            TcpListener listener = Serve(new byte[] { (byte)'H', (byte)'E', (byte)'L', (byte)'L', (byte)'O', 0 });
            int closedPort;
            try
            {
                // A wrong greeting gives exit code 2.
                Assert.Equal(2, Start("/Port:" + Port(listener), "/Timeout:5000"));
            }
            finally
            {
                listener.Stop();
            }
            // A port that was bound and then released has no listener, so the connect fails and
            // gives 2.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            closedPort = Port(closed);
            closed.Stop();
            Assert.Equal(2, Start("/Port:" + closedPort));

            // A zero timeout, an empty hostname and a negative port are refused with 23.
            Assert.Equal(23, Start("/Port:" + closedPort, "/Timeout:0"));
            Assert.Equal(23, Start("/Hostname:", "/Port:-1"));
        }

        [Fact]
        public void Parse_AcceptsBothPrefixesAndSeparators_IgnoresCaseAndDropsWhatItCannotRead()
        {
            CheckICAListener check = new CheckICAListener(10000, true);
            // Names take '-' or '/' and ':' or '=' and ignore case. A trailing '-' turns a switch
            // off, and %computername% becomes the host name.
            CommandLineParser.Parse(check, new[] { "-PORT=2598", "/timeout:250", "/Console-", "/Hostname:%computername%" });
            Assert.Equal(2598, check.Port);
            Assert.Equal(250, check.Timeout);
            Assert.False(check.DisplayConsole);
            Assert.Equal(Dns.GetHostName(), check.Hostname);

            check = new CheckICAListener(10000, false);
            // An unreadable port stays 0, the first Timeout wins, unknown names are dropped, and a
            // bare /Console turns it on.
            CommandLineParser.Parse(check, new[] { "/Port:abc", "/Timeout:1", "/Timeout:2", "/Unknown:1", "/Console" });
            Assert.Equal(0, check.Port);
            Assert.Equal(1, check.Timeout);
            Assert.True(check.DisplayConsole);

            // Only the first separator splits, so the colons in the value are kept.
            CommandLineParser.Parse(check, new[] { "/Hostname=fe80::1" });
            Assert.Equal("fe80::1", check.Hostname);
        }

        private const string PortKey = @"SYSTEM\CurrentControlSet\Control\Terminal Server\WinStations\ICA-Tcp";

        [Fact]
        public void Run_WithoutAPortTakesTheRegistryPortElse1494()
        {
            TcpListener listener = Serve(Greeting);
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PortKey))
                {
                    key.SetValue("PortNumber", Port(listener), RegistryValueKind.DWord);
                }
                // With no port given, Run reads PortNumber from this key.
                CheckICAListener check = new CheckICAListener(5000, false);
                Assert.Equal(0, check.Run());
                Assert.Equal(Port(listener), check.Port);

                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PortKey))
                {
                    key.SetValue("PortNumber", "not a number");
                }
                // A value that is not a number falls back to 1494. The short timeout keeps the
                // failing connect quick, and its result is not checked.
                check = new CheckICAListener(100, false);
                check.Run();
                Assert.Equal(1494, check.Port);
            }
            finally
            {
                listener.Stop();
                // false makes the delete quiet when the key is already gone.
                Registry.LocalMachine.DeleteSubKey(PortKey, false);
            }
        }
    }
}
