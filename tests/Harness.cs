using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CardReader.Tests
{
    /// <summary>
    /// Runs the program the way a user does: Program.Main or the main window on a UI thread of
    /// its own, in a fresh AppDomain each time (its own CardsService, settings and windows), with
    /// the stand-ins of stubs/ (card service, pcscd with vpcd, virtual card) as real processes.
    /// </summary>
    static class Harness
    {
        public static string Root { get { return FindRoot(); } }
        public const int ServerPort = 5081;
        public static readonly string Url = "http://localhost:" + ServerPort + "/";

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "cardreader-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs body in a new AppDomain whose settings live under home (a temporary one when
        /// null); baseDir replaces the folder the program is loaded from.
        /// </summary>
        public static void Isolated(CrossAppDomainDelegate body, string home = null, string baseDir = null, params string[] args)
        {
            var setup = new AppDomainSetup
            {
                ApplicationBase = baseDir ?? AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", home ?? TempDir());
            var domain = AppDomain.CreateDomain("session", null, setup);
            domain.SetData("body", body);
            domain.SetData("args", args);
            try
            {
                domain.DoCallBack(RunBody);
            }
            finally
            {
                domain.DoCallBack(CloseAll);
                AppDomain.Unload(domain);
            }
        }

        /// <summary>
        /// Runs the body inside the domain; a failure comes back as its text, since assertion
        /// exceptions do not cross domains.
        /// </summary>
        static void RunBody()
        {
            try
            {
                ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("body"))();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                throw new Exception(e.ToString());
            }
        }

        /// <summary>
        /// The args given to Isolated.
        /// </summary>
        public static string[] Args()
        {
            return (string[])AppDomain.CurrentDomain.GetData("args");
        }

        /// <summary>
        /// Closes what a failed test left open, message boxes first, so the domain can unload.
        /// </summary>
        static void CloseAll()
        {
            for (int i = 0; i < 20 && Application.OpenForms.Count > 0; i++)
            {
                Form form = Application.OpenForms[Application.OpenForms.Count - 1];
                try { form.Invoke(new Action(form.Close)); } catch (Exception) { }
                Thread.Sleep(200);
            }
            foreach (Thread thread in uiThreads)
                thread.Join(10000);
        }

        static readonly List<Thread> uiThreads = new List<Thread>();

        static Thread StartUi(ThreadStart start)
        {
            var thread = new Thread(start);
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            uiThreads.Add(thread);
            return thread;
        }

        /// <summary>
        /// Points the program at the test server and a temporary work folder.
        /// </summary>
        public static string UseTestSettings()
        {
            Properties.Settings.Default["Url"] = Url;
            string workDir = TempDir();
            Properties.Settings.Default.WorkDir = workDir;
            return workDir;
        }

        public static Thread StartProgram()
        {
            MethodInfo main = typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return StartUi(() => main.Invoke(null, null));
        }

        /// <summary>
        /// Shows a main window without Program, as Program does after its checks.
        /// </summary>
        public static mainForm StartMainForm()
        {
            mainForm form = null;
            StartUi(() => { form = new mainForm(); Application.Run(form); });
            return WaitForm<mainForm>();
        }

        public static T WaitFor<T>(Func<T> probe, int seconds = 30) where T : class
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                T value = null;
                try { value = probe(); } catch (InvalidOperationException) { }
                if (value != null) return value;
                Thread.Sleep(100);
            }
            throw new TimeoutException("waited in vain; open: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name)));
        }

        public static void WaitUntil(Func<bool> condition, int seconds = 30)
        {
            WaitFor(() => condition() ? "" : null, seconds);
        }

        public static T WaitForm<T>(Func<T, bool> match = null) where T : Form
        {
            return WaitFor(() => Application.OpenForms.Cast<Form>().OfType<T>()
                .FirstOrDefault(f => f.IsHandleCreated && f.Visible && (match == null || OnUi(f, () => match(f)))));
        }

        public static TResult OnUi<TResult>(Control control, Func<TResult> func)
        {
            return (TResult)control.Invoke(func);
        }

        public static void OnUi(Control control, Action action)
        {
            control.Invoke(action);
        }

        /// <summary>
        /// Waits for a message box, reads its text and closes it.
        /// </summary>
        public static string CloseMessageBox()
        {
            Form box = WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible));
            string text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            OnUi(box, () => box.Close());
            return text;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Clicks without waiting, as a click may open a modal message box.
        /// </summary>
        public static void Click(Control parent, string button)
        {
            parent.BeginInvoke(new Action(() => Find<Button>(parent, button).PerformClick()));
        }

        public static string Text(Control parent, string name)
        {
            return OnUi(parent, () => Find<Control>(parent, name).Text);
        }

        public static void SignIn(string login, string password)
        {
            var form = WaitForm<loginForm>();
            OnUi(form, () =>
            {
                Find<TextBox>(form, "txLogin").Text = login;
                Find<TextBox>(form, "txPassword").Text = password;
            });
            Click(form, "btnOk");
        }

        public static void Close(Form form, Thread thread = null)
        {
            OnUi(form, () => form.Close());
            if (thread != null) Assert.True(thread.Join(10000));
        }

        public static Process Run(string file, string arguments)
        {
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            return Process.Start(info);
        }

        public static void Exec(string file, string arguments)
        {
            using (var process = Run(file, arguments)) process.WaitForExit();
        }

        public static void StopPcscd()
        {
            Exec("pkill", "-x pcscd");
            WaitUntil(() => Process.GetProcessesByName("pcscd").Length == 0);
        }

        public static void StartPcscd()
        {
            if (Process.GetProcessesByName("pcscd").Length == 0)
                Exec("pcscd", "");
            Thread.Sleep(500);
        }
    }

    /// <summary>
    /// The card service stand-in on the test port, with its uploads in a temporary folder.
    /// </summary>
    sealed class TestServer : IDisposable
    {
        readonly Process process;
        public readonly string Store = Harness.TempDir();

        public TestServer()
        {
            process = Harness.Run("python3", string.Format("{0}/stubs/server/cardservice.py --port {1} --store {2}", Harness.Root, Harness.ServerPort, Store));
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }

    /// <summary>
    /// The virtual card in the vpcd reader: inserted while it runs, removed when disposed. Its
    /// state (tries, PIN, written bytes) is kept in State.
    /// </summary>
    sealed class VirtualCard : IDisposable
    {
        readonly Process process;
        public readonly string State;

        public VirtualCard(string card, string state = null)
        {
            State = state ?? Path.Combine(Harness.TempDir(), card);
            process = Harness.Run("python3", string.Format("{0}/stubs/vcard/tachocard.py {0}/stubs/vcard/cards/{1} --state {2}", Harness.Root, card, State));
            process.StandardOutput.ReadLine();
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
