/*
 * Groups chart tools into categories and lists zoom actions. Description attributes give each
 * member's display text.
 */
using System.ComponentModel;

namespace LORRIRIA.Chart {
	public enum ToolsCategory {
		[Description("Chart View Tools")]
		ChartViewTools,

		[Description("Smart Tools")]
		SmartTools,

		[Description("Line Tools")]
		LineTools,

		[Description("Pattern Tools")]
		PatternTools,

		[Description("Fibonacci Tools")]
		FibonacciTools,

		[Description("Label Tools")]
		LabelTools
	}

	/// <summary>
	/// Zoom commands in, out and reset, with values 0 to 2.
	/// </summary>
	public enum ZoomTypes {
		[Description("Zoom In")]
		ZoomIn,
		[Description("Zoom Out")]
		ZoomOut,
		[Description("Reset Zoom")]
		ZoomReset
	}
}
