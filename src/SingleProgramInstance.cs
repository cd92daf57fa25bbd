using System;
using System.Threading;

namespace SoldaZo.VpnUtility
{
    /// <summary>
    /// Tells whether this is the only running copy of the program, through a named mutex for the
    /// identifier, and wakes the running copy with a window message registered under the same
    /// identifier.
    /// </summary>
    public class SingleProgramInstance : IDisposable
    {
        private const int HWND_BROADCAST = 0xffff;

        public static int WakeupMessage;

        private readonly Mutex mutex;
        private readonly bool owned;

        public SingleProgramInstance(string identifier)
        {
            WakeupMessage = (int)NativeMethods.RegisterWindowMessage(identifier);
            mutex = new Mutex(true, identifier, out owned);
        }

        public bool IsSingleInstance
        {
            get { return owned; }
        }

        /// <summary>
        /// Posts the wake-up message to all top-level windows, the running copy's among them.
        /// </summary>
        public void RaiseOtherProcess()
        {
            NativeMethods.PostMessage((IntPtr)HWND_BROADCAST, (uint)WakeupMessage, IntPtr.Zero, IntPtr.Zero);
        }

        public void Dispose()
        {
            if (owned)
                mutex.ReleaseMutex();
            mutex.Close();
        }
    }
}
