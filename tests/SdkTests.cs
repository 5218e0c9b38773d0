// The SDK's public calls the add-in makes, through its API, linked to a viewer process the test starts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Mesh = Rhino.Geometry.Mesh;
using Point3d = Rhino.Geometry.Point3d;
using Syverio;
using SyverioCore;
using TorveRa;
using Xunit;

namespace Tests
{
    public class SdkTests
    {
        /// <summary>
        /// Client number handed to ViewerInterfaceManager.Start and folded into every ID that Id
        /// builds, so the objects these tests create belong to the same client as the link.
        /// </summary>
        const uint Client = 7;

        /// <summary>
        /// Binding a listener to port 0 lets the operating system choose an unused loopback port;
        /// the port is read back and the listener stopped so the viewer can bind it.
        /// </summary>
        static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Disposing the interface closes the link, which is expected to make the viewer exit
        /// within 10 s; a viewer still running is killed before the assertion, so a failed check
        /// leaves no process behind.
        /// </summary>
        static void Stop(ViewerInterface vi, Process viewer)
        {
            vi.Dispose();
            bool exited = viewer.WaitForExit(10000);
            if (!exited) viewer.Kill();
            Assert.True(exited, "the viewer exits when the link closes");
        }

        /// <summary>
        /// E.g. Id(100) is the group id shared by objects 1 and 2 in the first test.
        /// </summary>
        static ID Id(ulong n) => new ID((ClientID)Client, n);

        /// <summary>
        /// Builds a visible state named "o" plus n with colour r = 1, a = 1, puts it in a group
        /// when one is given, and creates either a text or a single triangle; each create must
        /// report success.
        /// </summary>
        static void Create(ViewerInterface vi, ulong n, ulong? group, bool text = false)
        {
            var state = new ObjectState { ref_id = Id(n), visible = true, name = "o" + n, color = new Color { r = 1, a = 1 } };
            if (group.HasValue) state.group_id = Id(group.Value);
            if (text)
            {
                Assert.True(vi.Create(new TextData { text = "text " + n }, state));
                return;
            }
            var mesh = new MeshData();
            // Nine floats are three xyz vertices, the count the first test checks under "pos".
            foreach (var v in new float[] { 0, 0, 0, 1, 0, 0, 0, 1, 0 }) mesh.add_pos(v);
            foreach (var i in new uint[] { 0, 1, 2 }) mesh.add_idx(i);
            // The cast picks the mesh overload of Create.
            Assert.True(vi.Create((IRenderable<MeshData>)mesh, state));
        }

        [Fact]
        public void ObjectsAreCreatedUpdatedOnlyInTheFieldsSetAndDestroyedAloneOrByGroup()
        {
            int port = FreePort();
            var viewer = Host.StartViewer(port);
            var (vi, errors) = ViewerInterfaceManager.Start(Client, new[] { "127.0.0.1:" + port }, TimeSpan.FromSeconds(10));
            try
            {
                Assert.Empty(errors);
                Assert.True(vi.IsOpen);
                // Objects 1 and 2 share group 100, object 3 has group 200 and object 4 has none,
                // so destroying group 100 later must leave only object 3.
                Create(vi, 1, 100);
                Create(vi, 2, 100, text: true);
                Create(vi, 3, 200);
                Create(vi, 4, null, text: true);
                Assert.Equal(4, Scene.Objects.Count);
                Assert.Equal("mesh", Scene.Find(Id(1)).Kind);
                Assert.Equal(9, ((Bag)Scene.Find(Id(1)).Data).Get<System.Collections.Generic.List<float>>("pos").Count);
                Assert.Equal(("text", "text 2"), (Scene.Find(Id(2)).Kind, ((Bag)Scene.Find(Id(2)).Data).Get<string>("text")));

                // The state carries only ref_id and visible; the checks that follow expect the
                // name, colour and group from the create to be kept, and object 3 to stay visible.
                Assert.True(vi.UpdateObject(new ObjectState { ref_id = Id(1), visible = false }));
                var updated = Scene.Find(Id(1));
                Assert.False(updated.Get<bool>("visible"));
                Assert.Equal("o1", updated.Get<string>("name"));
                Assert.Equal(new Color { r = 1, a = 1 }, updated.Get<Color>("color"));
                Assert.Equal(Id(100), updated.GroupId);
                Assert.True(Scene.Find(Id(3)).Get<bool>("visible"));

                Assert.True(vi.DestroyObject(Id(4)));
                Assert.Null(Scene.Find(Id(4)));
                Assert.Equal(3, Scene.Objects.Count);

                Assert.True(vi.DestroyGroup(Id(100)));
                Assert.Null(Scene.Find(Id(1)));
                Assert.Null(Scene.Find(Id(2)));
                Assert.Equal(Id(3), Assert.Single(Scene.Objects).RefId);
            }
            finally
            {
                // Runs in finally so the viewer process ends even when an assertion fails.
                Stop(vi, viewer);
            }
        }

