// Rules the sessions rest on: the viewer list, UpdateAll's partial updates, face colour priority, colour groups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using SolidWorks.Interop.sldworks;
using Syverio;
using SyverioCore;
using TorveRa;
using Xunit;
using static Tests.SessionTests;

namespace Tests
{
    public class SyncTests
    {
        /// <summary>Links the client to a bare listener and exports the host's assembly, as a session start does, without its 5 s pause.</summary>
        static TcpListener Export(Host host)
        {
            // The started listener lets the link connect although nothing reads from it; the
            // caller stops it when done.
            var viewer = new TcpListener(IPAddress.Loopback, 0);
            viewer.Start();
            Ui.Run(() =>
            {
                // The interface from Start, with its error list dropped, becomes ClientContext
                // before init and ExportDoc run, in that order, on the UI thread.
                App.isUnreal = false;
                App.SetSwApp(host.App);
                App.ClientContext = ViewerInterfaceManager.Start(1, new[] { "127.0.0.1:" + ((IPEndPoint)viewer.LocalEndpoint).Port }, TimeSpan.FromSeconds(5)).Item1;
                App.init();
                App.syveriolink.ExportDoc();
            });
            return viewer;
        }

        [Theory]
        [InlineData(SyverioMode.singleuser, false, "", "admin@127.0.0.1:8088")]
        [InlineData(SyverioMode.unreal, true, "Ann", "Ann@127.0.0.1:8089")]
        [InlineData(SyverioMode.multiuser, true, "", "admin@127.0.0.1:8088 user_0@10.0.0.5:8088 Bob@10.0.0.7:9000")]
        [InlineData(SyverioMode.multiuser, false, "Ann", "user_0@10.0.0.5:8088 Bob@10.0.0.7:9000")]
        public void ViewersComeFromModeAndLanSettings(SyverioMode mode, bool local, string localName, string expected)
        {
            try
            {
                // Three remotes: one with neither name nor port, one inactive, and one with both.
                Lan(local, localName, "@10.0.0.5", "!Eve@10.0.0.6", "Bob@10.0.0.7:9000");
                // The mode is set on a private field and the private addresses property is read,
                // then paired with user_names by position.
                typeof(DRAMENIX_Application).GetField("DramenixMode", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(App, mode);
                var addresses = (IEnumerable<string>)typeof(DRAMENIX_Application).GetProperty("addresses", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(App);
                // Expected: the nameless remote becomes user_0 on default port 8088, the inactive
                // one is left out, the local viewer is admin on 8088 in single-user and in
                // multi-user with local, and SyverioMode.unreal uses the local name on 8089.
                Assert.Equal(expected, string.Join(" ", App.user_names.Zip(addresses, (name, address) => name + "@" + address)));
            }
            finally { Licensing.SetLanSettings(new LANSettings()); }
        }

        [Fact]
        public void UpdateAllSendsOnlyTheChangedFields()
        {
            using (var host = new Host())
            {
                var viewer = Export(host);
                try
                {
                    var passes = Ui.Run(() =>
                    {
                        var list = new List<string>();
                        void Pass(System.Action change)
                        {
                            // Each pass records the log length, applies the change, calls
                            // UpdateAll and keeps only the new lines, each rendered as the
                            // object's name plus everything after the id.
                            int n = Scene.Log.Count;
                            change();
                            App.syveriolink.UpdateAll();
                            // Split into at most three pieces: the verb, the id and the field
                            // list.
                            list.Add(string.Join("; ", Scene.Log.Skip(n).Select(l => l.Split(new[] { ' ' }, 3))
                                .Select(p => Scene.Find(p[1]).Get<string>("name") + " " + p[2])));
                        }
                        Pass(() => host.Doc.Extension.SelectByID2("", "COMPONENT", 0, 0, 0, false, 0, null, 0));
                        Pass(() => { host.Doc.ClearSelection2(true); App.interferringComponentsPost.Add("Green-1"); });
                        Pass(() => ObjectDatabase.Instance.OffsetComponent("Blue-1", Rhino.Geometry.Transform.Translation(0, 0, 1), true));
                        return list;
                    });
                    // Fields that did not change never appear; pass two restores Red-1 while
                    // Green-1, now in the interference list, is hidden behind a red selection, and
                    // pass three shows Green-1 restored although the test never removes it from
                    // the list, while Blue's offset puts z = 1 into its transform.
                    Assert.Equal(new[]
                    {
                        "Red-1 visible=false; selection_Red-1 color=(0,0,1,0.5) visible=true",
                        "Red-1 visible=true; selection_Red-1 visible=false; Green-1 visible=false; selection_Green-1 color=(1,0,0,0.5) visible=true",
                        "Green-1 visible=true; selection_Green-1 visible=false; Sub-1::::::::Blue-1 transform=t(0,0.5,1) r(0,0,0) s(1,1,1) visible=true; selection_Sub-1::::::::Blue-1 visible=false",
                    }, passes);
                }
                finally { viewer.Stop(); }
            }
        }

        /// <summary>Colours (r, 0, 0) with r = 0.1 part, 0.2 component, 0.3 body, 0.4 feature, 0.5 face; "bare": the face has no feature.</summary>
        [Theory]
        [InlineData("", "(1,1,1,1)")]
        [InlineData("part", "(0.1,0,0,1)")]
        [InlineData("part comp", "(0.2,0,0,1)")]
        [InlineData("comp body", "(0.3,0,0,1)")]
        [InlineData("comp body bare", "(0.3,0,0,1)")]
        [InlineData("body feature", "(0.4,0,0,1)")]
        [InlineData("feature face", "(0.5,0,0,1)")]
        public void FaceColourTakesTheMostSpecificLevel(string levels, string expected)
        {
            var set = levels.Split(' ');
            var colour = Ui.Run(() =>
            {
                // The body colour goes in as the box's last argument and the component colour as
                // AddComponent's; part, feature and face colours are set afterwards.
                var part = PartDoc.Box("P", 0.1, 0.1, 0.1, set.Contains("body") ? new[] { 0.3, 0, 0 } : null);
                if (set.Contains("part")) part.MaterialPropertyValues = Appearance.Rgb(0.1, 0, 0);
                var comp = new AssemblyDoc("A").AddComponent("C-1", part, null, null, set.Contains("comp") ? new[] { 0.2, 0, 0 } : null);
                var face = (Face2)((object[])((Body2)((object[])part.GetBodies2(0, false))[0]).GetFaces())[0];
                if (set.Contains("feature")) face.Feature.SetMaterialPropertyValues(Appearance.Rgb(0.4, 0, 0));
                // "bare" drops the face's feature, and the expected colour stays the body's.
                if (set.Contains("bare")) face.Feature = null;
                if (set.Contains("face")) face.MaterialPropertyValues = Appearance.Rgb(0.5, 0, 0);
                // GetFaceColor is private and static, so it is invoked by reflection after an
                // application is set.
                App.SetSwApp(new SldWorks());
                return typeof(SyverioLink).GetMethod("GetFaceColor", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { comp, face });
            });
            Assert.Equal(expected, colour.ToString());
        }

        [Fact]
        public void FacesOfOneColourShareASubMesh()
        {
            using (var host = new Host())
            {
                Ui.Run(() =>
                {
                    // The body is red; face 0 is blue and face 1 is set to red explicitly.
                    var part = PartDoc.Box("Two", 0.1, 0.1, 0.1, new[] { 1.0, 0, 0 });
                    var faces = (object[])((Body2)((object[])part.GetBodies2(0, false))[0]).GetFaces();
                    ((Face2)faces[0]).MaterialPropertyValues = Appearance.Rgb(0, 0, 1);
                    ((Face2)faces[1]).MaterialPropertyValues = Appearance.Rgb(1, 0, 0); // the body's colour, set on the face
                    host.Doc.AddComponent("Two-1", part, new MathTransform(0, 0, 1));
                });
                var viewer = Export(host);
                try
                {
                    // Expected parts: blue with 6 indices (one face, two triangles) and red with
                    // 30 (the other five faces), so the explicit red face merges with the body
                    // colour; the selection mesh holds all 36 indices in one list.
                    Assert.Equal(new[] { "(0,0,1,1) 6", "(1,0,0,1) 30" }, ((Bag)Obj("Two-1").Data).Get<List<Bag>>("parts")
                        .Select(p => $"{p.Get<Bag>("state").Get<Color>("color")} {p.Get<Bag>("mesh").Get<List<uint>>("idx").Count}"));
                    Assert.Equal(36, ((Bag)Obj("selection_Two-1").Data).Get<List<uint>>("idx").Count);
                }
                finally { viewer.Stop(); }
            }
        }
    }
}
