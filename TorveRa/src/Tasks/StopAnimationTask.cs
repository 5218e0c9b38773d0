/*
 * ElaborateInput and PreconditionsMet walk the same chain: active document, its motion study
 * manager, the first study name, that study. Any missing link makes PreconditionsMet return false
 * and makes ElaborateInput return without clearing the user's current task.
 */
using Syverio;
using Rhino.Geometry;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swmotionstudy;
using SolidWorksTools.File;
using Plane = Syverio.Plane;
using Color = Syverio.Color;
using Transform = Syverio.Transform;
using Point3d = Rhino.Geometry.Point3d;
using Vector3d = Rhino.Geometry.Vector3d;

namespace TorveRa.Tasks
{
    /// <summary>
    /// Impulse task: on any call while active it stops the first motion study of the active
    /// document and then clears this user's current task.
    /// </summary>
    internal class StopAnimationTask : IMDSK_TASK
    {
        private int _id;
        public SelectionType selectiontype { get; set; } = SelectionType.impulse;

        public StopAnimationTask(int usrid) //constructor: set user id
        {
            UserID = usrid;
        }

        public int UserID { get => _id; set => _id = value; }
        public SyverioTIMStatus Status { get; set; }

        public void ElaborateInput(bool condition)
        {
            // The condition argument is not checked; any call while Active triggers the stop.
            if (Status == SyverioTIMStatus.Active)
            {
                MotionStudyManager mangr = null;
                MotionStudy stdy = null;

                // With no active document the null-conditional yields null, so the method returns
                // here.
                mangr = (MotionStudyManager)DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2?.Extension.GetMotionStudyManager();

                if (mangr == null) return;

                if (mangr.GetMotionStudyCount() <= 0) return;
                string[] study_names = (string[])mangr.GetMotionStudyNames();
                stdy = mangr.GetMotionStudy(study_names[0]);

                if (stdy == null) return;


                    if (!stdy.IsActive)
                    {
                        stdy.Activate();
                    }

                    // The study is activated and calculated before Stop; the duration is read and
                    // not used.
                    stdy.Calculate();
                    stdy.GetDuration();
                stdy.Stop();


                // Clearing this user's current_tims slot ends the task after one stop.
                DRAMENIX_Application.AppInstance.current_tims[UserID] = null;
            }
        }

        /// <summary>
        /// True only when the active document has at least one motion study and the first named one
        /// can be fetched.
        /// </summary>
        public bool PreconditionsMet()
        {
            MotionStudyManager mangr = null;
            mangr = (MotionStudyManager)DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2?.Extension.GetMotionStudyManager();
            if (mangr == null) return false;
            if (mangr.GetMotionStudyCount() <= 0) return false;
            string[] study_names = (string[])mangr.GetMotionStudyNames();
            return mangr.GetMotionStudy(study_names[0]) != null;
        }
    }
}
