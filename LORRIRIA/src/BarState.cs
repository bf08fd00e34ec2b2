/*
 * Marks a bar as current, previous, next or unknown, using explicit values 0 to 3.
 */
using System.Runtime.CompilerServices;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Interfaces;

namespace LORRIRIA {
	public enum BarState { Unknown = 0, Current = 1, Previous = 2, Next = 3 }
}
