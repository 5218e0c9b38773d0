/*
 * Base for per-document handlers: keeps the application, the model, the add-in and a table from
 * each open model view to its DocView. Subclasses override AttachEventHandlers and
 * DetachEventHandlers and call ConnectModelViews and DisconnectModelViews from them to fill and
 * empty the table.
 */
using System;
using SolidWorks.Interop.sldworks;
using System.Collections;

namespace TorveRa
{
    public class DocumentEventHandler
    {
        #region Class Level Variables

        protected ISldWorks iSwApp;
        protected ModelDoc2 document;
        protected SwAddin userAddin;
        /// <summary>
        /// Keyed by IModelView with a DocView value; the key test in ConnectModelViews keeps one
        /// entry per view.
        /// </summary>
        protected Hashtable openModelViews;

        #endregion

        public DocumentEventHandler(ModelDoc2 modDoc, SwAddin addin)
        {
            this.document = modDoc;
            this.userAddin = addin;
            // userAddin must already be set, since the application is read from it; a null addin
            // throws here.
            this.iSwApp = userAddin.SwApp;

            openModelViews = new Hashtable();
        }

        #region Utility Functions

        public virtual bool AttachEventHandlers()
        {
            return true;
        }

        public virtual bool DetachEventHandlers()
        {
            return true;
        }

        public bool ConnectModelViews()
        {
            IModelView pModelView = (IModelView)document.GetFirstModelView();

            while (pModelView != null)
            {
                // Skips views already in the table, so calling this again after new views open
                // adds only those.
                if (!openModelViews.Contains(pModelView))
                {
                    DocView dView = new DocView(this.userAddin, pModelView, this);

                    dView.AttachEventHandlers();
                    openModelViews.Add(pModelView, dView);

                }

                // The loop ends when GetNext returns null; the method returns true even when the
                // document has no views.
                pModelView = (IModelView)pModelView.GetNext();

            }

            return true;
        }

        public bool DisconnectModelViews()
        {
            int modelViewCount = openModelViews.Count;
            // Returns false when no views are tracked, and true once any were removed.
            if (modelViewCount == 0)
            {
                return false;
            }

            // Keys are copied to an array first because removing entries from a Hashtable while
            // enumerating its Keys throws InvalidOperationException.
            object[] modelViews = new Object[modelViewCount];
            openModelViews.Keys.CopyTo(modelViews, 0);

            foreach (ModelView mView in modelViews)
            {
                DocView dView = (DocView)openModelViews[mView];
                dView.DetachEventHandlers();
                openModelViews.Remove(mView);
            }

            return true;
        }

        /// <summary>
        /// The entry is removed without calling DocView.DetachEventHandlers, and StopSyverio runs
        /// even when the view was not tracked.
        /// </summary>
        public bool DetachModelViewEventHandler(ModelView mView)
        {
            if (openModelViews.Contains(mView))
            {
                DocView dView = (DocView)openModelViews[mView];
                openModelViews.Remove(mView);
                mView = null;
            }
            SyverioApp.StopSyverio();
            return true;
        }

        #endregion
    }
}
