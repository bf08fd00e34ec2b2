/*
 * Serializable enum of order placing states; None is zero, the default.
 */
using System;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
    [Serializable]
    public enum ECEventOrderPlacingState
    {
        None,
        Buy,
        Sell,
        Cancel

    }
}
