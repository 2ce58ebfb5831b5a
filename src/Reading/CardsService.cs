/*
 * A single shared service that watches smart-card readers and turns their events into application
 * events. The constructor lists the readers; if none are found, it polls every second until some
 * appear, then subscribes to insertion and removal on each. An insertion is announced, then the
 * card is connected and its type reported. ReadCard reads on a background thread, reports progress
 * by section, raises the result and hands the bytes to Uploader for saving. Errors reach callers
 * through OnReadError or OnPinIncorrect, not as exceptions.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Timers;

namespace CardReader.Reading
{
    /// <summary>
    /// Holds the result of one read: the raw card bytes together with the driver identification
    /// returned with them.
    /// </summary>
    public class CardDump
    {
        public Byte[] Data {get; set;}
        public DriverIdentification DriverIdentification { get; set; }
    }

    public class CardsService
    {
        private static CardsService instance = null;

        public delegate void DriverEventHandler(DriverIdentification driver);
        public delegate void CardTypeEventHandler(CardTypes type, string reader);
        public delegate void CardsEventHandler<T>(T data);


        public event DriverEventHandler OnDriver;
        public event EventHandler OnCardInserted;
        public event CardTypeEventHandler OnCardTypeDetected;
        public event CardsEventHandler<PinIncorrectException> OnPinIncorrect;
        public event EventHandler OnCardRemoved;
        public event CardsEventHandler<string> OnReadError;
        public event CardsEventHandler<int> OnReadingStateChanged;
        public event CardsEventHandler<CardDump> OnReadComplete;

        public static GemCard.CardNative card;
        private CardReader cardReader;

        public bool ReaderConnected { get; set; }
        public event EventHandler OnReaderConnected;

        /// <summary>
        /// Reader names from the last successful listing; null or empty until a reader is found.
        /// </summary>
        private String[] readers = null;

        private int sections = 0;


        private CardsService()
        {
            card = new GemCard.CardNative();
            cardReader = new CardReader(card);

            cardReader.OnDriver += (DriverIdentification driver) =>
            {
                if(OnDriver != null)
                    OnDriver(driver);
            };

            readers = null;
            // Listing failures are swallowed so that a failing reader query does not stop
            // construction; an empty result just starts the polling below.
            try
            {
                readers = card.ListReaders();
            }
            catch { }
            if (readers == null || !readers.Any())
            {
                // System.Timers raises Elapsed on a thread-pool thread, so a reader found by
                // polling raises OnReaderConnected off the UI thread. The timer stops itself once
                // a listing returns any name.
                System.Timers.Timer timer = new System.Timers.Timer();
                timer.Elapsed += (e, i) =>
                {
                    try
                    {
                        readers = card.ListReaders();
                        if (readers != null && readers.Any())
                        {
                            OnReadersDetected(readers);
                            timer.Enabled = false;
                        }
                    }
                    catch { }
                };
                timer.Interval = 1000;
                timer.Enabled = true; //Отключить только при обнаружении считывателей
            }

            // Runs whether readers were found or not: with none, it only leaves ReaderConnected
            // false while the timer keeps polling.
            OnReadersDetected(readers);
        }

        public static CardsService Instance
        {
            get
            {
                if (instance == null)
                    instance = new CardsService();
                return instance;
            }
        }

        private void OnReadersDetected(String[] readers)
        {
            if (readers != null && readers.Any())
            {
                card.OnCardInserted += Card_OnCardInserted;
                card.OnCardRemoved += Card_OnCardRemoved;
                foreach (String rd in readers)
                    card.StartCardEvents(rd);
                
                this.ReaderConnected = true;
                OnReaderConnected?.Invoke(this, new EventArgs());
            }
            else
            {
                this.ReaderConnected = false;
            }
        }

        /// <summary>
        /// Re-runs the insertion path for a reader, so OnCardInserted fires again before the type
        /// is detected anew.
        /// </summary>
        public void UpdateCardType(string reader)
        {
            Card_OnCardInserted(reader);
        }

        private void Card_OnCardInserted(String reader)
        {
            if (OnCardInserted != null)
                OnCardInserted(this, new EventArgs());
            try
            {
                cardReader.Connect(reader);
                CardTypes type = cardReader.GetCardType();
                if (OnCardTypeDetected != null)
                    OnCardTypeDetected(type, reader);
            }
            catch (Exception e)
            {
                // A failure whose message carries this code is replaced with a fixed text about
                // card orientation or damage; any other failure passes its own message.
                if (e.Message.Contains("-2146434970"))
                    OnReadError?.Invoke("карта вставлена не той стороной, или неисправна");

                else
                    OnReadError?.Invoke(e.Message);

            }

        }

        public void ReadCard(String reader, String pin)
        {
            sections = 0;
            // DoWork runs on a thread-pool thread, so every event raised from it reaches
            // subscribers off the UI thread, and they must marshal before touching controls.
            BackgroundWorker worker = new BackgroundWorker(); //Чтение выполняется в другом потоке
            //чтобы не блокировать ПО на время чтения
            worker.DoWork += (e, i) =>
            {
                // Progress is counted only during this read; the handler is detached after the
                // try, whether the read succeeded or a caught exception occurred.
                cardReader.OnSectionRead += CardReader_OnSectionRead;
                
                try
                {
                    CardDump result = cardReader.ReadCard(reader, pin);
                    if (OnReadComplete != null)
                        OnReadComplete(result);
                    // OnReadComplete fires before saving, so a failure in SaveFile reaches
                    // OnReadError after the result was already announced.
                    SaveFile(result);
                }
                catch (PinIncorrectException pex)
                {
                    OnPinIncorrect?.Invoke(pex);
                }
                catch (Exception ex)
                {
                    if (OnReadError != null)
                        OnReadError(ex.Message);
                }

                cardReader.OnSectionRead -= CardReader_OnSectionRead;
            };
            worker.RunWorkerAsync();
        }

        private void SaveFile(CardDump readResult)
        {
            String id = readResult.DriverIdentification.cardNumber;
            String name = readResult.DriverIdentification.holderSurname;
            String now = DateTime.Now.ToString("dd-MM-yyyy_HH-mm");
            // Builds the name from the card number, an underscore, local time as
            // day-month-year_hour-minute and the .UUU extension.
            String file = String.Format("{0}_{1}.UUU", id, now);

            Uploader.Instance.SaveFile(readResult.Data, file);
        }

        private void CardReader_OnSectionRead(object sender, EventArgs e)
        {
            // Reports the running count, so the third section read raises OnReadingStateChanged
            // with 3.
            sections++;
            if (OnReadingStateChanged != null)
                OnReadingStateChanged(sections);
        }

        private void Card_OnCardRemoved(String reader)
        {
            if (OnCardRemoved != null)
                OnCardRemoved(this, new EventArgs());
        }


        /// <summary>
        /// Returns the first listed reader that holds a card, or an empty string when none does or
        /// no readers were found.
        /// </summary>
        public String CardInserted()
        {
            foreach (String s in readers ?? new String[0])
                if (cardReader.CardInserted(s))
                    return s;

            return string.Empty;
        }


        public CardReader.PinResult Unlock(string unlockReader, String puk, string newPin)
        {
            return cardReader.Unlock(unlockReader, puk, newPin);
        }
    }
}
