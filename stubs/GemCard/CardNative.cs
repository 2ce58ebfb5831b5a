// Stand-in for the GemCard library (replacement written for this project): the reader and card
// calls CardReader makes, handed on to pcsc-lite (libpcsclite.so.1 talking to pcscd).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GemCard
{
    /// <summary>
    /// Passes the reader calls on to pcsc-lite through P/Invoke, with each PC/SC integer typed as
    /// IntPtr because pcsc-lite on 64-bit Linux declares them as long or unsigned long. One shared
    /// context is made on first use and released when listing readers fails. Connect replaces any
    /// earlier card handle, and Transmit accepts replies of up to 258 bytes and turns them into an
    /// APDUResponse. StartCardEvents runs a background thread with a second context, which waits
    /// for changes in one-second steps and raises the card events on that thread, not the UI
    /// thread. Nonzero results elsewhere throw SmartCardException.
    /// </summary>
    public delegate void CardInsertedEventHandler(string reader);
    public delegate void CardRemovedEventHandler(string reader);

    /// <summary>
    /// A PC/SC call that failed; the message carries the PC/SC code as a signed 32-bit number.
    /// </summary>
    public class SmartCardException : Exception
    {
        public SmartCardException(string function, int code)
            : base(string.Format("{0} error {1}", function, code))
        {
        }
    }

    public class CardNative
    {
        const string PCSC = "libpcsclite.so.1";
        const int SCARD_SCOPE_SYSTEM = 2;
        const int SCARD_STATE_PRESENT = 0x20;
        const int SCARD_E_TIMEOUT = unchecked((int)0x8010000A);
        const int SCARD_E_NO_READERS_AVAILABLE = unchecked((int)0x8010002E);

        [StructLayout(LayoutKind.Sequential)]
        struct IoRequest
        {
            public IntPtr Protocol;
            public IntPtr PciLength;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct ReaderState
        {
            public IntPtr Reader;
            public IntPtr UserData;
            public IntPtr CurrentState;
            public IntPtr EventState;
            public IntPtr AtrLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 33)]
            public byte[] Atr;
        }

        [DllImport(PCSC)]
        static extern IntPtr SCardEstablishContext(IntPtr scope, IntPtr reserved1, IntPtr reserved2, out IntPtr context);
        [DllImport(PCSC)]
        static extern IntPtr SCardReleaseContext(IntPtr context);
        [DllImport(PCSC)]
        static extern IntPtr SCardListReaders(IntPtr context, string groups, byte[] readers, ref IntPtr length);
        [DllImport(PCSC)]
        static extern IntPtr SCardConnect(IntPtr context, string reader, IntPtr shareMode, IntPtr protocols, out IntPtr card, out IntPtr activeProtocol);
        [DllImport(PCSC)]
        static extern IntPtr SCardDisconnect(IntPtr card, IntPtr disposition);
        [DllImport(PCSC)]
        static extern IntPtr SCardBeginTransaction(IntPtr card);
        [DllImport(PCSC)]
        static extern IntPtr SCardEndTransaction(IntPtr card, IntPtr disposition);
        [DllImport(PCSC)]
        static extern IntPtr SCardTransmit(IntPtr card, ref IoRequest sendPci, byte[] send, IntPtr sendLength, IntPtr recvPci, byte[] recv, ref IntPtr recvLength);
        [DllImport(PCSC)]
        static extern IntPtr SCardGetStatusChange(IntPtr context, IntPtr timeout, [In, Out] ReaderState[] states, IntPtr count);

        public event CardInsertedEventHandler OnCardInserted;
        public event CardRemovedEventHandler OnCardRemoved;

        private IntPtr context = IntPtr.Zero;
        private IntPtr card = IntPtr.Zero;
        private IntPtr protocol = IntPtr.Zero;

        static void Check(string function, IntPtr result)
        {
            int code = (int)result.ToInt64();
            if (code != 0)
                throw new SmartCardException(function, code);
        }

        /// <summary>
        /// The context is made on first use and made again after pcscd has gone away.
        /// </summary>
        private IntPtr Context()
        {
            if (context == IntPtr.Zero)
                Check("SCardEstablishContext", SCardEstablishContext((IntPtr)SCARD_SCOPE_SYSTEM, IntPtr.Zero, IntPtr.Zero, out context));
            return context;
        }

        public string[] ListReaders()
        {
            try
            {
                IntPtr length = IntPtr.Zero;
                int code = (int)SCardListReaders(Context(), null, null, ref length).ToInt64();
                if (code == SCARD_E_NO_READERS_AVAILABLE)
                    return new string[0];
                Check("SCardListReaders", (IntPtr)code);
                byte[] buffer = new byte[length.ToInt64()];
                Check("SCardListReaders", SCardListReaders(context, null, buffer, ref length));
                return Encoding.ASCII.GetString(buffer).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
            }
            catch
            {
                if (context != IntPtr.Zero)
                    SCardReleaseContext(context);
                context = IntPtr.Zero;
                throw;
            }
        }

        public void Connect(string reader, SHARE share, PROTOCOL preferredProtocols)
        {
            // A new connection replaces the last one, whatever became of its card.
            if (card != IntPtr.Zero)
                SCardDisconnect(card, (IntPtr)(int)DISCONNECT.Leave);
            Check("SCardConnect", SCardConnect(Context(), reader, (IntPtr)(int)share, (IntPtr)(int)preferredProtocols, out card, out protocol));
        }

        public void Disconnect(DISCONNECT disposition)
        {
            IntPtr handle = card;
            card = IntPtr.Zero;
            Check("SCardDisconnect", SCardDisconnect(handle, (IntPtr)(int)disposition));
        }

        public void BeginTransaction()
        {
            Check("SCardBeginTransaction", SCardBeginTransaction(card));
        }

        public void EndTransaction(DISCONNECT disposition)
        {
            Check("SCardEndTransaction", SCardEndTransaction(card, (IntPtr)(int)disposition));
        }

        public APDUResponse Transmit(APDUCommand apduCmd)
        {
            byte[] send = apduCmd.ToBytes();
            byte[] recv = new byte[258];
            IntPtr recvLength = (IntPtr)recv.Length;
            IoRequest pci = new IoRequest { Protocol = protocol, PciLength = (IntPtr)Marshal.SizeOf(typeof(IoRequest)) };
            Check("SCardTransmit", SCardTransmit(card, ref pci, send, (IntPtr)send.Length, IntPtr.Zero, recv, ref recvLength));
            byte[] response = new byte[recvLength.ToInt64()];
            Array.Copy(recv, response, response.Length);
            return new APDUResponse(response);
        }

        /// <summary>
        /// Watches the reader on a thread of its own with its own PC/SC context and raises
        /// OnCardInserted or OnCardRemoved when a card comes or goes; the state found at the start
        /// is taken as it is, without an event.
        /// </summary>
        public void StartCardEvents(string reader)
        {
            Thread thread = new Thread(() => WatchReader(reader));
            thread.IsBackground = true;
            thread.Start();
        }

        private void WatchReader(string reader)
        {
            IntPtr watchContext = IntPtr.Zero;
            bool? present = null;
            ReaderState[] states = new ReaderState[1];
            states[0].Reader = Marshal.StringToHGlobalAnsi(reader);
            states[0].Atr = new byte[33];
            while (true)
            {
                if (watchContext == IntPtr.Zero && (int)SCardEstablishContext((IntPtr)SCARD_SCOPE_SYSTEM, IntPtr.Zero, IntPtr.Zero, out watchContext).ToInt64() != 0)
                {
                    watchContext = IntPtr.Zero;
                    Thread.Sleep(1000);
                    continue;
                }
                int code = (int)SCardGetStatusChange(watchContext, (IntPtr)1000, states, (IntPtr)1).ToInt64();
                if (code == SCARD_E_TIMEOUT)
                    continue;
                if (code != 0)
                {
                    // pcscd went away or the reader is gone for now: start again with a new context.
                    SCardReleaseContext(watchContext);
                    watchContext = IntPtr.Zero;
                    states[0].CurrentState = IntPtr.Zero;
                    Thread.Sleep(1000);
                    continue;
                }
                states[0].CurrentState = states[0].EventState;
                bool now = ((int)states[0].EventState.ToInt64() & SCARD_STATE_PRESENT) != 0;
                if (present.HasValue && present.Value != now)
                {
                    if (now && OnCardInserted != null)
                        OnCardInserted(reader);
                    else if (!now && OnCardRemoved != null)
                        OnCardRemoved(reader);
                }
                present = now;
            }
        }
    }
}
