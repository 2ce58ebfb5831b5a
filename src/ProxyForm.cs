/*
 * Lets the user choose no proxy, the system proxy or a manual HTTP proxy with an optional login,
 * and edits the user-scoped application settings in place. The constructor takes a snapshot of the
 * settings, then binds the controls so that edits go straight into Settings.Default, and a
 * PropertyChanged handler saves after each reported change. Save keeps what is already stored.
 * Cancel, or any close without OK, writes the snapshot back through the same properties. The test
 * button posts to the configured Url and checks for status 200 with the body True.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Net;

namespace CardReader
{
    public partial class ProxyForm : Form
    {
        /// <summary>
        /// Holds each setting name and its value as it stood when the dialog opened;
        /// btnCancel_Click looks each name up here, so both loops must use the same property filter
        /// or the lookup throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, object> propertyMap = new Dictionary<string, object>();

        public ProxyForm()
        {
            InitializeComponent();

            foreach (System.Reflection.PropertyInfo pi in CardReader.Properties.Settings.Default.GetType().GetProperties())
                if (pi.CanRead && pi.CanWrite && pi.GetCustomAttributes(typeof(UserScopedSettingAttribute), false).Any())
                {
                    string name = pi.Name;
                    object value = pi.GetValue(CardReader.Properties.Settings.Default, null);
                    propertyMap.Add(name, value);
                }
            //привязка данных к элементам управления

            PropertyChangedEventHandler saveSettings = (e, i) =>
                {
                    CardReader.Properties.Settings.Default.Save();
                };
            CardReader.Properties.Settings.Default.PropertyChanged += saveSettings;
            // Closing the window any other way than Save rolls back as Cancel does (after Cancel
            // itself the same values are written again); then the saver above is removed, so a
            // dialog opened later does not add a second one.
            this.FormClosing += (e, i) => { if (this.DialogResult != DialogResult.OK) btnCancel_Click(this, i); };
            this.FormClosed += (e, i) => CardReader.Properties.Settings.Default.PropertyChanged -= saveSettings;

            // Each radio's Checked is tied to a form property that maps to one ProxyType value;
            // because those setters ignore false, the radio losing its check never overwrites the
            // type set by the one gaining it.
            radioNoProxy.DataBindings.Add("Checked", this, nameof(NoProxy));
            radioSystemProxy.DataBindings.Add("Checked", this, nameof(AutoProxy));
            radioManualProxy.DataBindings.Add("Checked", this, nameof(ManualProxy));

            // Address, port and the login checkbox can be used only in manual mode, and login and
            // password only while that checkbox is ticked.
            txProxyAddress.DataBindings.Add(new Binding("Enabled", radioManualProxy, "Checked"));
            numProxyPort.DataBindings.Add(new Binding("Enabled", radioManualProxy, "Checked"));
            checkProxyAuth.DataBindings.Add(new Binding("Enabled", radioManualProxy, "Checked"));
            txProxyUser.DataBindings.Add(new Binding("Enabled", checkProxyAuth, "Checked"));
            txProxyPass.DataBindings.Add(new Binding("Enabled", checkProxyAuth, "Checked"));
            // The box starts ticked only when a login is stored; a stored password with an empty
            // login leaves it unticked.
            checkProxyAuth.Checked = ProxyAuth;
            checkProxyAuth.CheckedChanged += (e, i) =>
            {
                if (!checkProxyAuth.Checked)
                {
                    CardReader.Properties.Settings.Default.ProxyUser = "";
                    CardReader.Properties.Settings.Default.ProxyPass = "";
                }
            };
            // Leaving manual mode empties the address, sets the port back to 8080 and unticks the
            // login box, which through its own handler also clears the login and password.
            radioManualProxy.CheckedChanged += (e, i) =>
            {
                if (!radioManualProxy.Checked)
                {
                    CardReader.Properties.Settings.Default.ProxyAddress = "";
                    CardReader.Properties.Settings.Default.ProxyPort = 8080;
                    checkProxyAuth.Checked = false;
                }
            };

            // components is null after InitializeComponent; creating it here gives the
            // BindingSource an owner that Dispose releases.
            components = new System.ComponentModel.Container();
            BindingSource bs = new BindingSource(components);
            // The bindings are first built against the property list of the settings type;
            // switching DataSource to the live Default instance afterwards makes every bound
            // control load its current value.
            bs.DataSource = typeof(CardReader.Properties.Settings);

            // Text fields push into the settings when the control validates, for example when
            // focus leaves it, not on each keystroke.
            txProxyAddress.DataBindings.Add(new Binding("Text", bs, nameof(CardReader.Properties.Settings.ProxyAddress), true, DataSourceUpdateMode.OnValidation));
            numProxyPort.DataBindings.Add(new Binding("Value", bs, nameof(CardReader.Properties.Settings.ProxyPort), true));
            txProxyUser.DataBindings.Add(new Binding("Text", bs, nameof(CardReader.Properties.Settings.ProxyUser), true, DataSourceUpdateMode.OnValidation));
            txProxyPass.DataBindings.Add(new Binding("Text", bs, nameof(CardReader.Properties.Settings.ProxyPass), true, DataSourceUpdateMode.OnValidation));
            bs.DataSource = CardReader.Properties.Settings.Default;

        }
        public bool NoProxy
        {
            get { return CardReader.Properties.Settings.Default.ProxyType == CardReader.Properties.Settings.ProxyTypeEnum.None; }
            set { if (value) CardReader.Properties.Settings.Default.ProxyType = CardReader.Properties.Settings.ProxyTypeEnum.None; }
        }
        public bool AutoProxy
        {
            get { return CardReader.Properties.Settings.Default.ProxyType == CardReader.Properties.Settings.ProxyTypeEnum.Auto; }
            set { if (value) CardReader.Properties.Settings.Default.ProxyType = CardReader.Properties.Settings.ProxyTypeEnum.Auto; }
        }
        public bool ManualProxy
        {
            get { return CardReader.Properties.Settings.Default.ProxyType == CardReader.Properties.Settings.ProxyTypeEnum.Custom; }
            set { if (value) CardReader.Properties.Settings.Default.ProxyType = CardReader.Properties.Settings.ProxyTypeEnum.Custom; }
        }
        /// <summary>
        /// A login counts as configured when ProxyUser is non-empty; there is no setter, so this
        /// only feeds the checkbox's initial state.
        /// </summary>
        public bool ProxyAuth
        {
            get { return !string.IsNullOrEmpty(CardReader.Properties.Settings.Default.ProxyUser); }
        }

        private void ProxyForm_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Writes every value in the snapshot back by property name; each assignment goes through
        /// the setting's setter, so change notifications reach the saver attached in the
        /// constructor.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            foreach (System.Reflection.PropertyInfo pi in CardReader.Properties.Settings.Default.GetType().GetProperties())
                if (pi.CanRead && pi.CanWrite && pi.GetCustomAttributes(typeof(UserScopedSettingAttribute), false).Any())
                {
                    Object val = propertyMap[pi.Name];
                    pi.SetValue(CardReader.Properties.Settings.Default, val, null);
                }

            // Setting DialogResult ends the modal dialog. Close is not called here or in Save: it
            // validates the controls, which push the values they still show back over the settings.
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Nothing is written here: edits reached the settings as they were made, and DialogResult
        /// OK makes the FormClosing handler skip the rollback.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
        }

        private void btnTest_Click(object sender, EventArgs e)
        {
            // The button is disabled and relabelled while the test runs; the catch takes any
            // exception, so the last two lines restore the button even after a failure.
            btnTest.Enabled = false;
            string text = btnTest.Text;
            btnTest.Text = "Идет тест...";
            string URL = CardReader.Properties.Settings.Default.Url;
            try
            {

                // Post to a Web page and show return information.
                Dictionary<string, object> postParameters = new Dictionary<string, object>();
                string userAgent = "dumper 2.1";
                HttpWebResponse wr = FormUpload.MultipartFormDataPost(URL, userAgent, postParameters);
                // The status is read before the response is closed; the reader closes the response
                // stream even when reading the body fails.
                HttpStatusCode code = wr.StatusCode;
                string s;
                using (System.IO.StreamReader sr = new System.IO.StreamReader(wr.GetResponseStream()))
                    s = sr.ReadToEnd();
                wr.Close();
   
                // Success needs both status 200 and a body of exactly True, with no trimming or
                // case folding. A non-200 status is reported with its code whatever the body says,
                // and a 200 with any other body shows that body.
                if(code == HttpStatusCode.OK && s == "True")
                    MessageBox.Show("Настройки верны!");
                else if (code != HttpStatusCode.OK)
                    MessageBox.Show(String.Format("Настройки не верны! Сервер вернул код {0} ({1})", code, Enum.GetName(typeof(HttpStatusCode), code)),
                        "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if(s != "True")
                    MessageBox.Show(String.Format("Настройки не верны! Сервер вернул неверный ответ: {0}", s),
                        "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);



            }
            catch (Exception ex)
            {
                // Any failure, a malformed address too, ends here. The inner exception message is
                // appended when present; otherwise the parentheses are empty. An error response
                // is closed.
                (ex as WebException)?.Response?.Close();
                MessageBox.Show(String.Format("Настройки не верны! Ошибка соединения с сервером: {0} ({1})", ex.Message, ex.InnerException != null ? ex.InnerException.Message : ""),
                        "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            btnTest.Enabled = true;
            btnTest.Text = text;
        }
    }
}
