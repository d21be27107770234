using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using StubServer;

/// <summary>
/// Starts the stub server in the test's process on a free port of 127.0.0.1, answering from stubs/.
/// </summary>
static class StubStart
{
    public static Stub OnFreePort()
    {
        string d = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(d, "stubs", "book.json"))) d = Path.GetDirectoryName(d);
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return Stub.Start(port, Path.Combine(d, "stubs"));
    }
}
