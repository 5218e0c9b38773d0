// Stand-in for the SolidWorks application interop object (ISldWorks / SldWorks): open documents, the active one, application events, and add-in loading with the menu commands an add-in registers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;

namespace SolidWorks.Interop.sldworks
{
    public delegate int DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler();
    public delegate int DSldWorksEvents_DocumentLoadNotify2EventHandler(string docTitle, string docPath);
    public delegate int DSldWorksEvents_FileNewNotify2EventHandler(object newDoc, int docType, string templateName);
    public delegate int DSldWorksEvents_FileOpenPostNotifyEventHandler(string fileName);

    public interface ISldWorks
    {
        ModelDoc2 IActiveDoc2 { get; }
        object ActiveDoc { get; }
        bool UserControl { get; set; }
        bool Visible { get; set; }
        object GetMathUtility();
        object GetFirstDocument();
        void CloseDoc(string Name);
        int AddMenuItem4(int DocumentType, int Cookie, string MenuItem, int Position, string CallbackFunction, string UpdateCallbackFunction, string HintString, string BitmapFilePath);
        event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;
        event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;
        event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
        event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;
    }

    /// <summary>A menu command an add-in registered with AddMenuItem4.</summary>
    public class AddinCommand
    {
        public int DocumentType, Cookie, Position;
        public string MenuItem, CallbackFunction, UpdateCallbackFunction, HintString;
    }

    /// <summary>
    /// The application. Builder: NewAssembly/NewPart/NewDrawing (FileNewNotify2), OpenDoc
    /// (DocumentLoadNotify2, FileOpenPostNotify), ActivateDoc, CloseDoc (the document's destroy
    /// events); each change of the active document raises ActiveModelDocChangeNotify.
    /// Add-ins: LoadAddIn calls ConnectToSW(this, cookie), UnloadAddIn calls DisconnectFromSW;
    /// AddMenuItem4 registers a command; RunCommand(callback) runs it as a click would.
    /// </summary>
    public class SldWorks : ISldWorks
    {
        readonly List<ModelDoc2> docs = new List<ModelDoc2>();
        readonly List<AddinCommand> commands = new List<AddinCommand>();
        readonly MathUtility math = new MathUtility();
        ModelDoc2 active;
        int nextCookie = 1;

        public event DSldWorksEvents_ActiveModelDocChangeNotifyEventHandler ActiveModelDocChangeNotify;
        public event DSldWorksEvents_DocumentLoadNotify2EventHandler DocumentLoadNotify2;
        public event DSldWorksEvents_FileNewNotify2EventHandler FileNewNotify2;
        public event DSldWorksEvents_FileOpenPostNotifyEventHandler FileOpenPostNotify;

        public ModelDoc2 IActiveDoc2 => active;
        public object ActiveDoc => active;
        public bool UserControl { get; set; }
        public bool Visible { get; set; }
        public object GetMathUtility() => math;
        public object GetFirstDocument() => docs.FirstOrDefault();
        internal ModelDoc2 NextDoc(ModelDoc2 d) { int i = docs.IndexOf(d); return i >= 0 && i + 1 < docs.Count ? docs[i + 1] : null; }

        /// <summary>The open documents, oldest first.</summary>
        public IReadOnlyList<ModelDoc2> Documents => docs;

        public AssemblyDoc NewAssembly(string title, int lengthUnit = (int)swLengthUnit_e.swMM) => New(new AssemblyDoc(title, lengthUnit));
        public PartDoc NewPart(string title, int lengthUnit = (int)swLengthUnit_e.swMM) => New(new PartDoc(title, lengthUnit));
        public DrawingDoc NewDrawing(string title) => New(new DrawingDoc(title));

        T New<T>(T doc) where T : ModelDoc2
        {
            Add(doc);
            FileNewNotify2?.Invoke(doc, doc.GetType(), "");
            ActivateDoc(doc);
            return doc;
        }

