// Each task chosen through the VR menu as a user would, then driven by its own frames.
using System;
using System.IO;
using System.Linq;
using SolidWorks.Interop.swmotionstudy;
using SyverioCore;
using TorveRa;
using Xunit;

namespace Tests
{
    public class TaskTests
    {
        /// <summary>Point in the left controller's frame (at the origin) at the centre of menu cell (col, row).</summary>
        static string Cell(int col, int row) => FormattableString.Invariant($"{0.1 + 0.03 * (col + 0.3)} 0 {0.015 + 0.03 * (row + 0.3)}");

        /// <summary>Hold the left pad, point the right controller at icon (col, row), pull the trigger, release both.</summary>
        static string Pick(int col, int row) =>
            $"0 R - 0 0 0\n\n0 L pad 0 0 0\n0 R - {Cell(col, row)}\n\n0 L pad 0 0 0\n0 R trigger {Cell(col, row)}\n\n" +
            $"0 L pad 0 0 0\n0 R - {Cell(col, row)}\n\n0 R - {Cell(col, row)}\n\n";

        /// <summary>With the left pad held, grab the slider handle of a row and drag it to x.</summary>
        static string Slide(int row, double x) => string.Concat(new[] { "-", "trigger", "trigger", "-" }.Select((b, i) =>
            FormattableString.Invariant($"0 L pad 0 0 0\n0 R {b} {(i < 2 ? 0.105 : x)} 0 {0.015 + 0.03 * (row + 0.3)}\n\n")));

        /// <summary>Right controller frames, one a tick ("buttons x y z"), after two idle ticks that arm the task.</summary>
        static string R(params string[] frames) => string.Concat(new[] { "- 0 0 0", "- 0 0 0" }.Concat(frames).Select(f => "0 R " + f + "\n\n"));

        /// <summary>Replays other frames from the next tick of the running session.</summary>
        static void Then(string frames)
        {
            // Each call writes a new file with a GUID in its name, so successive calls never share
            // a path; nothing here deletes the files afterwards.
            string path = Path.Combine(Path.GetTempPath(), "torvera-frames-" + Guid.NewGuid() + ".txt");
            File.WriteAllText(path, frames);
            // Pointing this variable at the new file is the only handoff to the running session;
            // it is process-wide, so any test running at the same time in this process sees the
            // same value.
            Environment.SetEnvironmentVariable("SYVERIO_CONTROLLER_FRAMES", path);
        }

        /// <summary>
        /// Returns null when no scene object has that name; callers that chain Get without ?. then
        /// dereference null.
        /// </summary>
        static SceneObject Named(string name) => Scene.Objects.FirstOrDefault(o => o.Get<string>("name") == name);
        /// <summary>
        /// The ?. makes At yield null for a missing object, so At(...).x dereferences null until
        /// the object exists.
        /// </summary>
        static Syverio.Vector3 At(string name) => Named(name)?.Get<Syverio.Transform>("transform").translation;
        /// <summary>
        /// The 1e-4 tolerance means, for example, that 0.10005 counts as 0.1 while 0.1002 does not.
        /// </summary>
        static bool Near(double a, double b) => Math.Abs(a - b) < 1e-4;

        [Fact]
        public void DragMovesTheComponentInSolidWorks()
        {
            // Pick(0, 0) aims at the point (0.109, 0, 0.024), since 0.1 + 0.03 × 0.3 = 0.109 and
            // 0.015 + 0.03 × 0.3 = 0.024; the trigger is then held while x moves from 0 to 0.1 and
            // released, and element 9 of Red's Transform2 array must reach 0.1.
            using (var host = new Host(Pick(0, 0) + R("trigger 0 0 0", "trigger 0.05 0 0", "trigger 0.1 0 0", "- 0.1 0 0")).Start())
                Assert.True(Ui.WaitFor(() => Near(((double[])host.Red.Transform2.ArrayData)[9], 0.1)));
        }

        [Fact]
        public void CollisionHighlightsTheComponentHit()
        {
            // The trigger stays held through x = 0.22 with no release frame; the wait needs
            // Green-1's selection object visible with a red channel of 1 while Green-1 itself is
            // hidden.
            using (var host = new Host(Pick(0, 1) + R("trigger 0 0 0", "trigger 0.11 0 0", "trigger 0.22 0 0")).Start())
                Assert.True(Ui.WaitFor(() => Named("selection_Green-1")?.Get<bool>("visible") == true
                    && Named("selection_Green-1").Get<Syverio.Color>("color").r == 1 && Named("Green-1").Get<bool>("visible") == false));
        }

