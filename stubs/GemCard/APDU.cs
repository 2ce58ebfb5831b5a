// Stand-in for the GemCard library (replacement written for this project): the APDU types that
// CardReader builds and reads.
using System;

namespace GemCard
{
    public enum SHARE { Shared = 2 }
    public enum PROTOCOL { T0orT1 = 3 }
    public enum DISCONNECT { Leave = 0, Reset = 1, Unpower = 2 }

    /// <summary>
    /// A command APDU. With Data the command is sent as header, Lc and data; without it, as header
    /// and Le.
    /// </summary>
    public class APDUCommand
    {
        public byte Class { get; private set; }
        public byte Ins { get; private set; }
        public byte P1 { get; private set; }
        public byte P2 { get; private set; }
        public byte[] Data { get; private set; }
        public byte Le { get; private set; }

        public APDUCommand(byte bCla, byte bIns, byte bP1, byte bP2, byte[] baData, byte bLe)
        {
            Class = bCla;
            Ins = bIns;
            P1 = bP1;
            P2 = bP2;
            Data = baData;
            Le = bLe;
        }

        /// <summary>
        /// Only the fields set on the parameter since its last Reset are applied.
        /// </summary>
        public void Update(APDUParam apduParam)
        {
            if (apduParam.UseData) Data = apduParam.Data;
            if (apduParam.UseP1) P1 = apduParam.P1;
            if (apduParam.UseLe) Le = apduParam.Le;
        }

        internal byte[] ToBytes()
        {
            int length = Data != null ? 5 + Data.Length : 5;
            byte[] buffer = new byte[length];
            buffer[0] = Class;
            buffer[1] = Ins;
            buffer[2] = P1;
            buffer[3] = P2;
            if (Data != null)
            {
                buffer[4] = (byte)Data.Length;
                Array.Copy(Data, 0, buffer, 5, Data.Length);
            }
            else
                buffer[4] = Le;
            return buffer;
        }
    }

    public class APDUParam
    {
        private byte[] data;
        private byte p1, le;

        internal bool UseData, UseP1, UseLe;

        public byte[] Data { get { return data; } set { data = value; UseData = true; } }
        public byte P1 { get { return p1; } set { p1 = value; UseP1 = true; } }
        public byte Le { get { return le; } set { le = value; UseLe = true; } }

        public void Reset()
        {
            data = null;
            p1 = le = 0;
            UseData = UseP1 = UseLe = false;
        }
    }

    /// <summary>
    /// A response APDU: the data followed by the status word SW1 SW2.
    /// </summary>
    public class APDUResponse
    {
        public byte[] Data { get; private set; }
        public byte SW1 { get; private set; }
        public byte SW2 { get; private set; }

        public ushort Status { get { return (ushort)((SW1 << 8) | SW2); } }

        public APDUResponse(byte[] response)
        {
            Data = new byte[response.Length - 2];
            Array.Copy(response, Data, Data.Length);
            SW1 = response[response.Length - 2];
            SW2 = response[response.Length - 1];
        }

        public override string ToString()
        {
            return string.Format("SW={0:X4} Data={1}", Status, BitConverter.ToString(Data));
        }
    }
}
