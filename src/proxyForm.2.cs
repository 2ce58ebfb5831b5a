/*
 * Edits the application's proxy settings and tests them against the configured server. The
 * constructor snapshots every user-scoped setting, then saves the settings after each change. It
 * also maps the three radio buttons onto ProxyType through bool properties and binds the address,
 * port and credential fields to the settings. Because changes are saved as they happen, Save only
 * closes the dialog, while Cancel writes the snapshot back. The test posts an empty form to Url
 * and accepts only status OK with the body "True".
 */
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using System.ComponentModel;

namespace CardReader
{
    public partial class proxyForm : Form
    {
        /// <summary>
        /// Snapshot of user-scoped settings keyed by property name, taken before any binding can
        /// change them.
        /// </summary>
        System.Collections.Generic.Dictionary<string, object> propertyMap = new System.Collections.Generic.Dictionary<string, object>();
        public proxyForm()
        {
            InitializeComponent();
            //Save current settings
            foreach (var property in Properties.Settings.Default.GetType().GetProperties())
            {
                if (property.CanRead && property.CanWrite)
                {
                    if (property.GetCustomAttributes(typeof(System.Configuration.UserScopedSettingAttribute), false).Any())
                    {
                        string key = property.Name;
                        object value = property.GetValue(Properties.Settings.Default, null);
                        propertyMap.Add(key, value);
                    }
                }
            }
            // Every setting change is saved at once, so Cancel has to write the old values back
            // rather than just close.
            Properties.Settings.Default.PropertyChanged += (e,i) => Properties.Settings.Default.Save();
            //Bind settings
            radioNoProxy.DataBindings.Add("Checked", this, "NoProxy");
            radioSystemProxy.DataBindings.Add("Checked", this, "AutoProxy");
            radioManualProxy.DataBindings.Add("Checked", this, "ManualProxy");
           
            // Address, port and the auth checkbox are enabled only in manual mode; the credential
            // boxes follow the checkbox.
            txProxyAddress.DataBindings.Add(new Binding("Enabled", radioManualProxy, "Checked"));
            numProxyPort.DataBindings.Add(new Binding("Enabled", radioManualProxy, "Checked"));
            checkProxyAuth.DataBindings.Add(new Binding("Enabled", radioManualProxy, "Checked"));
            txProxyUser.DataBindings.Add(new Binding("Enabled", checkProxyAuth, "Checked"));
            txProxyPass.DataBindings.Add(new Binding("Enabled", checkProxyAuth, "Checked"));

            // Derived from whether ProxyUser is non-empty; no separate flag is stored.
            checkProxyAuth.Checked = ProxyAuth;

            // Unchecking clears both credentials, and each change is saved by the handler above.
            checkProxyAuth.CheckedChanged += (e, i) =>
            {
                if (!checkProxyAuth.Checked) {
                    Properties.Settings.Default.ProxyUser = "";
                    Properties.Settings.Default.ProxyPass = "";
                }
            };

            // Leaving manual mode resets the address, sets the port back to 8080 and unchecks
            // auth, which then clears the credentials too.
            radioManualProxy.CheckedChanged += (e, i) =>
            {
                if (!radioManualProxy.Checked) {
                    Properties.Settings.Default.ProxyAddress = "";
                    Properties.Settings.Default.ProxyPort = 8080;
                    checkProxyAuth.Checked = false;
                }
            };

            // Created here so the designer's Dispose also disposes the BindingSource.
            this.components = new System.ComponentModel.Container();

            BindingSource bsSettings = new BindingSource(components);
            // The type is set first so the bindings can be made against its properties; the live
            // settings object is supplied afterwards.
            bsSettings.DataSource = typeof(Properties.Settings);

            // Text fields push their value on validation; the port binding uses the default update
            // mode.
            txProxyAddress.DataBindings.Add(new Binding("Text", bsSettings, "ProxyAddress",true,DataSourceUpdateMode.OnValidation));
            numProxyPort.DataBindings.Add(new Binding("Value", bsSettings, "ProxyPort", true));
            txProxyUser.DataBindings.Add(new Binding("Text", bsSettings, "ProxyUser",true, DataSourceUpdateMode.OnValidation));
            txProxyPass.DataBindings.Add(new Binding("Text", bsSettings, "ProxyPass",true, DataSourceUpdateMode.OnValidation));

            bsSettings.DataSource = Properties.Settings.Default;
        }

