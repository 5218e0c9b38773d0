// Stand-in for the SolidWorks document interop objects (ModelDoc2, AssemblyDoc, PartDoc, DrawingDoc and their extension, views, selection and configurations), as a plain document model built in code.
using System;
using System.Collections.Generic;
using System.Linq;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swmotionstudy;

namespace SolidWorks.Interop.sldworks
{
    public interface IModelDoc2
    {
        string GetTitle();
        string GetPathName();
        int GetType();
        object GetNext();
        int LengthUnit { get; set; }
        object GetUnits();
        ModelDocExtension Extension { get; }
        SelectionMgr SelectionManager { get; }
        SelectionMgr ISelectionManager { get; }
        ModelViewManager ModelViewManager { get; }
        ConfigurationManager ConfigurationManager { get; }
        object GetFirstModelView();
        bool ShowConfiguration2(string ConfigurationName);
        void ClearSelection2(bool All);
        void GraphicsRedraw2();
        bool ForceRebuild3(bool TopOnly);
    }

    /// <summary>
    /// A document: title, path, length unit (swLengthUnit_e), one active configuration, model
    /// views (one to start with), a selection manager and motion studies (Extension).
    /// </summary>
    public class ModelDoc2 : IModelDoc2
    {
        readonly string title;
        readonly int docType;
        internal SldWorks App;
        internal readonly List<ModelView> Views = new List<ModelView>();

        public ModelDoc2(string title, int docType, int lengthUnit = (int)swLengthUnit_e.swMM)
        {
            this.title = title; this.docType = docType; LengthUnit = lengthUnit;
            Extension = new ModelDocExtension(this);
            ISelectionManager = new SelectionMgr();
            ConfigurationManager = new ConfigurationManager(new Configuration("Default", null));
            CreateModelView();
        }

        public string PathName { get; set; } = "";
        public string GetTitle() => title;
        public string GetPathName() => PathName;
        /// <summary>The document type (swDocumentTypes_e), as in the host.</summary>
        public new int GetType() => docType;
        /// <summary>The next document open in the application, or null.</summary>
        public object GetNext() => App?.NextDoc(this);

        public int LengthUnit { get; set; }
        /// <summary>[length unit, fraction base, fraction value, significant digits, round to fraction].</summary>
        public object GetUnits() => new[] { LengthUnit, 0, 0, 2, 0 };

        public ModelDocExtension Extension { get; }
        public SelectionMgr SelectionManager => ISelectionManager;
        public SelectionMgr ISelectionManager { get; }
        public ModelViewManager ModelViewManager { get; } = new ModelViewManager();
        public ConfigurationManager ConfigurationManager { get; }

        public object GetFirstModelView() => Views.FirstOrDefault();

        /// <summary>Builder: opens one more model view on the document.</summary>
        public ModelView CreateModelView() { var v = new ModelView(this); Views.Add(v); return v; }

        /// <summary>Makes the named configuration active (created on first use, same components); raises the configuration change events.</summary>
        public bool ShowConfiguration2(string ConfigurationName)
        {
            var cm = ConfigurationManager;
            if (cm.ActiveConfiguration.Name == ConfigurationName) return true;
            OnConfigChange(true);
            cm.ActiveConfiguration = new Configuration(ConfigurationName, cm.ActiveConfiguration.Root);
            OnConfigChange(false);
            return true;
        }

        public void ClearSelection2(bool All) => ISelectionManager.Selected.Clear();

        /// <summary>Raises RepaintNotify on every model view.</summary>
        public void GraphicsRedraw2() { foreach (var v in Views.ToList()) v.GraphicsRedraw(null); }

        /// <summary>Regenerates: a part raises RegenPostNotify2.</summary>
        public bool ForceRebuild3(bool TopOnly) { OnRebuild(); return true; }

        internal virtual bool SelectAt(string name, double x, double y, double z, bool append) => false;
        internal virtual void OnNewSelection() { }
        internal virtual void OnConfigChange(bool pre) { }
        internal virtual void OnRebuild() { }
        internal virtual void OnDestroy() { }
    }

    public class ModelDocExtension
    {
        readonly ModelDoc2 doc;
        readonly MotionStudyManager studies = new MotionStudyManager();
        internal ModelDocExtension(ModelDoc2 d) { doc = d; }

        /// <summary>
        /// In an assembly, selects the component named Name, or else the component whose placed
        /// box holds (X, Y, Z) (the smallest such box). Append false replaces the selection.
        /// Raises NewSelectionNotify when something is selected.
        /// </summary>
        public bool SelectByID2(string Name, string Type, double X, double Y, double Z, bool Append, int Mark, object Callout, int SelectOption)
            => doc.SelectAt(Name, X, Y, Z, Append);

        public object GetMotionStudyManager() => studies;
    }

    public interface ISelectionMgr
    {
        int GetSelectedObjectCount2(int Mark);
        object GetSelectedObjectsComponent4(int Index, int Mark);
    }

    public class SelectionMgr : ISelectionMgr
    {
        internal readonly List<object> Selected = new List<object>();
        public int GetSelectedObjectCount2(int Mark) => Selected.Count;
        /// <summary>Index is 1-based; gives the selected component, or null.</summary>
        public object GetSelectedObjectsComponent4(int Index, int Mark) =>
            Index >= 1 && Index <= Selected.Count ? Selected[Index - 1] as Component2 : null;
    }

    public class ModelViewManager
    {
        public void ActivateModelTab() { }
        public int ActiveFeatureManagerTabIndex { get; set; }
        public int GetFeatureManagerTreeTabIndex() => 0;
    }

    public class ConfigurationManager
    {
        internal ConfigurationManager(Configuration c) { ActiveConfiguration = c; }
        public Configuration ActiveConfiguration { get; internal set; }
    }

    public class Configuration
    {
        internal Component2 Root;
        internal Configuration(string name, Component2 root) { Name = name; Root = root; }
        public string Name { get; }
        public Component2 GetRootComponent3(bool Resolve) => Root;
    }

    public delegate int DModelViewEvents_DestroyNotify2EventHandler(int destroyType);
    public delegate int DModelViewEvents_RepaintNotifyEventHandler(int repaintType);

    public interface IModelView
    {
        object GetNext();
    }

    public class ModelView : IModelView
    {
        readonly ModelDoc2 doc;
        internal ModelView(ModelDoc2 d) { doc = d; }

        public event DModelViewEvents_DestroyNotify2EventHandler DestroyNotify2;
        public event DModelViewEvents_RepaintNotifyEventHandler RepaintNotify;

        public object GetNext()
        {
            int i = doc.Views.IndexOf(this);
            return i >= 0 && i + 1 < doc.Views.Count ? doc.Views[i + 1] : null;
        }

        /// <summary>Raises RepaintNotify(0).</summary>
        public void GraphicsRedraw(object RECT) => RepaintNotify?.Invoke(0);

        /// <summary>Builder: closes the view (removed from its document) and raises DestroyNotify2.</summary>
        public void Destroy(int destroyType = (int)swDestroyNotifyType_e.swDestroyNotifyDestroy)
        {
            doc.Views.Remove(this);
            DestroyNotify2?.Invoke(destroyType);
        }
    }

    public class TableAnnotation { }

    public class Action { }
}
