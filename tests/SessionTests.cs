// Sessions: single-user, multi-user and Unreal sessions, failed starts, the session loop, document events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using Syverio;
using SyverioCore;
using TorveRa;
using Xunit;

namespace Tests
{
    public class SessionTests
    {
        /// <summary>
        /// Shortcut to the shared application instance that every session in these tests runs on.
        /// </summary>
        internal static DRAMENIX_Application App => DRAMENIX_Application.AppInstance;
        /// <summary>
        /// Copies Scene.Log while holding its lock, so assertions read a fixed snapshot even if
        /// more lines are appended meanwhile.
        /// </summary>
        internal static List<string> Log() { lock (Scene.Log) return Scene.Log.ToList(); }
        /// <summary>
        /// Returns null when no object has that name, which the tests use to check that an object
        /// is gone.
        /// </summary>
        internal static SceneObject Obj(string name) => Scene.Objects.FirstOrDefault(o => o.Get<string>("name") == name);
        /// <summary>
        /// Formats an object's RefId as it appears in log lines such as "destroy" and "update"
        /// entries.
        /// </summary>
        static string Id(string name) => Scene.Fmt(Obj(name).RefId);
        static float Y(string name) => Obj(name).Get<Syverio.Transform>("transform").translation.y;
        static bool Shown(string name) => Obj(name).Get<bool>("visible");
        static string Text(SceneObject o) => ((Bag)o.Data).Get<string>("text");
        /// <summary>
        /// With an empty name and point (0, 0, 0), the assertions that follow treat Red-1 as the
        /// component this selects.
        /// </summary>
        static void SelectRed(Host host) => host.Doc.Extension.SelectByID2("", "COMPONENT", 0, 0, 0, false, 0, null, 0);

        /// <summary>
        /// Errors are swallowed so cleanup carries on when the process has already ended.
        /// </summary>
        static void Kill(Process p) { try { p.Kill(); } catch (Exception) { } }

        /// <summary>LAN settings; a remote is "name@address", inactive when it starts with '!'.</summary>
        internal static void Lan(bool local, string localName, params string[] remotes)
        {
            var s = new LANSettings { use_local_viewer = local, local_name = localName };
            for (int i = 0; i < remotes.Length; i++)
            {
                var p = remotes[i].TrimStart('!').Split('@');
                s.viewers[i] = new LANViewer { is_active = remotes[i][0] != '!', name = p[0], address = p[1] };
            }
            // Callers reset this with a new LANSettings in finally, so one test's viewer list does
            // not carry into the next.
            Licensing.SetLanSettings(s);
        }

