using LORRIRIA.Interfaces;

namespace LORRIRIA.SmartToolsTrading
{
	/// <summary>
	/// A placed order of a smart fib and the fib level (held as decimal for exact matching) that
	/// placed it.
	/// </summary>
	public class OrderWrappedItem
	{
		private decimal _movedToTPLevel;

		public Order Order { get; set; }

		public decimal FibLevel { get; set; }

		/// <summary>
		/// True when the price went from one side of levelPrice onto or past it between the two
		/// quotes and the order's take-profit has not been moved to tpLevel yet; the move is then
		/// recorded, so one crossing moves the take-profit once.
		/// </summary>
		public bool isPiceCrossing(double previousPrice, double price, decimal tpLevel, double levelPrice)
		{
			var crossed = (previousPrice < levelPrice && price >= levelPrice) ||
			              (previousPrice > levelPrice && price <= levelPrice);
			if (!crossed || _movedToTPLevel == tpLevel)
				return false;
			_movedToTPLevel = tpLevel;
			return true;
		}
	}
}
