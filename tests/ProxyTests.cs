/*
 * Drives the connection settings dialog of a running main form and checks what it saves and which
 * proxy FormUpload builds from the settings. Every control change made by the helpers runs on the
 * UI thread and is followed by ValidateChildren, so the dialog's validation handlers see the
 * change as they would a user's edit. Isolated runs sharing a home folder show what Save and
 * Cancel leave behind. The server-backed tests point the Url setting at different server endpoints
 * to bring out each message that the dialog's Test button shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using Xunit;
using static CardReader.Tests.Harness;
using ProxyTypeEnum = CardReader.Properties.Settings.ProxyTypeEnum;

namespace CardReader.Tests
{
    /// <summary>
    /// The connection settings dialog and the proxy every server request uses.
    /// </summary>
    public class ProxyTests
    {
        public ProxyTests()
        {
            StartPcscd();
        }

        static ProxyForm OpenProxyForm(mainForm form)
        {
            // BeginInvoke does not wait for the click handler, so the test is free to look for the
            // dialog while the handler may still be running.
            form.BeginInvoke(new Action(() => Find<ToolStrip>(form, "toolStrip").Items["tsButtonProxy"].PerformClick()));
            return WaitForm<ProxyForm>();
        }

        static void Check(ProxyForm dialog, string name)
        {
            OnUi(dialog, () =>
            {
                var box = Find<Control>(dialog, name);
                // Radio buttons are clicked so that their group unchecks the others; check boxes
                // are toggled, so a second Check call restores them.
                if (box is RadioButton) ((RadioButton)box).PerformClick();
                else ((CheckBox)box).Checked = !((CheckBox)box).Checked;
                dialog.ValidateChildren(ValidationConstraints.Enabled);
            });
        }

        static void Type(ProxyForm dialog, string name, string text)
        {
            OnUi(dialog, () =>
            {
                // Numeric controls are set through Text too, and the value reaches the settings
                // through validation.
                Find<Control>(dialog, name).Text = text;
                dialog.ValidateChildren(ValidationConstraints.Enabled);
            });
        }

        static string Post(string url)
        {
            // Sends an empty multipart form through FormUpload, so the request uses whatever proxy
            // the settings choose, and returns the response body as text.
            using (var response = FormUpload.MultipartFormDataPost(url, "dumper 1.0", new Dictionary<string, object>()))
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
        }

        /// <summary>
        /// Clicks Save or Cancel and waits until the dialog has closed.
        /// </summary>
        static void CloseWith(ProxyForm dialog, string button)
        {
            Click(dialog, button);
            // Waits until no ProxyForm is open, so the settings are read only after the dialog's
            // closing handlers have finished.
            WaitUntil(() => !Application.OpenForms.Cast<Form>().OfType<ProxyForm>().Any());
        }

        /// <summary>
        /// Chooses the manual proxy proxy.local:3128 with login and password through the controls.
        /// </summary>
        static void EnterManualProxy(ProxyForm dialog)
        {
            Check(dialog, "radioManualProxy");
            Type(dialog, "txProxyAddress", "proxy.local");
            Type(dialog, "numProxyPort", "3128");
            Check(dialog, "checkProxyAuth");
            Type(dialog, "txProxyUser", "user");
            Type(dialog, "txProxyPass", "pass");
        }

        static void AssertProxy(ProxyTypeEnum type, string address, int port, string user, string password)
        {
            var settings = Properties.Settings.Default;
            Assert.Equal(type, settings.ProxyType);
            Assert.Equal(address, settings.ProxyAddress);
            Assert.Equal(port, settings.ProxyPort);
            Assert.Equal(user, settings.ProxyUser);
            Assert.Equal(password, settings.ProxyPass);
        }

        [Fact]
        public void SaveKeepsManualProxyAndCancelRestores()
        {
            // One home folder for all three runs, so each run sees the settings the one before
            // left behind.
            string home = TempDir();
            Isolated(() =>
            {
                var form = StartMainForm();
                var dialog = OpenProxyForm(form);
                Assert.Equal("Параметры соединения", OnUi(dialog, () => dialog.Text));
                EnterManualProxy(dialog);
                CloseWith(dialog, "btnCancel");
                // After Cancel the defaults remain: no proxy, empty address, port 8080 and no
                // credentials.
                AssertProxy(ProxyTypeEnum.None, "", 8080, "", "");
                Close(form);
            }, home);
            Isolated(() =>
            {
                AssertProxy(ProxyTypeEnum.None, "", 8080, "", "");
                var form = StartMainForm();
                var dialog = OpenProxyForm(form);
                // The dialog opens from the saved settings, so after the earlier Cancel it shows
                // no proxy.
                Assert.True(OnUi(dialog, () => Find<RadioButton>(dialog, "radioNoProxy").Checked));
                Assert.Equal("", Text(dialog, "txProxyAddress"));
                EnterManualProxy(dialog);
                CloseWith(dialog, "btnSave");
                Close(form);
            }, home);
            Isolated(() =>
            {
                // The third run finds every value the second run's Save stored.
                AssertProxy(ProxyTypeEnum.Custom, "proxy.local", 3128, "user", "pass");
                var form = StartMainForm();
                var dialog = OpenProxyForm(form);
                Check(dialog, "checkProxyAuth");
                // Unchecking authentication clears the user and password settings at once, before
                // any Save, which is why the first run checks that Cancel leaves the defaults.
                Assert.Equal("", Properties.Settings.Default.ProxyUser);
                Assert.Equal("", Properties.Settings.Default.ProxyPass);
                Check(dialog, "radioNoProxy");
                CloseWith(dialog, "btnSave");
                // Choosing no proxy and saving also puts the address and port back to their
                // defaults.
                AssertProxy(ProxyTypeEnum.None, "", 8080, "", "");
                Close(form);
            }, home);
        }

        [Fact]
        public void EveryModeChoosesItsProxy()
        {
            Isolated(() =>
            {
                var settings = Properties.Settings.Default;
                // With the default type no proxy is built; the settings are changed without Save,
                // so GetProxy reads them as they currently stand.
                Assert.Null(FormUpload.GetProxy());
                settings.ProxyType = ProxyTypeEnum.Auto;
                Assert.NotNull(FormUpload.GetProxy());
                settings.ProxyType = ProxyTypeEnum.Custom;
                settings.ProxyAddress = "proxy.local";
                settings.ProxyPort = 3128;
                var proxy = (WebProxy)FormUpload.GetProxy();
                // The manual address and port become an http URI.
                Assert.Equal(new Uri("http://proxy.local:3128/"), proxy.Address);
                // Without a user and password the proxy has no credentials.
                Assert.Null(proxy.Credentials);
                settings.ProxyUser = "user";
                settings.ProxyPass = "pass";
                // Once a user and password are set, the next GetProxy call attaches them as
                // credentials.
                var credential = ((WebProxy)FormUpload.GetProxy()).Credentials.GetCredential(proxy.Address, "Basic");
                Assert.Equal("user", credential.UserName);
                Assert.Equal("pass", credential.Password);
            });
        }

        [Fact]
        public void RequestsGoThroughManualProxy()
        {
            using (new TestServer())
                Isolated(() =>
                {
                    var settings = Properties.Settings.Default;
                    settings.ProxyType = ProxyTypeEnum.Custom;
                    settings.ProxyAddress = "localhost";
                    // Host and port of the local server, which receives the request in the proxy's
                    // place.
                    settings.ProxyPort = ServerPort;
                    // The stand-in answers as the proxy, so the unknown host is never looked up.
                    Assert.Equal("True", Post("http://cardservice.example/"));
                });
        }

        [Fact]
        public void SettingsTestOutcomes()
        {
            using (new TestServer())
                Isolated(() =>
                {
                    UseTestSettings();
                    var form = StartMainForm();
                    var dialog = OpenProxyForm(form);
                    Click(dialog, "btnTest");
                    // With the test settings the Test button reports success.
                    Assert.Equal("Настройки верны!", CloseMessageBox());

                    // Gets a real token so that the next URL is answered with content other than
                    // what the Test button expects.
                    string token = Post(Url + "GetToken?username=driver&password=secret");
                    Properties.Settings.Default["Url"] = Url + "GetCompanyName?token=" + token;
                    Click(dialog, "btnTest");
                    // Any other body is reported with its text after the failure message.
                    Assert.Equal("Настройки не верны! Сервер вернул неверный ответ: ООО Перевозчик", CloseMessageBox());

                    Properties.Settings.Default["Url"] = Url + "GetCompanyName?token=unknown";
                    Click(dialog, "btnTest");
                    // An unknown token makes the server answer NoContent, and the dialog reports
                    // that status code.
                    Assert.Equal("Настройки не верны! Сервер вернул код NoContent (NoContent)", CloseMessageBox());

                    // A name only the proxy would resolve, as loopback addresses bypass a proxy.
                    Properties.Settings.Default["Url"] = "http://cardservice.example/";
                    Check(dialog, "radioManualProxy");
                    Type(dialog, "txProxyAddress", "localhost");
                    // Nothing is expected to accept proxy requests on localhost port 9, so the
                    // request fails with a connection error.
                    Type(dialog, "numProxyPort", "9");
                    Click(dialog, "btnTest");
                    Assert.StartsWith("Настройки не верны! Ошибка соединения с сервером: ", CloseMessageBox());
                    // Without an address the proxy cannot even be built: the same message, and the
                    // button comes back.
                    Type(dialog, "txProxyAddress", "");
                    Click(dialog, "btnTest");
                    Assert.StartsWith("Настройки не верны! Ошибка соединения с сервером: ", CloseMessageBox());
                    // The button is disabled while a test runs; waiting for it to come back shows
                    // that the failed test has finished.
                    WaitUntil(() => OnUi(dialog, () => Find<Button>(dialog, "btnTest").Enabled));
                    Click(dialog, "btnCancel");
                    Close(form);
                });
        }
    }
}
