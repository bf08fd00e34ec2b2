
/*
 * Declares a type with no state or behaviour beyond an empty constructor.
 */
namespace LORRIRIA.Chart.TimeframeOverlay
{
    public class TimeframeOverlayManager
    {
        public TimeframeOverlayManager()
        {
        }
    }
}
