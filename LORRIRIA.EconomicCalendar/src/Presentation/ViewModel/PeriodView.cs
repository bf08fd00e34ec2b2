/*
 * Period choices a calendar view can select, marked serializable.
 */
using System;

namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel
{
    [Serializable]
    public enum PeriodView
    {
        Current,
        Today,
        Tomorrow,
        ThisWeek,
        NextWeek
    }
}
