using System.Collections.Generic;
using LORRIRIA.Interfaces;

namespace LORRIRIA.SmartToolsTrading
{
	/// <summary>
	/// The levels of one smart fib drawing on a symbol, as the chart last reported them.
	/// </summary>
	public class SmartFibDescription
	{
		public string FibId { get; set; }

		public string Symbol { get; set; }

		public List<SmartFibLevel> Levels { get; set; }
	}
}
