// Stand-in for the SolidWorks component, body, face, feature and drag operator interop objects: placement, visibility, suppression, colours, tessellated faces and dragging.
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks
{
    /// <summary>Builder helper for the host's 9 material values (r, g, b, ambient, diffuse, specular, shininess, transparency, emission).</summary>
    public static class Appearance
    {
        /// <summary>Values for colour r, g, b in 0..1.</summary>
        public static double[] Rgb(double r, double g, double b) => new[] { r, g, b, 1, 1, 0.5, 0.4, 0, 0 };
        /// <summary>Unset values: a negative first value.</summary>
        public static double[] Unset() => new double[] { -1, -1, -1, -1, -1, -1, -1, -1, -1 };
        internal static bool IsSet(double[] v) => v != null && v.Length > 0 && v[0] >= 0;
    }

    public interface IComponent2
    {
        string Name2 { get; set; }
        MathTransform Transform2 { get; set; }
        int Visible { get; set; }
        string ReferencedConfiguration { get; set; }
        object MaterialPropertyValues { get; set; }
        bool HasMaterialPropertyValues();
        object GetModelMaterialPropertyValues(string configName);
        object GetBodies2(int BodyType);
        object GetChildren();
        object GetParent();
        object GetModelDoc();
        int GetSuppression();
        int SetSuppression2(int State);
        bool IsSuppressed();
        bool IsRoot();
    }

    /// <summary>
    /// A component of an assembly. Transform2 is its placement in the assembly's space (a fresh
    /// object on every read); its bodies are its model's (PartDoc) bodies, in the part's own space.
    /// Setting Name2, Visible, MaterialPropertyValues or the suppression raises the assembly's
    /// rename, display-state, visual-properties or state-change event.
    /// </summary>
    public class Component2 : IComponent2
    {
        internal readonly AssemblyDoc Assembly;
        internal Component2 Parent;
        internal readonly List<Component2> Children = new List<Component2>();
        internal readonly ModelDoc2 Model;
        double[] xform;
        string name;
        int visible = 1;
        int state = (int)swComponentSuppressionState_e.swComponentFullyResolved;
        double[] material = Appearance.Unset();

        internal Component2(AssemblyDoc asm, Component2 parent, string name, ModelDoc2 model, MathTransform placement)
        {
            Assembly = asm; Parent = parent; this.name = name; Model = model;
            xform = (placement ?? new MathTransform()).Data.ToArray();
        }

        public string Name2
        {
            get => name;
            set { var old = name; name = value; if (old != value) Assembly.RaiseRenameItem(old, value); }
        }

        public MathTransform Transform2
        {
            get => new MathTransform(xform);
            set => xform = value.Data.ToArray();
        }

        internal double[] Xform { get => xform; set => xform = value; }

        /// <summary>1 shown, 0 hidden; a change raises ComponentDisplayStateChangeNotify.</summary>
        public int Visible
        {
            get => visible;
            set { if (visible == value) return; visible = value; Assembly.RaiseDisplayStateChange(this); }
        }

        public string ReferencedConfiguration { get; set; } = "Default";

        /// <summary>Component-level colour; a change raises ComponentVisualPropertiesChangeNotify.</summary>
        public object MaterialPropertyValues
        {
            get => material?.ToArray();
            set { material = ((double[])value)?.ToArray(); Assembly.RaiseVisualPropertiesChange(this); }
        }

        public bool HasMaterialPropertyValues() => Appearance.IsSet(material);
        internal void Xmaterial(double[] v) => material = v;

        public object GetModelMaterialPropertyValues(string configName) => (Model as PartDoc)?.MaterialPropertyValues;

        /// <summary>The model's bodies; none for a suppressed component or a sub-assembly.</summary>
        public object GetBodies2(int BodyType) =>
            IsSuppressed() || !(Model is PartDoc part) ? null : part.Bodies.Cast<object>().ToArray();

        public object GetChildren() => Children.Cast<object>().ToArray();

        /// <summary>Null for the root and for top-level components, as in the host.</summary>
        public object GetParent() => Parent == null || Parent.IsRoot() ? null : Parent;

        public object GetModelDoc() => IsSuppressed() ? null : Model;

        public bool IsRoot() => Parent == null && ReferenceEquals(this, Assembly.Root);

        public int GetSuppression() => state;
        public bool IsSuppressed() => state == (int)swComponentSuppressionState_e.swComponentSuppressed;

        /// <summary>Raises ComponentStateChangeNotify2 and ComponentStateChangeNotify when the state changes.</summary>
        public int SetSuppression2(int State)
        {
            int old = state;
            if (old == State) return 1;
            state = State;
            Assembly.RaiseStateChange(this, (short)old, (short)State);
            return 1;
        }

        internal IEnumerable<Component2> SelfAndDescendants() =>
            new[] { this }.Concat(Children.SelectMany(c => c.SelfAndDescendants()));

        /// <summary>Placed box of the visible bodies (null when there are none), in assembly space.</summary>
        internal double[] PlacedBox()
        {
            if (visible == 0 || !(GetBodies2(-1) is object[] bodies)) return null;
            var t = Transform2;
            double[] box = null;
            foreach (Body2 b in bodies)
            {
                if (!b.Visible) continue;
                foreach (var f in b.Faces)
                    for (int i = 0; i + 2 < f.Tris.Length; i += 3)
                    {
                        t.Apply(f.Tris[i], f.Tris[i + 1], f.Tris[i + 2], out var x, out var y, out var z);
                        if (box == null) box = new[] { x, y, z, x, y, z };
                        box[0] = Math.Min(box[0], x); box[1] = Math.Min(box[1], y); box[2] = Math.Min(box[2], z);
                        box[3] = Math.Max(box[3], x); box[4] = Math.Max(box[4], y); box[5] = Math.Max(box[5], z);
                    }
            }
            return box;
        }
    }

    public interface IBody2
    {
        bool Visible { get; }
        object GetFaces();
        object MaterialPropertyValues2 { get; set; }
        bool HasMaterialPropertyValues();
        bool HideBody(bool Hide);
    }

    /// <summary>A body of faces. HideBody raises BodyVisibleChangeNotify on its part and on the assemblies using the part.</summary>
    public class Body2 : IBody2
    {
        internal PartDoc Part;
        internal readonly List<Face2> Faces = new List<Face2>();
        double[] material = Appearance.Unset();

        public Body2(params Face2[] faces)
        {
            foreach (var f in faces) { f.Body = this; Faces.Add(f); }
        }

        public bool Visible { get; private set; } = true;
        public object GetFaces() => Faces.Cast<object>().ToArray();
        public object MaterialPropertyValues2 { get => material?.ToArray(); set => material = ((double[])value)?.ToArray(); }
        public bool HasMaterialPropertyValues() => Appearance.IsSet(material);

        public bool HideBody(bool Hide)
        {
            if (Visible == !Hide) return true;
            Visible = !Hide;
            Part?.RaiseBodyVisibleChange();
            return true;
        }
    }

    public interface IFace2
    {
        object GetTessTriangles(bool NoConversion);
        object GetTessNorms();
        int GetTessTriangleCount();
        object MaterialPropertyValues { get; set; }
        Feature IGetFeature();
        Body2 IGetBody();
    }

    /// <summary>A face as tessellated triangles: 9 floats (3 vertices) per triangle and 9 floats of vertex normals.</summary>
    public class Face2 : IFace2
    {
        internal readonly float[] Tris;
        readonly float[] norms;
        internal Body2 Body;
        double[] material = Appearance.Unset();

        /// <summary>Normals default to each triangle's own normal.</summary>
        public Face2(float[] triangles, float[] normals = null, Feature feature = null)
        {
            Tris = triangles.ToArray();
            norms = normals?.ToArray() ?? FlatNormals(Tris);
            Feature = feature;
        }

        public Feature Feature { get; set; }

        public object GetTessTriangles(bool NoConversion) => Tris.ToArray();
        public object GetTessNorms() => norms.ToArray();
        public int GetTessTriangleCount() => Tris.Length / 9;
        public object MaterialPropertyValues { get => material?.ToArray(); set => material = ((double[])value)?.ToArray(); }
        public Feature IGetFeature() => Feature;
        public Body2 IGetBody() => Body;

        static float[] FlatNormals(float[] t)
        {
            var n = new float[t.Length];
            for (int i = 0; i + 8 < t.Length; i += 9)
            {
                double ux = t[i + 3] - t[i], uy = t[i + 4] - t[i + 1], uz = t[i + 5] - t[i + 2];
                double vx = t[i + 6] - t[i], vy = t[i + 7] - t[i + 1], vz = t[i + 8] - t[i + 2];
                double nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
                double l = Math.Sqrt(nx * nx + ny * ny + nz * nz); if (l == 0) l = 1;
                for (int k = 0; k < 9; k += 3) { n[i + k] = (float)(nx / l); n[i + k + 1] = (float)(ny / l); n[i + k + 2] = (float)(nz / l); }
            }
            return n;
        }
    }

    /// <summary>A feature with its own colour values.</summary>
    public class Feature
    {
        double[] material = Appearance.Unset();
        public Feature(string name = "Feature1") { Name = name; }
        public string Name { get; set; }
        public object GetMaterialPropertyValues() => material?.ToArray();
        public bool SetMaterialPropertyValues(object MaterialPropertyValues) { material = ((double[])MaterialPropertyValues)?.ToArray(); return true; }
    }

    public interface IDragOperator
    {
        bool AddComponent(IComponent2 Component, bool Insert);
        bool CollisionDetection(object Components, bool Highlight, bool StopAtCollision);
        bool CollisionDetectionEnabled { get; set; }
        bool DynamicClearanceEnabled { get; set; }
        int TransformType { get; set; }
        int DragMode { get; set; }
        bool BeginDrag();
        bool SetDragPoint(object Point);
        bool DragAsUI(MathTransform Xform);
        bool EndDrag();
    }

    /// <summary>
    /// The assembly's drag operator (one per assembly). DragAsUI applies the transform (in
    /// assembly space) after the current placement of each added component and its
    /// sub-components; with collision detection enabled it then raises InterferenceNotify with
    /// the target components whose placed boxes overlap a moved one. EndDrag raises
    /// ComponentMoveNotify2 when something moved and forgets the components.
    /// </summary>
    public class DragOperator : IDragOperator
    {
        readonly AssemblyDoc asm;
        readonly List<Component2> comps = new List<Component2>();
        object[] targets;
        bool dragging, moved;

        internal DragOperator(AssemblyDoc a) { asm = a; }

        public bool CollisionDetectionEnabled { get; set; }
        public bool DynamicClearanceEnabled { get; set; }
        public int TransformType { get; set; }
        public int DragMode { get; set; }
        public object DragPoint { get; private set; }

        public bool AddComponent(IComponent2 Component, bool Insert)
        {
            if (!(Component is Component2 c)) return false;
            if (!comps.Contains(c)) comps.Add(c);
            return true;
        }

        public bool CollisionDetection(object Components, bool Highlight, bool StopAtCollision)
        {
            targets = Components as object[];
            return true;
        }

        public bool BeginDrag() { dragging = comps.Count > 0; return dragging; }
        public bool SetDragPoint(object Point) { DragPoint = Point; return true; }

        public bool DragAsUI(MathTransform Xform)
        {
            if (!dragging || Xform == null) return false;
            var movedParts = comps.SelectMany(c => c.SelfAndDescendants()).Distinct().ToList();
            foreach (var c in movedParts) c.Xform = Xform.After(c.Xform);
            moved = true;
            if (CollisionDetectionEnabled)
            {
                var others = (targets ?? (object[])asm.GetComponents(false)).OfType<Component2>()
                    .SelectMany(c => c.SelfAndDescendants()).Distinct().Where(c => !movedParts.Contains(c)).ToList();
                var hits = new List<object>();
                foreach (var m in movedParts)
                {
                    var mb = m.PlacedBox();
                    if (mb == null) continue;
                    foreach (var o in others)
                        if (!hits.Contains(o) && Overlap(mb, o.PlacedBox())) hits.Add(o);
                }
                if (hits.Count > 0) asm.RaiseInterference(hits.ToArray());
            }
            return true;
        }

        public bool EndDrag()
        {
            if (moved) asm.RaiseComponentMove(comps.Cast<object>().ToArray());
            comps.Clear(); dragging = false; moved = false;
            return true;
        }

        static bool Overlap(double[] a, double[] b) =>
            b != null && a[0] < b[3] && b[0] < a[3] && a[1] < b[4] && b[1] < a[4] && a[2] < b[5] && b[2] < a[5];
    }
}
