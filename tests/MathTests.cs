// Rules under the model sync and the tasks: SolidWorks <-> Rhino transforms, Euler angles, the
// object database's offsets and position picking.
using System;
using System.Linq;
using Rhino.Geometry;
using SolidWorks.Interop.sldworks;
using TorveRa;
using TorveRa.Math;
using Xunit;
using Transform = Rhino.Geometry.Transform;

namespace Tests
{
    /// <summary>
    /// Checks the transform conversions, the Euler angle extraction and the object database's
    /// offsets and picking; SolidWorks objects are built inside Ui.Run.
    /// </summary>
    public class MathTests
    {
        /// <summary>
        /// Rot multiplies the X, Y and Z rotations in that order, so when it is applied to a point
        /// the Z rotation acts first.
        /// </summary>
        static Transform Rot(double x, double y, double z) =>
            Transform.Rotation(x, Vector3d.XAxis, Point3d.Origin) * Transform.Rotation(y, Vector3d.YAxis, Point3d.Origin) * Transform.Rotation(z, Vector3d.ZAxis, Point3d.Origin);

        /// <summary>
        /// Same compares all 16 matrix entries to 5 decimal places.
        /// </summary>
        static void Same(Transform a, Transform b)
        {
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    Assert.Equal(a[i, j], b[i, j], 5);
        }

        [Fact]
        public void MathTransformAndRhinoTransformMapPointsAlikeAndRoundTrip()
        {
            // x axis -> (0,1,0), y axis -> (-1,0,0), z axis -> (0,0,1), then translation (1,2,3), scale 1.
            Ui.Run(() =>
            {
                // The first nine values are the images of the x, y and z axes, then the
                // translation (1,2,3), the scale 1, and three zeros.
                var data = new double[] { 0, 1, 0, -1, 0, 0, 0, 0, 1, 1, 2, 3, 1, 0, 0, 0 };
                var sw = new MathTransform { ArrayData = data };
                var rhino = MathTools.GetRhinoXform(sw);
                // Worked example: the point (1,0,0) maps to the image of the x axis, (0,1,0), plus
                // (1,2,3), which gives (1,3,3).
                Assert.Equal(new Point3d(1, 3, 3), rhino * new Point3d(1, 0, 0));
                // The two converters, MathTools and Helper, must produce the same Rhino transform.
                Same(rhino, Helper.GetRhinoXform(sw));
                // The round trip back to a SolidWorks transform must return the same 16 values
                // exactly.
                Assert.Equal(data, (double[])MathTools.GetMathTransformFromRhino(new MathUtility(), rhino).ArrayData);
                // A null SolidWorks transform converts to the identity.
                Assert.Equal(Transform.Identity, MathTools.GetRhinoXform(null));
            });
        }

        /// <summary>
        /// At y = ±π/2 the X and Z rotations turn about the same axis, so many angle triples give
        /// the same matrix; the test therefore compares rebuilt matrices, not angles.
        /// </summary>
        [Theory]
        [InlineData(0.3, -0.4, 1.2)]
        [InlineData(0.3, Math.PI / 2, 1.2)]
        [InlineData(0.3, -Math.PI / 2, 1.2)]
        public void EulerAnglesRebuildTheRotationAlsoAtGimbalLock(double x, double y, double z)
        {
            var rot = Rot(x, y, z);
            var fromRhino = MathTools.GetRotationVectorFromTransform(rot);
            // The same angles are extracted again, this time after converting to a SolidWorks
            // transform, on the UI thread.
            var fromSw = Ui.Run(() => MathTools.GetRotationVectorFromTransform(MathTools.GetMathTransformFromRhino(new MathUtility(), rot)));
            Same(rot, Rot(fromRhino.x, fromRhino.y, fromRhino.z));
            Same(rot, Rot(fromSw.x, fromSw.y, fromSw.z));
        }

