/*
 * Drives the whole program end to end: each test starts it on its own thread inside Isolated,
 * answers the sign-in dialog or message boxes it raises, waits for the main window, checks its
 * title and labels, then closes the window together with the thread. TestServer brackets the tests
 * that need the server to answer; without it the program finds no server and runs offline. Tests
 * that pass the same home folder to two Isolated runs carry saved settings, such as the token,
 * from the first run to the second.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static CardReader.Tests.Harness;

namespace CardReader.Tests
{
    /// <summary>
    /// Program.Main's start, service check, online check and sign-in.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// xUnit creates a fresh instance for each test, so the smart-card service is started
        /// before every test, including the one after a test that stopped it.
        /// </summary>
        public ProgramTests()
        {
            StartPcscd();
        }

        [Fact]
        public void StartShowsMainWindowWithCardPanel()
        {
            // The server is disposed only after Isolated returns, so it stays up for the whole run
            // of the program.
            using (new TestServer())
                Isolated(() =>
                {
                    UseTestSettings();
                    var thread = StartProgram();
                    // The demo login with an empty password gets past sign-in; DemoRunsOffline
                    // shows that it leaves the program offline.
                    SignIn("demo", "");
                    var form = WaitForm<mainForm>();
                    Assert.Equal("Вставьте карту в считыватель карт", Text(form, "labelStatus"));
                    Close(form, thread);
                });
        }

        [Fact]
        public void StoppedServiceShowsMessageAndProgramGoesOn()
        {
            // With the service stopped, the program's start-up service check fails.
            StopPcscd();
            try
            {
                Isolated(() =>
                {
                    UseTestSettings();
                    var thread = StartProgram();
                    // The message box has to be dismissed before the main form shows, and the
                    // program is then expected to go on with the reader reported as not connected.
                    Assert.StartsWith("Служба Смарт-карт (SmartCard) отключена", CloseMessageBox());
                    var form = WaitForm<mainForm>();
                    Assert.Equal("Считыватель карт не подключен", Text(form, "labelStatus"));
                    Close(form, thread);
                });
            }
            finally
            {
                // Restarted in finally, so a failed assertion does not leave the service stopped
                // for the following tests.
                StartPcscd();
            }
        }

        [Fact]
        public void ServerDownGivesOfflineTitleAndLabels()
        {
            // Also with a manual proxy saved without an address, with which no request can be made.
            foreach (var args in new[] { new string[0], new[] { "no proxy address" } })
                Isolated(() =>
                {
                    UseTestSettings();
                    // Args() returns the array given as Isolated's last argument, so only the
                    // loop's second pass, with one element, switches to the manual proxy type.
                    if (Args().Length > 0)
                        Properties.Settings.Default.ProxyType = Properties.Settings.ProxyTypeEnum.Custom;
                    var thread = StartProgram();
                    var form = WaitForm<mainForm>();
                    // No TestServer runs here, so the title carries the offline mark and the card
                    // number label reports that the server cannot be reached.
                    Assert.Equal("Считывание карты (Offline)", OnUi(form, () => form.Text));
                    Assert.StartsWith("cardservice.example (", OnUi(form, () => form.tsLabelCompany.Text));
                    Assert.Equal("Нет доступа к cardservice.example", OnUi(form, () => form.labelCardNumber.Text));
                    Close(form, thread);
                }, null, null, args);
        }

        [Fact]
        public void SignInSavesTokenAndNextStartAsksNothing()
        {
            // One home folder for both Isolated runs, so the settings the first run saves are read
            // by the second.
            string home = TempDir();
            using (new TestServer())
            {
                Isolated(() =>
                {
                    UseTestSettings();
                    var thread = StartProgram();
                    SignIn("driver", "secret");
                    var form = WaitForm<mainForm>();
                    Assert.Equal("Считывание карты (ООО Перевозчик)", OnUi(form, () => form.Text));
                    Close(form, thread);
                }, home);
                Isolated(() =>
                {
                    UseTestSettings();
                    // Checked after UseTestSettings, which shows that the token saved by the first
                    // run's sign-in survives it.
                    Assert.NotEmpty(Properties.Settings.Default.Token);
                    var thread = StartProgram();
                    var form = WaitForm<mainForm>();
                    Assert.Equal("Считывание карты (ООО Перевозчик)", OnUi(form, () => form.Text));
                    // Starting with a saved token must reach the main form without ever opening
                    // the login dialog.
                    Assert.Empty(Application.OpenForms.OfType<loginForm>());
                    Close(form, thread);
                }, home);
            }
        }

        [Fact]
        public void WrongPasswordOrCancelEndsProgram()
        {
            using (new TestServer())
                Isolated(() =>
                {
                    UseTestSettings();
                    var thread = StartProgram();
                    SignIn("driver", "wrong");
                    // A refused login shows this message, after which the program thread must end
                    // within ten seconds without saving any token.
                    Assert.Equal("Вы ввели неверный логин или пароль", CloseMessageBox());
                    Assert.True(thread.Join(10000));
                    Assert.Empty(Properties.Settings.Default.Token);

                    // A second start in the same domain shows the login dialog again, and Cancel
                    // must also end the program with no main form left open.
                    thread = StartProgram();
                    Click(WaitForm<loginForm>(), "btnCancel");
                    Assert.True(thread.Join(10000));
                    Assert.Empty(Application.OpenForms.OfType<mainForm>());
                });
        }

        [Fact]
        public void DemoRunsOffline()
        {
            using (new TestServer())
                Isolated(() =>
                {
                    UseTestSettings();
                    var thread = StartProgram();
                    SignIn("demo", "");
                    var form = WaitForm<mainForm>();
                    // Demo keeps both Program's flag and the uploader's own flag offline, leaves
                    // the title without a company suffix and saves no token.
                    Assert.False(Program.IsOnline);
                    Assert.False(Uploader.Instance.IsOnline);
                    Assert.Equal("Считывание карты", OnUi(form, () => form.Text));
                    Assert.Empty(Properties.Settings.Default.Token);
                    Close(form, thread);
                });
        }

        [Fact]
        public void UnknownTokenAsksToSignInAgain()
        {
            string home = TempDir();
            using (new TestServer())
                Isolated(() =>
                {
                    UseTestSettings();
                    // A token the server does not know, saved so that the program reads it at
                    // start and has to fall back to the sign-in dialog.
                    Properties.Settings.Default.Token = "forgotten";
                    Properties.Settings.Default.Save();
                    var thread = StartProgram();
                    SignIn("driver", "secret");
                    var form = WaitForm<mainForm>();
                    // The stored token is replaced by the one from the new sign-in, and the
                    // program is online.
                    Assert.NotEqual("forgotten", Properties.Settings.Default.Token);
                    Assert.True(Program.IsOnline);
                    Close(form, thread);
                }, home);
        }

        [Fact]
        public void GemCardMissingBesideExeIsLoadedFromResource()
        {
            // A copy of the test output folder without GemCard.dll, passed to Isolated as its
            // third argument so that the program runs from it.
            string dir = TempDir();
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (Path.GetFileName(file) != "GemCard.dll")
                    File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            Isolated(() =>
            {
                UseTestSettings();
                var thread = StartProgram();
                var form = WaitForm<mainForm>();
                Assert.Equal("Вставьте карту в считыватель карт", Text(form, "labelStatus"));
                // An assembly loaded from a byte array has an empty Location, so this shows
                // GemCard came from an embedded resource and not from a file.
                var gemCard = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "GemCard");
                Assert.Equal("", gemCard.Location);
                Close(form, thread);
            }, null, dir);
        }
    }
}
