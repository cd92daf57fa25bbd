// Stand-in for the DotRas library over Windows RAS (see README.md). A dial opens TCP port 1723
// of the entry's host, sends the user name and the password a line each and reads the server's
// answer, ACCEPTED or REFUSED: the plain protocol of stubs/VpnServer.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DotRas
{
    public class RasHandle
    {
    }

    public class RasEapOptions
    {
        /// <summary>
        /// The stand-in dials the same way whatever these flags say.
        /// </summary>
        public RasEapOptions(params bool[] flags)
        {
        }
    }

    public class RasDialOptions
    {
        /// <summary>
        /// The stand-in dials the same way whatever these flags say.
        /// </summary>
        public RasDialOptions(params bool[] flags)
        {
        }
    }

    public enum RasConnectionState { OpenPort, PortOpened, Authenticate, Authenticated }

    public class StateChangedEventArgs : EventArgs
    {
        internal StateChangedEventArgs(RasConnectionState state)
        {
            State = state;
        }

        public RasConnectionState State { get; }
    }

    public class DialCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal DialCompletedEventArgs(Exception error, bool cancelled, bool timedOut)
            : base(error, cancelled, null)
        {
            TimedOut = timedOut;
        }

        public bool TimedOut { get; }

        public bool Connected
        {
            get { return Error == null && !Cancelled && !TimedOut; }
        }
    }

    public class RasConnection
    {
        private static readonly Dictionary<RasHandle, RasConnection> active = new Dictionary<RasHandle, RasConnection>();

        private readonly RasHandle handle;
        private readonly TcpClient link;

        internal RasConnection(RasHandle handle, TcpClient link)
        {
            this.handle = handle;
            this.link = link;
            lock (active)
                active.Add(handle, this);
        }

        /// <summary>
        /// The connection that the dial of this handle made, while its link is open; else null.
        /// </summary>
        public static RasConnection GetActiveConnectionByHandle(RasHandle handle)
        {
            RasConnection connection;
            lock (active)
                if (handle == null || !active.TryGetValue(handle, out connection))
                    return null;
            // Readable with nothing to read means the server has closed the link.
            Socket socket = connection.link.Client;
            if (socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0)
            {
                connection.HangUp(0);
                return null;
            }
            return connection;
        }

        /// <summary>
        /// Closes the link, waiting up to timeout milliseconds for the server to close its side.
        /// </summary>
        public void HangUp(int timeout)
        {
            lock (active)
                active.Remove(handle);
            link.Client.Shutdown(SocketShutdown.Send);
            link.Client.Poll(timeout * 1000, SelectMode.SelectRead);
            link.Close();
        }
    }

    public class RasDialer : IDisposable
    {
        private const int Port = 1723;
        private const int Timeout = 15000;

        private readonly object sync = new object();
        private TcpClient dialing;

        public NetworkCredential Credentials { get; set; }
        public RasEapOptions EapOptions { get; set; }
        public int HangUpPollingInterval { get; set; }
        public RasDialOptions Options { get; set; }
        public ISynchronizeInvoke SynchronizingObject { get; set; }
        public string EntryName { get; set; }
        public string PhoneBookPath { get; set; }

        public bool IsBusy
        {
            get { lock (sync) return dialing != null; }
        }

        public event EventHandler<StateChangedEventArgs> StateChanged;
        public event EventHandler<DialCompletedEventArgs> DialCompleted;

        /// <summary>
        /// Starts the dial on a background thread and returns its handle at once.
        /// </summary>
        public RasHandle DialAsync()
        {
            var handle = new RasHandle();
            var link = new TcpClient();
            lock (sync)
            {
                if (dialing != null)
                    throw new InvalidOperationException("A dial is already in progress.");
                dialing = link;
            }
            string book = PhoneBookPath, entry = EntryName;
            NetworkCredential credentials = Credentials;
            new Thread(() => Dial(handle, link, book, entry, credentials)) { IsBackground = true }.Start();
            return handle;
        }

        private void Dial(RasHandle handle, TcpClient link, string book, string entry, NetworkCredential credentials)
        {
            Exception error = null;
            bool timedOut = false;
            try
            {
                Dictionary<string, string> section;
                if (!RasPhoneBook.Read(book).TryGetValue(entry, out section))
                    throw new KeyNotFoundException("The phone book " + book + " has no entry named " + entry + ".");
                Report(link, RasConnectionState.OpenPort);
                if (!link.ConnectAsync(section[RasPhoneBook.HostKey], Port).Wait(Timeout))
                    throw new TimeoutException();
                Report(link, RasConnectionState.PortOpened);
                NetworkStream stream = link.GetStream();
                byte[] login = System.Text.Encoding.UTF8.GetBytes(credentials.UserName + "\n" + credentials.Password + "\n");
                stream.Write(login, 0, login.Length);
                Report(link, RasConnectionState.Authenticate);
                if (!link.Client.Poll(Timeout * 1000, SelectMode.SelectRead))
                    throw new TimeoutException();
                if (new StreamReader(stream).ReadLine() != "ACCEPTED")
                    throw new UnauthorizedAccessException("The VPN server refused the user name or password.");
                Report(link, RasConnectionState.Authenticated);
            }
            catch (TimeoutException)
            {
                timedOut = true;
            }
            catch (AggregateException e)
            {
                error = e.InnerException;
            }
            catch (Exception e)
            {
                error = e;
            }
            lock (sync)
            {
                // A cancelled dial has already reported its end.
                if (dialing != link)
                    return;
                dialing = null;
                if (error == null && !timedOut)
                    new RasConnection(handle, link);
                else
                    link.Close();
            }
            Raise(DialCompleted, new DialCompletedEventArgs(error, false, timedOut));
        }

        private void Report(TcpClient link, RasConnectionState state)
        {
            lock (sync)
                if (dialing != link)
                    return;
            Raise(StateChanged, new StateChangedEventArgs(state));
        }

        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (handler == null)
                return;
            if (SynchronizingObject != null && SynchronizingObject.InvokeRequired)
                SynchronizingObject.Invoke(handler, new object[] { this, e });
            else
                handler(this, e);
        }

        /// <summary>
        /// Ends a dial in progress and raises DialCompleted, cancelled, on the caller's thread.
        /// </summary>
        public void DialAsyncCancel()
        {
            TcpClient link;
            lock (sync)
            {
                link = dialing;
                dialing = null;
            }
            if (link == null)
                return;
            link.Close();
            DialCompleted?.Invoke(this, new DialCompletedEventArgs(null, true, false));
        }

        /// <summary>
        /// Ends a dial in progress without raising any event.
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                dialing?.Close();
                dialing = null;
            }
        }
    }
}