        [Fact]
        public void MoveOffsetsTheComponentInTheSceneOnly()
        {
            // This is the same drag as the SolidWorks test but through cell (2, 0); the scene
            // position must follow it while element 9 of the SolidWorks transform stays at 0.
            using (var host = new Host(Pick(2, 0) + R("trigger 0 0 0", "trigger 0.05 0 0", "trigger 0.1 0 0", "- 0.1 0 0")).Start())
            {
                Assert.True(Ui.WaitFor(() => Near(At("Red-1").x, 0.1)));
                Assert.Equal(0, Ui.Run(() => ((double[])host.Red.Transform2.ArrayData)[9]));
            }
        }

        [Fact]
        public void PenDrawsAStrokeAndFlushErasesIt()
        {
            // A stroke counts as present while any scene object belongs to sketch group 0.
            Func<bool> stroke = () => Scene.Objects.Any(o => Equals(o.GroupId, Globals.getSketchGroupId(0)));
            using (var host = new Host(Pick(1, 0) + R("trigger 0 0 0", "trigger 0.01 0 0", "trigger 0.02 0.01 0", "- 0.02 0.01 0")).Start())
            {
                Assert.True(Ui.WaitFor(stroke));
                // Then swaps the frame source mid-session, so the pick of cell (1, 1) runs after
                // the stroke frames without restarting the host.
                Then(Pick(1, 1));
                Assert.True(Ui.WaitFor(() => !stroke()));
            }
        }

        /// <summary>
        /// Slide(2, 0.145) grabs the handle at x = 0.105 on row 2, where z = 0.015 + 0.03 × 2.3 =
        /// 0.084, and drags it to x = 0.145.
        /// </summary>
        [Fact]
        public void ExplosionSliderOffsetsThePlacementsInTheScene()
        {
            // Assembly box centre (0.15, 0.25, 0); Red's centre (0,0,0) moves 4 x 0.5 times as far from it.
            using (var host = new Host(Slide(2, 0.145)).Start())
                Assert.True(Ui.WaitFor(() => Near(At("Red-1").x, -0.3) && Near(At("Red-1").y, -0.5)));
        }

        /// <summary>
        /// Row 3 puts the handle at z = 0.015 + 0.03 × 3.3 = 0.114.
        /// </summary>
        [Fact]
        public void TransparencySliderFadesTheComponents()
        {
            // Half way: alpha -(1 - (0.5 * 0.3 + 0.7)).
            using (var host = new Host(Slide(3, 0.145)).Start())
                Assert.True(Ui.WaitFor(() => new[] { "Red-1", "Green-1", "Sub-1::::::::Blue-1" }.All(n => Near(Named(n).Get<Syverio.Color>("color").a, -0.15))));
        }

        [Fact]
        public void LockScaleToggleLocksAndUnlocksNavigationScale()
        {
            // The setting is read again on every poll, so the lambda reflects its current value
            // after each pick.
            Func<bool> locked = () => Scene.RuntimeSettings[0].Get<bool>("locked_scale_navigation");
            using (var host = new Host(Pick(2, 1)).Start())
            {
                Assert.True(Ui.WaitFor(locked));
                // Picking the same cell a second time is expected to toggle the flag back off.
                Then(Pick(2, 1));
                Assert.True(Ui.WaitFor(() => !locked()));
            }
        }

        [Fact]
        public void PlayStartsTheMotionStudyAndStopStopsIt()
        {
            // The host is built without Start so that the motion study can be added to the
            // document before any frames are replayed.
            using (var host = new Host(Pick(3, 0)))
            {
                var study = Ui.Run(() => ((MotionStudyManager)host.Doc.Extension.GetMotionStudyManager()).AddMotionStudy("Study1", 5));
                host.Start();
                Assert.True(Ui.WaitFor(() => study.IsPlaying));
                Then(Pick(3, 1));
                Assert.True(Ui.WaitFor(() => !study.IsPlaying));
                Assert.False(Ui.Run(() =>
                {
                    // Closing the document first means both tasks check their preconditions with
                    // no document open, and the test expects both checks to be false.
                    host.App.CloseDoc(host.Doc);
                    return new TorveRa.Tasks.PlayAnimationTask(0).PreconditionsMet() || new TorveRa.Tasks.StopAnimationTask(0).PreconditionsMet();
                }));
            }
        }

        [Fact]
        public void SectionPlaneSendsAClippingPlane()
        {
            // The trigger is pressed, moved 0.01 along z, and then released.
            using (var host = new Host(Pick(3, 2) + R("trigger 0 0 0", "trigger 0 0 0.01", "- 0 0 0.01")).Start())
                Assert.True(Ui.WaitFor(() => Scene.ClippingObjects.Count == 1));
        }

        [Fact]
        public void SnapshotRequestsASnapshot()
        {
            // This wait is the only one here that passes a second argument, 20.
            using (var host = new Host(Pick(3, 3) + R("trigger 0 0 0", "- 0 0 0")).Start())
                Assert.True(Ui.WaitFor(() => Scene.Log.Any(l => l.StartsWith("snapshot user 0 1920x1080")), 20));
        }
    }
}
