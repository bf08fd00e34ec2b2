/*
 * Chart type choices and indicator time frames; each time frame's Description gives its display
 * text.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Interfaces;
using Brushes = System.Windows.Media.Brushes;
using Stream = System.IO.Stream;
using Resources = System.Windows.Application;
using Type = System.Type;

namespace LORRIRIA.Chart {
	[System.Reflection.Obfuscation(Exclude = true)]
	public enum EChartType {
		/// <summary>
		/// Chart types keep implicit values 0 to 5 in this order.
		/// </summary>
		Candle,
		Bar,
		HeikinAshi,
		Line,
		MPD,
		SSL
	}

	/// <summary>
	/// Case separates the units: lowercase m1 is 1 minute and uppercase M1 is 1 month, as their
	/// Descriptions show. Chart comes first, with value 0.
	/// </summary>
	public enum IndicatorTimeFrame {
		[Description("Chart")]
		Chart,
		[Description("1 minute")]
		m1,
		[Description("5 minutes")]
		m5,
		[Description("10 minutes")]
		m10,
		[Description("15 minutes")]
		m15,
		[Description("30 minutes")]
		m30,
		[Description("1 hour")]
		H1,
		[Description("2 hours")]
		H2,
		[Description("3 hours")]
		H3,
		[Description("4 hours")]
		H4,
		[Description("6 hours")]
		H6,
		[Description("8 hours")]
		H8,
		[Description("1 day")]
		D1,
		[Description("1 week")]
		W1,
		[Description("1 month")]
		M1,
	}
}
