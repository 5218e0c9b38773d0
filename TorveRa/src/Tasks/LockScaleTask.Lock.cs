using Syverio;

namespace TorveRa.Tasks
{
    partial class LockScaleTask
    {
        /// <summary>
        /// Sends only locked_scale_navigation, so this user's other runtime settings stay as they are.
        /// </summary>
        void Lock(bool locked)
        {
            ExtendedViewer.SetRuntimeSettings((uint)UserID, new RuntimeSettings { locked_scale_navigation = locked });
        }

        public bool PreconditionsMet()
        {
            return true;
        }
    }
}
