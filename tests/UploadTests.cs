/*
 * Checks where DDD files and card dumps end up: copies in the work folder that UseTestSettings
 * returns and, when signed in online, copies in the server's Store under the company's folder. The
 * helpers click through the main form and its file dialog, and SignInAndLoadDddFiles runs inside
 * Isolated, taking the login and file paths from Args(). Afterwards each test looks in the store:
 * it holds the bytes of a sent file, or it is empty when the program runs offline or the server
 * refuses the token.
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
    /// DDD files and read dumps: files go to the work folder and, online, to the server.
    /// </summary>
    public class UploadTests
    {
        public UploadTests()
        {
            StartPcscd();
        }

        static string[] MakeDddFiles()
        {
            string dir = TempDir();
            var files = new[] { "truck1.DDD", "truck2.DDD" }.Select(n => Path.Combine(dir, n)).ToArray();
            foreach (var file in files)
                File.WriteAllBytes(file, new byte[] { 1, 2, 3, (byte)file.Length });
            return files;
        }

        /// <summary>
        /// "Загрузить DDD-файлы", then the files chosen in the file dialog as a user types them.
        /// </summary>
        static string LoadDddFiles(mainForm form, string[] files)
        {
            // BeginInvoke because the button's handler stays inside the file dialog until it
            // closes, and the test has to fill that dialog in.
            form.BeginInvoke(new Action(() => Find<Button>(form, "btnVehDump").PerformClick()));
            // The dialog is found by its type name and by being visible.
            Form dialog = WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "DialogForm" && f.Visible));
            ComboBox fileName = OnUi(dialog, () => dialog.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown));
            // Typing the folder and accepting moves the dialog into that folder.
            OnUi(dialog, () => { fileName.Text = Path.GetDirectoryName(files[0]); ((Button)dialog.AcceptButton).PerformClick(); });
            // Names in double quotes, separated by spaces, choose several files in one entry.
            OnUi(dialog, () => { fileName.Text = string.Join(" ", files.Select(f => "\"" + Path.GetFileName(f) + "\"")); ((Button)dialog.AcceptButton).PerformClick(); });
            // Returns the text of the message box shown after loading.
            return CloseMessageBox();
        }

        /// <summary>
        /// In its own domain: signs in as Args()[0] and loads the files Args()[1..].
        /// </summary>
        static void SignInAndLoadDddFiles()
        {
            var args = Args();
            string workDir = UseTestSettings();
            var thread = StartProgram();
            // Only the driver login uses a password; any other login, demo here, signs in with an
            // empty one.
            SignIn(args[0], args[0] == "driver" ? "secret" : "");
            var form = WaitForm<mainForm>();
            Assert.Equal("Добавлено *.DDD-файлов: 2", LoadDddFiles(form, args.Skip(1).ToArray()));
            // Both files are copied into the work folder whether or not the program is online.
            Assert.Equal(new[] { "truck1.DDD", "truck2.DDD" }, Directory.GetFiles(workDir).Select(Path.GetFileName).OrderBy(n => n));
            Close(form, thread);
        }

        [Fact]
        public void DddFilesAreCopiedAndSentWhenOnline()
        {
            var files = MakeDddFiles();
            using (var server = new TestServer())
            {
                Isolated(SignInAndLoadDddFiles, null, null, new[] { "driver" }.Concat(files).ToArray());
                // The second file reaches the store byte for byte, under the folder of the company
                // that the driver login belongs to.
                Assert.Equal(File.ReadAllBytes(files[1]), File.ReadAllBytes(Path.Combine(server.Store, "ООО Перевозчик", "truck2.DDD")));
            }
        }

        [Fact]
        public void OfflineFilesStayInWorkFolder()
        {
            using (var server = new TestServer())
            {
                Isolated(SignInAndLoadDddFiles, null, null, new[] { "demo" }.Concat(MakeDddFiles()).ToArray());
                // In demo mode nothing is sent, so the store stays empty.
                Assert.Empty(Directory.GetFileSystemEntries(server.Store));
            }
        }

        [Fact]
        public void RefusedSendLeavesFileInWorkFolder()
        {
            var files = MakeDddFiles();
            using (var server = new TestServer())
            {
                Isolated(() =>
                {
                    var chosen = Args();
                    string workDir = UseTestSettings();
                    // Forces the online path without starting the program, so that CopyFile sends
                    // with a token the server refuses.
                    Program.IsOnline = true;
                    Properties.Settings.Default.Token = "unknown";
                    Uploader.Instance.CopyFile(chosen[0]);
                    // The local copy is kept even though the server refused the file.
                    Assert.True(File.Exists(Path.Combine(workDir, "truck1.DDD")));
                }, null, null, files);
                Assert.Empty(Directory.GetFileSystemEntries(server.Store));
            }
        }

        [Fact]
        public void ReadDumpIsSentWhenOnline()
        {
            using (var server = new TestServer())
            {
                Isolated(() =>
                {
                    // The store path comes in through Args(), since the test domain cannot see the
                    // server object itself.
                    string sentDir = Path.Combine(Args()[0], "ООО Перевозчик");
                    string workDir = UseTestSettings();
                    var thread = StartProgram();
                    SignIn("driver", "secret");
                    var form = WaitForm<mainForm>();
                    using (new VirtualCard("ectr.json"))
                        WaitUntil(() => Directory.Exists(sentDir) && Directory.GetFiles(sentDir).Length == 1);
                    // The work folder copy and the sent copy have the same file name.
                    Assert.Equal(Path.GetFileName(Directory.GetFiles(workDir).Single()), Path.GetFileName(Directory.GetFiles(sentDir).Single()));
                    // The dump's name starts with the number of the card that was read, followed
                    // by an underscore.
                    Assert.StartsWith("RUD0000012345678_", Path.GetFileName(Directory.GetFiles(sentDir).Single()));
                    Close(form, thread);
                }, null, null, new[] { server.Store });
            }
        }
    }
}
