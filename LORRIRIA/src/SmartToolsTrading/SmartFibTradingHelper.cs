/*
 * Computes order side, stop-loss and take-profit prices for trades drawn on a Fibonacci tool,
 * using the level 0 and level 1 prices as the reference swing. Offsets are counted in units of one
 * percent of that swing, so each Offset method turns a price into an offset and the matching
 * CalculateNew method turns it back. Take-profit targets come from GetTPLevelPrice, which maps the
 * entry level to an extension level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Classes;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.Interfaces;

namespace LORRIRIA.SmartToolsTrading
{
	public static class SmartFibTradingHelper
	{
		/// <summary>
		/// Level 0 above level 1 gives Buy, otherwise Sell; like the methods below, it needs both
		/// levels in the list, or reading Price on the null from FirstOrDefault throws.
		/// </summary>
		public static EOrderSide GetOrderSide(List<SmartFibLevel> levels)
		{
			var levelZero = levels.FirstOrDefault(p => (decimal)p.Level == 0.0m);
			var levelOne = levels.FirstOrDefault(p => (decimal)p.Level == 1.0m);
			return levelZero.Price > levelOne.Price ? EOrderSide.Buy : EOrderSide.Sell;
		}

		public static double CalculateSL(List<SmartFibLevel> levels, TradableSmartFibStyle style, double pipSize, SmartFibLevel selectedLevel = null)
		{
			var levelOne = levels.FirstOrDefault(p => (decimal)p.Level == 1.0m);
			var levelZero = levels.FirstOrDefault(p => (decimal)p.Level == 0.0m);
			var distanceBeyond = 0.0;
			if (style.DistanceBeyondAStopType == PercentageBeyondAStop.Percent)
			{
				// With level 0 at 1.2000, level 1 at 1.1900 and a setting of 10, this gives 0.0100
				// / 100 * 10 = 0.0010.
				distanceBeyond = (Math.Abs((levelOne.Price - levelZero.Price))) / 100 * style.DistanceBeyondAStop;
			}
			else
			{
				distanceBeyond = pipSize*style.DistanceBeyondAStop;
			}
			// An entry at level 0 puts the stop on the 0.382 line if that line exists; otherwise
			// it falls through to the rule below.
			if(selectedLevel != null && selectedLevel.Level == 0)
			{
				var levelC = levels.FirstOrDefault(p => (decimal)p.Level == 0.382m);
				if (levelC != null)
					return levelC.Price;
			}
			// Pushes the stop past level 1, away from level 0: with the numbers above, level 1 is
			// lower, so the stop is 1.1890.
			return levelOne.Price > levelZero.Price ? levelOne.Price + distanceBeyond : levelOne.Price - distanceBeyond;
		}

		public static double CalculateTP(List<SmartFibLevel> levels, SmartFibLevel selectedLevel, TradableSmartFibStyle style, double pipSize)
		{
			var levelOne = levels.FirstOrDefault(p => (decimal)p.Level == 1.0m);
			var levelZero = levels.FirstOrDefault(p => (decimal)p.Level == 0.0m);
			var distanceFromD = 0.0;
			if (style.DistanceFromDLimitType == PercentageBeyondAStop.Percent)
			{
				distanceFromD = (Math.Abs((levelOne.Price - levelZero.Price))) / 100 * style.DistanceFromDLimit;
			}
			else
			{
				distanceFromD = pipSize * style.DistanceFromDLimit;
			}
			var price = GetTPLevelPrice(levels, selectedLevel);
			
			if (selectedLevel.Level == 0)
			{
				return price;
			}
			// Entries other than level 0 move the target by distanceFromD in the direction running
			// from level 0 to level 1.
			return levelOne.Price > levelZero.Price ? price + distanceFromD : price - distanceFromD;
		}

		public static double CalculateSLOffset(List<SmartFibLevel> levels, double price)
		{
			var levelOne = levels.FirstOrDefault(p => (decimal)p.Level == 1.0m);
			var levelZero = levels.FirstOrDefault(p => (decimal)p.Level == 0.0m);
			var value = Math.Abs((levelOne.Price - levelZero.Price)) / 100;
			// Level 0 at 1.2000 and level 1 at 1.1900 make one unit 0.0001, so a price of 1.1890
			// gives an offset of -10.
			return (price - levelOne.Price) / value;
		}

		public static double CalculateTPOffset(List<SmartFibLevel> levels, double price, SmartFibTradableLevel fiboLevel)
		{
			var levelOne = levels.FirstOrDefault(p => (decimal)p.Level == 1.0m);
			var levelZero = levels.FirstOrDefault(p => (decimal)p.Level == 0.0m);
			var value = Math.Abs((levelOne.Price - levelZero.Price)) / 100;
			var tpPrice = GetTPLevelPrice(levels, fiboLevel.FiboLine);
			// Measured from the take-profit line chosen for the entry level, so CalculateNewTP
			// reverses it.
			return (price - tpPrice) / value;
		}

		public static double CalculateNewSL(List<SmartFibLevel> levels, double offset)
		{
			var levelOne = levels.FirstOrDefault(p => (decimal)p.Level == 1.0m);
			var levelZero = levels.FirstOrDefault(p => (decimal)p.Level == 0.0m);
			var value = Math.Abs((levelOne.Price - levelZero.Price)) / 100;
			// Reverses CalculateSLOffset: an offset of -10 with the same levels gives 1.1900 -
			// 0.0010 = 1.1890.
			return levelOne.Price + (value*offset);
		}

		public static double CalculateNewTP(List<SmartFibLevel> levels, SmartFibLevel selectedLevel, double offset)
		{
			var levelOne = levels.FirstOrDefault(p => (decimal)p.Level == 1.0m);
			var levelZero = levels.FirstOrDefault(p => (decimal)p.Level == 0.0m);
			var value = Math.Abs((levelOne.Price - levelZero.Price)) / 100;
			var tpPrice = GetTPLevelPrice(levels, selectedLevel);
			return tpPrice + (value * offset);
		}

		public static double CalculateABDistance(List<SmartFibLevel> levels)
		{
			var levelOne = levels.FirstOrDefault(p => (decimal)p.Level == 1.0m);
			var levelZero = levels.FirstOrDefault(p => (decimal)p.Level == 0.0m);
			return (levelOne.Price - levelZero.Price);
		}

		public static double GetRateCondition(int offset, double price, double rate, double abDistance)
		{
			// The offset is in percent of the swing; a positive swing lowers the rate and a
			// negative or zero one raises it.
			var offsetDistance = Math.Abs(abDistance) / 100 * offset;
			if (abDistance > 0)
			{
				return rate - offsetDistance;
			}
			return rate + offsetDistance;
		}

		public static SmartFibTrade GetFibtradeFromOrder(Order order)
		{
			return new SmartFibTrade(order.Symbol, order.Side)
			       	{
			       		Comments = order.Comment,
			       		SL = order.SL,
			       		TP = order.TP,
						Size = order.Size
			       	};
		}

		public static Order GetOrderFromFibtrade(SmartFibTrade order)
		{
			return new Order
					{
						Symbol = order.Symbol,
						Comment = order.Comments,
						SL = order.SL,
						TP = order.TP,
						Side = order.Side,
						Type = EOrderType.Market,
						Size = order.Size,
						PlacedBy = EPlaceBy.Modulus
					};
		}

		public static double GetTPLevelPrice(List<SmartFibLevel> levels, SmartFibLevel selectedLevel)
		{
			// The decimal cast lets the stored double level equal the exact literals below.
			var levelValue = (decimal) selectedLevel.Level;
			if (levelValue == 0.0m || levelValue == 0.236m || levelValue == 0.382m ||
			    levelValue == 0.5m || levelValue == 0.618m)
			{
				// Entries from 0 to 0.618 target the 1.618 line, 0.786 targets 1.27 and any other
				// level 1.18; a missing target line makes Price throw.
				return levels.FirstOrDefault(p => (decimal) p.Level == 1.618m).Price;
			}
			
			if (levelValue == 0.786m)
			{
				return levels.FirstOrDefault(p => (decimal)p.Level == 1.27m).Price;
			}

			return levels.FirstOrDefault(p => (decimal)p.Level == 1.18m).Price;
		}
	}
}
