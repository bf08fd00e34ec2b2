/*
 * Line drawing tools, from trend lines to fill color, with display names from Description.
 */
using System.ComponentModel;

namespace LORRIRIA.Chart {
	/// <summary>
	/// FillColor is last with value 7; the other members keep implicit values 0 to 6.
	/// </summary>
	public enum LineTypes {
		[Description("Trend Line")]
		TrendLine,
		[Description("Horizontal Line")]
		HLine,
		[Description("Vertical Line")]
		VLine,
		[Description("Free Hand Line")]
		FreehandLine,
		[Description("ABCD Line Tool")]
		ABCD,
		[Description("Parallel Lines")]
		ParallelLine,
		[Description("Circle Tool")]
		CircleTool,
		[Description("Fill Color")]
		FillColor
	}
}
