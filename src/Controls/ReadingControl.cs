/*
 * Drives the card-reading screen as one tab page per step (idle, card inserted, PIN entry, reading
 * with progress, success, error, locked, unlock), switched in code as the card service raises
 * events. On load the control subscribes handlers to the shared CardsService instance; each
 * handler moves onto the control's thread with Invoke, then picks the page and fills its labels.
 * The reader name of the card being handled is kept in currentReader. It is set when a card is
 * found or an unlock starts, and read by the read and unlock buttons. A separate button copies
 * chosen DDD files through the shared Uploader.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CardReader.Reading;

namespace CardReader.Controls
{
    public class ReadingControl : UserControl
    {
        public ProgressBar readProgress;
        public Label labelDriver;
        public Label labelCardNumber;
        private GroupBox groupBox1;
        private TablessControl tabsControl;
        private TabPage tabReading;
        private TabPage tabPin;
        private PinControl pinControl;
        private TabPage tabError;
        private TabPage tabSuccess;
        private TabPage tabMain;
        private Label label2;
        private Label label1;
        private Button btnVehDump;
        public Label labelStatus;
        public Label label3;
        public Label labelPin;
        private Button btnToMain;
        private Label labelError;
        private Button btnToMainS;
        public Label labelErrorTitle;
        public Label labelSuccess;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        private TabPage tabLocked;
        private PictureBox pictureBox3;
        public Label label4;
        private Button btnUnlock;
        private TabPage tabUnlock;
        public Label labelUnlock;
        private Label labelNewPin;
        private Label labelPuk;
        private Button btnTryUnlock;
        private TextBox txNewPin;
        private TextBox txPuk;
        private TabPage tabInserted;
        private Button btnCancelRead;
        private Button btnRead;
        public Label label5;

        private IContainer components = null;

        private Uploader uploader { get; set; }
        private CardsService service { get; set; }

        public ReadingControl()
        {
            InitializeComponent();
            // Set after InitializeComponent, so it replaces the font-based scaling that the
            // designer code assigns and turns automatic scaling off for this control.
            this.AutoScaleMode = AutoScaleMode.None;
            uploader = Uploader.Instance;
            service = CardsService.Instance;
            if (!uploader.IsOnline)
            {
                labelDriver.Text = "";
                labelCardNumber.Text = "";
            }
        }

        /// <summary>
        /// Runs when the control loads. It sets the initial status, then creates every service
        /// handler as a named local so that the same delegate instances can be removed again in the
        /// Disposed handler below; an inline lambda could not be unsubscribed that way.
        /// </summary>
        private void ReadingControl_Load(object sender, EventArgs e)
        {
            var insertString = "Вставьте карту в считыватель карт";

            // A reader attached before load is handled here directly, the same way the connect
            // handler below handles one that appears later.
            if (service.ReaderConnected)
            {
                labelStatus.Text = insertString;
                CheckCardInserted();
            }
            else labelStatus.Text = "Считыватель карт не подключен";

            // Считыватель подключен
            EventHandler readerConnected = delegate
            {
                // Invoke runs the update on the control's UI thread and waits for it, so the
                // handler works whichever thread the service raises the event on.
                this.Invoke(new Action(() =>
                {
                    labelStatus.Text = insertString;
                    CheckCardInserted();
                }));
            };

            // Определен тип карты
            CardsService.CardTypeEventHandler cardTypeDetected = (type, reader) =>
            {
                this.Invoke(new Action(() =>
                {
                    // Unknown type ends on the error page. Otherwise the page currently shown
                    // decides: while the unlock page is open, the card is taken as the one to
                    // unlock and no read starts. Otherwise ECTR cards are read at once with an
                    // empty PIN, and SKZI cards go to the PIN page with the reader handed to
                    // pinControl. Any other type leaves the screen as it is.
                    if (type == CardTypes.Unknown)
                    {
                        // Невозможно определить тип карты
                        tabsControl.SelectedTab = tabError;
                        labelErrorTitle.Text = "Неподдерживаемый тип карты";
                        labelError.Text = string.Empty;
                    }
                    else if (tabsControl.SelectedTab == tabUnlock)
                    {
                        // Карта заблокирована, выполняем разблокировку
                        currentReader = reader;
                        labelUnlock.Text = "Разблокировать карту";
                        labelPuk.Visible = true;
                        labelNewPin.Visible = true;
                        txPuk.Visible = true;
                        txNewPin.Visible = true;
                        btnTryUnlock.Visible = true;
                        txPuk.Text = string.Empty;
                        txNewPin.Text = string.Empty;
                    }
                    else
                    {
                        // Чтение карты
                        if (type == CardTypes.ECTR) service.ReadCard(reader, string.Empty);
                        else if (type == CardTypes.SKZI)
                        {
                            // СКЗИ - запросить PIN
                            pinControl.Reader = reader;
                            labelPin.Text = "Введите PIN";
                            pinControl.ResetPin();
                            tabsControl.SelectedTab = tabPin;
                        }
                    }
                }));
            };

            // Карта изъята из считывателя
            EventHandler cardRemoved = (o, i) =>
            {
                this.Invoke(new Action(() =>
                {
                    // Removing the card returns to the idle page from any step, including PIN
                    // entry and unlock.
                    tabsControl.SelectedIndex = tabsControl.TabPages.IndexOf(tabMain);
                }));
            };

            // Неверный PIN
            CardsService.CardsEventHandler<PinIncorrectException> pinIncorrect = (error) =>
            {
                this.Invoke(new Action(() =>
                {
                    // A locked card goes to the locked page, whose button starts the unlock flow;
                    // otherwise the PIN page is shown again with the retry count carried by the
                    // exception.
                    if (error.Locked)
                    {
                        // Карта заблокирована
                        tabsControl.SelectedTab = tabLocked;
                    }
                    else
                    {
                        // PIN некорректный 
                        tabsControl.SelectedIndex = tabsControl.TabPages.IndexOf(tabPin);
                        labelPin.Text = string.Format("Некорректный PIN, число оставшихся попыток: {0}", error.RetryCount);
                    }
                }));
            };

            // Ошибка чтения карты
            CardsService.CardsEventHandler<string> readError = (error) =>
            {
                this.Invoke(new Action(() =>
                {
                    tabsControl.SelectedIndex = tabsControl.TabPages.IndexOf(tabError);
                    labelErrorTitle.Text = "Ошибка чтения карты";
                    // Progress and driver details are reset so the next read does not show the
                    // previous card's values.
                    readProgress.Visible = false;
                    labelError.Text = string.Format("Сообщение об ошибке: {0}", error);
                    labelCardNumber.Text = string.Empty;
                    labelDriver.Text = string.Empty;
                }));
            };

            // Чтение карты завершено
            CardsService.CardsEventHandler<CardDump> readComplete = (dump) =>
            {
                this.Invoke(new Action(() =>
                {
                    labelSuccess.Text = "Карта считана успешно";
                    tabsControl.SelectedIndex = tabsControl.TabPages.IndexOf(tabSuccess);
                    // Countdown on the close button: the timer ticks every 1000 ms and decrements
                    // tick from 5, so the button reads "Закрыть (4)" down to "(1)" and after about
                    // five seconds plain "Закрыть".
                    var timer = new Timer();
                    timer.Interval = 1000;
                    var tick = 5;
                    timer.Tick += (r, i) =>
                    {
                        tick--;
                        this.Invoke(new Action(() =>
                        {
                            btnToMainS.Text = tick == 0
                                ? "Закрыть"
                                : string.Format("Закрыть ({0})", tick);
                            if (tick == 0)
                            {
                                // Returns to the idle page only if the success page is still
                                // shown, so a page opened meanwhile, for example by a new card, is
                                // not replaced; the timer is then stopped so the countdown runs
                                // once.
                                if (tabsControl.SelectedIndex == tabsControl.TabPages.IndexOf(tabSuccess))
                                    tabsControl.SelectedIndex = tabsControl.TabPages.IndexOf(tabMain);
                                timer.Enabled = false;
                            }
                        }));
                    };
                    timer.Enabled = true;
                    readProgress.Visible = false;
                    labelCardNumber.Text = string.Empty;
                    labelDriver.Text = string.Empty;
                }));
            };

            // Идентификация водителя
            CardsService.DriverEventHandler driverRead = (driver) =>
            {
                this.Invoke(new Action(() =>
                {
                    labelCardNumber.Text = driver.cardNumber;

                    // Shown on the reading page; both labels are cleared again on success or on
                    // error.
                    labelDriver.Text = driver.holderSurname + " " + driver.holderFirstNames;
                }));
            };

            // Изменение состояния чтения карты
            CardsService.CardsEventHandler<int> readingStateChanged = (state) =>
            {
                this.Invoke(new Action(() =>
                {
                    // Each state change forces the reading page and maps state onto the bar as
                    // state/17*100, truncated: state 8 gives 47, state 17 gives 100.
                    tabsControl.SelectedIndex = tabsControl.TabPages.IndexOf(tabReading);
                    readProgress.Visible = true;
                    readProgress.Value = (int)((state/17.0) * 100);
                }));
            };

            service.OnReaderConnected += readerConnected;
            service.OnCardTypeDetected += cardTypeDetected;
            service.OnCardRemoved += cardRemoved;
            service.OnPinIncorrect += pinIncorrect;
            service.OnReadError += readError;
            service.OnReadComplete += readComplete;
            service.OnDriver += driverRead;
            service.OnReadingStateChanged += readingStateChanged;
            // The service outlives this control, so its handlers are removed when the control is
            // disposed.
            this.Disposed += delegate
            {
                service.OnReaderConnected -= readerConnected;
                service.OnCardTypeDetected -= cardTypeDetected;
                service.OnCardRemoved -= cardRemoved;
                service.OnPinIncorrect -= pinIncorrect;
                service.OnReadError -= readError;
                service.OnReadComplete -= readComplete;
                service.OnDriver -= driverRead;
                service.OnReadingStateChanged -= readingStateChanged;
            };

            // Чтение карты с введенным PIN
            pinControl.OnPinReady += (pin) =>
            {
                // Starts the service read with the PIN from pinControl and returns to the idle
                // page until reading-state events switch to the progress page.
                service.ReadCard(pinControl.Reader, pin);
                tabsControl.SelectedIndex = tabsControl.TabPages.IndexOf(tabMain);
            };

            // Отмена ввода PIN
            pinControl.OnPinCancel += (s, ea) =>
            {
                this.Invoke(new Action(() =>
                {
                    tabsControl.SelectedIndex = tabsControl.TabPages.IndexOf(tabMain);
                }));
            };
        }

        /// <summary>
        /// Asks the service which reader holds a card. A non-empty name is kept as currentReader
        /// and the card-inserted page is shown so the user confirms the read; null or empty leaves
        /// the page unchanged.
        /// </summary>
        private void CheckCardInserted()
        {
            string reader = service.CardInserted();
            if (!String.IsNullOrEmpty(reader))
            {
                currentReader = reader;
                tabsControl.SelectedTab = tabInserted;
            }
        }


        private void btnVehDump_Click(object sender, EventArgs e)
        {
            ShowOpenDialog();
        }


        /// <summary>
        /// Lets the user pick several DDD (or any) files and passes each path to uploader.CopyFile
        /// in selection order. count grows for every file, so picking three files reports 3;
        /// cancelling the dialog does nothing.
        /// </summary>
        private void ShowOpenDialog()
        {
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.Filter = "DDD файлы (*.DDD)|*.DDD|Все файлы (*.*)|*.*";
            openDialog.Multiselect = true;
            openDialog.RestoreDirectory = true;

            if (openDialog.ShowDialog() == DialogResult.OK)
            {
                string[] filenames = openDialog.FileNames;
                var count = 0;
                foreach (var filename in filenames)
                {
                    uploader.CopyFile(filename);
                    count++;
                }
                MessageBox.Show(string.Format("Добавлено *.DDD-файлов: {0}", count));
            }
        }

        private void btnToMain_Click(object sender, EventArgs e)
        {
            tabsControl.SelectedIndex = tabsControl.TabPages.IndexOf(tabMain);
        }

        /// <summary>
        /// Opens the unlock page. A reader name passed in is used as is; without one, the service
        /// is asked which reader holds a card. Refused while the reading page is shown, so an
        /// unlock cannot start during a read.
        /// </summary>
        public void UnlockCard(string reader = null)
        {
            if (tabsControl.SelectedTab == tabReading)
            {
                MessageBox.Show("Дождитесь окончания считывания карты");
                return;
            }

            string unlockReader = !string.IsNullOrEmpty(reader) ? reader : service.CardInserted();
            // An empty result means no card: only the prompt is shown, and the PUK and PIN inputs
            // stay hidden until the card-type handler reveals them when a card arrives on this
            // page.
            if (unlockReader == string.Empty)
            {
                labelUnlock.Text = "Вставьте заблокированную карту";
                labelPuk.Visible = false;
                labelNewPin.Visible = false;
                txPuk.Visible = false;
                txNewPin.Visible = false;
                btnTryUnlock.Visible = false;
            }
            else
            {
                currentReader = unlockReader;
                labelPuk.Visible = true;
                labelNewPin.Visible = true;
                txPuk.Visible = true;
                txNewPin.Visible = true;
                btnTryUnlock.Visible = true;
                txPuk.Text = string.Empty;
                txNewPin.Text = string.Empty;
            }
            tabsControl.SelectedTab = tabUnlock;
        }

        /// <summary>
        /// Checks that the trimmed PUK has exactly 8 characters, then that the trimmed new PIN has
        /// exactly 4, then that both contain only ASCII digits, stopping with a message at the
        /// first failure. The digit check looks at the untrimmed text, so a leading or trailing
        /// space passes the length test but is rejected there. Only then is the service asked to
        /// unlock currentReader.
        /// </summary>
        private void btnTryUnlock_Click(object sender, EventArgs e)
        {
            if (txPuk.Text.Trim().Length != 8)
            {
                MessageBox.Show("PUK-код должен состоять из 8 цифр");
                return;                
            }
            if (txNewPin.Text.Trim().Length != 4)
            {
                MessageBox.Show("Новый PIN-код должен состоять из 4 цифр");
                return;
            }
            if (!IsDigitsOnly(txNewPin.Text) || !IsDigitsOnly(txPuk.Text))
            {
                MessageBox.Show("Новый PIN-код и PUK-код должны содержать только цифры");
                return;
            }
            var ret = service.Unlock(currentReader, txPuk.Text.Trim(), txNewPin.Text.Trim());
            // state means unlocked; otherwise locked means no PUK attempts remain; otherwise count
            // holds the attempts left.
            if (ret.state)
            {
                tabsControl.SelectedTab = tabSuccess;
                labelSuccess.Text = "Карта успешно разблокирована";
            }
            else if (ret.locked)
            {
                tabsControl.SelectedTab = tabError;
                labelErrorTitle.Text = "Карта окончательно заблокирована!";
                labelError.Text = string.Empty;
            }
            else
            {
                tabsControl.SelectedTab = tabError;
                labelErrorTitle.Text = string.Format("Неверный PUK! Число отавшихся попыток ввода: {0}", ret.count);
                labelError.Text = string.Empty;
            }
        }

        /// <summary>
        /// Accepts only '0' to '9', so other Unicode digits that char.IsDigit would allow fail.
        /// "12a4" returns false and an empty string returns true, which is why the length checks
        /// run first.
        /// </summary>
        private bool IsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                if (c < '0' || c > '9')
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Reader name for the card in progress; null until a card is found or an unlock starts.
        /// </summary>
        private string currentReader = null;

        private void btnUnlock_Click(object sender, EventArgs e)
        {            
            UnlockCard();
        }

        /// <summary>
        /// Re-detects the card type on currentReader; the card-type handler then starts the read or
        /// asks for the PIN.
        /// </summary>
        private void btnRead_Click(object sender, EventArgs e)
        {
            service.UpdateCardType(currentReader);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the eight pages inside tabsControl, with tabMain added first so that
        /// SelectedIndex 0 opens on the idle page. Handlers find pages by reference or by IndexOf
        /// rather than by fixed index, so page order can change. The error, success and cancel
        /// buttons share btnToMain_Click, and Load is wired to ReadingControl_Load here.
        /// </summary>
        private void InitializeComponent()
        {
            this.groupBox1 = new GroupBox();
            this.tabsControl = new TablessControl();
            this.tabMain = new TabPage();
            this.label2 = new Label();
            this.label1 = new Label();
            this.btnVehDump = new Button();
            this.labelStatus = new Label();
            this.tabReading = new TabPage();
            this.label3 = new Label();
            this.readProgress = new ProgressBar();
            this.labelCardNumber = new Label();
            this.labelDriver = new Label();
            this.tabPin = new TabPage();
            this.labelPin = new Label();
            this.pinControl = new PinControl();
            this.tabError = new TabPage();
            this.pictureBox1 = new PictureBox();
            this.labelErrorTitle = new Label();
            this.btnToMain = new Button();
            this.labelError = new Label();
            this.tabSuccess = new TabPage();
            this.pictureBox2 = new PictureBox();
            this.labelSuccess = new Label();
            this.btnToMainS = new Button();
            this.tabLocked = new TabPage();
            this.btnUnlock = new Button();
            this.pictureBox3 = new PictureBox();
            this.label4 = new Label();
            this.tabUnlock = new TabPage();
            this.labelNewPin = new Label();
            this.labelPuk = new Label();
            this.btnTryUnlock = new Button();
            this.txNewPin = new TextBox();
            this.txPuk = new TextBox();
            this.labelUnlock = new Label();
            this.tabInserted = new TabPage();
            this.btnCancelRead = new Button();
            this.btnRead = new Button();
            this.label5 = new Label();
            this.groupBox1.SuspendLayout();
            this.tabsControl.SuspendLayout();
            this.tabMain.SuspendLayout();
            this.tabReading.SuspendLayout();
            this.tabPin.SuspendLayout();
            this.tabError.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.tabSuccess.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.tabLocked.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.tabUnlock.SuspendLayout();
            this.tabInserted.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.tabsControl);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(0, 0);
            this.groupBox1.Margin = new Padding(4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new Padding(4);
            this.groupBox1.Size = new Size(680, 410);
            this.groupBox1.TabIndex = 13;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Считывание карт";
            // 
            // tabsControl
            // 
            this.tabsControl.Controls.Add(this.tabMain);
            this.tabsControl.Controls.Add(this.tabReading);
            this.tabsControl.Controls.Add(this.tabPin);
            this.tabsControl.Controls.Add(this.tabError);
            this.tabsControl.Controls.Add(this.tabSuccess);
            this.tabsControl.Controls.Add(this.tabLocked);
            this.tabsControl.Controls.Add(this.tabUnlock);
            this.tabsControl.Controls.Add(this.tabInserted);
            this.tabsControl.Dock = DockStyle.Fill;
            this.tabsControl.Location = new Point(4, 20);
            this.tabsControl.Name = "tabsControl";
            this.tabsControl.SelectedIndex = 0;
            this.tabsControl.Size = new Size(672, 386);
            this.tabsControl.TabIndex = 15;
            // 
            // tabMain
            // 
            this.tabMain.BackColor = SystemColors.Control;
            this.tabMain.Controls.Add(this.label2);
            this.tabMain.Controls.Add(this.label1);
            this.tabMain.Controls.Add(this.btnVehDump);
            this.tabMain.Controls.Add(this.labelStatus);
            this.tabMain.Location = new Point(4, 25);
            this.tabMain.Name = "tabMain";
            this.tabMain.Size = new Size(664, 357);
            this.tabMain.TabIndex = 4;
            this.tabMain.Text = "tabMain";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(207, 290);
            this.label2.Margin = new Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(232, 16);
            this.label2.TabIndex = 17;
            this.label2.Text = "загрузите уже считанные DDD-файлы";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(309, 274);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(29, 16);
            this.label1.TabIndex = 16;
            this.label1.Text = "или";
            // 
            // btnVehDump
            // 
            this.btnVehDump.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.btnVehDump.Location = new Point(101, 310);
            this.btnVehDump.Margin = new Padding(4);
            this.btnVehDump.Name = "btnVehDump";
            this.btnVehDump.Size = new Size(444, 43);
            this.btnVehDump.TabIndex = 15;
            this.btnVehDump.Text = "Загрузить DDD-файлы";
            this.btnVehDump.UseVisualStyleBackColor = true;
            this.btnVehDump.Click += new EventHandler(this.btnVehDump_Click);
            // 
            // labelStatus
            // 
            this.labelStatus.AutoSize = true;
            this.labelStatus.Font = new Font("Tahoma", 20F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.labelStatus.Location = new Point(4, 4);
            this.labelStatus.Margin = new Padding(4, 0, 4, 0);
            this.labelStatus.MaximumSize = new Size(650, 0);
            this.labelStatus.MinimumSize = new Size(650, 0);
            this.labelStatus.Name = "labelStatus";
            this.labelStatus.Size = new Size(650, 33);
            this.labelStatus.TabIndex = 8;
            this.labelStatus.Text = "Вставьте карту в считыватель карт";
            this.labelStatus.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // tabReading
            // 
            this.tabReading.BackColor = SystemColors.Control;
            this.tabReading.Controls.Add(this.label3);
            this.tabReading.Controls.Add(this.readProgress);
            this.tabReading.Controls.Add(this.labelCardNumber);
            this.tabReading.Controls.Add(this.labelDriver);
            this.tabReading.Location = new Point(4, 25);
            this.tabReading.Name = "tabReading";
            this.tabReading.Padding = new Padding(3);
            this.tabReading.Size = new Size(664, 357);
            this.tabReading.TabIndex = 0;
            this.tabReading.Text = "tabReading";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Tahoma", 20F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label3.Location = new Point(7, 4);
            this.label3.Margin = new Padding(4, 0, 4, 0);
            this.label3.MaximumSize = new Size(650, 0);
            this.label3.MinimumSize = new Size(650, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(650, 33);
            this.label3.TabIndex = 11;
            this.label3.Text = "Идет считывание карты";
            this.label3.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // readProgress
            // 
            this.readProgress.Location = new Point(48, 147);
            this.readProgress.Margin = new Padding(4);
            this.readProgress.Name = "readProgress";
            this.readProgress.Size = new Size(567, 28);
            this.readProgress.TabIndex = 8;
            this.readProgress.Visible = false;
            // 
            // labelCardNumber
            // 
            this.labelCardNumber.AutoSize = true;
            this.labelCardNumber.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.labelCardNumber.Location = new Point(44, 103);
            this.labelCardNumber.Margin = new Padding(4, 0, 4, 0);
            this.labelCardNumber.Name = "labelCardNumber";
            this.labelCardNumber.Size = new Size(0, 24);
            this.labelCardNumber.TabIndex = 10;
            this.labelCardNumber.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // labelDriver
            // 
            this.labelDriver.AutoSize = true;
            this.labelDriver.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.labelDriver.Location = new Point(44, 58);
            this.labelDriver.Margin = new Padding(4, 0, 4, 0);
            this.labelDriver.Name = "labelDriver";
            this.labelDriver.Size = new Size(0, 24);
            this.labelDriver.TabIndex = 9;
            this.labelDriver.TextAlign = ContentAlignment.TopCenter;
            // 
            // tabPin
            // 
            this.tabPin.BackColor = SystemColors.Control;
            this.tabPin.Controls.Add(this.labelPin);
            this.tabPin.Controls.Add(this.pinControl);
            this.tabPin.Location = new Point(4, 25);
            this.tabPin.Name = "tabPin";
            this.tabPin.Padding = new Padding(3);
            this.tabPin.Size = new Size(664, 357);
            this.tabPin.TabIndex = 1;
            this.tabPin.Text = "tabPin";
            // 
            // labelPin
            // 
            this.labelPin.AutoSize = true;
            this.labelPin.Font = new Font("Tahoma", 20F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.labelPin.Location = new Point(7, 3);
            this.labelPin.Margin = new Padding(4, 0, 4, 0);
            this.labelPin.MaximumSize = new Size(650, 0);
            this.labelPin.MinimumSize = new Size(650, 0);
            this.labelPin.Name = "labelPin";
            this.labelPin.Size = new Size(650, 33);
            this.labelPin.TabIndex = 12;
            this.labelPin.Text = "Введите PIN";
            this.labelPin.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // pinControl
            // 
            this.pinControl.Location = new Point(197, 37);
            this.pinControl.Margin = new Padding(3, 4, 3, 4);
            this.pinControl.Name = "pinControl";
            this.pinControl.Reader = null;
            this.pinControl.Size = new Size(271, 313);
            this.pinControl.TabIndex = 0;
            // 
            // tabError
            // 
            this.tabError.BackColor = SystemColors.Control;
            this.tabError.Controls.Add(this.pictureBox1);
            this.tabError.Controls.Add(this.labelErrorTitle);
            this.tabError.Controls.Add(this.btnToMain);
            this.tabError.Controls.Add(this.labelError);
            this.tabError.Location = new Point(4, 25);
            this.tabError.Name = "tabError";
            this.tabError.Size = new Size(664, 357);
            this.tabError.TabIndex = 2;
            this.tabError.Text = "tabError";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = global::CardReader.Properties.Resources.error_128;
            this.pictureBox1.Location = new Point(275, 61);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(131, 124);
            this.pictureBox1.TabIndex = 17;
            this.pictureBox1.TabStop = false;
            // 
            // labelErrorTitle
            // 
            this.labelErrorTitle.AutoSize = true;
            this.labelErrorTitle.Font = new Font("Tahoma", 20F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.labelErrorTitle.Location = new Point(4, 0);
            this.labelErrorTitle.Margin = new Padding(4, 0, 4, 0);
            this.labelErrorTitle.MaximumSize = new Size(650, 0);
            this.labelErrorTitle.MinimumSize = new Size(650, 0);
            this.labelErrorTitle.Name = "labelErrorTitle";
            this.labelErrorTitle.Size = new Size(650, 33);
            this.labelErrorTitle.TabIndex = 16;
            this.labelErrorTitle.Text = "Ошибка чтения карты";
            this.labelErrorTitle.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnToMain
            // 
            this.btnToMain.Location = new Point(275, 331);
            this.btnToMain.Name = "btnToMain";
            this.btnToMain.Size = new Size(131, 23);
            this.btnToMain.TabIndex = 15;
            this.btnToMain.Text = "Закрыть";
            this.btnToMain.UseVisualStyleBackColor = true;
            this.btnToMain.Click += new EventHandler(this.btnToMain_Click);
            // 
            // labelError
            // 
            this.labelError.Font = new Font("Tahoma", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(204)));
            this.labelError.Location = new Point(7, 205);
            this.labelError.Margin = new Padding(4, 0, 4, 0);
            this.labelError.Name = "labelError";
            this.labelError.Size = new Size(647, 123);
            this.labelError.TabIndex = 14;
            this.labelError.Text = "error text";
            // 
            // tabSuccess
            // 
            this.tabSuccess.BackColor = SystemColors.Control;
            this.tabSuccess.Controls.Add(this.pictureBox2);
            this.tabSuccess.Controls.Add(this.labelSuccess);
            this.tabSuccess.Controls.Add(this.btnToMainS);
            this.tabSuccess.Location = new Point(4, 25);
            this.tabSuccess.Name = "tabSuccess";
            this.tabSuccess.Size = new Size(664, 357);
            this.tabSuccess.TabIndex = 3;
            this.tabSuccess.Text = "tabSuccess";
            // 
            // pictureBox2
            // 
            this.pictureBox2.Image = global::CardReader.Properties.Resources.ok_128;
            this.pictureBox2.Location = new Point(275, 63);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(131, 131);
            this.pictureBox2.TabIndex = 20;
            this.pictureBox2.TabStop = false;
            // 
            // labelSuccess
            // 
            this.labelSuccess.AutoSize = true;
            this.labelSuccess.Font = new Font("Tahoma", 20F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.labelSuccess.Location = new Point(15, 0);
            this.labelSuccess.Margin = new Padding(4, 0, 4, 0);
            this.labelSuccess.MaximumSize = new Size(650, 0);
            this.labelSuccess.MinimumSize = new Size(650, 0);
            this.labelSuccess.Name = "labelSuccess";
            this.labelSuccess.Size = new Size(650, 33);
            this.labelSuccess.TabIndex = 19;
            this.labelSuccess.Text = "Карта считана успешно";
            this.labelSuccess.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // btnToMainS
            // 
            this.btnToMainS.Location = new Point(275, 331);
            this.btnToMainS.Name = "btnToMainS";
            this.btnToMainS.Size = new Size(131, 23);
            this.btnToMainS.TabIndex = 17;
            this.btnToMainS.Text = "Закрыть";
            this.btnToMainS.UseVisualStyleBackColor = true;
            this.btnToMainS.Click += new EventHandler(this.btnToMain_Click);
            // 
            // tabLocked
            // 
            this.tabLocked.BackColor = SystemColors.Control;
            this.tabLocked.Controls.Add(this.btnUnlock);
            this.tabLocked.Controls.Add(this.pictureBox3);
            this.tabLocked.Controls.Add(this.label4);
            this.tabLocked.Location = new Point(4, 25);
            this.tabLocked.Name = "tabLocked";
            this.tabLocked.Size = new Size(664, 357);
            this.tabLocked.TabIndex = 5;
            this.tabLocked.Text = "tabLocked";
            // 
            // btnUnlock
            // 
            this.btnUnlock.Location = new Point(271, 216);
            this.btnUnlock.Name = "btnUnlock";
            this.btnUnlock.Size = new Size(130, 42);
            this.btnUnlock.TabIndex = 22;
            this.btnUnlock.Text = "Разблокировать";
            this.btnUnlock.UseVisualStyleBackColor = true;
            this.btnUnlock.Click += new EventHandler(this.btnUnlock_Click);
            // 
            // pictureBox3
            // 
            this.pictureBox3.Image = global::CardReader.Properties.Resources.locked_128;
            this.pictureBox3.Location = new Point(271, 51);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(130, 133);
            this.pictureBox3.TabIndex = 21;
            this.pictureBox3.TabStop = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new Font("Tahoma", 20F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label4.Location = new Point(10, 0);
            this.label4.Margin = new Padding(4, 0, 4, 0);
            this.label4.MaximumSize = new Size(650, 0);
            this.label4.MinimumSize = new Size(650, 0);
            this.label4.Name = "label4";
            this.label4.Size = new Size(650, 33);
            this.label4.TabIndex = 20;
            this.label4.Text = "Карта заблокирована";
            this.label4.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // tabUnlock
            // 
            this.tabUnlock.BackColor = SystemColors.Control;
            this.tabUnlock.Controls.Add(this.labelNewPin);
            this.tabUnlock.Controls.Add(this.labelPuk);
            this.tabUnlock.Controls.Add(this.btnTryUnlock);
            this.tabUnlock.Controls.Add(this.txNewPin);
            this.tabUnlock.Controls.Add(this.txPuk);
            this.tabUnlock.Controls.Add(this.labelUnlock);
            this.tabUnlock.Location = new Point(4, 25);
            this.tabUnlock.Name = "tabUnlock";
            this.tabUnlock.Size = new Size(664, 357);
            this.tabUnlock.TabIndex = 6;
            this.tabUnlock.Text = "tabUnlock";
            // 
            // labelNewPin
            // 
            this.labelNewPin.AutoSize = true;
            this.labelNewPin.Location = new Point(244, 122);
            this.labelNewPin.Name = "labelNewPin";
            this.labelNewPin.Size = new Size(94, 16);
            this.labelNewPin.TabIndex = 26;
            this.labelNewPin.Text = "Новый PIN-код";
            this.labelNewPin.Visible = false;
            // 
            // labelPuk
            // 
            this.labelPuk.AutoSize = true;
            this.labelPuk.Location = new Point(244, 77);
            this.labelPuk.Name = "labelPuk";
            this.labelPuk.Size = new Size(55, 16);
            this.labelPuk.TabIndex = 25;
            this.labelPuk.Text = "PUK-код";
            this.labelPuk.Visible = false;
            // 
            // btnTryUnlock
            // 
            this.btnTryUnlock.Location = new Point(267, 204);
            this.btnTryUnlock.Name = "btnTryUnlock";
            this.btnTryUnlock.Size = new Size(147, 23);
            this.btnTryUnlock.TabIndex = 24;
            this.btnTryUnlock.Text = "Разблокировать";
            this.btnTryUnlock.UseVisualStyleBackColor = true;
            this.btnTryUnlock.Visible = false;
            this.btnTryUnlock.Click += new EventHandler(this.btnTryUnlock_Click);
            // 
            // txNewPin
            // 
            this.txNewPin.Location = new Point(247, 141);
            this.txNewPin.Name = "txNewPin";
            this.txNewPin.Size = new Size(187, 23);
            this.txNewPin.TabIndex = 23;
            this.txNewPin.Visible = false;
            // 
            // txPuk
            // 
            this.txPuk.Location = new Point(247, 96);
            this.txPuk.Name = "txPuk";
            this.txPuk.Size = new Size(187, 23);
            this.txPuk.TabIndex = 22;
            this.txPuk.Visible = false;
            // 
            // labelUnlock
            // 
            this.labelUnlock.AutoSize = true;
            this.labelUnlock.Font = new Font("Tahoma", 20F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.labelUnlock.Location = new Point(4, 0);
            this.labelUnlock.Margin = new Padding(4, 0, 4, 0);
            this.labelUnlock.MaximumSize = new Size(650, 0);
            this.labelUnlock.MinimumSize = new Size(650, 0);
            this.labelUnlock.Name = "labelUnlock";
            this.labelUnlock.Size = new Size(650, 33);
            this.labelUnlock.TabIndex = 21;
            this.labelUnlock.Text = "Разблокировать карту";
            this.labelUnlock.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // tabInserted
            // 
            this.tabInserted.BackColor = SystemColors.Control;
            this.tabInserted.Controls.Add(this.btnCancelRead);
            this.tabInserted.Controls.Add(this.btnRead);
            this.tabInserted.Controls.Add(this.label5);
            this.tabInserted.Location = new Point(4, 25);
            this.tabInserted.Name = "tabInserted";
            this.tabInserted.Size = new Size(664, 357);
            this.tabInserted.TabIndex = 7;
            this.tabInserted.Text = "tabInserted";
            // 
            // btnCancelRead
            // 
            this.btnCancelRead.Location = new Point(250, 191);
            this.btnCancelRead.Name = "btnCancelRead";
            this.btnCancelRead.Size = new Size(172, 28);
            this.btnCancelRead.TabIndex = 24;
            this.btnCancelRead.Text = "Отмена";
            this.btnCancelRead.UseVisualStyleBackColor = true;
            this.btnCancelRead.Click += new EventHandler(this.btnToMain_Click);
            // 
            // btnRead
            // 
            this.btnRead.Location = new Point(250, 124);
            this.btnRead.Name = "btnRead";
            this.btnRead.Size = new Size(172, 45);
            this.btnRead.TabIndex = 23;
            this.btnRead.Text = "Считать её";
            this.btnRead.UseVisualStyleBackColor = true;
            this.btnRead.Click += new EventHandler(this.btnRead_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new Font("Tahoma", 20F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.label5.Location = new Point(0, 0);
            this.label5.Margin = new Padding(4, 0, 4, 0);
            this.label5.MaximumSize = new Size(650, 0);
            this.label5.MinimumSize = new Size(650, 0);
            this.label5.Name = "label5";
            this.label5.Size = new Size(650, 33);
            this.label5.TabIndex = 22;
            this.label5.Text = "В считыватель вставлена карта";
            this.label5.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // ReadingControl
            // 
            this.AutoScaleDimensions = new SizeF(7F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.groupBox1);
            this.Font = new Font("Tahoma", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.Margin = new Padding(4);
            this.Name = "ReadingControl";
            this.Size = new Size(680, 410);
            this.Load += new EventHandler(this.ReadingControl_Load);
            this.groupBox1.ResumeLayout(false);
            this.tabsControl.ResumeLayout(false);
            this.tabMain.ResumeLayout(false);
            this.tabMain.PerformLayout();
            this.tabReading.ResumeLayout(false);
            this.tabReading.PerformLayout();
            this.tabPin.ResumeLayout(false);
            this.tabPin.PerformLayout();
            this.tabError.ResumeLayout(false);
            this.tabError.PerformLayout();
            ((ISupportInitialize)(this.pictureBox1)).EndInit();
            this.tabSuccess.ResumeLayout(false);
            this.tabSuccess.PerformLayout();
            ((ISupportInitialize)(this.pictureBox2)).EndInit();
            this.tabLocked.ResumeLayout(false);
            this.tabLocked.PerformLayout();
            ((ISupportInitialize)(this.pictureBox3)).EndInit();
            this.tabUnlock.ResumeLayout(false);
            this.tabUnlock.PerformLayout();
            this.tabInserted.ResumeLayout(false);
            this.tabInserted.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
