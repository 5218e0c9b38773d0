/*
 * Connects the Syverio viewer session to a SolidWorks instance. ConnectToSW records the
 * application, adds menu commands and attaches application events plus one DocumentEventHandler
 * per open document, kept in openDocs by document; DisconnectFromSW closes the session, detaches
 * those events and stops the usage SDK. The public forwarding methods pass calls on to the session
 * found by scanning the open forms, so no session reference is stored and each call does nothing
 * when none is open. StartSession gathers licence messages through callbacks before opening a
 * SyverioApp window.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swpublished;
using Syverio;

namespace TorveRa
{
    /// <summary>
    /// The class the host loads: registers one command per SyverioMode and one for Tools, attaches
    /// the document handlers, starts and stops the usage SDK, and starts a session only after a
    /// successful licence check. Document events reach the running session through it.
    /// </summary>
    public class SwAddin : ISwAddin
    {
        #region Class Level Variables

        ISldWorks iSwApp;
        /// <summary>
        /// The same application object as iSwApp, cast to the class type whose events are
        /// subscribed.
        /// </summary>
        SldWorks SwEventPtr;
        int addinID;
        /// <summary>
        /// Maps each ModelDoc2 to its DocumentEventHandler; AttachModelDocEventHandler keeps it to
        /// one entry per document.
        /// </summary>
        Hashtable openDocs = new Hashtable();

        public ISldWorks SwApp { get { return iSwApp; } }
        public Hashtable OpenDocs { get { return openDocs; } }

        // Whether the last licence check succeeded; the Tools window shows it.
        bool licensed;

        /// <summary>
        /// The running session is the open SyverioApp window, or null when none is open. Mono keeps
        /// a window closed during its own Load in OpenForms, disposed, so disposed ones are skipped.
        /// </summary>
        SyverioApp Session { get { return Application.OpenForms.OfType<SyverioApp>().FirstOrDefault(f => !f.IsDisposed); } }

        #endregion

        #region ISwAddin Implementation

        public bool ConnectToSW(object ThisSW, int cookie)
        {
            iSwApp = (ISldWorks)ThisSW;
            addinID = cookie;
            SwEventPtr = (SldWorks)iSwApp;

            AddCommands();
            AttachEventHandlers();
            RevulyticsHelper.Start();
            return true;
        }

        public bool DisconnectFromSW()
        {
            // The session closes first, then events are detached and the SDK stopped; iSwApp is
            // cleared last.
            Clear();
            DetachEventHandlers();
            RevulyticsHelper.Stop();
            iSwApp = null;
            return true;
        }

        #endregion

        #region Commands

        void AddCommands()
        {
            foreach (SyverioMode mode in Enum.GetValues(typeof(SyverioMode)))
            {
                // The callback name is Start plus the mode name and must match one of the public
                // Start methods: singleuser gives menu Syverio singleuser@Syverio and callback
                // Startsingleuser. A new SyverioMode value needs its own method.
                iSwApp.AddMenuItem4((int)swDocumentTypes_e.swDocASSEMBLY, addinID, "Syverio " + mode + "@Syverio", -1, "Start" + mode, "", "Start a " + mode + " session", "");
            }
            iSwApp.AddMenuItem4((int)swDocumentTypes_e.swDocASSEMBLY, addinID, "Tools@Syverio", -1, "ShowTools", "", "Syverio tools", "");
        }

        public void Startsingleuser() { StartSession(SyverioMode.singleuser); }
        public void Startmultiuser() { StartSession(SyverioMode.multiuser); }
        public void Startunreal() { StartSession(SyverioMode.unreal); }

        public void ShowTools()
        {
            RevulyticsHelper.TextEvent("command", "Tools", "");
            var tools = new frmTools();
            tools.EmailAddress = Licensing.GetUserEmail();
            // Shows the result of the last StartSession check; before any check licensed is false,
            // so the status is Inactive.
            tools.SubscriptionStatus = licensed ? frmTools.ESubscriptionStatus.Active : frmTools.ESubscriptionStatus.Inactive;
            tools.Show();
        }

        /// <summary>
        /// One session at a time; the licence decides whether it starts.
        /// </summary>
        void StartSession(SyverioMode mode)
        {
            RevulyticsHelper.TextEvent("command", "Start", mode.ToString());
            // With a session open the command returns before any licence check, so licensed keeps
            // its last value.
            if (Session != null)
            {
                return;
            }

            // Licence messages are collected through the callback and shown only when the check
            // fails.
            string allMessages = "";
            (var result, var features) = Licensing.CheckLicense(
                () => LicensingUI.GetLoginInfo((System.Windows.Window)null),
                requests => LicensingUI.GetLicenseRequestInfo(requests),
                msg => allMessages += msg + Environment.NewLine);
            licensed = LicenseUtils.Success(result);
            if (!licensed)
            {
                MessageBox.Show(allMessages, "Syverio", MessageBoxButtons.OK);
                return;
            }

            // The window gets the features granted by the check and the chosen mode; once shown it
            // is the Session the forwarding methods find.
            new SyverioApp(iSwApp, features, mode).Show();
        }

        #endregion

        #region Event Methods

        bool AttachEventHandlers()
        {
            SwEventPtr.ActiveModelDocChangeNotify += OnModelChange;
            SwEventPtr.DocumentLoadNotify2 += OnDocLoad;
            SwEventPtr.FileNewNotify2 += OnFileNew;
            SwEventPtr.FileOpenPostNotify += OnFileOpenPost;
            // Documents already open when the add-in connects get their handlers here.
            AttachEventsToAllDocuments();
            return true;
        }

        bool DetachEventHandlers()
        {
            SwEventPtr.ActiveModelDocChangeNotify -= OnModelChange;
            SwEventPtr.DocumentLoadNotify2 -= OnDocLoad;
            SwEventPtr.FileNewNotify2 -= OnFileNew;
            SwEventPtr.FileOpenPostNotify -= OnFileOpenPost;

            // Each handler removes itself from openDocs, so the keys are copied first.
            object[] docs = new object[openDocs.Count];
            openDocs.Keys.CopyTo(docs, 0);
            foreach (ModelDoc2 doc in docs)
            {
                ((DocumentEventHandler)openDocs[doc]).DetachEventHandlers();
            }
            return true;
        }

        void AttachEventsToAllDocuments()
        {
            // Walks the document chain from GetFirstDocument through GetNext, skipping documents
            // that already have a handler.
            ModelDoc2 modDoc = (ModelDoc2)iSwApp.GetFirstDocument();
            while (modDoc != null)
            {
                if (!openDocs.Contains(modDoc))
                {
                    AttachModelDocEventHandler(modDoc);
                }
                modDoc = (ModelDoc2)modDoc.GetNext();
            }
        }

        public bool AttachModelDocEventHandler(ModelDoc2 modDoc)
        {
            // Null and already-handled documents return false, so the several events that call
            // this never attach twice.
            if (modDoc == null || openDocs.Contains(modDoc))
            {
                return false;
            }

            DocumentEventHandler docHandler;
            switch ((swDocumentTypes_e)modDoc.GetType())
            {
                case swDocumentTypes_e.swDocPART:
                    docHandler = new PartEventHandler(modDoc, this);
                    break;
                case swDocumentTypes_e.swDocASSEMBLY:
                    docHandler = new AssemblyEventHandler(modDoc, this);
                    break;
                case swDocumentTypes_e.swDocDRAWING:
                    docHandler = new DrawingEventHandler(modDoc, this);
                    break;
                // Other document types get no handler and no openDocs entry, so every later scan
                // tries them again and gets false.
                default:
                    return false;
            }
            // Attached before being recorded; if AttachEventHandlers throws, the document stays
            // out of openDocs.
            docHandler.AttachEventHandlers();
            openDocs.Add(modDoc, docHandler);
            return true;
        }

        /// <summary>
        /// A change of the active document ends the session, which shows only the document that
        /// was active when it started.
        /// </summary>
        int OnModelChange()
        {
            // A null ActiveDoc just returns false here; the session is told of the change either
            // way.
            AttachModelDocEventHandler((ModelDoc2)iSwApp.ActiveDoc);
            Session?.OnModelChange();
            return 0;
        }

        int OnDocLoad(string docTitle, string docPath)
        {
            // Rescans the whole document chain rather than using the title or path given.
            AttachEventsToAllDocuments();
            return 0;
        }

        int OnFileNew(object newDoc, int docType, string templateName)
        {
            AttachModelDocEventHandler((ModelDoc2)newDoc);
            return 0;
        }

        int OnFileOpenPost(string fileName)
        {
            AttachEventsToAllDocuments();
            return 0;
        }

        #endregion

        #region Session Forwarding

        /// <summary>
        /// Each forwarder does nothing when no session is open.
        /// </summary>
        public void AssemblyOnActiveConfigChange() { Session?.AssemblyOnActiveConfigChange(); }
        public void AssemblyOnActiveConfigChangePost() { Session?.AssemblyOnActiveConfigChangePost(); }
        public void AssemblyOnAddItem(swNotifyEntityType_e itemType, string itemName) { Session?.AssemblyOnAddItem(itemType, itemName); }
        public void AssemblyOnDeleteItem(swNotifyEntityType_e itemType, string itemName) { Session?.AssemblyOnDeleteItem(itemType, itemName); }
        public void AssemblyOnRenameItem(string oldName, string newName) { Session?.AssemblyOnRenameItem(oldName, newName); }
        public void AssemblyOnComponentMoveNotify2(object components) { Session?.AssemblyOnComponentMoveNotify2(components); }
        public void AssemblyOnComponentVisualPropertiesChange(Component2 component, IModelDoc2 modelDoc) { Session?.AssemblyOnComponentVisualPropertiesChange(component, modelDoc); }
        /// <summary>
        /// Forwards to the session's OnComponentDisplayStateChange, whose name lacks the Assembly
        /// prefix.
        /// </summary>
        public void AssemblyOnComponentDisplayStateChange(string componentName) { Session?.OnComponentDisplayStateChange(componentName); }
        public void AssemblyOnInterferenceNotify(object pComponent) { Session?.AssemblyOnInterferenceNotify(pComponent); }
        public void OnBodyVisibleChange() { Session?.OnBodyVisibleChange(); }
        public void OnNewSelection() { Session?.OnNewSelection(); }
        public void PartOnDestroy(int destroyType) { Session?.PartOnDestroy(destroyType); }
        public void PartOnSketchSolve(string featureName) { Session?.PartOnSketchSolve(featureName); }

        /// <summary>
        /// Ends the running session; closing the form stops the viewer link.
        /// </summary>
        public void Clear()
        {
            // Does nothing when no session is open.
            Session?.Close();
        }

        #endregion
    }
}