        [Fact]
        public void TheAddinSendsAQuadAsTwoTrianglesAndLeavesOutAPolylineOfOnePoint()
        {
            int port = FreePort();
            var viewer = Host.StartViewer(port);
            var (vi, errors) = ViewerInterfaceManager.Start(Client, new[] { "127.0.0.1:" + port }, TimeSpan.FromSeconds(10));
            // ExtendedViewer's calls go through this interface, set on the shared application
            // instance.
            DRAMENIX_Application.AppInstance.ClientContext = vi;
            try
            {
                var quad = new Mesh();
                quad.Vertices.Add(0, 0, 0); quad.Vertices.Add(1, 0, 0); quad.Vertices.Add(1, 1, 0); quad.Vertices.Add(0, 1, 0);
                quad.Faces.AddFace(0, 1, 2, 3);
                quad.Normals.ComputeNormals();
                var mesh = ExtendedViewer.CreateMesh(quad, new ObjAttributes(false));
                // The quad 0, 1, 2, 3 becomes two triangles sharing the diagonal from vertex 0 to
                // 2: 0, 1, 2 and 0, 2, 3.
                Assert.Equal(new uint[] { 0, 1, 2, 0, 2, 3 }, ((Bag)Scene.Find(mesh).Data).Get<List<uint>>("idx"));

                var point = new Point3d(0, 0, 0);
                // The first polyline has one point and the second two, so the aggregate is
                // expected to hold a single part.
                var lines = new List<List<Point3d>> { new List<Point3d> { point }, new List<Point3d> { point, new Point3d(1, 0, 0) } };
                var aggregate = ExtendedViewer.CreatePolyLines(lines, new ObjAttributes(false));
                Assert.Single(((Bag)Scene.Find(aggregate).Data).Get<List<Bag>>("parts"));
            }
            finally
            {
                // Cleared before Stop so the shared instance does not keep the disposed interface
                // for later tests.
                DRAMENIX_Application.AppInstance.ClientContext = null;
                Stop(vi, viewer);
            }
        }

        [Fact]
        public void StatusWorldFollowsSetStatusSysInfoGivesTheModelAndAnUnlinkedAddressIsNamed()
        {
            // Set before the viewer starts, since GetSysInfo(0) is expected to report this model.
            Environment.SetEnvironmentVariable("SYVERIO_HEADSET_MODEL", "Test Headset 9");
            Environment.SetEnvironmentVariable("SYVERIO_CONTROLLER_FRAMES", null);
            // Nothing listens on the second port, so linking to it fails.
            int port = FreePort(), nobody = FreePort();
            var viewer = Host.StartViewer(port);
            string dead = "127.0.0.1:" + nobody;
            var (vi, errors) = ViewerInterfaceManager.Start(Client, new[] { "127.0.0.1:" + port, dead }, TimeSpan.FromSeconds(5));
            try
            {
                // The dead address yields the only error, and its text starts with that address
                // followed by ": ", while the live viewer still opens the link.
                var error = Assert.Single(errors);
                Assert.Equal(dead, error.address);
                Assert.StartsWith(dead + ": ", error.ToString());
                Assert.True(vi.IsOpen);

                // Only user index 0 is linked, so index 1 has neither system info nor status.
                Assert.Equal("Test Headset 9", vi.GetSysInfo(0).model);
                Assert.Null(vi.GetSysInfo(1));
                Assert.Null(vi.GetStatus(1));

                // Before any SetStatus the world translation is zero and the two controller
                // entries are left then right.
                var before = vi.GetStatus(0);
                Assert.Equal((0f, 0f, 0f), (before.world.translation.x, before.world.translation.y, before.world.translation.z));
                Assert.Equal(new[] { ControllerStatus.Role.Left, ControllerStatus.Role.Right }, new[] { before.controllerstatus[0].role, before.controllerstatus[1].role });

                var world = new Transform { translation = new Vector3 { x = 1, y = 2, z = 3 }, rotation = new Vector3 { y = 0.5f }, scale = new Vector3 { x = 2, y = 2, z = 2 } };
                // One InputStatus for user 0; reading its status back must give the same
                // translation, rotation and scale.
                Assert.True(vi.SetStatus(new[] { new InputStatus { worldXform = world } }));
                var after = vi.GetStatus(0).world;
                Assert.Equal((1f, 2f, 3f), (after.translation.x, after.translation.y, after.translation.z));
                Assert.Equal((0f, 0.5f, 0f), (after.rotation.x, after.rotation.y, after.rotation.z));
                Assert.Equal(2f, after.scale.x);
            }
            finally
            {
                // Only the model variable is reset here.
                Environment.SetEnvironmentVariable("SYVERIO_HEADSET_MODEL", null);
                Stop(vi, viewer);
            }
        }
    }
}
