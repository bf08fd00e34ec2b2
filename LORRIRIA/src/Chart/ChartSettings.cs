/*
 * Axis line dash styles and a callback type for restoring line studies.
 */
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart {
	public enum ChartAxisStyle {
		None,
		Solid,
		Dash,
		Dot,
		DashDot,
		DashDotDot,
	}

	public delegate void RestoreLineStudies();
}
