/*
 * Reads a card over a native smart-card connection into a byte dump and saves it as a .UUU file.
 * ReadCard holds one transaction while it walks pathList in order, selecting each file and reading
 * it block by block until the card reports the end. Each file it reaches the end of is appended to
 * the dump as its path, a three-byte header and its bytes. For paths starting with 0x05 a hash and
 * signature are also requested and stored, with PIN entry, PIN verification or PUK unblocking when
 * the card refuses to sign. At the end the current time is written to the card, the card is
 * powered down, and the dump is written to disk on the form's thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GemCard;
using System.IO;
using System.Windows.Forms;

namespace CardReader
{
    static class Reader
    {
        /// <summary>
        /// Compared against the full two-byte status; the other codes below are compared against
        /// SW1 alone.
        /// </summary>
        const ushort SC_OK = 0x9000;
        /// <summary>
        /// For SC_WRONG_LENGTH and SC_BYTES_REMAINING, SW2 holds the byte count to request again.
        /// </summary>
        const byte SC_WRONG_LENGTH = 0x6C;
        const byte SC_BYTES_REMAINING = 0x61;
        /// <summary>
        /// The read loop treats this SW1 as the end of the current file and stores what it has
        /// collected.
        /// </summary>
        const byte SC_EMPTY = 0x6B;

        /// <summary>
        /// These commands are shared and changed in place by Update, so each one keeps the data of
        /// its last use until the next Update. This one is a select by name, filled by InitCard.
        /// </summary>
        static APDUCommand apduInitCard = new APDUCommand(0x00, 0xA4, 0x04, 0x0C, null, 0x06);
        /// <summary>
        /// A select by two-byte file id; ReadCard sets the id from the current pathList entry
        /// before each send.
        /// </summary>
        static APDUCommand apduSelectPath = new APDUCommand(0x00, 0xA4, 0x02, 0x0C, null, 0x02);
        /// <summary>
        /// Sent just before every signature request; its response is not checked.
        /// </summary>
        static APDUCommand apduHashFile = new APDUCommand(0x80, 0x2A, 0x90, 0x00, null, 0x00);
        /// <summary>
        /// Verifies an 8-byte PIN block built by FormatPIN.
        /// </summary>
        static APDUCommand apduVerifyCHV = new APDUCommand(0x00, 0x20, 0x00, 0x00, null, 0x08);

        /// <summary>
        /// Order matters: the two-byte entries before the 0xFF entry are selected as they are, and
        /// the 0xFF entry is sent through InitCard instead of being read. Every entry whose first
        /// byte is 0x05 also gets a signature block in the dump.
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
        /// Reads every file in pathList and saves the dump. pin is null on the first call; when the
        /// card needs a PIN, the method resets the card and calls itself again with the entered
        /// PIN, so the read starts over from the first path.
        /// </summary>
        static public void ReadCard(CardNative iCard, string reader, mainForm form, string pin = null)
        {
            // Local, so each call starts with Le 0x80; after a PIN is verified it is replaced with
            // an Le 0x40 command, which the later files of the same call then use.
            APDUCommand apduSignature = new APDUCommand(0x00, 0x2A, 0x9E, 0x9A, null, 0x80);

            form.labelStatus.Invoke((Action)(() =>
                {
                    form.labelStatus.Text = "Идет считывание";
                    form.labelDriver.Text = "";
                    form.labelCardNumber.Text = "";
                    form.readProgress.Visible = true;
                    form.readProgress.Value = 0;
                }));

            // Per stored file: path bytes, a header whose first byte is 0x00 for file data or 0x01
            // for a signature, then the bytes.
            var dump = new List<byte>();
            string cardNumber = "", driverName = "";

            try
            {
                // The transaction keeps other processes off the card until EndTransaction or a
                // disconnect.
                iCard.Connect(reader, SHARE.Shared, PROTOCOL.T0orT1);
                iCard.BeginTransaction();

                var apduParam = new APDUParam();
                foreach (var p in pathList)
                {
                    form.labelStatus.Invoke((Action)(() => {
                        // Integer division: with 22 entries each step adds 100 / 22 = 4, so the
                        // bar ends at 88.
                        form.readProgress.Value += 100 / pathList.Count;
                    }));
                    // No read and no dump entry for this entry, only the select by name.
                    if (p[0] == 0xFF)
                    {
                        Reader.InitCard(iCard, p); //Init card
                        continue;
                    }
                    else
                    {
                        //SelectPath
                        apduParam.Reset();
                        // Reset first, so P1 and Le left over from the previous file's reads are
                        // not sent with the select.
                        apduParam.Data = p;  //Path
                        apduSelectPath.Update(apduParam);
                        var response = iCard.Transmit(apduSelectPath);
                        // A path the card refuses to select is skipped completely, with no data
                        // and no signature.
                        if (response.Status == SC_OK)
                        {

                            // n goes into P1, the high byte of the read offset, so each step moves
                            // 256 bytes. Le 0 asks for a full 256-byte block. n is a byte and
                            // would wrap after 255.
                            byte n = 0;
                            var fileData = new List<byte>();
                            var recordLength = (byte)0;
                            //Read binary
                            while (true)
                            {
                                // Created again on each step, so every block starts with Le 0 even
                                // after a tail read.
                                APDUCommand apduRead = new APDUCommand(0x00, 0xB0, 0x00, 0x00, null, 0x00);
                                apduParam.Reset();
                                apduParam.P1 = n;
                                apduRead.Update(apduParam);
                                response = iCard.Transmit(apduRead);
                                if (response.Status == SC_OK)
                                {
                                    fileData.AddRange(response.Data);
                                    // Kept for the header, which records the length of the last
                                    // block read.
                                    recordLength = (byte)response.Data.Length;
                                }
                                else
                                if (response.SW1 == SC_WRONG_LENGTH || response.SW1 == SC_BYTES_REMAINING)
                                {
                                    //Добираем хвост
                                    apduParam.Le = response.SW2;
                                    // The same offset is read again with the length the card
                                    // reported; any failure here throws and ends the whole read in
                                    // the catch below.
                                    recordLength = response.SW2;
                                    apduRead.Update(apduParam);
                                    response = iCard.Transmit(apduRead);
                                    if (response.Status != SC_OK)
                                    {
                                        throw new Exception("Ошибка чтения карты:" + response.ToString());
                                    }

                                    fileData.AddRange(response.Data);
                                }
                                else
                                if (response.SW1 == SC_EMPTY)
                                {
                                    dump.AddRange(p);
                                    // Header after the path: 0x00, index of the last block read,
                                    // its length. If the read at n = 1 is answered with SC_WRONG_LENGTH
                                    // and SW2 0x2C, and n = 2 is empty, the header is 00 01 2C. An
                                    // empty first read gives 00 00 00.
                                    if(n > 0) dump.AddRange(new byte[] { 0x00, (byte)(n - 1), recordLength });
                                    else dump.AddRange(new byte[] { 0x00, 0x00, recordLength });
                                    dump.AddRange(fileData);
                                    // For this file the card number is ASCII bytes 1 to 16, and
                                    // two 35-byte ISO-8859-5 fields at offsets 66 and 102 are
                                    // joined by a space.
                                    if (p[0] == 0x05 && p[1] == 0x20) //extract driver name
                                    {
                                        cardNumber = Encoding.ASCII.GetString(fileData.Skip(1).Take(16).ToArray()).Trim();
                                        driverName = string.Format("{0} {1}",
                                            Encoding.GetEncoding("iso-8859-5").GetString(fileData.Skip(66).Take(35).ToArray()).Trim(),
                                            Encoding.GetEncoding("iso-8859-5").GetString(fileData.Skip(102).Take(35).ToArray()).Trim());
                                        form.labelStatus.Invoke((Action)(() =>
                                        {
                                            form.labelCardNumber.Text = cardNumber;
                                            form.labelDriver.Text = driverName;
                                        }));
                                    }
                                    // Both this break and the one for any other status leave the
                                    // loop, but with another status the collected data is not
                                    // added to the dump, though the signature step below still
                                    // runs.
                                    break;
                                }
                                else
                                    break;
                                n++;
                            }

                            // Every 0x05 path is hashed and signed, whether or not its data was
                            // stored.
                            if (p[0] == 0x05) //pin file - need enter a pin
                            {
                                iCard.Transmit(apduHashFile);
                                response = iCard.Transmit(apduSignature);
                                if (response.Status != SC_OK)
                                {
                                    // Without a PIN the card is reset, the user is asked, and the
                                    // whole read is restarted with it; the dump built so far is
                                    // dropped.
                                    if (string.IsNullOrEmpty(pin))
                                    {
                                        pin = pinForm.GetPIN("");
                                        iCard.Disconnect(DISCONNECT.Reset);
                                        if (string.IsNullOrEmpty(pin))
                                        {
                                            form.labelStatus.Invoke((Action)(() =>
                                            {
                                                form.labelStatus.Text = "Отказ от ввода PIN-кода";
                                                form.readProgress.Visible = false;
                                            }));
                                            // The card was already disconnected before the prompt.
                                            return; //Canceled by user
                                        }
                                        Reader.ReadCard(iCard, reader, form, pin);
                                        return;
                                    }

                                    //Verify PIN
                                    apduParam.Reset();
                                    apduParam.Data = FormatPIN(pin);
                                    apduVerifyCHV.Update(apduParam);
                                    response = iCard.Transmit(apduVerifyCHV);
                                    // 0x6983 is treated as a blocked PIN and offers unblocking
                                    // with the PUK.
                                    if (response.Status == 0x6983)
                                    {
                                        //Card locked
                                        var answer = MessageBox.Show("Карта заблокирована, разблокировать её при помощи PUK-кода?\nВнимание! В случае ввода неверного PUK-кода карта будет заблокирована окончательно!", 
                                            "Разблокировка карты", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                                        if (answer != DialogResult.Yes)
                                        {
                                            iCard.EndTransaction(DISCONNECT.Unpower);
                                            iCard.Disconnect(DISCONNECT.Unpower);
                                            form.labelStatus.Invoke((Action)(() => { form.labelStatus.Text = "Карта заблокирована"; form.readProgress.Visible = false; }));
                                            return;
                                        }
                                        byte[] PUKData = FormatPIN( pinForm.GetPIN("Введите PUK"));
                                        byte[] NewPINData = FormatPIN(pinForm.GetPIN("Введите новый PIN"));
                                        // 16 bytes in all: the 8-byte PUK block followed by the
                                        // 8-byte new PIN block, both from FormatPIN.
                                        var DataToUnblock = new System.Collections.Generic.List<byte>(PUKData);
                                        DataToUnblock.AddRange(NewPINData);

                                        // The card is reset and reconnected before the unblock
                                        // command; no new transaction is begun.
                                        iCard.Disconnect(DISCONNECT.Reset);
                                        iCard.Connect(reader, SHARE.Shared, PROTOCOL.T0orT1);

                                        APDUCommand apduUnblockCHV = new APDUCommand(0x00, 0x2C, 0x00, 0x00, DataToUnblock.ToArray(), 0x10); 
                                        response = iCard.Transmit(apduUnblockCHV);
                                        // Every unblock outcome ends the read without saving a
                                        // dump; the user has to insert the card again.
                                        if (response.Status == 0x6983)
                                        {
                                            System.Windows.Forms.MessageBox.Show("Карта заблокирована окончательно");
                                            return;
                                        }
                                        else if (response.Status == SC_OK)
                                            System.Windows.Forms.MessageBox.Show("Карта разблокирована");
                                        else
                                            System.Windows.Forms.MessageBox.Show("Не удалось разблокировать карту");

       
                                        form.labelStatus.Invoke((Action)(() => {
                                            form.labelStatus.Text = "Извлеките карту"; form.readProgress.Visible = false; }));
                                        return; //block no read
                                    }
                                    else if(response.Status != SC_OK)
                                    {
                                        // The tries left are SW2 minus 0xC0, so a status of 0x63C2
                                        // reports 2 tries.
                                        string msg_text = "Неверный PIN, число оставшихся попыток: " + (response.SW2 - 0xC0);
                                        if(response.SW2 - 0xC0 == 0)
                                            msg_text += ". Карта заблокирована.";
                                        System.Windows.Forms.MessageBox.Show(msg_text);
                                        form.labelStatus.Invoke((Action)(() => { form.labelStatus.Text = "Неверный PIN-код"; form.readProgress.Visible = false; }));
                                        iCard.EndTransaction(DISCONNECT.Unpower);
                                        iCard.Disconnect(DISCONNECT.Unpower);
                                        return;  //device blocked
                                    }
                                    //Verify OK, compute signature again
                                    iCard.Transmit(apduHashFile);
                                    apduSignature = new APDUCommand(0x00, 0x2A, 0x9E, 0x9A, null, 0x40);
                                    response = iCard.Transmit(apduSignature);
                                }
                                //Store
                                dump.AddRange(p);
                                // For example 01 00 40 after a PIN verify, or 01 00 80 when the
                                // card signed at once. The response data is appended as received.
                                dump.AddRange(new byte[] { 0x01, 0x00, apduSignature.Le});
                                dump.AddRange(response.Data);
                            }
                        }

                    }
                }
                // Done before EndTransaction, while the card is still held; its result only
                // changes the status text.
                var writeResult = Reader.WriteReadTime(iCard);
                iCard.EndTransaction(DISCONNECT.Unpower);
                iCard.Disconnect(DISCONNECT.Unpower);

                form.Invoke((Action)(() =>
                {
                    form.labelStatus.Text = "Карта считана " + (writeResult ? "успешно" : "");
                    form.labelDriver.Text = "Вставьте следующую";
                    if (Program.IsOnline)
                        form.labelCardNumber.Text = "Если все, отправьте данные на сервер";
                    form.readProgress.Visible = false;

                    // The card number plus local time to the minute, so two reads of the same card
                    // in one minute give the same name.
                    string fileName = string.Format("{0}_{1}", cardNumber, DateTime.Now.ToString("dd.MM.yyyy_HH.mm"));
                    // Nothing is written when Uploader.FileExists reports the name. Without
                    // WorkDir the file goes to the relative Cards folder.
                    if (!Uploader.FileExists(fileName))
                    {
                        //Store
                        if (string.IsNullOrEmpty(Properties.Settings.Default.WorkDir))
                            File.WriteAllBytes(Path.Combine("Cards", fileName + ".UUU"), dump.ToArray());
                        else
                            File.WriteAllBytes(Path.Combine(Properties.Settings.Default.WorkDir, fileName + ".UUU"), dump.ToArray());
                    }
                }));

                form.Invoke((Action)(() =>
                {
                    if (Program.IsOnline)
                    {
                        form.btnUpload.Visible = true;
                    }
                }));
            }
            catch (Exception e)
            {
                // The card is let go, which also ends the transaction; a card that was never
                // connected cannot be let go, and that failure is dropped.
                try { iCard.Disconnect(DISCONNECT.Unpower); } catch { }
                form.labelStatus.Invoke((Action)(() => { form.labelStatus.Text = "Ошибка считывателя"; form.readProgress.Visible = false; }));
                // The match is on the exception text, so it works only when that number appears in
                // the message.
                if (e.Message.Contains("-2146434970"))
                {
                    MessageBox.Show("Карта вставлена не той стороной, или неисправна", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show("Ошибка чтения карты. Перезапустите программу, и попробуйте считать карту еще раз, или считать другую карту. Если ошибка повторяется, обратитесь в службу поддержки по телефону +7(000)555-01-00 и сообщите номер ошибки: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Builds the 8-byte PIN block: each digit becomes its ASCII code 0x30 to 0x39, and the
        /// rest is padded with 0xFF. "1234" gives 31 32 33 34 FF FF FF FF. Characters past the
        /// eighth are dropped, and a non-digit makes int.Parse throw.
        /// </summary>
        static byte[] FormatPIN(string pin)
        {
            var data = new byte[8];
            for (int i = 0; i < 8; i++)
            {
                if (i < pin.Length)
                {
                    data[i] = (byte)(0x30 + int.Parse(pin[i].ToString()));
                }
                else data[i] = 0xFF;
            }
            return data;
        }

        /// <summary>
        /// Sends the select by name with the entry's bytes. A fresh APDUParam is used, so nothing
        /// from ReadCard's reads leaks in. Any status other than SC_OK throws, which ReadCard's
        /// catch turns into a reader error.
        /// </summary>
        static void InitCard(CardNative iCard, byte[] data)
        {
            var apduParam = new APDUParam();
            apduParam.Data = data;
            apduInitCard.Update(apduParam);
            var response = iCard.Transmit(apduInitCard);
            if (response.Status != SC_OK)
                throw new Exception("Card init falied: " + response.ToString());

        }

        /// <summary>
        /// Selects file 05 0E and writes the current UTC seconds since 1970 at offset 0 as four
        /// big-endian bytes, so a value of 0x12345678 is sent as 12 34 56 78. Returns true only
        /// when both the select and the write succeed.
        /// </summary>
        static bool WriteReadTime(CardNative iCard)
        {
            APDUCommand apduSelectReadTimeFile = new APDUCommand(0x00, 0xA4, 0x02, 0x0C, new byte[] { 0x05, 0x0E }, 0x02);
            int date = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            byte[] date_data = BitConverter.GetBytes(date);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(date_data);
            APDUCommand apduUpdateBinary = new APDUCommand(0x00, 0xD6, 0x00, 0x00, date_data, 0x00);
            var response = iCard.Transmit(apduSelectReadTimeFile);
            if (response.Status == SC_OK)
            {
                response = iCard.Transmit(apduUpdateBinary);
                return response.Status == SC_OK;
            }
            else
                return false;
        }
    }
}
