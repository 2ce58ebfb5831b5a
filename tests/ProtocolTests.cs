/*
 * Reads the virtual card through Reading.CardReader and checks the resulting dump byte for byte
 * against the files that the card's Python model holds. Records splits a dump into records by
 * their five-byte headers, CardFiles asks python3 for the expected file contents, and Read waits
 * for a reader and an inserted card before reading with a PIN. Each test instance shares one
 * CardNative across its reads, so a read that throws leaves its connection for the next Read to
 * close. The PIN test depends on the order of its reads, because each wrong PIN lowers the retry
 * count that the next read sees.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using CardReader.Reading;
using GemCard;
using Xunit;
using static CardReader.Tests.Harness;

namespace CardReader.Tests
{
    /// <summary>
    /// The card protocol of Reading.CardReader against the virtual card: dump records, PIN.
    /// </summary>
    public class ProtocolTests
    {
        public ProtocolTests()
        {
            StartPcscd();
        }

        /// <summary>
        /// The dump's records as (file, 0 for data or 1 for signature, bytes).
        /// </summary>
        static List<Tuple<string, int, byte[]>> Records(byte[] dump)
        {
            // Each record has a header of two file id bytes, one kind byte and two size bytes,
            // followed by its body.
            var records = new List<Tuple<string, int, byte[]>>();
            for (int i = 0; i < dump.Length;)
            {
                int kind = dump[i + 2];
                // Data records take a big-endian size from bytes 3 and 4, where a zero low byte
                // counts as 256; signatures use byte 4 alone. Header 05 21 00 02 BC gives
                // 2*256+188 = 700 bytes, and 05 02 00 00 00 gives 0*256+256 = 256.
                int size = kind == 0 ? dump[i + 3] * 256 + (dump[i + 4] == 0 ? 256 : dump[i + 4]) : dump[i + 4];
                // The file id becomes four hex digits, such as "0521", which match the keys that
                // CardFiles returns.
                records.Add(Tuple.Create(BitConverter.ToString(dump, i, 2).Replace("-", ""), kind, dump.Skip(i + 5).Take(size).ToArray()));
                i += 5 + size;
            }
            return records;
        }

        /// <summary>
        /// The files of a card data file, as the virtual card makes them.
        /// </summary>
        static Dictionary<string, string> CardFiles(string card)
        {
            // The Python model prints one line per file, with the id, a space and the contents in
            // hex; lines are read until standard output ends.
            var python = Run("python3", string.Format("-c \"import sys; sys.path.insert(0, '{0}/stubs/vcard'); import tachocard; c = tachocard.Card('{0}/stubs/vcard/cards/{1}'); [print(k, v.hex()) for k, v in c.files.items()]\"", Root, card));
            var files = new Dictionary<string, string>();
            string line;
            while ((line = python.StandardOutput.ReadLine()) != null)
                files[line.Split(' ')[0]] = line.Split(' ')[1].ToUpper();
            return files;
        }

        /// <summary>
        /// One CardNative serves a test, as one serves the program: its next connection ends what
        /// a failed read left open.
        /// </summary>
        readonly CardNative native = new CardNative();

        /// <summary>
        /// Builds a new reader on the shared native for each call, so that subscribe can hook
        /// events before the read starts; exceptions from ReadCard reach the test unchanged.
        /// </summary>
        CardDump Read(string pin, Action<Reading.CardReader> subscribe = null)
        {
            var reader = new Reading.CardReader(native);
            if (subscribe != null) subscribe(reader);
            // Polls until some reader name is listed, then until that reader reports a card.
            string name = WaitFor(() => native.ListReaders().FirstOrDefault());
            WaitUntil(() => reader.CardInserted(name));
            return reader.ReadCard(name, pin);
        }

        [Fact]
        public void DumpHoldsEveryFileInBlocksAndItsSignature()
        {
            int sections = 0;
            DriverIdentification driver = null;
            CardDump dump;
            using (new VirtualCard("ectr.json"))
                dump = Read("", r => { r.OnSectionRead += (s, e) => sections++; r.OnDriver += d => driver = d; });

            var records = Records(dump.Data);
            var files = CardFiles("ectr.json");
            var data = records.Where(r => r.Item2 == 0).ToList();
            // The sorted id lists must be equal, so every file of the model appears exactly once
            // as a data record.
            Assert.Equal(files.Keys.OrderBy(k => k), data.Select(r => r.Item1).OrderBy(k => k));
            foreach (var record in data)
                Assert.Equal(files[record.Item1], BitConverter.ToString(record.Item3).Replace("-", ""));
            Assert.Equal(new byte[] { 0x05, 0x21, 0x00, 0x02, 0xBC }, dump.Data.Skip(FindRecord(dump.Data, 0x05, 0x21)).Take(5));
            // Size bytes 00 00 stand for a 256-byte file under the rule Records applies.
            Assert.Equal(new byte[] { 0x05, 0x02, 0x00, 0x00, 0x00 }, dump.Data.Skip(FindRecord(dump.Data, 0x05, 0x02)).Take(5));
            var signatures = records.Where(r => r.Item2 == 1).ToList();
            // Only files whose id starts with 05 are signed, in the same order as their data
            // records.
            Assert.Equal(data.Where(r => r.Item1.StartsWith("05")).Select(r => r.Item1), signatures.Select(r => r.Item1));
            Assert.All(signatures, s => Assert.Equal(128, s.Item3.Length));
            // The OnSectionRead handler counts sections while the read is running.
            Assert.Equal(17, sections);
            Assert.Equal("RUD0000012345678", driver.cardNumber);
            Assert.Equal("ИВАНОВ", driver.holderSurname);
            Assert.Equal("ИВАН ИВАНОВИЧ", driver.holderFirstNames);
        }

        static int FindRecord(byte[] dump, byte b1, byte b2)
        {
            // Returns the first offset whose bytes match the id followed by a zero kind byte, that
            // is, a data record header.
            for (int i = 0; ; i++)
                if (dump[i] == b1 && dump[i + 1] == b2 && dump[i + 2] == 0) return i;
        }

        [Fact]
        public void ReadTimeIsWrittenToPermissionFile()
        {
            string state;
            // Unix time in seconds, taken before the read so that the time the card writes is not
            // earlier.
            int before = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            using (var card = new VirtualCard("ectr.json"))
            {
                // The path of the card's state file is kept so that the file can be read after the
                // card is disposed.
                state = card.State;
                Read("");
            }
            string written = System.IO.File.ReadAllText(state);
            // Only the top six of eight hex digits are compared, which ignores the low byte and so
            // accepts times within the same 256-second step.
            string hex = before.ToString("x8").Substring(0, 6);
            Assert.Contains("\"050E\": [\n   [\n    0,\n    \"" + hex, written);
        }

        [Fact]
        public void SkziCardNeedsRightPinAndLocksAfterLastTry()
        {
            using (new VirtualCard("skzi.json"))
            {
                // Assert.Throws matches the exact type, so an empty PIN must raise a plain
                // Exception and not PinIncorrectException.
                Assert.Throws<Exception>(() => Read(""));
                var signatures = Records(Read("1234").Data).Where(r => r.Item2 == 1).ToList();
                Assert.NotEmpty(signatures);
                Assert.All(signatures, s => Assert.Equal(64, s.Item3.Length));

                // After a correct PIN, each wrong one lowers the reported retry count, first to 2
                // and then to 1, without locking.
                foreach (int left in new[] { 2, 1 })
                {
                    var wrong = Assert.Throws<PinIncorrectException>(() => Read("9999"));
                    Assert.Equal(left, wrong.RetryCount);
                    Assert.False(wrong.Locked);
                }
                // The third wrong PIN locks the card, and from then on even the correct PIN is
                // refused as locked.
                Assert.True(Assert.Throws<PinIncorrectException>(() => Read("9999")).Locked);
                var blocked = Assert.Throws<PinIncorrectException>(() => Read("1234"));
                Assert.True(blocked.Locked);
            }
        }
    }
}
