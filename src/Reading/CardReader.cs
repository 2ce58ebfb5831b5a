using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GemCard;

namespace CardReader.Reading
{
    /// <summary>
    /// The driver card protocol of Reader.cs: the files of pathList are read in order into one dump
    /// of data records (path, 00, index of the last block, its length, data) and, for 05 files,
    /// signature records (path, 01, 00, Le, signature).
    /// </summary>
    public class CardReader
    {
        const ushort SC_OK = 0x9000;
        const ushort SC_BLOCKED = 0x6983;
        const byte SC_WRONG_LENGTH = 0x6C;
        const byte SC_BYTES_REMAINING = 0x61;
        const byte SC_EMPTY = 0x6B;
        /// <summary>
        /// ReadingControl shows progress as sections out of 17.
        /// </summary>
        const int MaxSections = 17;

        static APDUCommand apduInitCard = new APDUCommand(0x00, 0xA4, 0x04, 0x0C, null, 0x06);
        static APDUCommand apduSelectPath = new APDUCommand(0x00, 0xA4, 0x02, 0x0C, null, 0x02);
        static APDUCommand apduHashFile = new APDUCommand(0x80, 0x2A, 0x90, 0x00, null, 0x00);
        static APDUCommand apduVerifyCHV = new APDUCommand(0x00, 0x20, 0x00, 0x00, null, 0x08);
        static APDUCommand apduSignature = new APDUCommand(0x00, 0x2A, 0x9E, 0x9A, null, 0x80);

        static byte[] driverFile = { 0x05, 0x20 };

        /// <summary>
        /// The order is the read order and the dump order. Entries starting with FF are application
        /// ids, not files. GetCardType uses index 2, so that entry must stay there.
        /// </summary>
        static List<byte[]> pathList = new List<byte[]>()
        {
            new byte[] {0x00,0x02},
            new byte[] {0x00,0x05},
            new byte[] {0xFF,0x54,0x41,0x43,0x48,0x4F}, //Первый файл приложения DF (0x05) id=0x0001
            new byte[] {0x05,0x01}, //Файл точного местоположения EF_CurrPointData или false
            new byte[] {0xC1,0x00}, //Файл данных о предприятии EF_OrgData или false
            new byte[] {0xC1,0x08}, //Файл данных о предприятии для печати EF_OrgPrintData или false
            new byte[] {0xC2,0x00}, //Файл контекста EF_Settings или false
            new byte[] {0xC2,0x01}, //Файл настроек EF_RezolData или false
            new byte[] {0xC2,0x08}, //Файл блокировок EF_BlockData или false
            new byte[] {0x05,0x20}, //Файл карты водителя EF_SDriverCard или false
            new byte[] {0x05,0x09}, //Файл идентификационных данных EF_IdentData или false
            new byte[] {0x05,0x0A}, //Файл позывного EF_CallInfoData или false
            new byte[] {0x05,0x0E}, //Файл прав EF_PermissionData или false
            new byte[] {0x05,0x21}, //Файл событий EI_EventsLog или false
            new byte[] {0x05,0x02}, //Файл состояния EF_State или false
            new byte[] {0x05,0x03}, //Файл рабочего и прерывистого времени EF_WorkingIntervalTime или false
            new byte[] {0x05,0x04}, //Файл расчетных счетчиков EF_CalcCounter или false
            new byte[] {0x05,0x05}, //Файл событий ЭБУ EF_ECUEventsLog или false
            new byte[] {0x05,0x06}, //Файл датчиков EF_CounterLog или false
            new byte[] {0x05,0x07}, //Файл последнего использования EF_LastUsage или false
            new byte[] {0x05,0x08}, //Файл плана путешествия EF_LocationLog или false
            new byte[] {0x05,0x22}, //Файл графика работы EF_Schedule или false
        };

        /// <summary>
        /// Result of an unblock: state on success, locked when no PUK tries remain, else count
        /// tries left.
        /// </summary>
        public class PinResult
        {
            public bool state;
            public bool locked;
            public int count;
        }

        public event CardsService.DriverEventHandler OnDriver;
        public event EventHandler OnSectionRead;

        private CardNative card;

        public CardReader(CardNative card)
        {
            this.card = card;
        }

        public void Connect(string reader)
        {
            card.Connect(reader, SHARE.Shared, PROTOCOL.T0orT1);
        }

