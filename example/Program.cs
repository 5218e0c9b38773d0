using System;
using System.Linq;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

/// <summary>
/// The host's part and no more: builds a small assembly in the SolidWorks stand-in, makes it
/// active, loads the add-in and runs the command named on the command line as a click would.
/// Usage: Example.exe [Startsingleuser|Startmultiuser|Startunreal|ShowTools] [seconds]
/// The host's message loop runs for the given seconds (5 by default); then every window still
/// open is printed and closed, and the add-in is unloaded.
/// </summary>
static class Program
{
    [STAThread]
    static int Main(string[] args)
    {
        string command = args.Length > 0 ? args[0] : "ShowTools";
        int seconds = args.Length > 1 ? int.Parse(args[1]) : 5;

        var app = new SldWorks();
        var asm = new AssemblyDoc("Example", (int)swLengthUnit_e.swMM);
        asm.AddComponent("Base-1", PartDoc.Box("Base", 0.3, 0.02, 0.2, new[] { 0.6, 0.6, 0.6 }), new MathTransform(0, 0, 0));
        asm.AddComponent("Block-1", PartDoc.Box("Block", 0.05, 0.05, 0.05, new[] { 0.9, 0.2, 0.2 }), new MathTransform(0.1, 0.035, 0));
        var tower = asm.AddSubAssembly("Tower-1", new MathTransform(-0.1, 0.01, 0));
        asm.AddComponent("Pillar-1", PartDoc.Box("Pillar", 0.03, 0.15, 0.03, new[] { 0.2, 0.3, 0.9 }), new MathTransform(-0.1, 0.085, 0), tower);
        app.OpenDoc(asm);

        app.LoadAddIn(new TorveRa.SwAddin());
        Console.WriteLine("Commands: " + string.Join(", ", app.Commands.Select(c => c.CallbackFunction)));

        var close = new Timer { Interval = seconds * 1000 };
        var click = new Timer { Interval = 100 };
        click.Tick += (s, e) =>
        {
            click.Stop();
            Console.WriteLine("Running " + command + ": " + app.RunCommand(command));
            // a message box the command showed held its own loop, which the close timer ended
            if (!close.Enabled) Application.ExitThread();
        };
        close.Tick += (s, e) =>
        {
            close.Stop();
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                Console.WriteLine("Window \"" + form.Text + "\": " + string.Join(" | ", Texts(form).Where(t => t.Trim() != "")));
                form.Close();
            }
            Application.ExitThread();
        };
        click.Start();
        close.Start();
        Application.Run();

        app.UnloadAddIn();
        return 0;
    }

    static System.Collections.Generic.IEnumerable<string> Texts(Control control)
    {
        return control.Controls.Cast<Control>().SelectMany(c => new[] { c.Text }.Concat(Texts(c)));
    }
}
