/*
 * Tracks a drawing document by subscribing only to its destroy event and connecting its views; on
 * destroy it unsubscribes, disconnects the views and removes the document from the add-in's
 * OpenDocs. OnNewSelection is not subscribed and returns 0.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace TorveRa
{
    public class DrawingEventHandler : DocumentEventHandler
    {
        DrawingDoc doc;

        public DrawingEventHandler(ModelDoc2 modDoc, SwAddin addin)
            : base(modDoc, addin)
        {
           
            // The cast fails for a model that is not a drawing.
            doc = (DrawingDoc)document;
        }

        public override bool AttachEventHandlers()
        {
            doc.DestroyNotify += OnDestroy;
            ConnectModelViews();
            return true;
        }

        /// <summary>
        /// Also forgets the document in the add-in, so a later resolve can attach it again.
        /// </summary>
        public override bool DetachEventHandlers()
        {
            doc.DestroyNotify -= OnDestroy;
            DisconnectModelViews();
            userAddin.OpenDocs.Remove(document);
            return true;
        }

        public int OnDestroy()
        {
            DetachEventHandlers(); 
            return 0;
        }
        public int OnNewSelection()
        {
            return 0;
        }
    }
}
