// Stand-in for the SolidWorks motion study interop (SolidWorks.Interop.swmotionstudy): named studies with activation, calculation, time and play state.
using System.Collections.Generic;
using System.Linq;

namespace SolidWorks.Interop.swmotionstudy
{
    public class MotionStudyManager
    {
        readonly List<MotionStudy> studies = new List<MotionStudy>();

        /// <summary>Builder: adds a study of the given duration (seconds); the first one added is active.</summary>
        public MotionStudy AddMotionStudy(string name, double duration = 5)
        {
            var s = new MotionStudy(this, name, duration) { IsActive = studies.Count == 0 };
            studies.Add(s);
            return s;
        }

        public int GetMotionStudyCount() => studies.Count;
        public object GetMotionStudyNames() => studies.Select(s => s.Name).ToArray();
        public MotionStudy GetMotionStudy(string name) => studies.FirstOrDefault(s => s.Name == name);

        internal void Deactivate()
        {
            foreach (var s in studies) { s.IsActive = false; s.IsPlaying = false; }
        }
    }

    public class MotionStudy
    {
        readonly MotionStudyManager manager;
        double time;

        internal MotionStudy(MotionStudyManager m, string name, double duration) { manager = m; Name = name; Duration = duration; }

        public string Name { get; set; }
        public bool IsActive { get; internal set; }
        public int PlayMode { get; set; }
        /// <summary>Stand-in state: Calculate sets it.</summary>
        public bool IsCalculated { get; private set; }
        /// <summary>Stand-in state: Play sets it, Stop clears it.</summary>
        public bool IsPlaying { get; internal set; }
        public double Duration { get; set; }

        public bool Activate() { manager.Deactivate(); IsActive = true; return true; }
        public bool Calculate() { if (!IsActive) return false; IsCalculated = true; return true; }
        public double GetDuration() => Duration;
        public double GetTime() => time;
        public bool SetTime(double t) { if (t < 0 || t > Duration) return false; time = t; return true; }
        public bool Play() { if (!IsActive) return false; IsPlaying = true; return true; }
        public bool Stop() { IsPlaying = false; return true; }
    }
}
