// Stand-in for Microsoft SQL Server (version 9 or later), the database server that the configuration-logging
// service (SolreLor) writes its log to through System.Data.SqlClient. It listens on TCP, port 1433 unless the first
// argument names another, speaks the published TDS protocol (TdsConnection) and hands storage on to SQLite
// (Session). Usage: mono SqlServer.exe [port]
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1433;
            SQLitePCL.Batteries.Init();

            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in: listening on port " + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Thread thread = new Thread(new TdsConnection(client).Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }
    }
}
