/*
 * Carries the state and lock flag of an indicator entry, both fixed by the constructor, along with
 * a settable list of saved inner indicator items. Name has a private setter and is not assigned in
 * the constructor.
 */
using System.Collections.Generic;

using EtsState = LORRIRIA.Auto_Trading_System.IndicatorState;

namespace LORRIRIA.CustomControls
{
    class ATSIndicatorParams
    {
        public EtsState State { get; private set; }
        public bool IsLocked { get; private set; }
        public string Name { get; private set; }
        public List<Indicators.AtsIndicaroeSaveItem> InnerIndicatorParameters { get; set; }

        public ATSIndicatorParams(EtsState state, bool isLocked)
        {
            State = state;
            IsLocked = isLocked;
        }
    }
}
