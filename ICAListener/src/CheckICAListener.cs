/******************************************************************************/
/****************************** CheckICAListener ******************************/
/******************************************************************************/

using System;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;

namespace ICAListener
{
    /// <summary>
    /// Runs a single reachability check against one host and port. Run opens a TCP connection,
    /// reads up to six bytes within Timeout milliseconds, and compares them case-insensitively with
    /// a fixed byte sequence. It returns 0 on a match and 2 otherwise. The attributed properties
    /// let CommandLineParser set fields by name, for example /Port:1494.
    /// </summary>
    public class CheckICAListener
    {
        /************************** Class Constructors ****************************/
        public CheckICAListener()
        {
            // Port 0 is the "not set" value: Run replaces it with the registry or default port
            // before connecting.
            hostname_ = LOCALHOST;
            display_console_ = false;
            testtimeout_ = DEFAULT_TEST_TIMEOUT;
            port_ = 0;
        }

        public CheckICAListener(int timeout, bool console)
        {
            hostname_ = LOCALHOST;
            display_console_ = console;
            testtimeout_ = timeout;
            port_ = 0;
        }

        public CheckICAListener(string hostname, int timeout, bool console)
        {
            hostname_ = hostname;
            display_console_ = console;
            testtimeout_ = timeout;
            port_ = 0;
        }

        /***************************** Class Members ******************************/
        [CommandLineParameter(Name = "Timeout")]
        public int Timeout
        {
            get
            {
                return testtimeout_;
            }
            set
            {
                testtimeout_ = value;
            }
        }

        [CommandLineParameter(Name = "Hostname")]
        public string Hostname
        {
            get
            {
                return hostname_;
            }
            set
            {
                // Only the exact token %COMPUTERNAME%, in any letter case, is swapped for the
                // local DNS host name; any other value is stored unchanged.
                if (value.ToUpper().Equals("%COMPUTERNAME%"))
                {
                    hostname_ = Dns.GetHostName();
                    return;
                }
                hostname_ = value;
            }
        }

        [CommandLineParameter(Name = "Port")]
        public int Port
        {
            get
            {
                return port_;
            }
            // Main rejects negative values, and Run treats 0 as "look the port up".
            set
            {
                port_ = value;
            }
        }

        [CommandLineParameter(Name = "Console")]
        public bool DisplayConsole
        {
            get
            {
                return display_console_;
            }
            set
            {
                display_console_ = value;
            }
        }

        /*************************** Class Methods ********************************/
        public int Run()
        {
            string icaData = "";

            System.Net.Sockets.TcpClient ICAClient = null;
            NetworkStream networkStream = null;

            int returnCode = TEST_PASSED;
            // The looked-up port is written back to port_, so the connection and every message
            // that follows use the same number.
            if (port_ == 0)
            {
                port_ = LocateICAPort();
            }

            try
            {
                ICAClient = new TcpClient(hostname_, port_);

                if (display_console_)
                {
                    Console.WriteLine("Connected to {0}:{1}", hostname_, port_);
                }

                // These bytes are never written to the stream; they are only the reply the server
                // is expected to send.
                byte[] icaClientMessage = new byte[6]{127, 127, (byte)'I', (byte)'C', (byte)'A', 0};
                networkStream = ICAClient.GetStream();
                // The timeout is in milliseconds. A read that runs past it throws, and the catch
                // below turns that into TEST_FAILED.
                networkStream.ReadTimeout = testtimeout_;

                Byte[] receivedBytes = new byte[icaClientMessage.Length];
                // Read can return fewer than six bytes, and only bytesRead of them are decoded.
                // For example, a 3-byte reply becomes a 3-character string, which cannot equal the
                // 6-character expected string, so the test fails.
                Int32 bytesRead = networkStream.Read(receivedBytes, 0, icaClientMessage.Length);

                icaData = System.Text.Encoding.UTF8.GetString(receivedBytes, 0, bytesRead);

                if (display_console_)
                {
                    Console.WriteLine("This is what the server returned to you: " + icaData);
                }

                String icaClientStr = System.Text.Encoding.ASCII.GetString(icaClientMessage);
                // Both sides are uppercased before comparing, so letter case in the reply does not
                // affect the result.
                if (icaData.ToUpper().CompareTo(icaClientStr.ToUpper()) != 0)
                {
                    if (display_console_)
                    {
                        Console.WriteLine("Incorrect data received from the server. Test failed.");
                        Console.WriteLine("Sent Data: '" + icaClientStr.ToUpper() + "'");
                        Console.WriteLine("Recv Data: '" + icaData.ToUpper() + "'");
                    }
                    returnCode = TEST_FAILED;
                }
            }
            catch (Exception e)
            {
                // Any exception lands here, including name resolution failure, a refused
                // connection or a read timeout, and each one counts as a failure.
                if (display_console_)
                {
                    Console.WriteLine("Unable to connect to ICA listener on {0}, port {1}.", hostname_, port_);
                    Console.WriteLine("Exception Description:  " + e.Message);
                }
                returnCode = TEST_FAILED;
            }
            finally
            {
                // Either object may still be null if the constructor or GetStream threw, so each
                // is closed only if it was created.
                if (ICAClient != null)
                {
                    ICAClient.Close();
                }

                if (networkStream != null)
                {
                    networkStream.Close();
                }
            }

            if (display_console_)
            {
                if (returnCode == TEST_PASSED)
                {
                    Console.WriteLine("Check ICA Test passed.");
                }
                else
                {
                    Console.WriteLine("Check ICA Test failed.");
                }
            }

            return returnCode;
        }

