/*
 * Flag set that chooses which parts of a chart template apply.
 */
using System;

namespace LORRIRIA.Chart {
	[Flags]
	public enum ChartTemplateItems {
		None = 0,
		Settings = 1,
		Indicators = 2,
		PanelsHeight = 4,
		Drawings = 8,
		/// <summary>
		/// 15 is 1+2+4+8, every flag above combined; a new flag would need the value 16.
		/// </summary>
		All = 15
	}
}
