// Stand-in for the PPTP VPN server (see README.md). It listens on TCP port 1723 of this machine
// and takes a login as the user name and the password, a line each; it answers ACCEPTED or
// REFUSED and keeps an accepted link open until the client hangs up.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace VpnServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: VpnServer USER PASSWORD");
                return 2;
            }
            var listener = new TcpListener(IPAddress.Loopback, 1723);
            listener.Start();
            Console.WriteLine("Listening on " + listener.LocalEndpoint);
            Serve(listener, args[0], args[1]);
            return 0;
        }

        /// <summary>
        /// Serves each link on a thread of its own until the listener is stopped.
        /// </summary>
        public static void Serve(TcpListener listener, string user, string password)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Link(client, user, password)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static void Link(TcpClient client, string user, string password)
        {
            try
            {
                using (client)
                using (var reader = new StreamReader(client.GetStream()))
                {
                    string name = reader.ReadLine();
                    bool accepted = name == user && reader.ReadLine() == password;
                    Console.WriteLine("Login of " + name + (accepted ? " accepted" : " refused"));
                    byte[] answer = System.Text.Encoding.UTF8.GetBytes(accepted ? "ACCEPTED\n" : "REFUSED\n");
                    client.GetStream().Write(answer, 0, answer.Length);
                    if (!accepted)
                        return;
                    // The link stays open until the client closes its side.
                    while (reader.ReadLine() != null)
                    {
                    }
                    Console.WriteLine(name + " hung up");
                }
            }
            catch (IOException e)
            {
                Console.WriteLine("Link lost: " + e.Message);
            }
        }
    }
}
