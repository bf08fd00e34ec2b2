using System.Runtime.CompilerServices;

// PopupManager's show and hide calls are internal; the program's pop-ups and the economic
// calendar's pop-up call them.
[assembly: InternalsVisibleTo("LORRIRIA")]
[assembly: InternalsVisibleTo("LORRIRIA.EconomicCalendar")]