        /// <summary>
        /// Works on the connected card and resets it afterwards: no tachograph application means
        /// Unknown, a signature given without a PIN means ECTR, a refused one SKZI.
        /// </summary>
        public CardTypes GetCardType()
        {
            try
            {
                if (!InitCard(pathList[2]))
                    return CardTypes.Unknown;
                SelectPath(driverFile);
                card.Transmit(apduHashFile);
                var response = card.Transmit(apduSignature);
                return response.Status == SC_OK ? CardTypes.ECTR : CardTypes.SKZI;
            }
            finally
            {
                // The reset runs even when a transmit throws, so the card is always released.
                card.Disconnect(DISCONNECT.Reset);
            }
        }

        public bool CardInserted(string reader)
        {
            try
            {
                // Connect throws when no card is present. The catch turns that into false.
                Connect(reader);
                card.Disconnect(DISCONNECT.Leave);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A refused signature is followed by the PIN check; a wrong PIN throws
        /// PinIncorrectException. The read time is written to 05 0E at the end.
        /// </summary>
        public CardDump ReadCard(string reader, string pin)
        {
            // This starts as the shared template. After a PIN check it is replaced by one with Le
            // 40, which is then used for every later 05 file, and that Le is written into their
            // records.
            APDUCommand signature = apduSignature;
            var dump = new List<byte>();
            var result = new CardDump();
            int sections = 0;

            Connect(reader);
            card.BeginTransaction();
            try
            {
                foreach (var p in pathList)
                {
                    if (p[0] == 0xFF)
                    {
                        if (!InitCard(p))
                            throw new Exception("Card init falied");
                        continue;
                    }
                    // A file that cannot be selected leaves no record at all.
                    if (!SelectPath(p))
                        continue;

                    var fileData = ReadFile(p, dump);
                    if (fileData != null)
                    {
                        if (p.SequenceEqual(driverFile))
                        {
                            result.DriverIdentification = ParseDriver(fileData);
                            if (OnDriver != null)
                                OnDriver(result.DriverIdentification);
                        }
                        // Progress events stop after 17 files even if more are read.
                        if (++sections <= MaxSections && OnSectionRead != null)
                            OnSectionRead(this, new EventArgs());
                    }

                    // Every 05 file that was selected gets a signature record, whether or not its
                    // data record was added. The hash command must come before the signature.
                    if (p[0] == 0x05)
                    {
                        card.Transmit(apduHashFile);
                        var response = card.Transmit(signature);
                        if (response.Status != SC_OK)
                        {
                            if (string.IsNullOrEmpty(pin))
                                throw new Exception("Для считывания карты нужен PIN-код");
                            // A wrong PIN throws here, which leads to the catch below.
                            VerifyPin(pin);
                            card.Transmit(apduHashFile);
                            signature = new APDUCommand(0x00, 0x2A, 0x9E, 0x9A, null, 0x40);
                            response = card.Transmit(signature);
                        }
                        dump.AddRange(p);
                        dump.AddRange(new byte[] { 0x01, 0x00, signature.Le });
                        dump.AddRange(response.Data);
                    }
                }
                // This runs only after every file is read, still inside the transaction. Its
                // result is not checked.
                WriteReadTime();
            }
            catch
            {
                // A wrong PIN or a failed read lets the card go too, which ends the transaction.
                card.Disconnect(DISCONNECT.Unpower);
                throw;
            }
            card.EndTransaction(DISCONNECT.Unpower);
            card.Disconnect(DISCONNECT.Unpower);

            result.Data = dump.ToArray();
            return result;
        }

        /// <summary>
        /// Reads the selected file in 256-byte blocks until the card answers 6Bxx, then adds its
        /// data record to the dump and returns the data; null when the file is not stored.
        /// </summary>
        private List<byte> ReadFile(byte[] path, List<byte> dump)
        {
            var apduParam = new APDUParam();
            var fileData = new List<byte>();
            byte recordLength = 0;
            // n is the block number sent as P1.
            for (byte n = 0; ; n++)
            {
                APDUCommand apduRead = new APDUCommand(0x00, 0xB0, 0x00, 0x00, null, 0x00);
                apduParam.Reset();
                apduParam.P1 = n;
                apduRead.Update(apduParam);
                var response = card.Transmit(apduRead);
                if (response.Status == SC_OK)
                {
                    fileData.AddRange(response.Data);
                    // This is the length of the last full block. A 256-byte answer is stored as
                    // (byte)256 = 0.
                    recordLength = (byte)response.Data.Length;
                }
                else if (response.SW1 == SC_WRONG_LENGTH || response.SW1 == SC_BYTES_REMAINING)
                {
                    // SW2 carries the length the card has. The same block is asked for again with
                    // Le set to it.
                    apduParam.Le = response.SW2;
                    recordLength = response.SW2;
                    apduRead.Update(apduParam);
                    response = card.Transmit(apduRead);
                    if (response.Status != SC_OK)
                        throw new Exception("Ошибка чтения карты:" + response.ToString());
                    fileData.AddRange(response.Data);
                }
                else if (response.SW1 == SC_EMPTY)
                {
                    dump.AddRange(path);
                    // This is the index of the last block. For example, three blocks followed by
                    // 6B at n=3 give 02. An empty first read also gives 00.
                    dump.AddRange(new byte[] { 0x00, (byte)(n > 0 ? n - 1 : 0), recordLength });
                    dump.AddRange(fileData);
                    return fileData;
                }
                else
                    return null;
            }
        }

        private static DriverIdentification ParseDriver(List<byte> fileData)
        {
            // Fixed offsets: card number at bytes 1–16, surname at 66–100, first names at 102–136.
            // Each is trimmed of padding.
            Encoding cyrillic = Encoding.GetEncoding("iso-8859-5");
            return new DriverIdentification
            {
                cardNumber = Encoding.ASCII.GetString(fileData.Skip(1).Take(16).ToArray()).Trim(),
                holderSurname = cyrillic.GetString(fileData.Skip(66).Take(35).ToArray()).Trim(),
                holderFirstNames = cyrillic.GetString(fileData.Skip(102).Take(35).ToArray()).Trim()
            };
        }

        private void VerifyPin(string pin)
        {
            var response = TransmitData(apduVerifyCHV, FormatPIN(pin));
            if (response.Status == SC_BLOCKED)
                throw new PinIncorrectException(0, true);
            if (response.Status != SC_OK)
                throw new PinIncorrectException(response.SW2 - 0xC0, response.SW2 - 0xC0 == 0);
        }

        /// <summary>
        /// Sends the PUK and the new PIN, 8 bytes each, to the freshly connected card.
        /// </summary>
        public PinResult Unlock(string reader, string puk, string newPin)
        {
            var data = new List<byte>(FormatPIN(puk));
            data.AddRange(FormatPIN(newPin));
            Connect(reader);
            // The 16 data bytes are the PUK followed by the new PIN.
            var response = card.Transmit(new APDUCommand(0x00, 0x2C, 0x00, 0x00, data.ToArray(), 0x10));
            card.Disconnect(DISCONNECT.Reset);
            return new PinResult
            {
                state = response.Status == SC_OK,
                locked = response.Status == SC_BLOCKED || response.SW2 == 0xC0,
                count = response.SW2 - 0xC0
            };
        }

        /// <summary>
        /// Each digit becomes its ASCII code, padded with 0xFF to 8 bytes.
        /// </summary>
        static byte[] FormatPIN(string pin)
        {
            var data = new byte[8];
            for (int i = 0; i < 8; i++)
                data[i] = i < pin.Length ? (byte)(0x30 + int.Parse(pin[i].ToString())) : (byte)0xFF;
            return data;
        }

        /// <summary>
        /// Sends a shared command template with its data replaced.
        /// </summary>
        private APDUResponse TransmitData(APDUCommand command, byte[] data)
        {
            var apduParam = new APDUParam();
            apduParam.Data = data;
            // The command is a static template shared by every instance, and it keeps the data
            // from the last call.
            command.Update(apduParam);
            return card.Transmit(command);
        }

        private bool InitCard(byte[] aid)
        {
            return TransmitData(apduInitCard, aid).Status == SC_OK;
        }

        private bool SelectPath(byte[] path)
        {
            return TransmitData(apduSelectPath, path).Status == SC_OK;
        }

        /// <summary>
        /// Writes the seconds since 1970 (UTC), most significant byte first, at the start of 05 0E.
        /// </summary>
        private bool WriteReadTime()
        {
            if (!SelectPath(new byte[] { 0x05, 0x0E }))
                return false;
            // Seconds are cast to int. The bytes are reversed on little-endian hosts so the most
            // significant byte comes first: 0x01020304 is written as 01 02 03 04.
            byte[] date = BitConverter.GetBytes((int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(date);
            return card.Transmit(new APDUCommand(0x00, 0xD6, 0x00, 0x00, date, 0x00)).Status == SC_OK;
        }
    }
}