        /**************************** Class Helpers *******************************/
        private int LocateICAPort()
        {
            int icaport;
            try
            {
                // If the key does not exist, rk is null and GetValue throws; that exception, or a
                // failed int cast, is caught below and the port falls back to 1494.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(ICA_PORT_REGISTRY_KEY);
                // A missing PortNumber value is not an error: GetValue returns DEFAULT_ICA_PORT in
                // that case.
                icaport = (int)rk.GetValue(ICA_PORT_REGISTRY_VALUE, DEFAULT_ICA_PORT);
                if (display_console_)
                {
                    Console.WriteLine("Obtained icaport # as {0}", icaport);
                }
            }
            catch (Exception e)
            {
                if (display_console_)
                {
                    Console.WriteLine("Error reading port number from registry - setting to default 1494. Exception Description:" + e.ToString());
                }
                icaport = DEFAULT_ICA_PORT;
            }

            return icaport;
        }


        /**************************** Class Attributes *******************************/
        private string hostname_;
        private int port_;
        private bool display_console_;
        private int testtimeout_;

        private static string LOCALHOST = "localhost";
        private static string ICA_PORT_REGISTRY_KEY = "SYSTEM\\CurrentControlSet\\Control\\Terminal Server\\WinStations\\ICA-Tcp";
        private static string ICA_PORT_REGISTRY_VALUE = "PortNumber";
        private static int DEFAULT_ICA_PORT = 1494;
        /// <summary>
        /// These are the process exit codes returned by Main through Run; Main adds 23 for rejected
        /// parameters.
        /// </summary>
        private static int TEST_PASSED = 0;
        private static int TEST_FAILED = 2;
        private static int DEFAULT_TEST_TIMEOUT = 10000;
    }

    /// <summary>
    /// Command-line entry point that builds a checker, lets the parser override its settings,
    /// validates them and returns the result as the exit code.
    /// </summary>
    class CheckICAListenerTest
    {
        static int Main(string[] args)
        {
            int exitCode = 0;
            // Console output is on by default here, unlike the parameterless constructor;
            // /Console:false turns it off.
            CheckICAListener checkICAListener = new CheckICAListener(10000, true);
            // This Parse overload throws away the list of unmatched arguments. Unknown flags,
            // unparsable values and a second occurrence of the same flag are therefore silently
            // ignored, leaving the constructor defaults in place.
            CommandLineParser.Parse(checkICAListener, args);

            // check if input parameters are causing conflicts
            if ((checkICAListener.Timeout <= 0) || (checkICAListener.Hostname == "") || (checkICAListener.Port < 0))
            {
                if (checkICAListener.DisplayConsole)
                {
                    Console.WriteLine("Error - bad parameters.");
                }

                // 23 is kept separate from Run's 0 and 2 so that callers can tell bad input apart
                // from a failed check.
                exitCode = 23;
            }
            else
            {
                // all valid, start the test
                exitCode = checkICAListener.Run();
            }

            return exitCode;
        }

        /// <summary>
        /// The parser also accepts '-' in place of '/', and '=' in place of ':', for these flags.
        /// </summary>
        public static void Usage()
        {
            Console.WriteLine("ICAListener.exe \t[/Hostname:<hostname>]");
            Console.WriteLine("\t\t[/Port:<port number>]");
            Console.WriteLine("\t\t[/Timeout:<timeout in milliseconds>]");
            Console.WriteLine("\t\t[/Console:<true | false>]");
        }
    }
}
