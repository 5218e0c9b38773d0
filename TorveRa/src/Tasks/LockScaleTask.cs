/*
 * Task whose whole effect runs through its Status setter: setting Status calls Lock with true when
 * the new value is Active and false otherwise. ElaborateInput does nothing, so controller input
 * never changes the lock.
 */
using Syverio;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;

namespace TorveRa.Tasks
{
    partial class LockScaleTask : IMDSK_TASK
    {
        int _id;
        SyverioTIMStatus _stat = SyverioTIMStatus.Inactive;
        public LockScaleTask(int usrid)
        {
            UserID = usrid;
        }

        public int UserID { get => _id; set => _id =  value; }
        public SyverioTIMStatus Status
        {
            get { return _stat; }
            set { 
                _stat = value;
                Lock(value == SyverioTIMStatus.Active);
            }
        }
        public SelectionType selectiontype { get; set; }

        public void ElaborateInput(bool condition) { }
    }
}
