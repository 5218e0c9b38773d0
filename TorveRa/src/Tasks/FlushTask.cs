/*
 * One-shot task that erases the user's sketch strokes. When Active, it destroys the user's sketch
 * group, which is where PenTask puts finished strokes, and then clears the user's current task
 * slot. The condition argument is ignored.
 */
using Syverio;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace TorveRa.Tasks
{
    class FlushTask : IMDSK_TASK
    {
        int _id;
        public SelectionType selectiontype { get; set; } = SelectionType.impulse;

        public FlushTask(int usrid) { UserID = usrid; }

        public int UserID { get => _id; set => _id = value; }
        public SyverioTIMStatus Status { get; set; }
        public void ElaborateInput(bool condition)
        {
            if (Status == SyverioTIMStatus.Active)
            {
                Flush();
                DRAMENIX_Application.AppInstance.current_tims[UserID] = null;
            }
        }

        void Flush()
        {
            ExtendedViewer.DestroyGroup(Globals.getSketchGroupId(UserID));
        }

        public bool PreconditionsMet()
        {
            return true;
        }
    }
}
