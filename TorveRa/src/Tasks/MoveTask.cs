/*
 * Moves an assembly component with the right controller by editing its transform through
 * ObjectDatabase rather than the SolidWorks drag operator, so no collision checking is set up.
 * ElaborateInput steps through idle, armed, moving and ending. StartTask locks scale navigation
 * for the user and picks the component at the controller position, Update offsets it by the
 * controller's motion since the previous call, and EndTask unlocks scale navigation. The previous
 * controller transform is kept between calls to form each per-call delta.
 */
using Syverio;
using Rhino.Geometry;
using Transform = Rhino.Geometry.Transform;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace TorveRa.Tasks
{
    class MoveTask : IMDSK_TASK
    {
        int _id;
        SyverioTIMStatus _stat = SyverioTIMStatus.Inactive;
        /// <summary>
        /// State machine step: -1 idle, 0 armed, 1 moving, 2 release seen with the move still to be
        /// ended.
        /// </summary>
        int task_step = -1;
        double[] dragPointArrayPrevious;
        /// <summary>
        /// Controller CAD transform from the previous call; its inverse turns the current transform
        /// into a per-call delta.
        /// </summary>
        private Transform dragXformPrevious { get; set; }
        IComponent2 swComp;

        public MoveTask(int usrid)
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
                // Unlike CollisionTask and DragTask, activation only switches to the model tab and
                // leaves the explode amount unchanged.
                if (value == SyverioTIMStatus.Active)
                {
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
                // Update runs on every call while moving, including the call on which the release
                // is seen.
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

        void StartTask()
        {
            Syverio.RuntimeSettings settings = new Syverio.RuntimeSettings();

            //Ensure global scaling
            settings.locked_scale_navigation = true;
            // The setting is applied per user ID, so only this user's navigation is locked while
            // the component is held.
            DRAMENIX_Application.AppInstance.ClientContext.SetRuntimeSettings((uint)UserID, settings);

            // Go to model tab
            ModelDoc2 swdoc = DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2;
            ModelViewManager modelViewManager = swdoc.ModelViewManager;
            modelViewManager.ActivateModelTab();
            modelViewManager.ActiveFeatureManagerTabIndex = modelViewManager.GetFeatureManagerTreeTabIndex();

            // Picks the component at the controller's world position; when nothing is there it is
            // null, no pose is recorded and Update does nothing.
            swComp = ObjectDatabase.Instance.SelectByPos(new Point3d(
                DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X,
                DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y,
                DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z));

            if (swComp != null)
            {
                dragPointArrayPrevious = new double[] { DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X, DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y, DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z };
                dragXformPrevious = DRAMENIX_Application.AppInstance.rightControllers[UserID].CadXform;
            }
        }

        void Update()
        {            
            if (swComp != null)
            {
                Transform dragXformToCad;
                // Delta = current * inverse(previous). Example: previous is a translation to
                // (0,0,1) and current a translation to (0,0,0.8), so the delta is a -0.2 move
                // along Z.
                dragXformPrevious.TryGetInverse(out dragXformToCad);

                var objXform = DRAMENIX_Application.AppInstance.rightControllers[UserID].CadXform;
                // The delta is applied to the component named by Name2 as an offset from where it
                // is now, so each call adds only one call's motion.
                ObjectDatabase.Instance.OffsetComponent(swComp.Name2, objXform * dragXformToCad, false);

                dragPointArrayPrevious = new double[] { DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.X, DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Y, DRAMENIX_Application.AppInstance.rightControllers[UserID].WorldPosition.Z };
                // Stores this call's pose so the next call moves only by the motion since now.
                dragXformPrevious = DRAMENIX_Application.AppInstance.rightControllers[UserID].CadXform;
            }
        }

        void EndTask() {
            Syverio.RuntimeSettings settings = new Syverio.RuntimeSettings();

            //Allow local scaling
            settings.locked_scale_navigation = false;
            // Scale navigation is unlocked even when nothing was picked, matching the
            // unconditional lock in StartTask.
            DRAMENIX_Application.AppInstance.ClientContext.SetRuntimeSettings((uint)UserID, settings);

            // Only the component is cleared; the stored pose is overwritten on the next successful
            // pick.
            swComp = null;
        }   

        public bool PreconditionsMet()
        {
            return true;
        }
    }
}
