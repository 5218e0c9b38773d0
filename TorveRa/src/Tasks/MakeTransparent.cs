/*
 * Slider task that fades all models to the slider's transparency, forwarding a value only when it
 * rounds to a different twentieth than the last one sent.
 */
using Syverio;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System;

namespace TorveRa.Tasks
{
    class MakeTransparent : IMDSK_SLIDERTASK
    {
        int _id;
        public MakeTransparent(int usrid) { UserID = usrid; }

        private int last_input;

        public int UserID { get => _id; set => _id = value; }
        public SyverioTIMStatus Status { get; set; }
        private bool valueHasChanged(double input) {
            // Quantizes to steps of 0.05: 0.52 gives 10 and 0.53 gives 11. last_input starts at 0,
            // so values rounding to 0 do not fade until another step has been sent.
            int input_int = (int)System.Math.Round(input * 20);
            if (last_input != input_int) {
                last_input = input_int;
                return true;
            }
            return false;
        }
        public void ElaborateInput(double input) { FadeAll(input); }

        public void FadeAll(double transparency)
        {
            if (valueHasChanged(transparency)) {
                DRAMENIX_Application.AppInstance.syveriolink.FadeAll(transparency);
            }
        }

        public bool PreconditionsMet()
        {
            return true;
        }

    }
}
