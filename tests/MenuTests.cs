// The session loop (poses, menu on the left pad, cursor colour), the VR menu and the menu's
// selection and slider rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Syverio;
using SyverioCore;
using TorveRa;
using TorveRa.Tasks;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Drives the session and the VR menu by replaying headset frames from a file named in
    /// SYVERIO_CONTROLLER_FRAMES, then checks the scene objects and the tasks.
    /// </summary>
    public class MenuTests
    {
        static DRAMENIX_Application App => DRAMENIX_Application.AppInstance;

        /// <summary>
        /// Cell gives a point on the menu grid, with x = 0.1 + 0.03·(col + 0.3) and z = 0.015 +
        /// 0.03·(row + 0.3); for example Cell(1,0) is 0.139 0 0.024. It is formatted invariantly so
        /// the decimal point is always a dot.
        /// </summary>
        static string Cell(int col, int row) => FormattableString.Invariant($"{0.1 + 0.03 * (col + 0.3)} 0 {0.015 + 0.03 * (row + 0.3)}");

        /// <summary>Replays these frames from the next status read on.</summary>
        static void Play(string frames)
        {
            // A fresh file is written on each call, and pointing the variable at it switches the
            // replay to the new frames.
            string path = Path.Combine(Path.GetTempPath(), "torvera-frames-" + Guid.NewGuid() + ".txt");
            File.WriteAllText(path, frames);
            Environment.SetEnvironmentVariable("SYVERIO_CONTROLLER_FRAMES", path);
        }

        /// <summary>
        /// First throws when no scene object uses that texture.
        /// </summary>
        static SceneObject Icon(string png) => Scene.Objects.First(o => o.Get<string>("texture")?.EndsWith(png) == true);
        /// <summary>
        /// ColorOf returns null for a missing object instead of throwing.
        /// </summary>
        static Color ColorOf(SceneObject o) => o?.Get<Color>("color");

        [Fact]
        public void LoopFollowsTheControllersShowsTheMenuOnThePadAndColoursTheCursorOnTheTrigger()
        {
            // The frames hold the left pad and press the right trigger at (0.3, 0.2, 0.1).
            using (var host = new Host("0 L pad 0 0 0\n0 R trigger 0.3 0.2 0.1").Start())
            {
                Func<SceneObject> cursor = () => Scene.Find(App.rightControllers[0].ctrlCursor);
                Assert.True(Ui.WaitFor(() => Icon("hand.png").Get<bool>("visible") && ColorOf(cursor()).Equals(new Color { r = 0, g = 0, b = 1, a = 1 })));
                Assert.True(Ui.Run(() => App.rightControllers[0].WorldPosition.DistanceTo(new Rhino.Geometry.Point3d(0.3, 0.2, 0.1))) < 1e-6);
                // The new frames have no pad line and use '-' in place of the trigger, so the menu
                // hides and the cursor turns back to white.
                Play("0 R - 0.3 0.2 0.1");
                Assert.True(Ui.WaitFor(() => !Icon("hand.png").Get<bool>("visible") && ColorOf(cursor()).Equals(new Color { r = 1, g = 1, b = 1, a = 1 })));
            }
        }

        [Fact]
        public void MenuHighlightsSelectsAndDeselectsATask()
        {
            // at leaves the right hand's button as {0} at Cell(1,0), the cell of the 3dPen icon.
            string at = "0 L pad 0 0 0\n0 R {0} " + Cell(1, 0) + "\n\n";
            using (var host = new Host(string.Format(at, "-")).Start())
            {
                // With no button pressed, the icon under the cursor takes the (0, 0.5, 1) colour.
                Assert.True(Ui.WaitFor(() => ColorOf(Icon("3dPen.png")).Equals(new Color { r = 0, g = 0.5f, b = 1, a = 1 })));
                // Pressing the trigger makes a PenTask user 0's current, active task, and the icon
                // takes the (0, 1, 0.5) colour.
                Play(string.Format(at, "trigger"));
                Assert.True(Ui.WaitFor(() => App.current_tims[0] is PenTask pen && pen.Status == SyverioTIMStatus.Active
                    && ColorOf(Icon("3dPen.png")).Equals(new Color { r = 0, g = 1, b = 0.5f, a = 1 })));
                var task = Ui.Run(() => App.current_tims[0]);
                // A released frame is followed by a second press, so the trigger goes down again
                // on the same icon and the task is deselected.
                Play(string.Format(at, "-") + string.Format(at, "trigger"));
                Assert.True(Ui.WaitFor(() => App.current_tims[0] == null && task.Status == SyverioTIMStatus.Inactive));
            }
        }

        /// <summary>A task and a slider task that record what the menu does to them.</summary>
        class Fake : IMDSK_TASK, IMDSK_SLIDERTASK
        {
            /// <summary>
            /// Met is what PreconditionsMet returns, so a test can make a task unmet.
            /// </summary>
            public bool Met = true;
            /// <summary>
            /// Inputs records every slider value the menu hands over.
            /// </summary>
            public List<double> Inputs = new List<double>();
            public int UserID { get; set; }
            public SelectionType selectiontype { get; set; }
            public SyverioTIMStatus Status { get; set; } = SyverioTIMStatus.Inactive;
            public void ElaborateInput(bool condition) { }
            public void ElaborateInput(double input) => Inputs.Add(input);
            public bool PreconditionsMet() => Met;
        }

        /// <summary>
        /// User 0's menu and controllers linked to a bare listener, without the session form; tick(frame)
        /// reads one headset frame (the left pad held) and runs the menu as the session loop does.
        /// </summary>
        static void WithMenu(Action<TorveRa.Menu.Menu, Action<string>> test)
        {
            // Port 0 lets the system pick a free port, and the real port is read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The mode is private, so it is set by reflection before init.
            typeof(DRAMENIX_Application).GetField("DramenixMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(App, SyverioMode.singleuser);
            // One user is linked to the bare listener with a five-second timeout, and Item1 is the
            // context the session would use.
            App.ClientContext = ViewerInterfaceManager.Start(1, new[] { "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port }, TimeSpan.FromSeconds(5)).Item1;
            try
            {
                App.init();
                App.leftControllers.Add(new ControllerInfo(0));
                App.rightControllers.Add(new ControllerInfo(0));
                var menu = new TorveRa.Menu.Menu(0, 3, 3);
                test(menu, frame =>
                {
                    // Each tick writes a one-frame file, and the status read that follows picks it
                    // up.
                    Play("0 L pad 0 0 0\n0 R " + frame);
                    App.UpdateStatus();
                    menu.Show();
                    menu.Execute();
                });
            }
            finally
            {
                // Cleanup reverses the setup, and clearing the variable stops later Hosts from
                // replaying a leftover file.
                App.ClientContext.Shutdown();
                App.uninit();
                listener.Stop();
                Environment.SetEnvironmentVariable("SYVERIO_CONTROLLER_FRAMES", null);
            }
        }

        [Fact]
        public void OneCurrentTaskPerUserImpulseIconsSelectAgainUnmetOnesAreGreyed()
        {
            WithMenu((menu, tick) =>
            {
                // once selects as an impulse task, and unmet reports its preconditions as unmet.
                Fake a = new Fake(), b = new Fake(), once = new Fake { selectiontype = SelectionType.impulse }, unmet = new Fake { Met = false };
                menu.AddElement("a.png", "A", a, 0, 0);
                menu.AddElement("b.png", "B", b, 0, 1);
                menu.AddElement("once.png", "Once", once, 1, 0);
                menu.AddElement("unmet.png", "Unmet", unmet, 1, 1);
                // A click is one frame with nothing pressed and then one with the trigger pressed,
                // both at the cell.
                Action<int, int> click = (col, row) => { tick("- " + Cell(col, row)); tick("trigger " + Cell(col, row)); };
                click(0, 0);
                click(1, 0);
                // Selecting b makes a inactive, since each user has only one current task.
                Assert.Same(b, App.current_tims[0]);
                Assert.Equal(new[] { SyverioTIMStatus.Inactive, SyverioTIMStatus.Active }, new[] { a.Status, b.Status });
                click(0, 1);
                // Clicking the impulse icon twice leaves it current rather than deselecting it.
                click(0, 1);
                Assert.Same(once, App.current_tims[0]);
                click(1, 1);
                // Clicking the unmet task leaves the current task unchanged.
                Assert.Same(once, App.current_tims[0]);
                // An unmet task's icon is greyed, with red at 0.4.
                Assert.Equal(0.4f, ColorOf(Icon("unmet.png")).r);
            });
        }

        [Fact]
        public void SliderGrabsOnlyAtItsHandleAndMapsItsTrackOntoZeroToOne()
        {
            WithMenu((menu, tick) =>
            {
                var fake = new Fake();
                menu.AddSlider("s.png", "S", fake, 2, 2);
                // Row 2 lies at z = 0.015 + 0.03·2.3 = 0.084.
                string row = " 0 " + FormattableString.Invariant($"{0.015 + 0.03 * 2.3}");
                // Pressing at x = 0.16, away from the handle, gives no input; the release frame
                // that follows ends that press.
                tick("trigger 0.16" + row);
                Assert.Empty(fake.Inputs);
                tick("-" + " 0.16" + row);
                // Worked example: 0.105 gives 0 and 0.145 gives 0.5, so a 0.04 move covers half
                // the track.
                tick("trigger 0.105" + row);
                tick("trigger 0.145" + row);
                tick("trigger 0.3" + row);
                // Read after the 0.3 tick, the icon's x translation is 0.06.
                Assert.Equal(0.06f, Icon("s.png").Get<Syverio.Transform>("transform").translation.x, 4);
                tick("trigger 0.05" + row);
                // Values past the ends are clamped: 0.3 gives 1 and 0.05 gives 0, so the rounded
                // inputs are 0, 0.5, 1 and 0.
                Assert.Equal(new[] { 0, 0.5, 1, 0 }, fake.Inputs.Select(v => Math.Round(v, 4)));
            });
        }
    }
}