        /// <summary>
        /// True when ProxyType is None; setting false does nothing.
        /// </summary>
        public bool NoProxy
        {
            get { return Properties.Settings.Default.ProxyType == Properties.Settings.ProxyTypeEnum.None; }
            set { if(value) Properties.Settings.Default.ProxyType = Properties.Settings.ProxyTypeEnum.None; }
        }

        public bool AutoProxy 
        {
            get { return Properties.Settings.Default.ProxyType == Properties.Settings.ProxyTypeEnum.Auto; }
            set { if(value) Properties.Settings.Default.ProxyType = Properties.Settings.ProxyTypeEnum.Auto; }
        }

        public bool ManualProxy
        {
            get { return Properties.Settings.Default.ProxyType == Properties.Settings.ProxyTypeEnum.Custom; }
            set 
            { 
                if(value) Properties.Settings.Default.ProxyType = Properties.Settings.ProxyTypeEnum.Custom;
            }
        }

        /// <summary>
        /// Read-only; auth counts as on whenever a user name is stored.
        /// </summary>
        public bool ProxyAuth
        {
            get { return !string.IsNullOrEmpty(Properties.Settings.Default.ProxyUser); }
        }

        private void proxyForm_Load(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Uses the same filter as the constructor, so every property found here has a key in
        /// propertyMap.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            //Restore current settings
            foreach (var property in Properties.Settings.Default.GetType().GetProperties())
            {
                if (property.CanRead && property.CanWrite)
                {
                    if (property.GetCustomAttributes(typeof(System.Configuration.UserScopedSettingAttribute), false).Any())
                    {
                        object value = propertyMap[property.Name];
                        property.SetValue(Properties.Settings.Default, value, null);
                    }
                }
            }

            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Nothing to write, since every change was already saved.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        /// <summary>
        /// Runs the request synchronously on the form's thread, with the button disabled and
        /// relabeled until it returns.
        /// </summary>
        private void btnTest_Click(object sender, EventArgs e)
        {
            btnTest.Enabled = false;
            var oldText = btnTest.Text;
            btnTest.Text = "Идет тест...";

            var url = Properties.Settings.Default.Url;

            try
            {
                System.Collections.Generic.Dictionary<string, object> Values = new System.Collections.Generic.Dictionary<string, object>();
                string userAgent = "dumper 1.0";
                var response = FormUpload.MultipartFormDataPost(url, userAgent, Values);
                // The status is read before the response is closed; the reader closes the response
                // stream even when reading the body fails.
                var statusCode = response.StatusCode;
                string res;
                using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
                    res = reader.ReadToEnd();
                response.Close();
                if (statusCode == HttpStatusCode.OK && res == "True")
                    MessageBox.Show("Настройки верны!");
                else if (statusCode != HttpStatusCode.OK)
                    MessageBox.Show(string.Format("Настройки не верны! Сервер вернул код {0} ({1})", statusCode, Enum.GetName(typeof(HttpStatusCode), statusCode)),
                                "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else if (res != "True")
                    MessageBox.Show(string.Format("Настройки не верны! Сервер вернул неверный ответ: {0}", res),
                                "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception we)
            {
                // Any failure, a malformed address too, ends here. The inner exception message is
                // added when there is one; otherwise the brackets stay empty. An error response is
                // closed.
                (we as WebException)?.Response?.Close();
                MessageBox.Show(string.Format("Настройки не верны! Ошибка соединения с сервером: {0} ({1})", we.Message, we.InnerException != null ? we.InnerException.Message : ""), 
                    "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            
            // Reached after both success and failure, so the button is always restored.
            btnTest.Enabled = true;
            btnTest.Text = oldText;
        }
    }
}
