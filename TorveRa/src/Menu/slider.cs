/*
 * Slider state like a menu icon's, plus a handle position that Update clamps, moves in the scene
 * and passes to its slider task as a 0 to 1 fraction.
 */
using Syverio;
using TorveRa.Tasks;

namespace TorveRa.Menu
{
    class slider
    {
        public ID id { get; set; } = new Syverio.ID();
        public ID textid { get; set; } = new Syverio.ID();

        public bool selected { get; set; }
        public bool active { get; set; }
        public bool stateChanged { get; set; }

        private iconstatus _stat = iconstatus.NonExistent;

        public iconstatus status { get => _stat; set { if (_stat != value && _stat != iconstatus.NonExistent) stateChanged = true; else stateChanged = false; _stat = value; } }
        public IMDSK_SLIDERTASK tim { get; set; }

        public double slidepos;
        public double slidelength;

        public void Update(double newpos, double x_offset, double iconsize) {
            // The handle offset is newpos minus x_offset minus half an icon, clamped to [0,
            // slidelength*iconsize]; e.g. newpos 0.5, x_offset 0.1, iconsize 0.2 and slidelength 2
            // give 0.3, and the task receives 0.3/2/0.2 = 0.75.
            slidepos = newpos - x_offset - iconsize / 2;
            if (slidepos < 0)
                slidepos = 0;
            if (slidepos > slidelength * iconsize)
                slidepos = slidelength * iconsize;

            // Only the x translation carries the handle position; rotation and scale are sent as
            // identity.
            ObjectState state = new ObjectState
            {
                ref_id = id,
                transform = new Transform
                {
                    rotation = new Vector3 { x = 0, y = 0, z = 0 },
                    scale = new Vector3 { x = 1, y = 1, z = 1 },
                    translation = new Vector3 { x = (float)slidepos, y = 0, z = 0 },
                }
            };

            DRAMENIX_Application.AppInstance.ClientContext.UpdateObject(state);
            tim.ElaborateInput((slidepos/slidelength)/iconsize);
        }
    }
}
