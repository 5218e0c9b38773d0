/*
 * Menu icon state: object and text IDs, selection and activity flags, a status and the task it
 * drives.
 */
using Syverio;
using TorveRa.Tasks;

namespace TorveRa.Menu
{
    class icon
    {
        public ID id { get; set; } = new Syverio.ID();
        public ID textid { get; set; } = new Syverio.ID();
        public bool selected { get; set; }
        public bool active { get; set; }
        public bool stateChanged { get; set; }

        private iconstatus _stat = iconstatus.NonExistent;

        /// <summary>
        /// stateChanged goes true only when a real status (not NonExistent) is replaced by a
        /// different one; every other set makes it false.
        /// </summary>
        public iconstatus status { get => _stat; set { if (_stat != value && _stat != iconstatus.NonExistent) stateChanged = true; else stateChanged = false; _stat = value; } }
        public Tasks.IMDSK_TASK tim { get; set; }

        
    }
}
