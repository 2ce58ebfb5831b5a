/*
 * Starts the card-reading desktop app. It makes sure the Windows smart card service is running,
 * probes the configured server, gets or reuses a saved token, and then shows the main window.
 * IsOnline is shared state: Main sets it from the probe, a demo sign-in in Login clears it, and
 * GetCompanyName can turn it off. When no token is saved, Login has to run before GetCompanyName,
 * because the company request sends the stored token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using System.ServiceProcess;
using GemCard;

namespace CardReader
{
    static class Program
    {
        static public bool IsOnline { get; set; }

        [STAThread]
        static void Main()
        {
            IsOnline = false;
            try
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // The resolve handler is attached before mainForm is built, so a failed load of
                // the GemCard or Ookii assemblies can be answered from the embedded resources.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                ServiceController sc = new ServiceController("SCardSvr");
                // Only a stopped or paused service is handled. Its start mode is set to Automatic
                // before Start so that a disabled service can run. If changing the mode, starting
                // or the 10-second wait fails, the user only sees a message and startup goes on.
                if (sc.Status == ServiceControllerStatus.Stopped || sc.Status == ServiceControllerStatus.Paused)
                {
                    try
                    {
                        ServiceHelper.ChangeStartMode(sc, ServiceStartMode.Automatic);
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    }
                    catch
                    {
                        MessageBox.Show("Служба Смарт-карт (SmartCard) отключена, необходимо включить службу смарт-карт вручную.\r\nТелефон поддержки: 8 (555) 010-00-00");
                    }
                }
                mainForm form = new mainForm();

                IsOnline = CheckOnline(form);
                // The login prompt appears only when the server answered and no token is saved. If
                // the dialog is cancelled or the login fails, Main returns without opening the
                // window.
                if (string.IsNullOrEmpty(Properties.Settings.Default.Token) && IsOnline)
                {
                    if (!Login()) return;
                }
                // A demo sign-in has already set IsOnline to false, so the company request is
                // skipped in that case.
                if (IsOnline)
                    IsOnline = GetCompanyName(form);
                Application.Run(form);
            }
            catch(Exception ex)
            {
                // Any other startup exception, including one from the form constructor or from
                // Application.Run, is shown with its full text, and the app then ends.
                MessageBox.Show("Error: " + ex.Message + ex.ToString());
            }
        }

        /// <summary>
        /// Any successful response counts as online; the body is read and discarded. Any failure of
        /// the request, a malformed proxy address too, marks offline, so the settings can still be
        /// mended in the main window.
        /// </summary>
        static bool CheckOnline(mainForm form)
        {
            string url = Properties.Settings.Default.Url;
            
            try
            {
                var postParameters = new Dictionary<string, object>();

                string userAgent = "dumper 1.0";
                // The probe posts no fields to the base URL.
                HttpWebResponse response = FormUpload.MultipartFormDataPost(url, userAgent, postParameters);
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string output = sr.ReadToEnd();
                response.Close();
            }
            catch (Exception ex)
            {
                form.Text = string.Format("Считывание карты ({0})", "Offline");
                form.tsLabelCompany.Text += " (" + ex.Message + ")";
                form.labelDriver.Text = "";
                form.labelCardNumber.Text = "Нет доступа к cardservice.example";
                return false;
            }
            return true;
        }

        public static bool GetCompanyName(mainForm form)
        {
            string url = Properties.Settings.Default.Url + "GetCompanyName";
            try
            {
                var postParameters = new Dictionary<string, object>();
                postParameters.Add("token", Properties.Settings.Default.Token);

                string userAgent = "dumper 1.0";
                HttpWebResponse response = FormUpload.MultipartFormDataPost(url, userAgent, postParameters);
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string output = sr.ReadToEnd();
                response.Close();
                // An empty reply is treated as an invalid token. After a successful re-login the
                // title still shows the empty reply, since the request is not repeated; a demo
                // sign-in keeps the session offline.
                if (string.IsNullOrEmpty(output))
                {
                    // Неправильный токен!
                    if (!Login() || !IsOnline)
                        return false;
                }
                form.Text = string.Format("Считывание карты ({0})", output); // название компании
            }
            catch (WebException)
            {
                // Only WebException is caught here. Any other exception goes up to Main's handler,
                // and the window is never shown.
                return false;
            }
            return true;
        }

        public static bool Login()
        {
            // Логинимся на сервере, сохраняем токен
            loginForm form = new loginForm();
            DialogResult dialogResult = form.ShowDialog();
            // Closing or cancelling the dialog counts as a failed login.
            if (dialogResult != DialogResult.OK) return false;
            string url = Properties.Settings.Default.Url + "GetToken";
            try
            {
                // The demo login is checked before any request, so it needs no server and saves no
                // token.
                if (form.Login == "demo")
                {
                    // Demo mode
                    IsOnline = false;
                    return true;
                }
                var postParameters = new Dictionary<string, object>();
                postParameters.Add("username", form.Login);
                postParameters.Add("password", form.Password);

                string userAgent = "dumper 1.0";
                HttpWebResponse response = FormUpload.MultipartFormDataPost(url, userAgent, postParameters);
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string output = sr.ReadToEnd();
                response.Close();
                if (string.IsNullOrEmpty(output))
                {
                    MessageBox.Show("Вы ввели неверный логин или пароль", "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                // The reply body is stored unchanged as the token and saved to user settings, so
                // later starts skip the login prompt.
                Properties.Settings.Default.Token = output;
                Properties.Settings.Default.Save();
            }
            catch (WebException ex)
            {
                MessageBox.Show("Ошибка соединения с сервером: " + ex.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The match is a substring test on the requested full name. Any other name gets null,
            // so the normal load failure goes ahead.
            if (args.Name.Contains("GemCard")) return Assembly.Load(Properties.Resources.GemCard);
            if (args.Name.Contains("Ookii")) return Assembly.Load(Properties.Resources.Ookii_Dialogs);
            return null;
        }
    }
}
