// Test helpers: the host's part (SolidWorks stand-in, add-in loading) and a UI thread that runs the
// forms' message loop, as the host does; sessions start behind the licence as SwAddin does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Action = System.Action;
using Syverio;
using SyverioCore;
using TorveRa;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>net48 lacks this attribute; the compiler only needs its name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests
{
    /// <summary>
    /// One UI thread for the whole run: every form lives on it, and its message loop runs the
    /// session's timer while a test waits.
    /// </summary>
    public static class Ui
    {
        static Control invoker;
        public static readonly string Home = Path.Combine(Path.GetTempPath(), "torvera-tests-" + Process.GetCurrentProcess().Id);

        /// <summary>Runs when the test assembly loads, before any test can write LAN settings into the real profile.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTemporaryProfile() => Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Home);

        static Ui()
        {
            var ready = new ManualResetEventSlim();
            Control control = null;
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                var _ = control.Handle;
                ready.Set();
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            invoker = control;
        }

        public static T Run<T>(Func<T> f) => (T)invoker.Invoke(f);
        public static void Run(Action a) => invoker.Invoke(a);
        public static void Post(Action a) => invoker.BeginInvoke(a);

        /// <summary>Polls the condition on the UI thread until it holds.</summary>
        public static bool WaitFor(Func<bool> condition, double seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (DateTime.Now < end)
            {
                if (Run(condition)) return true;
                Thread.Sleep(50);
            }
            return false;
        }

        public static List<Form> Forms() => Run(() => Application.OpenForms.Cast<Form>().ToList());

        /// <summary>The text of an open message box, read from Mono's message box form; null when none is open.</summary>
        public static string MessageBoxText() => Run(MessageBoxTextHere);

        /// <summary>The same, read on the UI thread itself.</summary>
        public static string MessageBoxTextHere()
        {
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
            return box == null ? null : (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
        }
    }

    /// <summary>
    /// The host with the example's kind of assembly open and the add-in loaded; optionally a
    /// session shown as SwAddin shows it after a successful licence check.
    /// </summary>
    public sealed class Host : IDisposable
    {
        public SldWorks App;
        public AssemblyDoc Doc;
        public SwAddin Addin;
        public Component2 Red, Green, Blue;
        public SyverioApp Session;

        public Host(string frames = "", string model = null)
        {
            Environment.SetEnvironmentVariable("SYVERIO_CONTROLLER_FRAMES", Frames(frames));
            Environment.SetEnvironmentVariable("SYVERIO_HEADSET_MODEL", model);
            Ui.Run(() =>
            {
                App = new SldWorks();
                Doc = new AssemblyDoc("Assem1", (int)swLengthUnit_e.swMM);
                Red = Doc.AddComponent("Red-1", PartDoc.Box("Red", 0.1, 0.1, 0.1, new[] { 1.0, 0, 0 }), new MathTransform(0, 0, 0));
                Green = Doc.AddComponent("Green-1", PartDoc.Box("Green", 0.1, 0.1, 0.1, new[] { 0, 1.0, 0 }), new MathTransform(0.3, 0, 0));
                var sub = Doc.AddSubAssembly("Sub-1", new MathTransform(0, 0.5, 0));
                Blue = Doc.AddComponent("Blue-1", PartDoc.Box("Blue", 0.1, 0.1, 0.1, new[] { 0, 0, 1.0 }), new MathTransform(0, 0.5, 0), sub);
                App.OpenDoc(Doc);
                Addin = new SwAddin();
                App.LoadAddIn(Addin);
            });
        }

        static string Frames(string frames)
        {
            if (frames == "") return null;
            string path = Path.Combine(Path.GetTempPath(), "torvera-frames-" + Guid.NewGuid() + ".txt");
            File.WriteAllText(path, frames);
            return path;
        }

        /// <summary>Shows a session and waits until its start has run (the scene configured, or a message shown).</summary>
        public Host Start(SyverioMode mode = SyverioMode.singleuser, Features features = null)
        {
            Ui.Post(() =>
            {
                Session = new SyverioApp(App, features ?? new Features(), mode);
                Session.Show();
            });
            Assert.True(Ui.WaitFor(() => Session != null && (Scene.Log.Any(l => l.StartsWith("runtime settings")) || Ui.MessageBoxTextHere() != null || Session.IsDisposed), 40));
            return this;
        }

        /// <summary>Starts the viewer stand-in on the port and waits until it reports it (it listens right after).</summary>
        public static Process StartViewer(int port)
        {
            string exe = Path.Combine(Path.GetDirectoryName(typeof(SwAddin).Assembly.Location), "../Viewer/SyverioViewer.exe");
            var viewer = Process.Start(new ProcessStartInfo(exe, $"--port={port} --wait=30") { UseShellExecute = false, RedirectStandardOutput = true });
            var first = Task.Run(() => viewer.StandardOutput.ReadLine());
            Assert.True(first.Wait(TimeSpan.FromSeconds(20)));
            Assert.StartsWith($"SyverioViewer: port {port}", first.Result);
            return viewer;
        }

        /// <summary>Mono keeps a form closed during its own Load in OpenForms, disposed.</summary>
        static bool SessionOpen() => Application.OpenForms.OfType<SyverioApp>().Any(f => !f.IsDisposed);

        public bool Running => Ui.Run(SessionOpen);

        public void Dispose()
        {
            Ui.Run(() =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().ToList()) form.Close();
                App.UnloadAddIn();
            });
            Ui.WaitFor(() => !SessionOpen());
            SyverioApp.StopSyverio();
            // the next session's local viewer listens on the same port, so this one's must be gone
            Ui.WaitFor(() => { try { var port = new TcpListener(IPAddress.Loopback, 8088); port.Start(); port.Stop(); return true; } catch (SocketException) { return false; } }, 10);
        }
    }
}
