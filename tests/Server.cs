using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Stubs;

namespace RobHttpLib.Tests
{
    /// <summary>
    /// Runs the stand-in for the robot controller's web server in-process, on a free loopback port,
    /// over the copies of data/ beside the tests; Log holds one line per request.
    /// </summary>
    public class Server : IDisposable
    {
        public readonly int Port = FreePort();
        public readonly StringWriter Log = new StringWriter();
        private readonly RobotWebServer server;

        public Server() : this(null, null, null)
        {
        }

        protected Server(string user, string password, string scheme)
        {
            server = new RobotWebServer(AppDomain.CurrentDomain.BaseDirectory, Port, TextWriter.Synchronized(Log), user, password, scheme);
            server.Start();
        }

        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            server.Stop();
        }
    }

    public class BasicServer : Server
    {
        public BasicServer() : base("operator", "secret", "Basic")
        {
        }
    }

    public class DigestServer : Server
    {
        public DigestServer() : base("operator", "secret", "Digest")
        {
        }
    }

    public class NegotiateServer : Server
    {
        public NegotiateServer() : base("operator", "secret", "Negotiate")
        {
        }
    }
}
