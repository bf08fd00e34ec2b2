using LORRIRIA.Interfaces;

namespace LORRIRIA.SmartToolsTrading
{
	/// <summary>
	/// A level of a smart fib that an order can be set on.
	/// </summary>
	public class SmartFibTradableLevel
	{
		public SmartFibLevel FiboLine { get; set; }
	}
}
