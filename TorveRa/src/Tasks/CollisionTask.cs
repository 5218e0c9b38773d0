/*
 * Lets a VR user grab an assembly component with the right controller and drag it through the
 * SolidWorks drag operator with collision detection on. ElaborateInput runs a four-step state
 * machine. Once the task is Active, it waits for a trigger click. StartTask then picks the
 * component under the controller and begins the drag, Update applies the controller's motion since
 * the previous call while the trigger stays held, and EndTask ends the drag after release. The
 * last controller position and CAD transform are kept in fields between calls, so each Update
 * moves the part by one call's delta.
 */
using Syverio;
using Rhino.Geometry;
using Transform = Rhino.Geometry.Transform;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace TorveRa.Tasks
{
    class CollisionTask : IMDSK_TASK
    {
        /// <summary>
        /// Passed unchanged to the drag operator's TransformType and DragMode in StartTask.
        /// </summary>
        const short dragTransformType = 2;
        const short dragMode = 3;

        int _id;
        SyverioTIMStatus _stat = SyverioTIMStatus.Inactive;
        /// <summary>
        /// State machine step: -1 idle, 0 armed and waiting for a click, 1 dragging, 2 release seen
        /// with the drag still to be ended.
        /// </summary>
        int task_step = -1;
        /// <summary>
        /// Controller world position from the previous call, given to SetDragPoint as the reference
        /// point before each move.
        /// </summary>
        double[] dragPointArrayPrevious;
        /// <summary>
        /// Controller CAD transform from the previous call; its inverse turns the current transform
        /// into a per-call delta.
        /// </summary>
        private Transform dragXformPrevious {get;set;}
        /// <summary>
        /// Component picked in StartTask; null when nothing was under the controller, in which case
        /// Update does nothing.
        /// </summary>
        IComponent2 swComp;

        public CollisionTask(int usrid)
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
                // Activating resets the explode amount to 0, the same call the Explosion slider
                // drives, and shows the model tab's feature tree before any drag starts.
                if (value == SyverioTIMStatus.Active)
                {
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
                // From idle, the first call with the task Active only arms it; the trigger is read
                // on a later call.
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
                // release is seen, so that call's motion is still applied.
                case 1:
                    Update();
                    if (!DRAMENIX_Application.AppInstance.rightControllers[UserID].trigger_pressed)
                    {
                        this.setStep(2);
                    }
                    break;
                // EndTask runs one call after the release; the machine then returns to -1 and
                // needs another call to re-arm before a click can start a new drag.
                case 2:
                    EndTask();
                    this.setStep(-1);
                    break;
                default:
                    return;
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

            IAssemblyDoc swasm = swdoc as IAssemblyDoc;
            IDragOperator dragger = swasm.GetDragOperator();
            
            // Selects whatever lies at the controller's world position, with empty name and type;
            // append is false, so any earlier selection is replaced.
            swmodelDocExt.SelectByID2("", "",
                DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X,
                DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y,
                DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z,
                false, 0, null, 0);

            // Takes the component owning the first selected object; with nothing hit this is null
            // and no drag is set up.
            swComp = (IComponent2)swselmgr.GetSelectedObjectsComponent4(1, -1);

            if (swComp != null)
            {
                dragger.AddComponent(swComp, false);
                object comps = swasm.GetComponents(false);
                // Collision is checked between the dragged part and every component that
                // GetComponents(false) returns.
                dragger.CollisionDetection(comps, true, false);
                dragger.CollisionDetectionEnabled = true;
                dragger.DynamicClearanceEnabled = false;
                dragger.TransformType = dragTransformType;
                dragger.DragMode = dragMode;
                dragger.BeginDrag();
                // Seeds the previous position and transform with the grab pose, so the first
                // Update's delta is measured from the moment of the click.
                dragPointArrayPrevious = new double[] { DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X, DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y, DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z };
                dragXformPrevious = DRAMENIX_Application.AppInstance.rightControllers[UserID].CadXform;
                dragger.SetDragPoint(dragPointArrayPrevious);
            }
        }

        void Update()
        {
            if(swComp != null)
            {
                ISldWorks swApp = DRAMENIX_Application.AppInstance.GetSwApp();
                MathUtility math = (MathUtility)swApp.GetMathUtility();
                IAssemblyDoc swasmdoc = (IAssemblyDoc)swApp.IActiveDoc2;
                IDragOperator dragger = swasmdoc.GetDragOperator();

                // The reference point is the previous call's position, matching the transform the
                // delta below is measured from.
                dragger.SetDragPoint(dragPointArrayPrevious);
                
                Transform dragXformToCad;
                // Delta = current * inverse(previous). Example: previous is a translation to
                // (1,0,0) and current a translation to (1.1,0,0); the inverse translates by
                // (-1,0,0), and the product is a 0.1 move along X, which DragAsUI then applies.
                dragXformPrevious.TryGetInverse(out dragXformToCad);

                var objXform = DRAMENIX_Application.AppInstance.rightControllers[UserID].CadXform;
                MathTransform solidworksTransform = MathTools.GetMathTransformFromRhino(math, objXform * dragXformToCad);

                // Moves the component by that delta through the drag operator, using the collision
                // settings from StartTask.
                dragger.DragAsUI(solidworksTransform);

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
            // Ends the drag even when no component was picked, then clears swComp so the next grab
            // starts without a component.
            dragger.EndDrag();
            swComp = null;
        }

        public bool PreconditionsMet()
        {
            ModelDoc2 swdoc = DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2;

            // Only an assembly document qualifies, since StartTask, Update and EndTask use it as
            // IAssemblyDoc.
            return swdoc is IAssemblyDoc;
        }
    }
}