        [Fact]
        public void SingleUserSessionExportsTheAssembly()
        {
            using (var host = new Host().Start())
            {
                var log = Log();
                // A single-user session links only user 0, to the local viewer on port 8088.
                Assert.Contains("link user 0 127.0.0.1:8088", log);
                Assert.False(Ui.Run(() => App.GetViewerClosed()));
                var config = (Syverio.Configuration)Scene.Configurations[0];
                // The configuration id is the MD5 of the assembly name's UTF-8 bytes read as two
                // ulongs, bytes 0 to 7 then 8 to 15, under client 1, with unit_measure 0.001.
                var md5 = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("Assem1"));
                Assert.Equal(("Assem1", new ID((ClientID)1, BitConverter.ToUInt64(md5, 0), BitConverter.ToUInt64(md5, 8)), 0.001f), (config.name, config.id, config.unit_measure));
                // menu icons and one cursor per controller
                Assert.Equal(12, Scene.Objects.Count(o => o.Get<string>("texture")?.StartsWith(@"data\icons\") == true));
                // Two spheres are expected, referenced to the left then the right controller.
                Assert.Equal(new[] { (int)TransformRefSysType.ControllerLeft, (int)TransformRefSysType.ControllerRight },
                    Scene.Objects.Where(o => o.Kind == "sphere").Select(o => (int)o.Get<TransformRefSys>("refsys").type));
                // loading panel and texts shown during the export, then gone
                Assert.Contains(log, l => l.StartsWith("create mesh") && l.Contains("overlay=true") && l.Contains("color=(0,0,0,0.9)"));
                Assert.Contains(log, l => l.Contains("text=\"Loading\""));
                Assert.Contains(log, l => l.Contains("text=\"100 %\""));
                Assert.DoesNotContain(Scene.Objects, o => o.Get<bool>("overlay"));
                // Each component becomes an aggregate with exactly one part in its own colour, and
                // its selection object starts hidden.
                foreach (var (name, color) in new[] { ("Red-1", "(1,0,0,1)"), ("Green-1", "(0,1,0,1)"), ("Sub-1::::::::Blue-1", "(0,0,1,1)") })
                {
                    Assert.Equal("aggregate", Obj(name).Kind);
                    Assert.Equal(color, ((Bag)Obj(name).Data).Get<List<Bag>>("parts").Single().Get<Bag>("state").Get<Color>("color").ToString());
                    Assert.False(Shown("selection_" + name));
                }
                var box = ObjectDatabase.Instance.dbBbox;
                // The database box spans (-0.05, -0.05, -0.05) to (0.35, 0.55, 0.05) within 1e-6,
                // and a point just above Green-1 at z 0.06 picks it.
                Assert.True(box.Min.DistanceTo(new Rhino.Geometry.Point3d(-0.05, -0.05, -0.05)) < 1e-6 && box.Max.DistanceTo(new Rhino.Geometry.Point3d(0.35, 0.55, 0.05)) < 1e-6);
                Assert.Equal("Green-1", Ui.Run(() => ObjectDatabase.Instance.SelectByPos(new Rhino.Geometry.Point3d(0.3, 0.01, 0.06)).Name2));
                Assert.Equal(TimeSpan.FromSeconds(60), Scene.RuntimeSettings[0]["timeout_keepalive"]);
            }
        }

        /// <summary>Without the local viewer the remotes alone are the users, and the session keeps running.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void MultiUserSessionLinksTheLanUsers(bool local)
        {
            // One remote viewer when the local viewer is used, two when it is not.
            var remotes = (local ? new[] { 8090 } : new[] { 8090, 8091 }).Select(Host.StartViewer).ToList();
            try
            {
                // With local the second remote is inactive, so it must not be linked.
                Lan(local, "", "Bob@127.0.0.1:8090", local ? "!Eve@127.0.0.1:8099" : "Cy@127.0.0.1:8091");
                // The local viewer, named "admin" on port 8088, comes first when used; each
                // entry's port is checked against the link log in order of user index.
                var users = local ? new[] { "admin 8088", "Bob 8090" } : new[] { "Bob 8090", "Cy 8091" };
                using (var host = new Host().Start(SyverioMode.multiuser))
                {
                    Assert.Equal(users.Select((u, i) => $"link user {i} 127.0.0.1:{u.Split(' ')[1]}"), Log().Where(l => l.StartsWith("link")));
                    Assert.Equal(new uint[] { 0, 1 }, Scene.Configurations.Keys.OrderBy(u => u));
                    // Four spheres, two for each of the two users, and one overlay name text per
                    // user: the first white, the second red.
                    Assert.Equal(4, Scene.Objects.Count(o => o.Kind == "sphere"));
                    Assert.Equal(new[] { users[0].Split(' ')[0] + " 0 (1,1,1,1)", users[1].Split(' ')[0] + " 1 (1,0,0,1)" }, Scene.Objects.Where(o => o.Kind == "text" && o.Get<bool>("overlay"))
                        .Select(o => $"{Text(o)} {o.Get<TransformRefSys>("refsys").user_idx} {o.Get<Color>("color")}"));
                    // each tick hands every user's pose back with SetStatus, which replaces the viewer's world entry
                    var link = ((IList)typeof(Link).GetField("open", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[0];
                    var world = (Xf[])typeof(Link).GetField("world", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(link);
                    var mark = new Xf();
                    Ui.Run(() => world[1] = mark);
                    Assert.True(Ui.WaitFor(() => world[1] != mark, 3));
                    // A move must reach the scene within 5 s and the session must still be running
                    // afterwards.
                    Ui.Run(() => host.Green.Transform2 = new MathTransform(0.3, 0.2, 0));
                    Assert.True(Ui.WaitFor(() => Y("Green-1") == 0.2f, 5));
                    Assert.True(host.Running);
                }
            }
            finally { Licensing.SetLanSettings(new LANSettings()); remotes.ForEach(Kill); }
        }

        [Fact]
        public void UnrealSessionSendsMaterialsAndSyncsPlacementOnly()
        {
            // A viewer on 8089, the port expected for SyverioMode.unreal.
            var viewer = Host.StartViewer(8089);
            try
            {
                using (var host = new Host().Start(SyverioMode.unreal))
                {
                    Assert.Equal("link user 0 127.0.0.1:8089", Log().Single(l => l.StartsWith("link")));
                    // Unlike the single-user session, GetViewerClosed reports true here.
                    Assert.True(Ui.Run(() => App.GetViewerClosed()));
                    // Materials are named by their 0-255 channel values, one per component colour.
                    Assert.Equal(new[] { "255-0-0", "0-255-0", "0-0-255" }, Scene.MaterialTable.Get<List<Bag>>("material").Select(m => m.Get<string>("name")));
                    // No controller spheres and no selection objects are created in this mode.
                    Assert.DoesNotContain(Scene.Objects, o => o.Kind == "sphere" || o.Get<string>("name").StartsWith("selection_"));
                    var green = Id("Green-1");
                    // Red-1 is selected and Green-1 moved in one UI call; update lines are then
                    // reduced to the object id plus each field name before "=", and Distinct
                    // collapses repeated ticks, so only Green-1's transform and visible may appear
                    // and the selection must send nothing.
                    Ui.Run(() => { SelectRed(host); host.Green.Transform2 = new MathTransform(0.3, 0.2, 0); });
                    Assert.True(Ui.WaitFor(() => Y("Green-1") == 0.2f, 5));
                    Assert.Equal(new[] { green + " transform visible" }, Log().Where(l => l.StartsWith("update"))
                        .Select(l => l.Split(' ')[1] + string.Concat(Regex.Matches(l, @"(\w+)=").Cast<Match>().Select(m => " " + m.Groups[1]))).Distinct());
                }
            }
            finally { Kill(viewer); }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FailedStartStopsTheSession(bool link)
        {
            // With link, the LAN entry points at port 8095, where this test starts no viewer; in
            // both cases the features put an entry in disallowed_devices alongside the host's
            // headset model.
            try
            {
                if (link) Lan(true, "", "@127.0.0.1:8095");
                using (var host = new Host(model: "Meta Quest 3").Start(link ? SyverioMode.multiuser : SyverioMode.singleuser,
                    new Features { disallowed_devices = { "quest" } }))
                {
                    if (link)
                    {
                        // A failed link shows a message box naming the address; it is closed
                        // before waiting for the session to stop.
                        Assert.StartsWith("Syverio - failed to link to client: 127.0.0.1:8095", Ui.MessageBoxText());
                        Ui.Run(() => Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "MessageBoxForm").Close());
                    }
                    // Either way the session must stop within 5 s, log "shutdown" and never log a
                    // "configure" line.
                    Assert.True(Ui.WaitFor(() => !host.Running, 5));
                    Assert.Contains("shutdown", Log());
                    Assert.DoesNotContain(Log(), l => l.StartsWith("configure"));
                }
            }
            finally { Licensing.SetLanSettings(new LANSettings()); }
        }

        [Fact]
        public void SessionFollowsPlacementAndSelection()
        {
            using (var host = new Host().Start())
            {
                // The selection object follows its component's placement.
                Ui.Run(() => host.Green.Transform2 = new MathTransform(0.3, 0.2, 0));
                Assert.True(Ui.WaitFor(() => Y("Green-1") == 0.2f && Y("selection_Green-1") == 0.2f, 5));
                Ui.Run(() => SelectRed(host));
                // A selected component is hidden while its selection object shows in translucent
                // blue; clearing the selection reverses both.
                Assert.True(Ui.WaitFor(() => Shown("selection_Red-1") && !Shown("Red-1"), 5));
                Assert.Equal("(0,0,1,0.5)", Obj("selection_Red-1").Get<Color>("color").ToString());
                Ui.Run(() => host.Doc.ClearSelection2(true));
                Assert.True(Ui.WaitFor(() => !Shown("selection_Red-1") && Shown("Red-1"), 5));
            }
        }

        /// <summary>"document" also covers the assembly destroyed event.</summary>
        [Theory]
        [InlineData("document")]
        [InlineData("viewer")]
        [InlineData("licence")]
        public void SessionEnds(string cause)
        {
            // The "licence" case only switches the seat model to Dynamic and takes no further
            // action, expecting the session to end by itself.
            using (var host = new Host().Start(features: new Features { seatModel = cause == "licence" ? SeatModel.Dynamic : SeatModel.None }))
            {
                // Runtime settings must be logged before the end is triggered.
                Assert.Contains(Log(), l => l.StartsWith("runtime settings"));
                if (cause == "document") Ui.Run(() => host.App.CloseDoc(host.Doc));
                // The viewer process is read from the private ViewerProcess property and killed.
                if (cause == "viewer") Kill((Process)typeof(DRAMENIX_Application).GetProperty("ViewerProcess", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App));
                Assert.True(Ui.WaitFor(() => !host.Running, 10));
                Assert.Contains("shutdown", Log());
            }
        }

        [Fact]
        public void ComponentEventsChangeTheScene()
        {
            using (var host = new Host().Start())
            {
                // Blue's id is read up front and matched against the destroy line later.
                string blue = "Sub-1::::::::Blue-1", blueId = Id(blue);
                // All three changes run in one UI call and are checked right after it, without
                // WaitFor, so the scene must change within the event handlers themselves.
                Ui.Run(() =>
                {
                    host.Doc.AddComponent("Yellow-1", PartDoc.Box("Yellow", 0.1, 0.1, 0.1, new[] { 1.0, 1, 0 }), new MathTransform(0, 0, 0.5));
                    host.Doc.DeleteComponent(host.Green);
                    host.Red.SetSuppression2((int)swComponentSuppressionState_e.swComponentSuppressed);
                });
                Assert.Equal("aggregate", Obj("Yellow-1").Kind);
                Assert.NotNull(Obj("selection_Yellow-1"));
                Assert.Null(Obj("Green-1"));
                Assert.Null(Obj("selection_Green-1"));
                // Suppression removes Red-1, and resolving it again recreates it.
                Assert.Null(Obj("Red-1"));
                Ui.Run(() => { host.Red.SetSuppression2((int)swComponentSuppressionState_e.swComponentFullyResolved); host.Blue.Visible = 0; });
                Assert.NotNull(Obj("Red-1"));
                // Hiding Blue logs a destroy of its id, yet the object still reads as not shown.
                Assert.Contains("destroy " + blueId, Log());
                Assert.False(Shown(blue));
            }
        }

        [Fact]
        public void ReloadSyncAndInterferenceEvents()
        {
            using (var host = new Host().Start())
            {
                // Runs a change and, among the log lines it added, expects a destroy of group
                // 1:400000:0 followed later by a fresh aggregate for Red-1.
                void Reloads(System.Action change)
                {
                    int n = Log().Count;
                    Ui.Run(change);
                    var after = Log().Skip(n).ToList();
                    int group = after.FindIndex(l => l.StartsWith("destroy group 1:400000:0"));
                    Assert.True(group >= 0 && after.Skip(group).Any(l => l.StartsWith("create aggregate") && l.Contains("name=\"Red-1\"")));
                }
                // Switching configuration and closing a part's document both trigger that reload.
                Reloads(() => host.Doc.ShowConfiguration2("Other"));
                var part = Ui.Run(() => { host.Blue.Visible = 0; return (PartDoc)host.Blue.GetModelDoc(); }); // its handler is attached now
                Reloads(() => host.App.CloseDoc(part));
                // a body shown or hidden syncs the scene at once, before any tick
                Assert.True(Ui.Run(() =>
                {
                    host.Green.Transform2 = new MathTransform(0.3, 0.2, 0);
                    ((Body2)((object[])host.Blue.GetBodies2(-1))[0]).HideBody(true);
                    // Y is read inside the same UI call, so no tick can run in between.
                    return Y("Green-1") == 0.2f;
                }));
                // interference while a user runs the collision task: red highlight on the hit component
                Ui.Run(() =>
                {
                    // User 0's current task becomes a collision task, and dragging Green-1 with
                    // collision detection must mark Red-1 as hit: its selection object turns red,
                    // translucent and visible within 5 s.
                    App.current_tims[0] = new TorveRa.Tasks.CollisionTask(0);
                    var drag = host.Doc.GetDragOperator();
                    drag.CollisionDetectionEnabled = true;
                    drag.AddComponent(host.Green, false);
                    drag.BeginDrag();
                    drag.DragAsUI(new MathTransform(-0.25, -0.2, 0));
                    drag.EndDrag();
                });
                var selection = Id("selection_Red-1");
                Assert.True(Ui.WaitFor(() => Log().Any(l => l.StartsWith($"update {selection} color=(1,0,0,0.5) visible=true")), 5));
            }
        }
    }
}
