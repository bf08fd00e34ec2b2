/*
 * Indicator panel slots one to ten, serializable and labeled by Description.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace LORRIRIA.Chart {
	[Serializable]
	public enum IndicatorPanel {
		[Description("1")]
		p1,

		[Description("2")]
		p2,

		[Description("3")]
		p3,

		[Description("4")]
		p4,

		[Description("5")]
		p5,

		[Description("6")]
		p6,

		[Description("7")]
		p7,

		[Description("8")]
		p8,

		[Description("9")]
		p9,

		[Description("10")]
		p10
	}
}
