/*
 * Slider task that sets the view's explode amount from the slider value after switching the side
 * panel to the model tab's feature tree. ElaborateInput passes each value straight to Explode, and
 * the task is offered only when the active document is an assembly.
 */
using Syverio;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace TorveRa.Tasks
{
    class Explosion : IMDSK_SLIDERTASK
    {
        int _id;

        public Explosion(int usrid) {UserID = usrid; }

        public int UserID { get => _id; set => _id = value; }
        public SyverioTIMStatus Status { get; set; }
        public void ElaborateInput(double input) { Explode(input); }

        public void Explode(double explosion)
        {
            ModelDoc2 swdoc = DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2;
            ModelViewManager modelViewManager = swdoc.ModelViewManager;
            modelViewManager.ActivateModelTab();
            modelViewManager.ActiveFeatureManagerTabIndex = modelViewManager.GetFeatureManagerTreeTabIndex(); 

            DRAMENIX_Application.AppInstance.syveriolink.ExplodeView(explosion);
        }

        public bool PreconditionsMet()
        {
            ModelDoc2 swdoc = DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2;

            return swdoc is IAssemblyDoc;
        }

    }
}
