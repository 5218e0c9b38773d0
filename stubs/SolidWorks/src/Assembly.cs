// Stand-in for the SolidWorks assembly, part and drawing document interop objects and their document events (raised when a change is made through the stand-in).
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks
{
    public delegate int DAssemblyDocEvents_ActiveConfigChangeNotifyEventHandler();
    public delegate int DAssemblyDocEvents_ActiveConfigChangePostNotifyEventHandler();
    public delegate int DAssemblyDocEvents_AddItemNotifyEventHandler(int entityType, string itemName);
    public delegate int DAssemblyDocEvents_DeleteItemNotifyEventHandler(int entityType, string itemName);
    public delegate int DAssemblyDocEvents_RenameItemNotifyEventHandler(int entityType, string oldName, string newName);
    public delegate int DAssemblyDocEvents_BodyVisibleChangeNotifyEventHandler();
    public delegate int DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler(object swObject);
    public delegate int DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler(object swObject);
    public delegate int DAssemblyDocEvents_ComponentMoveNotify2EventHandler(ref object components);
    public delegate int DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler(object componentModel, string CompName, short oldCompState, short newCompState);
    public delegate int DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler(object componentModel, short oldCompState, short newCompState);
    public delegate int DAssemblyDocEvents_DestroyNotify2EventHandler(int destroyType);
    public delegate int DAssemblyDocEvents_InterferenceNotifyEventHandler(ref object pComponent, ref object pFace);
    public delegate int DAssemblyDocEvents_NewSelectionNotifyEventHandler();

    public delegate int DPartDocEvents_BodyVisibleChangeNotifyEventHandler();
    public delegate int DPartDocEvents_DestroyNotify2EventHandler(int destroyType);
    public delegate int DPartDocEvents_NewSelectionNotifyEventHandler();
    public delegate int DPartDocEvents_SketchSolveNotifyEventHandler(string featureName);
    public delegate int DPartDocEvents_RegenPostNotify2EventHandler(object stopFeature);

    public delegate int DDrawingDocEvents_DestroyNotifyEventHandler();

    public interface IAssemblyDoc
    {
        DragOperator GetDragOperator();
        object GetComponents(bool ToplevelOnly);
        Component2 GetComponentByName(string CompName);
    }

    /// <summary>
    /// An assembly: the active configuration's root component holds the components. Builder:
    /// AddComponent / AddSubAssembly (raise AddItemNotify), DeleteComponent (DeleteItemNotify);
    /// component changes, ShowConfiguration2, SelectByID2 and closing raise the other events.
    /// Component names (Name2) must be unique in the assembly.
    /// </summary>
    public class AssemblyDoc : ModelDoc2, IAssemblyDoc
    {
        DragOperator dragger;

        public AssemblyDoc(string title, int lengthUnit = (int)swLengthUnit_e.swMM)
            : base(title, (int)swDocumentTypes_e.swDocASSEMBLY, lengthUnit)
        {
            ConfigurationManager.ActiveConfiguration.Root = new Component2(this, null, "", this, null);
        }

        internal Component2 Root => ConfigurationManager.ActiveConfiguration.Root;

        public event DAssemblyDocEvents_ActiveConfigChangeNotifyEventHandler ActiveConfigChangeNotify;
        public event DAssemblyDocEvents_ActiveConfigChangePostNotifyEventHandler ActiveConfigChangePostNotify;
        public event DAssemblyDocEvents_AddItemNotifyEventHandler AddItemNotify;
        public event DAssemblyDocEvents_DeleteItemNotifyEventHandler DeleteItemNotify;
        public event DAssemblyDocEvents_RenameItemNotifyEventHandler RenameItemNotify;
        public event DAssemblyDocEvents_BodyVisibleChangeNotifyEventHandler BodyVisibleChangeNotify;
        public event DAssemblyDocEvents_ComponentDisplayStateChangeNotifyEventHandler ComponentDisplayStateChangeNotify;
        public event DAssemblyDocEvents_ComponentVisualPropertiesChangeNotifyEventHandler ComponentVisualPropertiesChangeNotify;
        public event DAssemblyDocEvents_ComponentMoveNotify2EventHandler ComponentMoveNotify2;
        public event DAssemblyDocEvents_ComponentStateChangeNotify2EventHandler ComponentStateChangeNotify2;
        public event DAssemblyDocEvents_ComponentStateChangeNotifyEventHandler ComponentStateChangeNotify;
        public event DAssemblyDocEvents_DestroyNotify2EventHandler DestroyNotify2;
        public event DAssemblyDocEvents_InterferenceNotifyEventHandler InterferenceNotify;
        public event DAssemblyDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;

        /// <summary>Builder: adds a component of <paramref name="model"/> (a PartDoc, or an AssemblyDoc for a sub-assembly)
        /// under <paramref name="parent"/> (the root when null), placed in assembly space, with optional
        /// component colour (r, g, b); raises AddItemNotify.</summary>
        public Component2 AddComponent(string name, ModelDoc2 model, MathTransform placement = null, Component2 parent = null, double[] rgb = null)
        {
            parent = parent ?? Root;
            var c = new Component2(this, parent, name, model, placement);
            if (rgb != null) c.Xmaterial(Appearance.Rgb(rgb[0], rgb[1], rgb[2]));
            parent.Children.Add(c);
            if (model is PartDoc p && !p.UsedBy.Contains(this)) p.UsedBy.Add(this);
            AddItemNotify?.Invoke((int)swNotifyEntityType_e.swNotifyComponent, name);
            return c;
        }

        /// <summary>Builder: adds an (empty) sub-assembly component; add its components with AddComponent(..., parent: it).</summary>
        public Component2 AddSubAssembly(string name, MathTransform placement = null, Component2 parent = null) =>
            AddComponent(name, new AssemblyDoc(name, LengthUnit), placement, parent);

        /// <summary>Builder: removes the component (and what it holds); raises DeleteItemNotify.</summary>
        public bool DeleteComponent(Component2 component)
        {
            if (component?.Parent == null || !component.Parent.Children.Remove(component)) return false;
            component.Parent = null;
            ISelectionManager.Selected.RemoveAll(o => o == component);
            DeleteItemNotify?.Invoke((int)swNotifyEntityType_e.swNotifyComponent, component.Name2);
            return true;
        }

        IEnumerable<Component2> All() => Root.SelfAndDescendants().Skip(1);

        public Component2 GetComponentByName(string CompName) => All().FirstOrDefault(c => c.Name2 == CompName);

        public object GetComponents(bool ToplevelOnly) =>
            (ToplevelOnly ? Root.Children : All()).Cast<object>().ToArray();

        public DragOperator GetDragOperator() => dragger ?? (dragger = new DragOperator(this));

        internal override bool SelectAt(string name, double x, double y, double z, bool append)
        {
            Component2 hit;
            if (!string.IsNullOrEmpty(name)) hit = GetComponentByName(name);
            else hit = All().Where(c => !c.IsSuppressed())
                    .Select(c => (c, b: c.PlacedBox()))
                    .Where(t => t.b != null && t.b[0] <= x && x <= t.b[3] && t.b[1] <= y && y <= t.b[4] && t.b[2] <= z && z <= t.b[5])
                    .OrderBy(t => (t.b[3] - t.b[0]) * (t.b[4] - t.b[1]) * (t.b[5] - t.b[2]))
                    .Select(t => t.c).FirstOrDefault();
            var sel = ISelectionManager.Selected;
            if (!append) sel.Clear();
            if (hit == null) return false;
            if (!sel.Contains(hit)) sel.Add(hit);
            OnNewSelection();
            return true;
        }

        internal override void OnNewSelection() => NewSelectionNotify?.Invoke();
        internal override void OnConfigChange(bool pre)
        {
            if (pre) ActiveConfigChangeNotify?.Invoke(); else ActiveConfigChangePostNotify?.Invoke();
        }
        /// <summary>
        /// Only swDestroyNotifyDestroy is passed here, never swDestroyNotifyHidden, which
        /// SolidWorks also sends through DestroyNotify2.
        /// </summary>
        internal override void OnDestroy() => DestroyNotify2?.Invoke((int)swDestroyNotifyType_e.swDestroyNotifyDestroy);

        internal void RaiseRenameItem(string o, string n) => RenameItemNotify?.Invoke((int)swNotifyEntityType_e.swNotifyComponent, o, n);
        internal void RaiseDisplayStateChange(Component2 c) => ComponentDisplayStateChangeNotify?.Invoke(c);
        internal void RaiseVisualPropertiesChange(Component2 c) => ComponentVisualPropertiesChangeNotify?.Invoke(c);
        internal void RaiseBodyVisibleChange() => BodyVisibleChangeNotify?.Invoke();
        internal void RaiseComponentMove(object[] comps) { object o = comps; ComponentMoveNotify2?.Invoke(ref o); }
        /// <summary>
        /// The faces argument is always an empty array here, while SolidWorks passes the
        /// interfering faces along with the components.
        /// </summary>
        internal void RaiseInterference(object[] comps) { object c = comps, f = new object[0]; InterferenceNotify?.Invoke(ref c, ref f); }
        internal void RaiseStateChange(Component2 c, short oldState, short newState)
        {
            var model = c.GetModelDoc();
            ComponentStateChangeNotify2?.Invoke(model, c.Name2, oldState, newState);
            ComponentStateChangeNotify?.Invoke(model, oldState, newState);
        }
    }

    public interface IPartDoc
    {
        object MaterialPropertyValues { get; set; }
        object GetBodies2(int BodyType, bool BVisibleOnly);
    }

    /// <summary>A part: bodies of tessellated faces and a part-level colour. Builder: Box, AddBody, SolveSketch.</summary>
    public class PartDoc : ModelDoc2, IPartDoc
    {
        internal readonly List<Body2> Bodies = new List<Body2>();
        internal readonly List<AssemblyDoc> UsedBy = new List<AssemblyDoc>();
        double[] material = Appearance.Unset();

        public PartDoc(string title, int lengthUnit = (int)swLengthUnit_e.swMM)
            : base(title, (int)swDocumentTypes_e.swDocPART, lengthUnit) { }

        public event DPartDocEvents_BodyVisibleChangeNotifyEventHandler BodyVisibleChangeNotify;
        public event DPartDocEvents_DestroyNotify2EventHandler DestroyNotify2;
        public event DPartDocEvents_NewSelectionNotifyEventHandler NewSelectionNotify;
        public event DPartDocEvents_SketchSolveNotifyEventHandler SketchSolveNotify;
        public event DPartDocEvents_RegenPostNotify2EventHandler RegenPostNotify2;

        public object MaterialPropertyValues { get => material?.ToArray(); set => material = ((double[])value)?.ToArray(); }

        /// <summary>
        /// BodyType is ignored here, so every body, or every visible one, comes back whatever type
        /// is asked for; SolidWorks returns only bodies of the requested swBodyType_e kind.
        /// </summary>
        public object GetBodies2(int BodyType, bool BVisibleOnly) =>
            Bodies.Where(b => !BVisibleOnly || b.Visible).Cast<object>().ToArray();

        /// <summary>Builder: adds a body to the part.</summary>
        public Body2 AddBody(Body2 body) { body.Part = this; Bodies.Add(body); return body; }

        /// <summary>Builder: a box part centred on its origin (sizes in metres): one body of 6 faces, 2 triangles each,
        /// all made by one feature; optional body colour (r, g, b).</summary>
        public static PartDoc Box(string title, double dx, double dy, double dz, double[] rgb = null)
        {
            var part = new PartDoc(title);
            var feature = new Feature("Boss-Extrude1");
            var h = new[] { dx / 2, dy / 2, dz / 2 };
            var faces = new List<Face2>();
            for (int a = 0; a < 3; a++)
                for (int s = 1; s >= -1; s -= 2)
                {
                    int u = (a + 1) % 3, v = (a + 2) % 3;
                    if (s < 0) { int t = u; u = v; v = t; }
                    float[] P(int i, int j) { var p = new float[3]; p[a] = (float)(s * h[a]); p[u] = (float)(i * h[u]); p[v] = (float)(j * h[v]); return p; }
                    var tris = new[] { P(-1, -1), P(1, -1), P(1, 1), P(-1, -1), P(1, 1), P(-1, 1) }.SelectMany(p => p).ToArray();
                    var n = new float[3]; n[a] = s;
                    faces.Add(new Face2(tris, Enumerable.Repeat(n, 6).SelectMany(p => p).ToArray(), feature));
                }
            var body = part.AddBody(new Body2(faces.ToArray()));
            if (rgb != null) body.MaterialPropertyValues2 = Appearance.Rgb(rgb[0], rgb[1], rgb[2]);
            return part;
        }

        /// <summary>Builder: a sketch of the part was solved; raises SketchSolveNotify.</summary>
        public void SolveSketch(string featureName) => SketchSolveNotify?.Invoke(featureName);

        internal void RaiseBodyVisibleChange()
        {
            BodyVisibleChangeNotify?.Invoke();
            foreach (var a in UsedBy.ToList()) a.RaiseBodyVisibleChange();
        }

        internal override void OnNewSelection() => NewSelectionNotify?.Invoke();
        internal override void OnRebuild() => RegenPostNotify2?.Invoke(null);
        internal override void OnDestroy() => DestroyNotify2?.Invoke((int)swDestroyNotifyType_e.swDestroyNotifyDestroy);
    }

    /// <summary>A drawing, as a plain document.</summary>
    public class DrawingDoc : ModelDoc2
    {
        public DrawingDoc(string title, int lengthUnit = (int)swLengthUnit_e.swMM)
            : base(title, (int)swDocumentTypes_e.swDocDRAWING, lengthUnit) { }

        public event DDrawingDocEvents_DestroyNotifyEventHandler DestroyNotify;

        internal override void OnDestroy() => DestroyNotify?.Invoke();
    }
}