        /// <summary>Builder: opens a document built in code and makes it active.</summary>
        public void OpenDoc(ModelDoc2 doc)
        {
            Add(doc);
            DocumentLoadNotify2?.Invoke(doc.GetTitle(), doc.GetPathName());
            FileOpenPostNotify?.Invoke(doc.GetPathName() != "" ? doc.GetPathName() : doc.GetTitle());
            ActivateDoc(doc);
        }

        void Add(ModelDoc2 doc)
        {
            if (docs.Contains(doc)) return;
            docs.Add(doc);
            doc.App = this;
        }

        /// <summary>Builder: makes an open document the active one.</summary>
        public void ActivateDoc(ModelDoc2 doc)
        {
            if (doc != null && !docs.Contains(doc)) Add(doc);
            if (active == doc) return;
            active = doc;
            ActiveModelDocChangeNotify?.Invoke();
        }

        /// <summary>Closes the document with that title.</summary>
        public void CloseDoc(string Name) => CloseDoc(docs.FirstOrDefault(d => d.GetTitle() == Name));

        /// <summary>Closes the document (also one only loaded as a component's model): its views raise
        /// DestroyNotify2, then the document its destroy event; if it was active, the last other open
        /// document (or none) becomes active.</summary>
        public void CloseDoc(ModelDoc2 doc)
        {
            if (doc == null) return;
            docs.Remove(doc);
            foreach (var v in doc.Views.ToList()) v.Destroy();
            doc.OnDestroy();
            doc.App = null;
            if (active == doc) ActivateDoc(docs.LastOrDefault());
        }

        // ---- add-ins ----

        public ISwAddin LoadedAddIn { get; private set; }
        public int AddInCookie { get; private set; }
        /// <summary>The commands registered so far.</summary>
        public IReadOnlyList<AddinCommand> Commands => commands;

        /// <summary>Loads the add-in: calls ConnectToSW(this, cookie) and returns its result.</summary>
        public bool LoadAddIn(ISwAddin addin)
        {
            LoadedAddIn = addin;
            AddInCookie = nextCookie++;
            return addin.ConnectToSW(this, AddInCookie);
        }

        /// <summary>Unloads the add-in: calls DisconnectFromSW, then drops the commands registered with its cookie; returns DisconnectFromSW's result.</summary>
        public bool UnloadAddIn()
        {
            if (LoadedAddIn == null) return false;
            var ok = LoadedAddIn.DisconnectFromSW();
            commands.RemoveAll(c => c.Cookie == AddInCookie);
            LoadedAddIn = null;
            return ok;
        }

        /// <summary>Registers a menu command: MenuItem as "Item@Menu", CallbackFunction and UpdateCallbackFunction
        /// the names of public parameterless methods of the add-in. Returns the command's position.</summary>
        public int AddMenuItem4(int DocumentType, int Cookie, string MenuItem, int Position, string CallbackFunction, string UpdateCallbackFunction, string HintString, string BitmapFilePath)
        {
            commands.Add(new AddinCommand
            {
                DocumentType = DocumentType, Cookie = Cookie, MenuItem = MenuItem, Position = Position,
                CallbackFunction = CallbackFunction, UpdateCallbackFunction = UpdateCallbackFunction, HintString = HintString
            });
            return commands.Count - 1;
        }

        /// <summary>
        /// Runs the registered command with that callback name as a click would: false when no
        /// add-in is loaded, no such command is registered, or its update callback reports it
        /// disabled (an int with bit 0 clear, as the host reads it: 0 or 2 disabled, 1 or 3 enabled);
        /// otherwise invokes the callback method and returns true.
        /// </summary>
        public bool RunCommand(string callbackName)
        {
            var cmd = commands.FirstOrDefault(c => c.CallbackFunction == callbackName);
            if (LoadedAddIn == null || cmd == null) return false;
            if (!string.IsNullOrEmpty(cmd.UpdateCallbackFunction)
                && Invoke(cmd.UpdateCallbackFunction) is int state && (state & 1) == 0) return false;
            Invoke(callbackName);
            return true;
        }

        object Invoke(string method)
        {
            var m = LoadedAddIn.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null)
                ?? throw new MissingMethodException(LoadedAddIn.GetType().Name, method);
            try { return m.Invoke(LoadedAddIn, null); }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }
    }
}
