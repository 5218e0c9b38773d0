/*
 * Drags an assembly component with the right controller through the SolidWorks drag operator, as
 * CollisionTask does, but begins the drag lazily. ElaborateInput steps through idle, armed,
 * dragging and ending. StartTask only picks the component under the controller and records its
 * pose. Each Update first sets up the drag operator again until DragAsUI reports success, then
 * applies the controller's motion since the previous call. bDasUI carries that success flag
 * between calls, and EndTask clears it together with the component.
 */
using Syverio;
using Rhino.Geometry;
using Transform = Rhino.Geometry.Transform;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace TorveRa.Tasks
{
    class DragTask : IMDSK_TASK
    {
        /// <summary>
        /// Passed unchanged to the drag operator's TransformType and DragMode in InitializeDrag.
        /// </summary>
        const short dragTransformType = 2;
        const short dragMode = 3;

        int _id;
        SyverioTIMStatus _stat = SyverioTIMStatus.Inactive;
        /// <summary>
        /// State machine step: -1 idle, 0 armed, 1 dragging, 2 release seen with the drag still to
        /// be ended.
        /// </summary>
        int task_step = -1;
        double[] dragPointArrayPrevious;
        private Transform dragXformPrevious {get;set;}
        IComponent2 swComp;
        /// <summary>
        /// Result of the last DragAsUI call; while it is false, Update runs InitializeDrag before
        /// moving.
        /// </summary>
        bool bDasUI = false;

        public DragTask(int usrid)
        {
            UserID = usrid;
        }

        public int UserID { get => _id; set => _id =  value; }
        public SyverioTIMStatus Status
        {
            get { return _stat; }
            set
            {
                _stat = value;
                if (value == SyverioTIMStatus.Active)
                {
                    // Activating resets the explode amount to 0 and shows the model tab's feature
                    // tree before any drag starts.
                    DRAMENIX_Application.AppInstance.syveriolink.ExplodeView(0);

                    ModelDoc2 swdoc = DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2;
                    ModelViewManager modelViewManager = swdoc.ModelViewManager;
                    modelViewManager.ActivateModelTab();
                    modelViewManager.ActiveFeatureManagerTabIndex = modelViewManager.GetFeatureManagerTreeTabIndex(); 
                }
            }
        }
        public SelectionType selectiontype { get; set; }

        private int getStep()
        {
            return this.task_step;
        }

        private void setStep(int st)
        {
            this.task_step = st;
        }

        public void ElaborateInput(bool condition)
        {
            // A false condition freezes the state machine: no step runs and no transition happens.
            if (!condition) return;

            switch (this.getStep())
            {
                case -1:
                    if (this.Status == SyverioTIMStatus.Active)
                    {
                        this.setStep(0);
                    }
                    break;
                case 0:
                    if (DRAMENIX_Application.AppInstance.rightControllers[UserID].trigger_click)
                    {
                        StartTask();
                        this.setStep(1);
                    }
                    break;
                // Update runs on every call while dragging, including the call on which the
                // release is seen.
                case 1:
                    Update();
                    if (!DRAMENIX_Application.AppInstance.rightControllers[UserID].trigger_pressed)
                    {
                        this.setStep(2);
                    }
                    break;
                // EndTask runs one call after the release, and the machine returns to idle.
                case 2:
                    EndTask();
                    this.setStep(-1);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Adds swComp to the drag operator, turns on collision against every component that
        /// GetComponents(false) returns, and begins the drag at dragPointArrayPrevious. It does
        /// nothing without a component. Because it runs from Update, that point has already been
        /// set by StartTask or by the previous Update.
        /// </summary>
        void InitializeDrag()
        {
            if(swComp != null)
            {
                IAssemblyDoc swasm = (IAssemblyDoc)DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2;
                IDragOperator dragger = swasm.GetDragOperator();
                dragger.AddComponent(swComp, false);
                object comps = swasm.GetComponents(false);
                dragger.CollisionDetection(comps, true, false);
                dragger.CollisionDetectionEnabled = true;
                dragger.DynamicClearanceEnabled = false;
                dragger.TransformType = dragTransformType;
                dragger.DragMode = dragMode;
                dragger.BeginDrag();
                dragger.SetDragPoint(dragPointArrayPrevious);
            }
        }

        void StartTask()
        {
            ModelDoc2 swdoc = DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2;
            ModelDocExtension swmodelDocExt = swdoc.Extension;

            ModelViewManager modelViewManager = swdoc.ModelViewManager;
            modelViewManager.ActivateModelTab();
            modelViewManager.ActiveFeatureManagerTabIndex = modelViewManager.GetFeatureManagerTreeTabIndex(); 

            ISelectionMgr swselmgr = swdoc.SelectionManager;

            // Selects whatever lies at the controller's world position; append is false, so any
            // earlier selection is replaced.
            swmodelDocExt.SelectByID2("", "",
                DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X,
                DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y,
                DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z,
                false, 0, null, 0);

            // Component owning the first selected object, or null when nothing was hit.
            swComp = (IComponent2)swselmgr.GetSelectedObjectsComponent4(1, -1);

            // Recorded even when nothing was picked; the first Update measures its delta from this
            // grab pose.
            dragPointArrayPrevious = new double[] { DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X, DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y, DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z };
            dragXformPrevious = DRAMENIX_Application.AppInstance.rightControllers[UserID].CadXform;
        }

        void Update()
        {
            // bDasUI is false on the first call after StartTask, so the drag begins here; after
            // any DragAsUI call that returns false, the setup runs again on the next call.
            if (!bDasUI){ InitializeDrag(); }
            if (swComp != null)
            {
                ISldWorks swApp = DRAMENIX_Application.AppInstance.GetSwApp();
                MathUtility math = (MathUtility)swApp.GetMathUtility();
                IAssemblyDoc swasmdoc = (IAssemblyDoc)swApp.IActiveDoc2;
                IDragOperator dragger = swasmdoc.GetDragOperator();

                dragger.SetDragPoint(dragPointArrayPrevious);
                
                Transform dragXformToCad;
                // Delta = current * inverse(previous). Example: previous is a translation to
                // (0,2,0) and current a translation to (0,2.05,0), so the delta is a 0.05 move
                // along Y.
                dragXformPrevious.TryGetInverse(out dragXformToCad);

                var objXform = DRAMENIX_Application.AppInstance.rightControllers[UserID].CadXform;
                MathTransform solidworksTransform = MathTools.GetMathTransformFromRhino(math, objXform * dragXformToCad);

                // The return value decides whether the next Update skips InitializeDrag.
                bDasUI = dragger.DragAsUI(solidworksTransform);

                // Stores this call's pose so the next call moves only by the motion since now.
                dragPointArrayPrevious = new double[] { DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X, DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y, DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z };
                dragXformPrevious = DRAMENIX_Application.AppInstance.rightControllers[UserID].CadXform;
            }
        }

        void EndTask()
        {
            ISldWorks swApp = DRAMENIX_Application.AppInstance.GetSwApp();
            IAssemblyDoc swasmdoc = (IAssemblyDoc)swApp.IActiveDoc2;
            var dragger = swasmdoc.GetDragOperator();
            // Ends the drag and then clears both the component and bDasUI, so the next grab begins
            // a fresh drag in its first Update.
            dragger.EndDrag();
            swComp = null;
            bDasUI = false;
        }

        public bool PreconditionsMet()
        {
            ModelDoc2 swdoc = DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2;

            // Only an assembly document qualifies, since the drag code uses it as IAssemblyDoc.
            return swdoc is IAssemblyDoc;
        }
    }
}