        /// <summary>A component and its 0.1 m box (12 triangles) put in the database as CreateObject does.</summary>
        static Component2 Add(AssemblyDoc asm, string name, double x)
        {
            // The part is a 0.1 m box placed at x, and the database keeps it in local coordinates
            // from -0.05 to 0.05.
            var c = asm.AddComponent(name, PartDoc.Box(name, 0.1, 0.1, 0.1), new MathTransform(x, 0, 0));
            var box = new BoundingBox(-0.05, -0.05, -0.05, 0.05, 0.05, 0.05);
            var tree = new SpatialSearchTri();
            var mesh = Helper.GetRhinoMeshFromBox(box);
            // Each of the mesh's triangles is inserted into the tree used for picking.
            foreach (var f in mesh.Faces) tree.RTreeInsertTris(mesh.Vertices[f.A], mesh.Vertices[f.B], mesh.Vertices[f.C]);
            ObjectDatabase.Instance.Add(c, new Syverio.ID(), new Syverio.ID(), box, tree);
            return c;
        }

        static void WithDatabase(Action<AssemblyDoc> test)
        {
            // The database is a shared singleton, so it is reset both before and after each test.
            ObjectDatabase.Instance.Reset();
            try { Ui.Run(() => test(new AssemblyDoc("Assem1"))); }
            finally { ObjectDatabase.Instance.Reset(); }
        }

        [Fact]
        public void OffsetsAccumulateUnlessReplacedAndPickingFollowsThem()
        {
            WithDatabase(asm =>
            {
                var red = Add(asm, "Red-1", 0);
                var db = ObjectDatabase.Instance;
                // Offsets compose: (1,0,0) followed by (0,2,0) gives a total of (1,2,0).
                db.OffsetComponent("Red-1", Transform.Translation(1, 0, 0));
                db.OffsetComponent("Red-1", Transform.Translation(0, 2, 0));
                Assert.Equal(Transform.Translation(1, 2, 0), db.GetObjFeats("Red-1").m_offset);
                // Passing true replaces the total instead of adding to it, leaving only (0,0,3).
                db.OffsetComponent("Red-1", Transform.Translation(0, 0, 3), true);
                Assert.Equal(Transform.Translation(0, 0, 3), db.GetObjFeats("Red-1").m_offset);
                // The box now covers (0,0,3) and no longer covers the origin.
                Assert.Same(red, db.SelectByPos(new Point3d(0, 0, 3)));
                Assert.Null(db.SelectByPos(Point3d.Origin));
            });
        }

        [Fact]
        public void PickingChoosesTheComponentNearestThePoint()
        {
            WithDatabase(asm =>
            {
                // Boxes at x -0.05..0.05 and 0.06..0.16: points between them lie near both.
                var red = Add(asm, "Red-1", 0);
                // Green starts at x = 0.06, leaving a 0.01 gap after Red's face at x = 0.05.
                var green = Add(asm, "Green-1", 0.11);
                var db = ObjectDatabase.Instance;
                Assert.Same(red, db.SelectByPos(new Point3d(0, 0, 0)));
                // Worked example: 0.052 is 0.002 from Red's face and 0.008 from Green's, so Red
                // wins; at 0.058 the distances swap and Green wins.
                Assert.Same(red, db.SelectByPos(new Point3d(0.052, 0, 0)));
                Assert.Same(green, db.SelectByPos(new Point3d(0.058, 0, 0)));
                // A point 1 m away lies near neither box and picks nothing.
                Assert.Null(db.SelectByPos(new Point3d(0, 1, 0)));
            });
        }

        [Fact]
        public void AReplacedOrEmptiedEntryIsNoLongerPicked()
        {
            WithDatabase(asm =>
            {
                var db = ObjectDatabase.Instance;
                Add(asm, "Red-1", 0);
                // Adding the same name again replaces the entry, so the box's old place at the
                // origin is no longer picked.
                var moved = Add(asm, "Red-1", 0.5);
                Assert.Null(db.SelectByPos(new Point3d(0, 0, 0)));
                Assert.Same(moved, db.SelectByPos(new Point3d(0.5, 0, 0)));
                // Empty clears the entries, and after it nothing is picked.
                db.Empty();
                Assert.Null(db.SelectByPos(new Point3d(0.5, 0, 0)));
            });
        }

        [Fact]
        public void BoxMeshesAreClosed()
        {
            var box = new BoundingBox(0, 0, 0, 1, 2, 3);
            // Both box-to-mesh builders must give closed meshes.
            Assert.True(Helper.GetRhinoMeshFromBox(box).IsClosed);
            Assert.True(ExtendedViewer.GetRhinoMeshFromBox(box).IsClosed);
        }
    }
}
