/*
 * Fibonacci drawing tools, each given a display name through its Description attribute.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart {
	/// <summary>
	/// Values run 0 to 5 in declared order, so inserting a member shifts the stored numbers of
	/// later members.
	/// </summary>
	public enum FiboTools {
		[System.ComponentModel.Description("Fibonacci Retracement")]
		FiboRetracement,
		[System.ComponentModel.Description("Fibonacci Fanction")]
		FiboFan,
		[System.ComponentModel.Description("Fibonacci Channel")]
		FiboChannel,
		[System.ComponentModel.Description("Fibonacci Time Zone")]
		FiboTimeZone,
		[System.ComponentModel.Description("Fibonacci Arc")]
		FiboArc,
		[System.ComponentModel.Description("Fibonacci Expansion")]
		FiboExpansion,
	}
}
