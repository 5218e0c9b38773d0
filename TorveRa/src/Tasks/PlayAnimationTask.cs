/*
 * One-shot task that plays the active document's first motion study from time 0. When Active, it
 * fetches the motion study manager, then activates and calculates the first study by name. It then
 * starts playback and clears the user's current task slot. If any lookup fails, it returns early
 * and the slot stays set. PreconditionsMet repeats the same lookups, so the task is offered only
 * when such a study exists.
 */
using Syverio;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using SolidWorks.Interop.swmotionstudy;

namespace TorveRa.Tasks
{
    class PlayAnimationTask : IMDSK_TASK
    {
        const int animationPlayMode = 2;

        int _id;
        public SelectionType selectiontype { get; set; } = SelectionType.impulse;

        public PlayAnimationTask(int usrid) { UserID = usrid; }

        public int UserID { get => _id; set => _id = value; }
        public SyverioTIMStatus Status { get; set; }

        public void ElaborateInput(bool condition)
        {
            if (Status == SyverioTIMStatus.Active)
            {
                MotionStudyManager manager = null;
                MotionStudy motion_study = null;

                // The null-conditional yields null when there is no active document, which the
                // check below catches.
                manager = (MotionStudyManager)DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2?.Extension.GetMotionStudyManager();
                if (manager == null) { return; }
                if (manager.GetMotionStudyCount() <= 0) { return; }

                string[] MotionStudyNamesArr = (string[])manager.GetMotionStudyNames();
                motion_study = manager.GetMotionStudy(MotionStudyNamesArr[0]);
                if (motion_study == null) { return; }
                if (!motion_study.IsActive) { motion_study.Activate(); }

                // Assure motion study is calculated
                motion_study.Calculate();

                // Play motion study
                PlayAnimation(motion_study);

                // Clearing the slot ends the task after one play, so it does not restart on the
                // next call.
                DRAMENIX_Application.AppInstance.current_tims[UserID] = null;
            }
        }

        void PlayAnimation(MotionStudy SwMotionStudy)
        {
            SwMotionStudy.PlayMode = animationPlayMode;
            SwMotionStudy.SetTime(0);
            SwMotionStudy.Play();
        }

        public bool PreconditionsMet()
        {
            MotionStudyManager manager = null;
            manager = (MotionStudyManager)DRAMENIX_Application.AppInstance.GetSwApp().IActiveDoc2?.Extension.GetMotionStudyManager();
            if (manager == null) { return false; }
            if (manager.GetMotionStudyCount() <= 0) { return false; }

            string[] MotionStudyNamesArr = (string[])manager.GetMotionStudyNames();
            return manager.GetMotionStudy(MotionStudyNamesArr[0]) != null;
        }
    }
}
