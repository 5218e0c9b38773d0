/*
 * Wraps one model view for a document handler, keeping the add-in, the application and the parent
 * handler; its attach, detach and notification methods do no work and return fixed values.
 */
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace TorveRa
{
   public class DocView
    {
       ISldWorks iSwApp;
       SwAddin userAddin;
       ModelView mView;
       DocumentEventHandler parent;

       public DocView(SwAddin addin, IModelView mv, DocumentEventHandler doc)
       {
           userAddin = addin;
           mView = (ModelView)mv;
           iSwApp = userAddin.SwApp;
           parent = doc;


       }
       /// <summary>
       /// The view's handlers only return 0, so nothing is subscribed.
       /// </summary>
       public bool AttachEventHandlers()
       {
           return true;
       }

       public bool DetachEventHandlers()
       {
           return true;
       }

       /// <summary>
       /// Returns 0 whether or not destroyType is a full destroy, since both paths end the same
       /// way.
       /// </summary>
       public int OnDestroy(int destroyType)
       {
           if (destroyType != (int)swDestroyNotifyType_e.swDestroyNotifyDestroy)
           {
               return 0;
           }

           return 0;
       }
       public int OnRepaint(int repaintType)
       {
           return 0;
       }
    }
}
