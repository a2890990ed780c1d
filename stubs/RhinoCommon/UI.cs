// Stand-in for Rhino/RhinoCommon: the status bar's progress meter. There is no window here, so the
// meter only keeps its position.
namespace Rhino.UI
{
    public static class StatusBar
    {
        static int position;

        /// <summary>Returns 1: the meter is shown.</summary>
        public static int ShowProgressMeter(int lowerLimit, int upperLimit, string label, bool embedLabel, bool showPercentComplete)
        {
            position = lowerLimit;
            return 1;
        }

        /// <summary>Moves the meter to position, or by it when absolute is false; returns the new position.</summary>
        public static int UpdateProgressMeter(int position, bool absolute) => StatusBar.position = absolute ? position : StatusBar.position + position;

        public static void HideProgressMeter() { }
    }
}
